/*
 * Starts the app against the test server, once signed out and once signed in, and checks which
 * page comes up and what it shows.
 */
using CylaRen.Views.Account;
using Xamarin.Forms;
using Xunit;

namespace CylaRen.Tests
{
    // The start: no session opens sign-up; a stored session opens Home, filled by the start's sync.
    public class StartTests : AppTestBase
    {
        public StartTests(TestServer server) : base(server)
        {
        }

        [Fact]
        public void WithNoSessionTheAppOpensSignUp()
        {
            StartSignedOut();

            Assert.IsType<SignUpPage>(App.CurrentPage);
            Assert.Contains("[Next]", App.Screen());
        }

        [Fact]
        public void WithASessionTheAppOpensHomeFilledFromTheCatalogue()
        {
            Server.Catalog.Version = System.Guid.NewGuid().ToString("N");
            StartSignedIn();

            // The tabbed MainPage is expected second among the visible pages, with Home as the
            // open tab.
            var tabs = Assert.IsType<MainPage>(App.VisiblePages()[1]);
            Assert.Equal("Home", tabs.CurrentPage.Title);
            // The start's sync fills Home after the page appears, so the test waits for the text;
            // on failure, the screen is the message.
            Assert.True(App.WaitFor("Vibration Science"), App.Screen());
            string screen = App.Screen();
            foreach (string section in new[] { "Recommended for You", "Targeted Vibration Products", "For Coaches and Trainers" })
            {
                Assert.Contains(section, screen);
            }
            // Any error recorded during the start or sync fails the test.
            Assert.Empty(App.Errors);
        }
    }
}
