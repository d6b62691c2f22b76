/*
 * Each test drives the signed-in app through Do commands and checks the screen text for a result
 * the app once got wrong. A new catalogue Version makes the app sync again. WatchHalfOf plays a
 * class past its half, and UsCentralToday gives the date under which today's weekly bucket is
 * stored. Tests that change shared server or language state put it back in finally blocks, because
 * the TestServer fixture serves every test in the class.
 */
using System;
using System.Globalization;
using System.Text.Json.Nodes;
using CylaRen.Helpers;
using CylaRen.Localize;
using Plugin.Multilingual;
using Xunit;

namespace CylaRen.Tests
{
    // Wrong results the app once gave in a job, each checked through the app.
    public class RegressionTests : AppTestBase
    {
        public RegressionTests(TestServer server) : base(server)
        {
        }

        [Fact]
        public void TheTrainersTabKeepsItsHeadingsAfterACatalogueSync()
        {
            StartSignedIn();
            // A Version the app has not seen makes the sync fetch the catalogue again, which is
            // when the headings were once lost.
            Server.Catalog.Version = Guid.NewGuid().ToString("N");
            SyncInTheApp();

            string screen = Do("tab Trainers");
            Assert.Contains("Virtual Coaches", screen);
            Assert.Contains("Trainers and Educators", screen);
        }

        [Fact]
        public void TheHeartOfAClassTurnsAfterComingBackFromThePlayer()
        {
            StartSignedIn();
            Do("tap Lower Body Tone");
            Do("tap Start");
            Do("back");

            // Tapping the outline heart must swap it for the filled icon, even after a round trip
            // through the player.
            Assert.Contains("baseline_favorite", Do("tap outline_favorite"));
        }

        [Fact]
        public void AClassWatchedOnADayNewToTheLoadedWeekIsListedInMyActivities()
        {
            StartSignedIn();
            // The week was loaded before today began (as on a new week's Monday): no bucket for today.
            Assert.True(HoldMe.At.MyWeeklySnapshotInfo.SnapshotThisWeek.Remove(UsCentralToday().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
            // Today's bucket was just removed, so this watch must create it for the class to show
            // up.
            WatchHalfOf("Lower Body Tone");

            Do("tab Me");
            // The outline_fitness_center icon on the Me tab opens the activity list read here.
            Assert.Contains("Lower Body Tone", Do("tap outline_fitness_center"));
        }

        [Fact]
        public void AClassWatchedInChineseCountsForTodayOnTheMeTab()
        {
            StartSignedIn();
            // The culture is saved so the finally block can restore it for later tests.
            CultureInfo culture = CultureInfo.CurrentCulture;
            LocalPref.LanguageCode = "zh-CN";
            try
            {
                // The app restarts so that it loads its text in zh-CN, and Wait blocks until the
                // start is done.
                Start().Wait();
                WatchHalfOf("下肢塑形");

                DateTime today = UsCentralToday();
                // The Me tab prints today as month-day without padding; on 5 March the text sought
                // is " 3-5=16.".
                Assert.Contains(" " + today.Month + "-" + today.Day + "=16.", Do("tab 我"));
            }
            finally
            {
                CrossMultilingual.Current.CurrentCultureInfo = culture;
            }
        }

        [Fact]
        public void ATrainerWithNoClassesHasABioWithNoClasses()
        {
            // The trainer has no classes, and IsInSectionHomeUser puts it among the trainers
            // listed on the tab.
            Server.Catalog.AddTrainer(new JsonObject { ["ID"] = "zoe", ["Name"] = "Zoe Quinn", ["ImageUrl"] = "zoe", ["Sequence"] = 9, ["Bio"] = "Zoe joins us soon.", ["IsInSectionHomeUser"] = true });
            try
            {
                // The Version is bumped after the trainer is added, so the sign-in's sync fetches
                // it.
                Server.Catalog.Version = Guid.NewGuid().ToString("N");
                StartSignedIn();
                Do("tab Trainers");

                string screen = Do("tap Zoe Quinn");
                Assert.Contains("Meet Zoe Quinn", screen);
                Assert.Contains("Zoe joins us soon.", screen);
            }
            finally
            {
                Server.Catalog.RemoveTrainer("zoe");
                // The bump after removal makes the next start sync the catalogue without Zoe.
                Server.Catalog.Version = Guid.NewGuid().ToString("N");
            }
        }

        // From Home: plays the class (30 minutes) past its half and leaves the player and details.
        private void WatchHalfOf(string title)
        {
            Do("tap " + title);
            Do("tap " + AppResources.Start); // the app's own text, in the app's language
            // Moves the player far enough that the 30-minute class is past its half.
            Do("video +1000");
            Do("back");
            Do("back");
        }

        private static DateTime UsCentralToday()
        {
            // Converts the current UTC time to the US Central zone, the same clock
            // Util.TodayDateTimeUSCentralFromUtc is checked against.
            return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "America/Chicago");
        }
    }
}
