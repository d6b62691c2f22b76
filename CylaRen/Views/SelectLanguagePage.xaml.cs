/*
 * Lets the user choose the app's display language from a picker holding two entries. On
 * construction the picker is filled and preselected from the current culture. When OK is pressed,
 * the picked entry is turned into a language code. A restart notice is then shown in that
 * language, the code is stored in LocalPref, and the page returns to the navigation root.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CylaRen.Helpers;
using Xamarin.Forms;

namespace CylaRen.Views
{
    public partial class SelectLanguagePage : ContentPageBase, CylaRen.Helpers.INavigationActionBarConfig
    {
        public SelectLanguagePage(int backButtonStyle = 11)
        {
            InitializeComponent();

            // The default of 11 is passed straight through to BackButtonStyle.
            BackButtonStyle = backButtonStyle;

            // Filling and preselecting happen in the constructor, so the picker already has a
            // selection when the page first appears.
            FillLanguageComboBox();
        }

        protected override void OnAppearing()
        {
            SetNavigationBarColorBlack();
        }

        async void OnHomeToobarItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MainPage());
        }


        async void OnOKButton_Clicked(object sender, EventArgs e)
        {
            await DoSelectLanguage();
        }

        #region Private methods

        void FillLanguageComboBox()
        {
            // These strings must match what GetLanguageName returns, or SetCurrentLanguage selects
            // nothing.
            this.languagePicker.ComboBoxSource = new List<string> { "English (United States)", "Chinese PRC - 中文(中华人民共和国)" };

            SetCurrentLanguage();
        }

        string GetSelectedLanguageCode()
        {
            return GetSelectedLanguageCode(this.languagePicker.SelectedItem as string);
        }

        void SetCurrentLanguage()
        {
            var currentCulture = Plugin.Multilingual.CrossMultilingual.Current.CurrentCultureInfo;

            // With no current culture, the picker stays unselected.
            if (currentCulture != null)
            {
                var name = GetLanguageName(currentCulture.Name);

                this.languagePicker.SelectedItem = name;
            }
        }

        async Task DoSelectLanguage()
        {
            var code = GetSelectedLanguageCode();
            // The message is English unless the code equals "zh-CN" (ignoring case), so the notice
            // appears in the chosen language.
            string msg = this.labelLanguageMessage.Text = "Please restart app to enable selected language";

            if (Util.IsSameStringIgnoreCase(code, "zh-CN"))
            {
                msg = this.labelLanguageMessage.Text = "请重新启动应用程序，启用选定的语言";
            }

            // If there is no current culture, the label still changes, but nothing is saved and no
            // navigation happens.
            if (Plugin.Multilingual.CrossMultilingual.Current.CurrentCultureInfo != null)
            {
                this.labelLanguageMessage.TextColor = Color.Red;
                this.labelLanguageMessage.FontSize = 16;
                this.labelLanguageMessage.FontAttributes = FontAttributes.Bold;

                await DisplayAlert("Language", msg, "OK");

                // The code is stored only after the alert is dismissed.
                LocalPref.LanguageCode = code;

                await this.Navigation.PopToRootAsync();
            }
        }

        #endregion
    }
}
