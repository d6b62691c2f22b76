using System.Threading.Tasks;
using CylaRen.Helpers;
using CylaRen.Models;
using CylaRen.Services;
using CylaRen.Views;
using CylaRen.Views.Account;
using Xunit;
using R = CylaRen.Localize.AppResources;

namespace CylaRen.Tests
{
    // The account jobs as a user runs them: sign-up, sign-in, password
    // reset and change, e-mail validation, terms, about you, products, account edit, sign-out,
    // language, virtual coaching, the guide PDF, web pages and the tabs.
    public class AccountJobTests : AppTestBase
    {
        public AccountJobTests(TestServer server) : base(server)
        {
        }

        // A touch the host could not make (nothing to tap, no such field) fails the test too.
        [Fact]
        public void SignUpWalksAboutYouProductValidationAndTermsIntoHome()
        {
            // The account exists on the backend before the app starts, so the second Next below
            // meets the server's duplicate-address message rather than a local check.
            string taken = NewAccount("Secret123");
            StartSignedOut();
            Do("tap Next");
            Assert.Equal(R.ErrorSignupRequiredFields, App.OpenDialog?.Message);
            Do("answer Got It");
            FillSignUp(taken);
            Do("tap Next");
            Assert.Equal("An account with this e-mail address already exists.", App.OpenDialog?.Message);
            Do("answer Got It");

            string email = SignUpToValidation();
            // Skip on the validation step asks for confirmation, and answering Skip goes on to the
            // terms.
            Do("tap Skip");
            Do("answer Skip");
            Do("tap Accept");
            Assert.Equal("Home", App.CurrentPage.Title);

            Start(); // the session is kept; the profile is read back from the server
            Do("tab Settings");
            Assert.Contains(email, App.Screen());
            string about = Do("tap About You");
            // In the screen text a chip is shown in square brackets, and a chosen chip also has
            // asterisks inside them.
            Assert.Contains("[*Male*]", about);
            Assert.Contains("[*Yoga*]", about);
            Do("back");
            Assert.Contains("[REV]", Do("tap My Registered"));
        }

        [Fact]
        public void AfterGoingBackInTheSignUpHomeIsTheOnlyPage()
        {
            StartSignedOut();
            SignUpToValidation();
            Do("back");
            Do("tap REV");
            Do("answer OK");
            Do("tap Accept");
            // Going back from validation and registering again must not leave the earlier sign-up
            // pages under Home once the terms are accepted.
            Assert.IsType<MainPage>(Assert.Single(App.App.MainPage.Navigation.NavigationStack));
        }

        [Fact]
        public void SignInNeedsAnEmailAndShowsTheServersMessageForAWrongPassword()
        {
            string email = NewAccount("Secret123");
            StartSignedOut();
            // The first Sign In leaves the sign-up page, and the second submits the form.
            Do("tap Sign In");
            Do("type Password Secret123");
            Do("tap Sign In");
            Assert.Equal(R.ErrorRequireEmail, App.OpenDialog?.Message);
            Do("answer Got It");

            Do("type E-mail " + email);
            Do("type Password Wrong1234");
            Do("tap Sign In");
            Assert.Equal("The e-mail address or the password is not correct.", App.OpenDialog?.Message);
            Do("answer Got It");

            Do("type Password Secret123");
            Do("tap Sign In");
            Assert.Equal("Home", App.CurrentPage.Title);
        }

        [Fact]
        public void AForgottenPasswordIsResetWithTheMailedTemporaryOne()
        {
            string email = NewAccount("Secret123");
            StartSignedOut();
            Do("tap Sign In");
            Do("tap Forgot Password");
            Do("type E-mail \"" + email + " \""); // a trailing space, as keyboards add
            Do("tap Submit");
            // The message names the address without the trailing space, so the app trims it before
            // sending it.
            Assert.Equal(string.Format(R.ForgotPWMsg, email), App.OpenDialog?.Message);
            Do("answer OK");

            // Only the temporary field is typed again below, and the new password fields keep
            // their values.
            Do("type Temporary Wrong1234");
            Do("type \"New Password\" Better789");
            Do("type \"Confirm Password\" Better789");
            Do("tap Submit");
            Assert.Equal(R.ErrorTempPW, App.OpenDialog?.Message);
            Do("answer Got It");

            Do("type Temporary " + Server.Backend.LastCodeSentTo(email));
            Do("tap Submit");
            Assert.Equal(R.ResetPasswordOK, App.OpenDialog?.Message);
            Do("answer Got It");
            // A successful reset leads to sign-in, not Home, so the new password is entered there.
            Assert.IsType<LoginPage>(App.CurrentPage);
            Do("type Password Better789");
            Do("tap Sign In");
            Assert.Equal("Home", App.CurrentPage.Title);
        }

        [Fact]
        public void TheEmailIsValidatedWithTheMailedSixCharacterCode()
        {
            StartSignedOut();
            string email = SignUpToValidation();
            // A code that is too short gets a different message from a six-character code that is
            // wrong.
            Do("type \"Validation Code\" 123");
            Do("tap Submit");
            Assert.Equal(R.ValidationCodeFailed, App.OpenDialog?.Message);
            Do("answer OK");

            string code = Server.Backend.LastCodeSentTo(email);
            // This is six characters and never the mailed code: 000000 unless that was mailed,
            // then 111111.
            Do("type \"Validation Code\" " + (code == "000000" ? "111111" : "000000"));
            Do("tap Submit");
            Assert.Equal(R.ValidateEmail, App.OpenDialog?.Title);
            Assert.Equal(R.MessageValidateEmailFailed, App.OpenDialog?.Message);
            Do("answer OK");

            Do("type \"Validation Code\" " + code);
            Assert.Contains("[I Have Read and Accept]", Do("tap Submit"));
            Assert.IsType<LegalPage>(App.CurrentPage);
        }

        [Fact]
        public void TheTermsOfServiceOpenAsThePdfInEnglish()
        {
            StartSignedIn();
            Do("tab Settings");
            // Opened from Settings, the terms page has no Accept button, unlike the sign-up step.
            Assert.DoesNotContain("Accept", Do("tap Terms of Service"));

            Assert.Contains("pdf: ", Do("tap View"));
            Assert.IsType<ViewPdfPage>(App.CurrentPage);
            Assert.Equal(R.TermsOfService, App.CurrentPage.Title);
        }

        [Fact]
        public void AboutYouNeedsChoicesAndItsUpdateIsKeptByTheServer()
        {
            StartSignedIn();
            Do("tab Settings");
            Do("tap About You");
            Do("tap Update");
            Assert.Equal(R.ErrorAboutYouSelectedItems, App.OpenDialog?.Message);
            Do("answer OK");

            Do("tap Female");
            Do("tap Jan/01/1931"); // the birthday chip (the model's default) opens the pickers
            Do("pick Month Mar");
            Do("pick Day 05");
            Do("pick Year 1990");
            // The chip is still found by its old label after the picks.
            Do("tap Jan/01/1931");
            Do("tap Get Fit");
            Do("tap Cardio");
            Assert.Contains("toast: " + R.MessageSucceeded, Do("tap Update"));

            // The restart makes the app read the profile from the server, so these chips show what
            // the server kept.
            Start();
            Do("tab Settings");
            string screen = Do("tap About You");
            foreach (string chip in new[] { "[*Female*]", "[Mar/05/1990]", "[*Get Fit*]", "[*Cardio*]", "[Tone]" })
            {
                Assert.Contains(chip, screen);
            }
        }

        [Fact]
        public void AProductIsRegisteredAndRemovedAndTheChipsFollow()
        {
            StartSignedIn();
            Do("tab Settings");
            Do("tap My Registered Products");
            Do("tap Register");
            Assert.Equal(R.AskSelectProduct, App.OpenDialog?.Message);
            Do("answer Got It");

            Do("pick \"Select Product\" my5");
            Do("type \"Serial Number\" SN-555");
            Do("tap Register");
            // The new chip appears only after the confirmation is answered.
            Assert.Contains("[my5]", Do("answer OK"));

            // Tapping a registered chip asks whether to remove it, and OK removes it.
            Do("tap my5");
            Assert.DoesNotContain("[my5]", Do("answer OK"));
        }

        [Fact]
        public void TheAccountsNameEmailAndUserTypeAreEdited()
        {
            StartSignedIn();
            Do("tab Settings");
            Do("tap Edit Account");
            Do("type E-mail \" \"");
            // Update asks for confirmation first, and the missing-address error comes after the
            // answer.
            Do("tap Update");
            Do("answer OK");
            Assert.Equal(R.ErrorRequireEmail, App.OpenDialog?.Message);
            Do("answer Got It");

            string email = NewEmail();
            Do("type Name Ada King");
            // The trailing space again: the settings screen and the backend lookup below both use
            // the trimmed address.
            Do("type E-mail \"" + email + " \"");
            Do("pick \"Select User Type\" Trainer");
            Do("tap Update");
            Do("answer OK");
            Assert.Equal(R.MessageSucceeded, App.OpenDialog?.Message);
            Do("answer OK");

            string settings = Do("back");
            Assert.Contains("Ada King", settings);
            Assert.Contains(email, settings);
            // This reads the backend, not the screen, so it shows the edit reached the server.
            var user = Profile(email);
            Assert.Equal("Ada King", user.NameFull);
            Assert.Equal("Trainer", user.UserType);
        }

        [Fact]
        public void APasswordChangeNeedsTheRightCurrentPassword()
        {
            StartSignedIn("Secret123");
            Do("tab Settings");
            Do("tap Edit Account");
            ChangePassword("Wrong1234", "Better789");
            Assert.Equal(R.ErrorResetPasswordFailed, App.OpenDialog?.Message);
            Do("answer OK");

            ChangePassword("Secret123", "Better789");
            Assert.Equal(R.ResetPasswordOK, App.OpenDialog?.Message);
            Do("answer OK");
            // A changed password ends the session and leads to sign-in.
            Assert.IsType<LoginPage>(App.CurrentPage);
            Do("type Password Better789");
            Do("tap Sign In");
            Assert.Equal("Home", App.CurrentPage.Title);
        }

        [Fact]
        public void SignOutOpensSignUpNowAndAtTheNextStart()
        {
            StartSignedIn();
            Do("tab Settings");
            Do("tap Sign Out");
            Assert.IsType<SignUpPage>(App.CurrentPage);

            // The sign-out is kept across a restart, so the app does not sign back in by itself.
            Start();
            Assert.IsType<SignUpPage>(App.CurrentPage);
        }

        [Fact]
        public void ChineseChosenShowsChineseContentAndTermsAfterTheRestart()
        {
            StartSignedIn();
            Do("tab Settings");
            Do("tap Select Language");
            Do("pick \"Select Language\" Chinese");
            Do("tap OK");
            Assert.Equal("请重新启动应用程序，启用选定的语言", App.OpenDialog?.Message);
            Do("answer OK");

            Start();
            // This is the Chinese title of class HU01. Finding it after the restart shows the
            // Chinese catalogue is read. On failure the current screen is given as the message.
            Assert.True(App.WaitFor("全身唤醒"), App.Screen());
            Do("tab 设置");
            Do("tap 服务条款");
            // In Chinese the terms open as a web page instead of the PDF.
            Assert.Contains("web: https://www.partner.example/xieyi.html", Do("tap 查看"));
        }

        [Fact]
        public void AVirtualCoachingRequestReachesTheBackend()
        {
            string email = StartSignedIn();
            Do("tab Trainers");
            Do("tap Anna Reyes");
            Do("tap Virtual Coaching");
            // With the network off, Submit is refused, and the form stays open so it can be sent
            // again.
            Do("network off");
            Do("tap Submit");
            Assert.Equal(R.ErrorInternetRequired, App.OpenDialog?.Message);
            Do("answer Got It");
            Do("network on");

            Assert.DoesNotContain("busy", Do("tap Submit")); // the loading mask is gone under the alert
            Assert.Equal(R.ConfirmEmailDone, App.OpenDialog?.Message);
            Do("answer Got It");
            Assert.IsType<TrainersPage>(App.CurrentPage);
            // The request is stored under the signed-in address as UserID.
            Assert.Contains(Server.Backend.VirtualCoachRequests,
                r => (string)r["UserID"] == email && (string)r["TrainerName"] == "Anna Reyes" && (bool)r["IsInterested"]);
        }

        [Fact]
        public void AClassWithMaterialOpensThe21DayGuide()
        {
            StartSignedIn();
            Do("tap Full Body Wake-Up");

            Assert.Contains("pdf: ", Do("tap pdf_white"));
            Assert.Equal("21 Day Guide", App.CurrentPage.Title);
            Do("back");
            Assert.IsType<DetailsPage>(App.CurrentPage);
        }

        [Fact]
        public void AWebPageOpensFromTheTrainersAndHomeAndItsBarMovesBackAndForward()
        {
            StartSignedIn();
            Do("tab Trainers");
            Do("network off");
            Do("tap Live Workshops");
            Assert.Equal("No Internet", App.OpenDialog?.Title);
            Do("answer Got It");
            Do("network on");

            string page = Do("tap Live Workshops");
            Assert.Contains("web: https://www.vendor.example/", page);
            // Forward and refresh leave the page as it was when there is no history.
            Assert.Equal(page, Do("tap arrow_forward"));
            Assert.Equal(page, Do("tap refresh"));
            Do("tap arrow_back"); // nothing to go back to in the page: it closes
            Assert.IsType<TrainersPage>(App.CurrentPage);

            Do("tab Home");
            Assert.Contains("web: https://www.facebook.com/", Do("tap [img]")); // the first social logo
            Do("tap arrow_back");
            Assert.Equal("Home", App.CurrentPage.Title);
        }

        [Fact]
        public void TheFiveTabsEachShowTheirPage()
        {
            StartSignedIn();
            foreach (var tab in new[] { ("Me", typeof(SnapshotPage)), ("Trainers", typeof(TrainersPage)), ("REV", typeof(BikeHomePage)), ("Settings", typeof(SettingsPage)), ("Home", typeof(HomePage)) })
            {
                Assert.StartsWith("== " + tab.Item1 + " ==", Do("tab " + tab.Item1));
                Assert.IsType(tab.Item2, App.CurrentPage);
            }
        }

        // Fills the sign-up form, chooses about-you items and registers a product, which lands
        // on the e-mail validation step. Returns the e-mail.
        private string SignUpToValidation()
        {
            string email = NewEmail();
            FillSignUp(email);
            Do("tap Next");
            Do("tap Male");
            Do("tap Tone");
            Do("tap Yoga");
            Do("tap Next");
            Do("pick \"Select Product\" REV");
            Do("tap Register");
            // This confirms the product registration before moving on.
            Do("answer OK");
            Do("tap Next");
            Assert.IsType<ValidateEmailPage>(App.CurrentPage);
            return email;
        }

        private void FillSignUp(string email)
        {
            Do("type Name Ada Lovelace");
            Do("type E-mail " + email);
            Do("type Password Secret123");
            Do("type \"Confirm Password\" Secret123");
            Do("pick \"Select User Type\" Coach");
        }

        private void ChangePassword(string current, string next)
        {
            Do("type Password " + current);
            Do("type \"New Password\" " + next);
            Do("type \"Confirm Password\" " + next);
            // This is the second Update button. The first one, used in the account test, saves the
            // name and e-mail.
            Do("tap Update #2");
            Do("answer OK");
        }

        // An account on the backend only; the app is not started.
        private static string NewAccount(string password)
        {
            string email = NewEmail();
            // The password is sent DES-encrypted by FileCryptor. Task.Run keeps the call off any
            // current synchronization context, so blocking on it cannot wait on itself.
            var user = new UserInfo { UserID = email, Email = email, NameFull = "Ada Lovelace", UserType = "Home User", Password = FileCryptor.GetInstance.EncryptDES(password) };
            Assert.NotNull(Task.Run(() => RestApi.Instance.RegisterUserAsync(user, true)).GetAwaiter().GetResult());
            return email;
        }

        // The profile the backend keeps.
        private static UserInfoResponse Profile(string email)
        {
            return Task.Run(() => RestApi.Instance.GetUserByUserIdAsync(email)).GetAwaiter().GetResult();
        }
    }
}
