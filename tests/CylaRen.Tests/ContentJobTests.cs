/*
 * Walks the content pages as a signed-in user would, each test on a fresh account from
 * StartSignedIn and the shared server's catalogue. Home signs in and waits for the last Home
 * section before any touch. Do fails the test when its line finds nothing to touch or when the app
 * threw. WithAssets adds rows under a new catalogue version and removes them afterwards: called
 * before Home, the rows arrive with the sign-in sync; called after it, they arrive only through
 * SyncInTheApp. Play and LeavePlayerAt move the player's clock 1000 seconds on and step back to
 * Home, which puts the class into the week's figures.
 */
using System;
using System.Text.Json.Nodes;
using CylaRen.Helpers;
using CylaRen.Views;
using Xunit;

namespace CylaRen.Tests
{
    // The content jobs as a user runs them: Home, details, player,
    // favourites, playlists, trainers, REV, the Me tab, push notifications and the catalogue sync.
    public class ContentJobTests : AppTestBase
    {
        public ContentJobTests(TestServer server) : base(server)
        {
        }

        [Fact]
        public void TheClassesSectionOfMoreThanTenEndsInAMoreCardHoldingThemAll()
        {
            // Yoga on the Plate is among the Home cards but Evening Wind Down is not; the MORE...
            // card opens a PlaylistPage that lists it.
            string home = Home();
            Assert.Contains("[tap] Yoga on the Plate", home);
            Assert.DoesNotContain("Evening Wind Down", home);

            Do("tap MORE...");

            Assert.IsType<PlaylistPage>(App.CurrentPage);
            Assert.Contains("[tap] Evening Wind Down", App.Screen());
        }

        [Fact]
        public void TheFeaturedProgramAPlaylistCardAndAClassCardOpenTheirPages()
        {
            Home();
            // Each card opens its own page, and back returns to Home before the next tap, so every
            // tap finds its card on Home.
            Assert.Contains("Guide Day 3: Core", Do("tap 21-Day Guide"));
            Assert.Equal("21-Day Guide", App.CurrentPage.Title);
            Do("back");

            Assert.Contains("Core on Fire", Do("tap Core Basics"));
            Assert.Equal("Core Basics", App.CurrentPage.Title);
            Do("back");

            Do("tap Lower Body Tone");
            Assert.IsType<DetailsPage>(App.CurrentPage);
        }

        [Fact]
        public void AHomeSectionFiltersByTagAndByTrainer()
        {
            Home();
            // The Stretch tag keeps Yoga on the Plate and drops Lower Body Tone.
            string screen = Do("tap Stretch");
            Assert.Contains("[tap] Yoga on the Plate", screen);
            Assert.DoesNotContain("Lower Body Tone", screen);

            screen = Do("pick \"For Coaches\" \"Ben Okafor\"");
            Assert.Contains("[tap] Group Class Design", screen);
            Assert.DoesNotContain("Vibration Science", screen);

            // Programming is tapped while Ben Okafor is still chosen; the expected screen keeps
            // Group Class Design and drops Coaching Cues.
            screen = Do("tap Programming");
            Assert.Contains("[tap] Group Class Design", screen);
            Assert.DoesNotContain("[tap] Coaching Cues", screen);
        }

        [Fact]
        public void AFilterWithNoClassesSaysSo()
        {
            Home();

            // Pilates has no classes in the plain catalogue; the unsequenced-classes test adds one
            // to it.
            Assert.Contains("No videos yet.", Do("tap Pilates"));
        }

        [Fact]
        public void ClassDetailsShowTheClassAndTheTrainerPhotoOpensTheBio()
        {
            Home();
            string screen = Do("tap Lower Body Tone");
            foreach (string text in new[] { "LEVEL", "All Levels", "DURATION", "20 min", "EQUIPMENT", "Plate", "A class on the vibration plate." })
            {
                Assert.Contains(text, screen);
            }

            // The trainer photo on the details page is touched by its image name.
            Assert.Contains("Meet Anna Reyes", Do("tap anna.png"));
            Assert.IsType<TrainerBioPage>(App.CurrentPage);
        }

        [Fact]
        public void AClassOfAProductOtherThanPlateOrRevOpensItsDetails()
        {
            // The Bar row is added before Home, so the sign-in sync already holds it and the
            // notification can open its details.
            WithAssets(() =>
            {
                Home();

                Assert.Contains("Bar Squats", Do("notify ToVideoID=BX01"));
                Assert.IsType<DetailsPage>(App.CurrentPage);
            }, new JsonObject { ["VideoID"] = "BX01", ["CategoryID"] = "TVPs", ["ProductID"] = "Bar", ["TrainerID"] = "dev", ["Title"] = "Bar Squats" });
        }

        [Fact]
        public void UnsequencedClassesShowWhenFilteredAndASequencedOneInRecommended()
        {
            // RV01 gets a Sequence in Recommended and shows on Home. RV03 goes into HomeUser with
            // tag 113 and no Sequence, and it shows only once the list is filtered. RV90 is the
            // REV-category row, found both by tag and by trainer.
            WithAssets(() =>
            {
                Assert.Contains("REV Warm-Up Ride", Home());
                Assert.Contains("[tap] REV Long Climb", Do("tap Pilates"));

                Do("tab REV");
                Assert.Contains("[tap] REV Hill Sprint", Do("tap Endurance"));
                Assert.Contains("[tap] REV Hill Sprint", Do("pick Trainer \"Chloe Martin\""));
            },
            new JsonObject { ["VideoID"] = "RV01", ["CategoryID"] = "Recommended", ["Sequence"] = 1 },
            new JsonObject { ["VideoID"] = "RV03", ["CategoryID"] = "HomeUser", ["FilterTagID"] = "113" },
            new JsonObject { ["VideoID"] = "RV90", ["CategoryID"] = "REV_HomeUser", ["FilterTagID"] = "REV110", ["TrainerID"] = "chloe", ["Title"] = "REV Hill Sprint" });
        }

        [Fact]
        public void PlayingAClassPastTheMinimumShowsInTheWeek()
        {
            Home();
            Do("tap Lower Body Tone");
            string screen = Do("tap Start");
            Assert.Contains("video: Playing", screen);
            Assert.DoesNotContain("orientation:", screen); // a phone stays in portrait
            Assert.IsType<PlayFormVideoLibPage>(App.CurrentPage);

            // 1000 seconds is 16.67 minutes; the clock also runs during the taps, so the Me tab
            // shows 17 minutes.
            LeavePlayerAt(1000);
            Do("tab Me");

            // WaitFor is used because the week's figures can appear after the tab opens; "1
            // classes" is the text exactly as the page writes it.
            Assert.True(App.WaitFor("1 classes"), App.Screen());
            Assert.Contains("17 minutes", App.Screen());
        }

        [Fact]
        public void AClassPlaysWhenTheAccountCouldNotBeLoaded()
        {
            Home();
            LocalPref.SetUserID("gone@example.com"); // an account the server does not know
            // Start keeps the stored preferences, so the restart comes up with a user ID that the
            // server does not know.
            Start();
            Assert.True(App.WaitFor("Vibration Science"), App.Screen());
            Do("tap Lower Body Tone");

            Assert.Contains("video: Playing", Do("tap Start"));
        }

        [Fact]
        public void WithNoInternetAClassDoesNotPlayAndAYouTubeClassOpensInTheWebView()
        {
            Home();
            Do("tap Wind Down");
            Do("tap Evening Wind Down");
            // With the network off, Start only raises the No Internet dialog. Evening Wind Down is
            // a YouTube class, so once the network is back, Start opens it in the web view.
            Do("network off");
            Do("tap Start");
            Assert.Equal("No Internet", App.OpenDialog?.Title);
            Do("answer Got It!");
            Do("network on");

            Assert.Contains("web: https://www.youtube.com/watch?v=exampleHU12", Do("tap Start"));
        }

        [Fact]
        public void LikingAClassMakesItAFavouriteAndUnlikingUndoesIt()
        {
            Home();
            Do("tap Lower Body Tone");
            // Once liked, the heart turns filled and the Me tab drops the Learn About My Favorites
            // prompt. After the filled heart is tapped again to unlike, the prompt is back.
            Assert.Contains("[img: baseline_favorite_white_48pt]", Do("tap outline_favorite_border"));
            Do("back");
            Assert.DoesNotContain("Learn About My Favorites", Do("tab Me"));

            Do("tap Lower Body Tone");
            Assert.Contains("[img: outline_favorite_border_white_48pt]", Do("tap baseline_favorite"));
            Do("back");

            Assert.Contains("Learn About My Favorites", App.Screen());
        }

        [Fact]
        public void SharingAClassHandsItsTitleAndLinkToTheShareSheet()
        {
            Home();
            Do("tap Lower Body Tone");

            // The shared text is the title twice, followed by the class's video link.
            Assert.Contains("[device] shared: Lower Body Tone Lower Body Tone https://media.examplevideostore.example/HU05.mp4", Do("tap outline_share"));
        }

        [Fact]
        public void APlaylistOpensAndPlaysItsClasses()
        {
            Home();
            // The playlist page shows its description, Gentle Stretch opens its details, and
            // play_arrow starts Gentle Stretch, a 30-minute class.
            Assert.Contains("Stretch and relax.", Do("tap Wind Down"));
            Do("tap Gentle Stretch");
            Assert.IsType<DetailsPage>(App.CurrentPage);
            Do("back");

            Assert.Matches(@"video: Playing 00:0\d/30:00 Gentle Stretch", Do("tap play_arrow")); // the player's clock runs on
        }

        [Fact]
        public void TheTrainersTabShowsCoachesAndTrainersWhoseBioListsTheirClassesAndTakesALike()
        {
            Home();
            string screen = Do("tab Trainers");
            Assert.Contains("Chloe plans your rides and checks your form.", screen);
            Assert.Contains("Dev is a physiotherapist and educator.", screen);

            screen = Do("tap Dev Patel");
            Assert.Contains("Meet Dev Patel", screen);
            Assert.Contains("[tap] Ankle Balance", screen);
            Do("tap outline_favorite_border");
            Do("back");

            // A like taken on the bio page still shows when the bio is reopened, and tapping the
            // filled heart there takes the like back.
            Assert.Contains("[img: baseline_favorite_white_48pt]", Do("tap Dev Patel"));
            Assert.Contains("[img: outline_favorite_border_white_48pt]", Do("tap baseline_favorite"));
        }

        [Fact]
        public void TheRevTabFiltersByTagAndTrainerAndOpensRevDetails()
        {
            Home();
            Do("tab REV");
            // Intervals keeps REV Recovery Spin and drops REV Warm-Up Ride. Picking Emma Lund then
            // keeps REV Long Climb and drops REV Sprint Intervals. REV details show the length
            // with no EQUIPMENT row.
            string screen = Do("tap Intervals");
            Assert.Contains("[tap] REV Recovery Spin", screen);
            Assert.DoesNotContain("[tap] REV Warm-Up Ride", screen);

            screen = Do("pick Trainer \"Emma Lund\"");
            Assert.Contains("[tap] REV Long Climb", screen);
            Assert.DoesNotContain("[tap] REV Sprint Intervals", screen);

            screen = Do("tap REV Long Climb");
            Assert.Contains("40 min", screen);
            Assert.DoesNotContain("EQUIPMENT", screen);
        }

        [Fact]
        public void TheMeTabShowsThisAndLastWeekAndFiltersPopularClasses()
        {
            Home();
            Play("Lower Body Tone");
            Play("Cardio Burst #2");
            Start(); // popular classes are read when the app starts
            Do("tab Me");
            Assert.True(App.WaitFor("2 classes"), App.Screen());
            // Today's bar: two classes of about 16.67 minutes (the player's clock also runs while the taps go on).
            Assert.Matches(@"=33\.\d", App.Screen());

            // The back arrow moves the chart to last week, which shows 0 classes for this new
            // account.
            string screen = Do("tap arrow_back_ios");
            Assert.Contains("chart: Minutes Viewed Last Week", screen);
            Assert.Contains("0 classes", screen);

            screen = Do("tap Cardio");
            Assert.Contains("[tap] Cardio Burst", screen);
            Assert.DoesNotContain("Lower Body Tone", screen);
        }

        [Fact]
        public void MyActivitiesListTheClassesDoneThisWeek()
        {
            Home();
            Play("Lower Body Tone");
            Do("tab Me");

            // outline_fitness_center opens My Activities, which lists this week's class together
            // with the empty-state line for last week.
            string screen = Do("tap outline_fitness_center");
            Assert.IsType<MyActivitiesPage>(App.CurrentPage);
            Assert.Contains("[tap] Lower Body Tone", screen);
            Assert.Contains("Classes you viewed last week will show up here", screen);
        }

        [Fact]
        public void APushNotificationOpensItsTabOrPlaylist()
        {
            Home();
            // Notifications are typed as key=value pairs: ToPage picks the page, and ToPlaylistID
            // 103 picks the playlist, Core Basics.
            Do("notify ToPage=MePage");
            Assert.IsType<SnapshotPage>(App.CurrentPage);

            Do("notify ToPage=PlaylistPage ToPlaylistID=103");
            Assert.IsType<PlaylistPage>(App.CurrentPage);
            Assert.Equal("Core Basics", App.CurrentPage.Title);
        }

        [Fact]
        public void APushNotificationOpensItsClassAndAnUnknownOneNothing()
        {
            Home();
            // An unknown video ID leaves the user on Home.
            Do("notify ToVideoID=ZZ99");
            Assert.IsType<HomePage>(App.CurrentPage);

            Assert.Contains("Lower Body Tone", Do("notify ToVideoID=HU05"));
            Assert.IsType<DetailsPage>(App.CurrentPage);
        }

        [Fact]
        public void AfterASyncWithANewVersionHomeShowsTheNewClass()
        {
            Home();
            WithAssets(() =>
            {
                // Home ran before WithAssets, so the sign-in sync did not have HU90; only this
                // sync can bring Sunrise Stretch to Home.
                SyncInTheApp();

                Assert.True(App.WaitFor("Sunrise Stretch"), App.Screen());
            }, new JsonObject { ["VideoID"] = "HU90", ["CategoryID"] = "HomeUser", ["TrainerID"] = "emma", ["Title"] = "Sunrise Stretch", ["FilterTagID"] = "112", ["Sequence"] = 4 });
        }

        // Runs the walk on a catalogue with these asset rows too (a new version, for the next sync).
        private void WithAssets(Action walk, params JsonObject[] assets)
        {
            string version = Server.Catalog.Version;
            try
            {
                // A new version makes the next ShouldUpdateDBAsync report a change, so the next
                // sync carries the added rows.
                Server.Catalog.Version = Guid.NewGuid().ToString("N");
                foreach (var asset in assets)
                {
                    Server.Catalog.AddAsset(asset);
                }
                walk();
            }
            finally
            {
                // Rows are removed by VideoID and CategoryID and the old version is put back, even
                // when the walk fails, so later tests get the plain catalogue.
                foreach (var asset in assets)
                {
                    Server.Catalog.RemoveAsset((string)asset["VideoID"], (string)asset["CategoryID"]);
                }
                Server.Catalog.Version = version;
            }
        }

        // Signed in on Home, all its sections built (Coach & Trainer is the last); returns the screen.
        private string Home()
        {
            StartSignedIn();
            // Vibration Science is in the Coach & Trainer section, the last one built, so once it
            // shows, every section is up.
            Assert.True(App.WaitFor("Vibration Science"), App.Screen());
            return App.Screen();
        }

        // Plays the class from its Home card (found by card) to past half its length, back to Home.
        private void Play(string card)
        {
            Do("tap " + card);
            Do("tap Start");
            LeavePlayerAt(1000);
        }

        private void LeavePlayerAt(int seconds)
        {
            // Moves the player's clock forward; the two backs leave the player and then the
            // details page.
            Do("video +" + seconds);
            Do("back");
            Do("back");
        }
    }
}
