/*
 * Shows the app's legal terms and, when asked, an Accept button that takes the user on to the home
 * screen. The constructor builds the layout, sets platform margins and adds the buttons. Accepting
 * pushes MainPage, removes every page beneath it so MainPage becomes the only page on the stack,
 * and clears the page references kept on HoldMe. The list, plain-text and root-replacement helpers
 * are further ways to show or navigate that ShowLegalDoc does not call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using CylaRen.Helpers;
using CylaRen.Localize;
using CylaRen.Services;
using CylaRen.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaRen.Views.Account
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LegalPage : ContentPageBase
	{
		public LegalPage(bool hasAcceptButton = true, int backButtonStyle = 10)
		{
			// Must run first, because Init and ShowLegalDoc use mainFrame and mainStackContent,
			// which the XAML creates.
			InitializeComponent();

			this.BackButtonStyle = backButtonStyle;

			// Registers this page on HoldMe; ToNextPage clears the reference after acceptance.
			HoldMe.At.LegalPage = this;

			Init();

			ShowLegalDoc(hasAcceptButton);
		}


		private void Init()
		{
			if (AppDevice.IsiOS)
			{
				this.mainFrame.Margin = 0;
			}
			else if (AppDevice.IsAndroid)
			{
				// On Android the frame gets a 50-unit top margin; on iOS it has no margin, and
				// other platforms keep the XAML value.
				this.mainFrame.Margin = new Thickness(0, 50, 0, 0);
			}
		}


		private void SetTitleViewExample()
		{
			var img = new CylaRen.Controls.ImageEx { Source = ImageSource.FromFile("outline_arrow_back_ios_white_18pt"), HorizontalOptions = LayoutOptions.Start };
			var lbl = new Label { Text = "Test TitleView", TextColor = Color.White };
			var sl = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { img, lbl } };
			NavigationPage.SetTitleView(this, sl);
		}


		protected override void OnAppearing()
		{
			// Sets the bar color before the base handler runs.
			SetNavigationBarColorWhite();

			base.OnAppearing();
		}




		async void OnViewTermsOfServiceButtonClicked(object sender, EventArgs e)
		{
			// Outside the zh-CN language the terms open as a bundled PDF; in zh-CN they open as a
			// web page in WebViewPage instead.
			if (!AppDevice.IsAppLanguage_zhCN)
			{
				await Navigation.PushAsync(new ViewPdfPage(
					"Legal_TOS",
					backButtonStyle: 10));
			}
			else if (AppDevice.IsAppLanguage_zhCN)
			{
				var urlAddress = "https://www.partner.example/xieyi.html";

				await Navigation.PushAsync(new WebViewPage(
					AppResources.TermsOfService,
					urlAddress,
					backButtonStyle: 10,
					hasNavigation: true));
			}
		}


		async void OnHaveReadAndAcceptButtonClicked(object sender, EventArgs e)
		{
			// 進到下一個頁面
			await this.ToNextPage();
		}


		void OnListViewItemTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}


		/// <summary>
		/// Fires again with a null item when OnListViewItemTapped clears the selection; null fails
		/// the string check, so only a real row shows the alert.
		/// </summary>
		private async void OnListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (((ListView)sender).SelectedItem is string)
			{
				await DisplayAlert("Legl Stuff", "Link to legal stuff", "OK");
			}
		}


		#region 呼叫其它的Page

		/// <summary>
		/// Trace: with a stack of [SignUp, AboutMe, Legal], pushing gives [SignUp, AboutMe, Legal,
		/// Main]; Take(3) then removes the first three, leaving MainPage as root.
		/// </summary>
		async Task ToNextPage()
		{
			// 繼續動作 -> 進首頁

			await Navigation.PushAsync(new MainPage());

			// 從Navigation Stack移除本頁面 and every page under the home screen, whichever way the
			// user went back and forth through them.
			foreach (Page page in Navigation.NavigationStack.Take(Navigation.NavigationStack.Count - 1).ToList())
			{
				// The ToList copy is needed because RemovePage changes NavigationStack while the
				// loop runs.
				Navigation.RemovePage(page);
			}

			// 用完就丟掉!
			HoldMe.At.ValidateEmailPage = null;
			HoldMe.At.RegisterProductPage = null;
			HoldMe.At.AboutMePage = null;
			HoldMe.At.SignUpPage = null;
			HoldMe.At.LegalPage = null;
		}

		#endregion


		#region 不顯示特定條約，顯示全部條約清單

		void InitListView(bool hasAcceptButton = true)
		{
			var listView = new ListView();
			// Every row is a string, which OnListViewItemSelected relies on.
			listView.ItemsSource = new string[] { AppResources.Legal, AppResources.ToC, AppResources.ServiceAgreement, AppResources.PrivacyPolicy };
			listView.HeightRequest = 300;
			listView.SeparatorVisibility = SeparatorVisibility.None;
			listView.ItemTapped += OnListViewItemTapped;
			listView.ItemSelected += OnListViewItemSelected;
			mainStackContent.Children.Add(listView);

			if (hasAcceptButton)
			{
				var button = new Controls.ActionButton(AppResources.Accept);
				button.Clicked += OnHaveReadAndAcceptButtonClicked;
				mainStackContent.Children.Add(button);
			}
		}

		#endregion


		private async Task DoSendAboutUserData()
		{
			// Only updates when a stored user is found; exceptions from the update call are caught
			// and dropped, so callers never see a failure from it.
			var loggedInUser = await HoldMe.At.GetUserByUserIdAsync();
			if (loggedInUser != null)
			{
				try
				{
					await RestApi.Instance.UpdateAboutUserAsync();
				}
				catch (ArgumentNullException)
				{

				}
				catch (Exception)
				{

				}
			}
		}


		void ShowLegalText(bool hasAcceptButton = true)
		{
			var legalText = string.Empty;

			var appInfo = HoldMe.At.PPAppInfo;
			if (appInfo != null)
			{
				// If PPAppInfo is null, the label is shown with empty text.
				legalText = Util.NAToEmpty(appInfo.Legal);
			}

			var label = new Label { Margin = 10, Text = legalText, TextColor = Color.Black, LineBreakMode = LineBreakMode.WordWrap };
			mainStackContent.Children.Add(label);

			if (hasAcceptButton)
			{
				var button = new Controls.ActionButton(AppResources.Accept);
				button.Clicked += OnHaveReadAndAcceptButtonClicked;
				mainStackContent.Children.Add(button);
			}
		}


		void ShowLegalDoc(bool hasAcceptButton = true)
		{
			// The terms button is always added; the accept button is added below it only when
			// hasAcceptButton is true.
			var button = new Controls.ActionButton(AppResources.TermsOfServiceView);
			button.Clicked += OnViewTermsOfServiceButtonClicked;
			mainStackContent.Children.Add(button);

			if (hasAcceptButton)
			{
				var acceptButton = new Controls.ActionButton(AppResources.Accept)
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Margin = new Thickness(0, 100, 0, 0)
				};
				acceptButton.Clicked += OnHaveReadAndAcceptButtonClicked;
				mainStackContent.Children.Add(acceptButton);
			}
		}




		#region "there be some hackery around here..."

		async Task ReplaceRoot(Page page)
		{
			// Trace: with [Home, A, B], inserting P gives [P, Home, A, B]; PopToRootAsync then
			// pops B, A and Home, so P is the only page left.
			var existingHomePage = currentNavPage.Navigation.NavigationStack[0];
			currentNavPage.Navigation.InsertPageBefore(page, existingHomePage);
			await PopToRootAsync();
		}


		NavigationPage currentNavPage
		{
			get
			{
				// The as cast gives null when the app's main page is not a NavigationPage, so
				// every member that uses this property needs a NavigationPage root.
				return Application.Current.MainPage as NavigationPage;
			}
		}


		public async Task PopToRootAsync()
		{
			// Modal pages sit above the navigation stack, so they are dismissed first, one at a
			// time.
			while (currentNavPage.Navigation.ModalStack.Count > 0)
			{
				await currentNavPage.Navigation.PopModalAsync();
			}

			// Pops one page per pass until the current page is the first entry on the stack.
			while (currentNavPage.CurrentPage != currentNavPage.Navigation.NavigationStack[0])
			{
				await currentNavPage.PopAsync();
			}
		}

		#endregion

	}
}
