/*
 * Builds and runs the About You form, where the user picks a gender, a birthday and one or more
 * goals and favourite class types. BuildAboutMe creates every chip group and the date picker in
 * code and adds them to the XAML containers, keeping references in fields that the collect,
 * validate and restore methods read later. In update mode, ShowCurrentSettings fills the form from
 * the stored user record, turning stored English names into localized chip labels. On Next,
 * DoWhatOnNext validates the form, writes the choices back into the user record and calls the
 * update service. It then either stays on the page in update mode or moves on to the product
 * registration page during sign-up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.XForms.Buttons;

using Acr.UserDialogs;

using CylaRen.Controls;
using CylaRen.Helpers;
using CylaRen.Services;
using CylaRen.Models;

namespace CylaRen.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutMePage : ContentPageBase
    {
        /// <summary>
        /// True when the page edits an existing profile rather than taking part in sign-up. It
        /// changes the button text, triggers ShowCurrentSettings, and decides whether DoWhatOnNext
        /// navigates onward.
        /// </summary>
        private bool _isUpdateMe;
        /// <summary>
        /// Controls created in BuildAboutMe and kept here so that validation, data collection and
        /// restoring settings can read and change them after the layout is built.
        /// </summary>
        private SfChipGroup _genderChipGroup;
        private SfChipGroup _goalsChipGroup;
        private SfChipGroup _favoriteChipGroup;
        private CustomDatePicker _datePicker;
        private SfChip _birthdayChip;
        private DatePickerViewModel _datePickerViewModel;

        /// <summary>
        /// English identifiers that go into FilterChip.NameEnglish and are stored in the user
        /// record. MapGenderName switches on these same constants, so a changed value must still
        /// match the stored data or restored selections will not match.
        /// </summary>
        private const string _genderMale = "Male";
        private const string _genderFemale = "Female";

        /// <summary>
        /// Goal identifiers, used both as FilterChip English names in BuildAboutMe and as switch
        /// keys in MapGoalName.
        /// </summary>
        private const string _goalTone = "Tone";
        private const string _goalBuildMuscle = "Build Muscle";
        private const string _goalGetFit = "Get Fit";
        private const string _goalLoseWeight = "Lose Weight";
        private const string _goalMobility = "Mobility";
        private const string _goalWellBeing = "Well-Being";
        private const string _goalEducation = "Education";

        /// <summary>
        /// Favourite-class identifiers, used both in BuildAboutMe and in MapFavoriteClassName. Two
        /// of the groups share the same "Education" text, which causes no clash because each map
        /// method only searches its own group.
        /// </summary>
        private const string _favoriteStretch = "Stretch";
        private const string _favoriteCardio = "Cardio";
        private const string _favoriteStrength = "Strength";
        private const string _favoriteHIIT = "HIIT";
        private const string _favoriteToning = "Toning";
        private const string _favoriteCore = "Core";
        private const string _favoriteYoga = "Yoga";
        private const string _favoriteTotalBody = "Total Body";
        private const string _favoriteEducation = "Education";

        /// <summary>
        /// The update flag must be stored before Init runs, because BuildAboutMe and Init both read
        /// it.
        /// </summary>
        public AboutMePage(bool isUpdateMe = false, int backButtonStyle = 10)
        {
            // Runs first because Init uses the XAML elements mainFrame, mainStackContent and
            // buttonNext.
            InitializeComponent();

            _isUpdateMe = isUpdateMe;

            BackButtonStyle = backButtonStyle;

            // Registers this instance under HoldMe.At so that code elsewhere can reach the page.
            HoldMe.At.AboutMePage = this;

            Init();
        }

        /// <summary>
        /// The order matters here. _datePicker exists only after BuildAboutMe, and
        /// ShowCurrentSettings reads _datePickerViewModel, so the view model must be assigned
        /// before restoring settings.
        /// </summary>
        private void Init()
        {
            Title = Localize.AppResources.AboutYou;

            // iOS gets no top margin. Android gets a 50-unit top inset on the main frame.
            if (AppDevice.IsiOS)
            {
                mainFrame.Margin = new Thickness(0);
            }
            else if (AppDevice.IsAndroid)
            {
                mainFrame.Margin = new Thickness(0, 50, 0, 0);
            }

            BuildAboutMe();

            // The view model supplies the picker's column data, and ShowCurrentSettings writes the
            // stored birthday into its StartDate collection.
            _datePickerViewModel = new DatePickerViewModel();
            _datePicker.BindingContext = _datePickerViewModel;

            if (_isUpdateMe)
            {
                // ShowCurrentSettings is async void, so Init does not wait for it. The controls
                // are filled in whenever the user lookup completes.
                ShowCurrentSettings();
            }

            Services.Telemetry.AnalyticsTrackEvent("Page-AboutYou", null);
        }

        protected override void OnAppearing()
        {
            // The navigation bar colour is set before the base OnAppearing runs.
            SetNavigationBarColorWhite();

            base.OnAppearing();
        }
        /// <summary>
        /// This is an async void event handler, so any exception thrown inside DoWhatOnNext is not
        /// seen by the caller that raised the event.
        /// </summary>
        private async void OnButtonNext_Clicked(object sender, EventArgs e)
        {
            await DoWhatOnNext();
        }

        /// <summary>
        /// Only raised by the birthday chip, which is wired up in BuildAboutMe.
        /// </summary>
        private void OnBirthdayChip_Clicked(object sender, EventArgs e)
        {
            if (sender is SfChip)
            {
                ToggleBirthdayPicker();
            }
        }

        /// <summary>
        /// Handles taps on goal and favourite chips only. Gender chips are created without this
        /// handler, so their selection is left to the filter chip group.
        /// </summary>
        private void OnFilterChip_Clicked(object sender, EventArgs e)
        {
            if (sender is FilterChip chip)
            {
                ToggleChipState(chip);
            }
        }

        /// <summary>
        /// A bold black section heading, used above each group of the form.
        /// </summary>
        private Label MakeLabel(string title)
        {
            return new Label()
            {
                Text = title,
                FontSize = 20,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 10, 0, 0)
            };
        }

        /// <summary>
        /// Makes a plain SfChip. The icon is enabled only when an image file name is given, so the
        /// birthday chip, created without one, keeps the chip's default icon state.
        /// </summary>
        private SfChip MakeChip(string chipText, string imageName = null)
        {
            var chip = new SfChip()
            {
                Text = chipText,
                TextColor = Color.Black,
                Margin = 5,
                CornerRadius = 20,
                BorderWidth = 1,
                BorderColor = Color.GhostWhite,
                BackgroundColor = Color.GhostWhite,
            };

            if (imageName != null)
            {
                chip.ShowIcon = true;
                chip.ImageAlignment = Alignment.Left;
                chip.ImageSource = ImageSource.FromFile(imageName);
            }

            return chip;
        }

        /// <summary>
        /// The label text is the localized display text, while chipNameEnglish is the value stored
        /// for the user. hasClickedEvent false leaves the chip to its group's own selection
        /// handling.
        /// </summary>
        private FilterChip MakeFilterChip(string chipText, string chipNameEnglish = null, string imageName = null, bool hasClickedEvent = true)
        {
            var filterChip = new FilterChip(chipText, chipNameEnglish, imageName);

            if (hasClickedEvent)
            {
                filterChip.Clicked += OnFilterChip_Clicked;
            }

            return filterChip;
        }

        /// <summary>
        /// Adds content to mainStackContent in this order: gender, birthday row, date picker,
        /// goals, favourites. The Next button comes from XAML; only its text and vertical placement
        /// are set here.
        /// </summary>
        private void BuildAboutMe()
        {
            var genderTitle = MakeLabel(Localize.AppResources.Gender);
            // The gender chips do not get the toggle handler, because the Filter-type group below
            // tracks one SelectedItem, which ValidateData and DoCollectUserData read.
            var genderMale = MakeFilterChip(Localize.AppResources.GenderMale, _genderMale, "icon_male_32.png", false);
            var genderFemale = MakeFilterChip(Localize.AppResources.GenderFemale, _genderFemale, "icon_female_32.png", false);

            var stack = new StackLayout()
            {
                Spacing = 100, // Gender/Male/Female gap
                Margin = new Thickness(10, 0, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
            };

            // A Filter-type group gives the single-choice selection used for gender, with selected
            // chips drawn in the primary colour.
            var genderChipGroup = new SfChipGroup()
            {
                Type = SfChipsType.Filter,
                ChipLayout = stack,
                ChipBackgroundColor = Color.GhostWhite,
                SelectedChipBackgroundColor = Constants.AppColorPrimary,
                SelectedChipTextColor = Color.GhostWhite,
            };
            genderChipGroup.Items.Add(genderMale);
            genderChipGroup.Items.Add(genderFemale);

            _genderChipGroup = genderChipGroup;

            // --

            var birthdayTitle = MakeLabel(Localize.AppResources.Birthday);

            // The chip starts with today's date in the current culture's short format, until
            // ToggleBirthdayPicker or ShowCurrentSettings replaces it.
            var birthday = _birthdayChip = MakeChip(DateTime.Now.ToShortDateString());
            birthday.TextColor = Constants.AppColorPrimary;
            birthday.HorizontalOptions = LayoutOptions.End;
            birthday.Clicked += OnBirthdayChip_Clicked;

            // Hidden at first. The birthday chip's click handler shows or resizes it.
            _datePicker = new CustomDatePicker()
            {
                IsVisible = false,
                ShowHeader = false,
                ShowFooter = false,
                ShowColumnHeader = false,
                SelectedItemTextColor = Constants.AppColorPrimary,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, -10, 9, 0), // the -10 is necessary to pull up the spinner; y-pos hard coded!
            };
            // Starting heights per platform. On Android, ToggleBirthdayPicker uses a height of
            // exactly 50 as its marker for the opened state, so the starting 120 means the first
            // tap takes the "open" branch.
            if (AppDevice.IsiOS) _datePicker.PickerHeight = 30;
            else if (AppDevice.IsAndroid) _datePicker.PickerHeight = 120;

            var birthdayStack = new StackLayout()
            {
                Margin = new Thickness(-1, 0, 38, 0), // birthday/chip is moved to left and lined up with left label text
                Orientation = StackOrientation.Horizontal,
                Children = { birthdayTitle, birthday }
            };

            // --

            var goalTitle = MakeLabel(Localize.AppResources.Goals);

            // An Action-type group with a transparent selection indicator. Multi-selection is
            // tracked on each FilterChip.IsSelected through ToggleChipState rather than by the
            // group.
            var goalsChipGroup = _goalsChipGroup = new SfChipGroup()
            {
                Type = SfChipsType.Action,
                Margin = 5,
                ChipBackgroundColor = Color.GhostWhite,
                SelectedChipBackgroundColor = Constants.AppColorPrimary,
                SelectedChipTextColor = Color.White,
                SelectionIndicatorColor = Color.Transparent,
                ChipLayout = new FlexLayout
                {
                    Direction = FlexDirection.Row,
                    Wrap = FlexWrap.Wrap,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    AlignContent = FlexAlignContent.SpaceAround,
                    JustifyContent = FlexJustify.SpaceAround,
                    AlignItems = FlexAlignItems.Center
                }
            };
            // Each chip shows the localized text, and its English name (the second argument) is
            // what gets saved.
            goalsChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeGoalTone, _goalTone));
            goalsChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeGoalBuildMuscle, _goalBuildMuscle));
            goalsChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeGoalGetFit, _goalGetFit));
            goalsChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeGoalLoseWeight, _goalLoseWeight));
            goalsChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeGoalMobility, _goalMobility));
            goalsChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeGoalWellBeing, _goalWellBeing));
            goalsChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeGoalEducation, _goalEducation));

            var goalsGrid = new Grid();
            goalsGrid.Children.Add(goalsChipGroup);

            // --

            var favTitle = MakeLabel(Localize.AppResources.FavoriteType);

            // Configured the same way as the goals group: multi-select through
            // FilterChip.IsSelected, with the group's own indicator hidden.
            var favoriteChipGroup = _favoriteChipGroup = new SfChipGroup()
            {
                Type = SfChipsType.Action,
                Margin = 5,
                ChipBackgroundColor = Color.GhostWhite,
                SelectedChipBackgroundColor = Constants.AppColorPrimary,
                SelectedChipTextColor = Color.White,
                SelectionIndicatorColor = Color.Transparent,
                ChipLayout = new FlexLayout
                {
                    Direction = FlexDirection.Row,
                    Wrap = FlexWrap.Wrap,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    AlignContent = FlexAlignContent.SpaceAround,
                    JustifyContent = FlexJustify.SpaceAround,
                    AlignItems = FlexAlignItems.Center
                }
            };
            favoriteChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeFavClassStretch, _favoriteStretch));
            favoriteChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeFavClassCardio, _favoriteCardio));
            favoriteChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeFavClassStrength, _favoriteStrength));
            favoriteChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeFavClassHIIT, _favoriteHIIT));
            favoriteChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeFavClassToning, _favoriteToning));
            favoriteChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeFavClassCore, _favoriteCore));
            favoriteChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeFavClassYoga, _favoriteYoga));
            favoriteChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeFavClassTotalBody, _favoriteTotalBody));
            favoriteChipGroup.Items.Add(MakeFilterChip(Localize.AppResources.AboutMeFavClassEducation, _favoriteEducation));

            var favoriteGrid = new Grid();
            favoriteGrid.Children.Add(favoriteChipGroup);

            // --

            buttonNext.Text = Localize.AppResources.Next;
            // In update mode the button says Update instead of Next. DoWhatOnNext uses the same
            // flag to skip navigation.
            if (_isUpdateMe)
            {
                buttonNext.Text = Localize.AppResources.Update;
            }
            buttonNext.VerticalOptions = LayoutOptions.EndAndExpand;

            // The date picker sits right under the birthday row, so showing it pushes the goal and
            // favourite sections down.
            mainStackContent.Children.Add(genderTitle);
            mainStackContent.Children.Add(genderChipGroup);
            mainStackContent.Children.Add(birthdayStack);
            mainStackContent.Children.Add(_datePicker);

            mainStackContent.Children.Add(goalTitle);
            mainStackContent.Children.Add(goalsChipGroup);

            mainStackContent.Children.Add(favTitle);
            mainStackContent.Children.Add(favoriteChipGroup);
        }

        /// <summary>
        /// Reads the stored user record, overwrites the fields from the form's current state, and
        /// passes the record on through SetUserInfoResponse. Nothing happens if the lookup returns
        /// null. Gender, goals and favourites are only overwritten when something is selected, so
        /// an empty selection keeps the stored value.
        /// </summary>
        private async Task DoCollectUserData()
        {
            var userinfo = await HoldMe.At.GetUserByUserIdAsync();
            if (userinfo != null)
            {
                if (_genderChipGroup != null)
                {
                    if (_genderChipGroup.SelectedItem is FilterChip chip) userinfo.Gender = chip.NameEnglish; // 'nameEnglish' is used for server-side lookup
                }

                // The picker's selection is read as an ordered list of month, day and year.
                // Entries that are not strings become null.
                if (_datePicker.SelectedItem is ObservableCollection<object> dateList)
                {
                    userinfo.BirthMonth = dateList[0] as string;
                    userinfo.BirthDate = dateList[1] as string;
                    userinfo.BirthYear = dateList[2] as string;
                }

                if (_goalsChipGroup != null)
                {
                    var items = _goalsChipGroup.Items;
                    if (items != null)
                    {
                        // Builds a comma-separated list of the English names of the selected
                        // chips, in the group's display order, and leaves a trailing comma.
                        string chipsNameEnglish = string.Empty;
                        foreach (FilterChip chip in items)
                        {
                            if (chip.IsSelected)
                            {
                                chipsNameEnglish = chipsNameEnglish + chip.NameEnglish + ","; // 'nameEnglish' is used for server-side lookup
                            }
                        }

                        // Drops the trailing comma. For example, with Tone and Mobility selected,
                        // "Tone,Mobility," has its last comma at index 13, and Substring(0, 13)
                        // gives "Tone,Mobility".
                        if (!string.IsNullOrEmpty(chipsNameEnglish))
                        {
                            int index = chipsNameEnglish.LastIndexOf(",");
                            if (index >= 0)
                            {
                                chipsNameEnglish = chipsNameEnglish.Substring(0, index);
                            }

                            // Only assigned when at least one goal is selected, otherwise the
                            // previous Goals value stays.
                            userinfo.Goals = chipsNameEnglish;
                        }
                    }
                }

                // Same join and trim as for goals, this time stored in FavoriteClasses.
                if (_favoriteChipGroup != null)
                {
                    var items = _favoriteChipGroup.Items;
                    if (items != null)
                    {
                        string chipsNameEnglish = string.Empty;
                        foreach (FilterChip chip in items)
                        {
                            if (chip.IsSelected)
                            {
                                chipsNameEnglish = chipsNameEnglish + chip.NameEnglish + ","; // 'nameEnglish' is used for server-side lookup
                            }
                        }

                        if (!string.IsNullOrEmpty(chipsNameEnglish))
                        {
                            int index = chipsNameEnglish.LastIndexOf(",");
                            if (index >= 0)
                            {
                                chipsNameEnglish = chipsNameEnglish.Substring(0, index);
                            }

                            userinfo.FavoriteClasses = chipsNameEnglish;
                        }
                    }
                }

                // Set pending user info for next phase of sign up
                //
                HoldMe.At.SetUserInfoResponse(userinfo);
            }
        }

        /// <summary>
        /// Calls the update service only when a user record is found. UpdateAboutUserAsync takes no
        /// arguments; DoWhatOnNext calls DoCollectUserData, which passes the edited record to
        /// SetUserInfoResponse, before this method.
        /// </summary>
        private async Task DoUpdateAboutUserData()
        {
            var userinfo = await HoldMe.At.GetUserByUserIdAsync();
            if (userinfo != null)
            {
                try
                {
                    // The service's result replaces the local record, and that result decides
                    // below whether a success toast is shown.
                    userinfo = await RestApi.Instance.UpdateAboutUserAsync();
                }
                catch (ArgumentNullException)
                {
                    // Any exception, including ArgumentNullException, ends with userinfo set to
                    // null. The method then returns normally and shows no toast.
                    userinfo = null;
                }
                catch (Exception)
                {
                    userinfo = null;
                }
                finally
                {
                    // The success toast appears only when the service returned a non-null record.
                    // Otherwise the user is shown nothing.
                    if (userinfo != null)
                    {
                        UserDialogs.Instance.Toast(Localize.AppResources.MessageSucceeded);
                    }
                }
            }
        }

        /// <summary>
        /// Restores the stored profile into the form. Each stored English name is mapped to its
        /// localized label, and chips are found by comparing that label with chip.Text, ignoring
        /// case. Any stored name with no matching chip is skipped.
        /// </summary>
        private async void ShowCurrentSettings()
        {
            var accountInfo = await HoldMe.At.GetUserByUserIdAsync();
            if (accountInfo != null)
            {
                if (_genderChipGroup != null) // 'accountInfo.gender' is in mixed lower/upper-case
                {
                    if (_genderChipGroup.Items is IList list)
                    {
                        foreach (var o in list)
                        {
                            if (o is SfChip chip)
                            {
                                // For example, a stored "Male" maps to the localized GenderMale
                                // text, which is the text of the male chip. Setting the group's
                                // SelectedItem also satisfies the gender check in ValidateData.
                                if (Util.IsSameStringIgnoreCase(chip.Text, MapGenderName(accountInfo.Gender)))
                                {
                                    _genderChipGroup.SelectedItem = chip;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Birth date
                //
                try
                {
                    // The stored month, day and year are written into the view model's start-date
                    // collection. Any exception here, such as a list shorter than three entries,
                    // is swallowed so that the goals and favourites are still restored.
                    if (_datePickerViewModel.StartDate is ObservableCollection<object> dateList)
                    {
                        dateList[0] = accountInfo.BirthMonth;
                        dateList[1] = accountInfo.BirthDate;
                        dateList[2] = accountInfo.BirthYear;

                        // Assigning the same collection as the selection makes DoCollectUserData
                        // read back these values unless the user changes them.
                        _datePicker.SelectedItem = dateList;

                        // Shows the stored date on the chip as month/day/year.
                        _birthdayChip.Text = $"{accountInfo.BirthMonth}/{accountInfo.BirthDate}/{accountInfo.BirthYear}";
                        _birthdayChip.ShowIcon = false; // hides arrow icon
                    }
                }
                catch (Exception) { }

                // Goals
                //
                if (_goalsChipGroup != null)
                {
                    if (_goalsChipGroup.Items is IList list)
                    {
                        // Goals are stored as one comma-separated string, for example "Tone,Get
                        // Fit". ParseChips returns null for an unusable value, which skips the
                        // loop.
                        List<string> chipNamesToLabel = ParseChips(accountInfo.Goals);
                        if (chipNamesToLabel != null)
                        {
                            foreach (var s in chipNamesToLabel)
                            {
                                foreach (var o in list)
                                {
                                    if (o is FilterChip chip)
                                    {
                                        // The inner loop stops at the first matching chip, and
                                        // each stored name selects at most one chip.
                                        if (Util.IsSameStringIgnoreCase(chip.Text, MapGoalName(s)))
                                        {
                                            // SelectChip sets IsSelected and the colours directly,
                                            // matching what a user tap would produce through
                                            // ToggleChipState.
                                            SelectChip(chip);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Favorite classes
                //
                if (_favoriteChipGroup != null)
                {
                    if (_favoriteChipGroup.Items is IList list)
                    {
                        List<string> chipNamesToLabel = ParseChips(accountInfo.FavoriteClasses);
                        if (chipNamesToLabel != null)
                        {
                            foreach (var s in chipNamesToLabel)
                            {
                                foreach (var o in list)
                                {
                                    if (o is FilterChip chip)
                                    {
                                        // Favourite classes are matched the same way as goals,
                                        // using MapFavoriteClassName.
                                        if (Util.IsSameStringIgnoreCase(chip.Text, MapFavoriteClassName(s)))
                                        {
                                            SelectChip(chip);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits a comma-separated stored value into trimmed names. It returns null when the whole
        /// string fails Util.NotEmptyNotNA, and otherwise a list that may be empty. Each piece is
        /// checked with NotEmptyNotNA before it is trimmed, so " Get Fit" becomes "Get Fit".
        /// </summary>
        private List<string> ParseChips(string chipsToParse)
        {
            List<string> items = null;

            if (Util.NotEmptyNotNA(chipsToParse))
            {
                string[] strings = chipsToParse.Split(',');
                if (strings != null && strings.Length > 0)
                {
                    items = new List<string>();
                    for (int n = 0; n < strings.Length; n++)
                    {
                        string item = strings[n];
                        // Pieces that fail the helper check are dropped, so they are never matched
                        // against chips.
                        if (Util.NotEmptyNotNA(item))
                        {
                            items.Add(item.Trim());
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// The form is valid only with a gender selected, at least one goal selected and at least
        /// one favourite class selected. When any of these is missing, a single alert is shown and
        /// the method returns false.
        /// </summary>
        private async Task<bool> ValidateData()
        {
            bool isGenderValid = false;
            bool isGoalValid = false;
            bool isFavoriteValid = false;

            // Gender
            //
            if (_genderChipGroup != null)
            {
                // Gender is checked through the group's SelectedItem, which the filter group sets
                // on tap and ShowCurrentSettings sets on restore.
                if (_genderChipGroup.SelectedItem is SfChip)
                {
                    isGenderValid = true;
                }
            }

            // Goals
            //
            if (_goalsChipGroup != null)
            {
                var items = _goalsChipGroup.Items;
                if (items != null)
                {
                    // Goals and favourites are checked through each chip's IsSelected, which
                    // ToggleChipState and SelectChip keep up to date. The loop stops at the first
                    // selected chip.
                    foreach (FilterChip chip in items)
                    {
                        if (chip.IsSelected)
                        {
                            isGoalValid = true;
                            break;
                        }
                    }
                }
            }

            // Fav classes
            //
            if (_favoriteChipGroup != null)
            {
                var items = _favoriteChipGroup.Items;
                if (items != null)
                {
                    foreach (FilterChip chip in items)
                    {
                        if (chip.IsSelected)
                        {
                            isFavoriteValid = true;
                            break;
                        }
                    }
                }
            }

            bool ok = isGenderValid && isGoalValid && isFavoriteValid;
            if (!ok)
            {
                await DisplayAlert(Localize.AppResources.AboutYou, Localize.AppResources.ErrorAboutYouSelectedItems, "OK");
            }

            return ok;
        }

        // Helper methods
        //
        private void ToggleBirthdayPicker()
        {
            // Show current birthday on birthday/chip right edge
            //
            if (_datePicker.SelectedItem is ObservableCollection<object> dateList)
            {
                // Before the picker is toggled, the chip is updated from the picker's current
                // month/day/year selection, so closing the picker shows the newly chosen date.
                if (_birthdayChip != null) _birthdayChip.Text = $"{dateList[0] as string}/{dateList[1]}/{dateList[2]}";
            }

            if (AppDevice.IsiOS)
            {
                // On iOS, each tap simply flips the picker's visibility.
                if (_datePicker.IsVisible) _datePicker.IsVisible = false; else _datePicker.IsVisible = true;
            }
            else if (AppDevice.IsAndroid)
            {
                // On Android, a height of 50 marks the open state. For example, starting at 120,
                // the first tap sets 50 and shows the picker, the second sets 150 and hides it,
                // and the third sees 150 and sets 50 again.
                if (_datePicker.PickerHeight == 50) // set to compress picker for the current sum up view
                {
                    _datePicker.PickerHeight = 150; // show original height with headers + footers using colors
                    _datePicker.IsVisible = false;
                    _datePicker.IsOpen = !_datePicker.IsOpen; // causes a picker drum-roll effect
                }
                else
                {
                    // Opened state: a compact height of 50 and visible.
                    _datePicker.PickerHeight = 50;
                    _datePicker.IsVisible = true;
                    _datePicker.IsOpen = _datePicker.IsOpen;
                }
            }
        }

        /// <summary>
        /// Flips a goal or favourite chip between selected and unselected, keeping IsSelected and
        /// the colours in step.
        /// </summary>
        private void ToggleChipState(FilterChip chip)
        {
            if (chip != null)
            {
                if (!chip.IsSelected) SelectChip(chip);
                else DeselectChip(chip);
            }
        }

        /// <summary>
        /// The colours match the group's SelectedChipBackgroundColor and SelectedChipTextColor, so
        /// chips selected by code look the same as chips the group highlights.
        /// </summary>
        private void SelectChip(FilterChip chip)
        {
            if (chip != null)
            {
                chip.IsSelected = true;
                chip.TextColor = Color.White;
                chip.BackgroundColor = Constants.AppColorPrimary;
            }
        }

        /// <summary>
        /// Puts back the unselected look, a GhostWhite background and black text, as created in
        /// MakeChip.
        /// </summary>
        private void DeselectChip(FilterChip chip)
        {
            if (chip != null)
            {
                chip.IsSelected = false;
                chip.BackgroundColor = Color.GhostWhite;
                chip.TextColor = Color.Black;
            }
        }

        /// <summary>
        /// Steps run in order: validate, collect form data into the record, call the update service
        /// behind a loading dialog, record analytics, then navigate only during sign-up. If
        /// validation fails, nothing after the alert runs.
        /// </summary>
        private async Task DoWhatOnNext()
        {
            if (await ValidateData())
            {
                // This must run before the update, because the update call relies on the record
                // passed through SetUserInfoResponse.
                await DoCollectUserData();

                // Disposing the loading dialog at the end of the using block also closes it, in
                // addition to the explicit HideLoading call.
                using (UserDialogs.Instance.Loading("..."))
                {
                    await DoUpdateAboutUserData();
                    UserDialogs.Instance.HideLoading();
                }

                // Skip account detail screen, if coming from update screen
                //
                if (_isUpdateMe)
                {
                    // In update mode the user stays on this page after the update.
                    await AnalyticsAppTrackingAsync("OnAboutYou_Update", "Account", "AboutYou", "AboutYou", "UpdateAboutYou", "AboutYou", "AboutYou", "UpdateAboutYou");
                    // No page movement necssary when updating about info; this is not part of signup order
                }

                // OK for sign up sequence
                //
                if (!_isUpdateMe)
                {
                    // During sign-up the flow always continues to RegisterProductPage, even when
                    // the update returned no record.
                    await AnalyticsAppTrackingAsync("OnAboutYou_SignUp", "Account", "AboutYou", "SignUpAboutYou", "SignUpAboutYou", "AboutYou", "SignUpAboutYou", "SignUpAboutYou");
                    await Navigation.PushAsync(new RegisterProductPage(true));
                }
            }
        }

        /// <summary>
        /// Turns a stored English gender name into its localized label. Unknown names, and names
        /// that fail Util.NotEmptyNotNA, are returned unchanged, so they can still match a chip
        /// whose text happens to be the same.
        /// </summary>
        private string MapGenderName(string name)
        {
            string label = name;
            if (Util.NotEmptyNotNA(name))
            {
                // The switch is case-sensitive, but the caller compares the result with chip text
                // ignoring case.
                switch (name)
                {
                    case _genderMale: label = Localize.AppResources.GenderMale; break;
                    case _genderFemale: label = Localize.AppResources.GenderFemale; break;
                }
            }
            return label;
        }

        /// <summary>
        /// Turns a stored English goal name into its localized chip label. Any other value is
        /// returned unchanged.
        /// </summary>
        private string MapGoalName(string name)
        {
            string label = name;
            if (Util.NotEmptyNotNA(name))
            {
                switch (name)
                {
                    case _goalTone: label = Localize.AppResources.AboutMeGoalTone; break;
                    case _goalBuildMuscle: label = Localize.AppResources.AboutMeGoalBuildMuscle; break;
                    case _goalGetFit: label = Localize.AppResources.AboutMeGoalGetFit; break;
                    case _goalLoseWeight: label = Localize.AppResources.AboutMeGoalLoseWeight; break;
                    case _goalMobility: label = Localize.AppResources.AboutMeGoalMobility; break;
                    case _goalWellBeing: label = Localize.AppResources.AboutMeGoalWellBeing; break;
                    case _goalEducation: label = Localize.AppResources.AboutMeGoalEducation; break;
                }
            }
            return label;
        }

        /// <summary>
        /// Turns a stored English favourite-class name into its localized chip label. Any other
        /// value is returned unchanged.
        /// </summary>
        private string MapFavoriteClassName(string name)
        {
            string label = name;
            if (Util.NotEmptyNotNA(name))
            {
                switch (name)
                {
                    case _favoriteStretch: label = Localize.AppResources.AboutMeFavClassStretch; break;
                    case _favoriteCardio: label = Localize.AppResources.AboutMeFavClassCardio; break;
                    case _favoriteStrength: label = Localize.AppResources.AboutMeFavClassStrength; break;
                    case _favoriteHIIT: label = Localize.AppResources.AboutMeFavClassHIIT; break;
                    case _favoriteToning: label = Localize.AppResources.AboutMeFavClassToning; break;
                    case _favoriteCore: label = Localize.AppResources.AboutMeFavClassCore; break;
                    case _favoriteYoga: label = Localize.AppResources.AboutMeFavClassYoga; break;
                    case _favoriteTotalBody: label = Localize.AppResources.AboutMeFavClassTotalBody; break;
                    case _favoriteEducation: label = Localize.AppResources.AboutMeFavClassEducation; break;
                }
            }
            return label;
        }
    }
}
