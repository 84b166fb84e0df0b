/*
 * Drives the agenda tab through the UserActions and CalendarTests helpers and checks the lists it
 * shows against the server's live store. Each test first calls NewRunner, except the guest test,
 * which calls it after logging out. The tests change state that other tests see: they add and
 * remove agenda entries, cancel races and restore them, set the location variable and register the
 * geolocator service.
 */
using System;
using System.Linq;
using Android;
using JalnoTo.Droid.GeoLocalitation;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.Services;
using JalnoTo.Services.Geolocation;
using JalnoTo.Views.Pages;
using JalnoTo.Xamls.Pages.Calendar;
using Xamarin.Forms;
using Xunit;
using static JalnoTo.Tests.CalendarTests;
using static JalnoTo.Tests.UserActions;

using R = JalnoTo.Properties.Resources;

namespace JalnoTo.Tests
{
    /// <summary>
    /// The agenda tab: my agenda, recommended races and races near me.
    /// </summary>
    [Collection("App")]
    public class SchedulerTests
    {
        /// <summary>
        /// Set only inside the nearby test's try and cleared in its finally, so every other test
        /// runs without a device position.
        /// </summary>
        const string Location = "JALNOTO_DEVICE_LOCATION";
        readonly AppFixture _app;

        public SchedulerTests(AppFixture app) => _app = app;

        /// <summary>The tab page (internal to the app) on the screen; selecting the tab loads it.</summary>
        Page ShowTab()
        {
            return _app.OpenTab(1);
        }

        /// <summary>
        /// The tab holds more than one list, so only the first one whose container is visible
        /// counts as the list on screen.
        /// </summary>
        static ListView List => Tree().OfType<ListView>().First(l => ((VisualElement)l.Parent).IsVisible);

        /// <summary>
        /// Empty when the visible list has no items source, because Rows falls back to an empty
        /// list.
        /// </summary>
        static int[] Ids => Rows(List).Cast<RaceModel>().Select(r => r.Id).ToArray();

        /// <summary>
        /// Keeps the store's order and leaves out past and canceled races, so an index names the
        /// same race only while nothing is canceled.
        /// </summary>
        static Server.Race[] Upcoming => TestServer.Store.Races.Where(r => r.Date >= DateTime.Today && !r.Canceled).ToArray();

        /// <summary>
        /// Single throws if no user, or more than one, has the logged-in email.
        /// </summary>
        static Server.User Me => TestServer.Store.Users.Single(u => u.Email == UserModel.Instance.UserName);

        [Fact]
        public void AgendaShowsTheCacheThenMyRacesNewestFirstAndFollowsTheDetail()
        {
            NewRunner(_app);
            // The test expects the race at index 5 to be listed above the one at index 0.
            var (early, late) = (Upcoming[0], Upcoming[5]);
            // Both races are added through the service with the session's token, so the server
            // already holds them before the tab first loads.
            var user = new UserService();
            user.SetToken(UserModel.Instance.User.AccessToken);
            Assert.NotNull(user.AddRaceToScheduler(early.Id).Result);
            Assert.NotNull(user.AddRaceToScheduler(late.Id).Result);
            // Tab 0 is opened first so that selecting tab 1 inside the server-down block is a real
            // switch, which loads the tab.
            var tabs = (TabbedPage)_app.OpenTab(0).Parent;

            WithServerDown(() =>
            {
                tabs.CurrentPage = tabs.Children[1];
                Loaded(() => Texts().Contains("No data could be loaded."), "the error");
                // Even with the error shown, the rows come from the local cache, already in
                // late-then-early order.
                Assert.Equal(new[] { late.Id, early.Id }, Ids);
            });
            // With the server back, tapping the first ImageAndLabel must load the agenda again in
            // the same order.
            Tap(Tree().OfType<ImageAndLabel>().First());
            Loaded(() => Ids.SequenceEqual(new[] { late.Id, early.Id }), "my agenda");

            TapRow(List, Rows(List)[0]);
            Loaded(() => Texts().Contains(late.Place), "the detail");
            // The detail's title shows which list opened it: Agenda here, Calendar when it comes
            // from the recommended races.
            Assert.Equal("Agenda", Screen.Title);
            WithServerDown(() =>
            {
                Press("Remove from my agenda");
                Wait(() => Texts().Contains("The race could not be removed."), "the error");
                // Lets the failed request finish before the server comes back.
                Settle();
            });
            // A failed removal keeps the race in the local cache.
            Assert.Contains(late.Id, new DralelorDatabase().GetScheduler().Select(r => r.Id));
            Press("Remove from my agenda");
            Loaded(() => !Me.Agenda.Contains(late.Id), "the removal");
            Back();
            // Going back refreshes the list, which now holds only the early race.
            Loaded(() => Ids.SequenceEqual(new[] { early.Id }), "the agenda without the race");
        }

        [Fact]
        public void GuestSeesLoginRequiredAndAfterLoggingInAnEmptyAgendaSaysSo()
        {
            UserModel.Instance.CloseSession();
            var tab = ShowTab();
            Assert.Contains(R.LoginRequiredMessage, Texts());
            // A guest gets no Nearby button.
            Assert.DoesNotContain("Nearby", Texts());

            NewRunner(_app);
            ((ILazyLoad)tab).LoadData();
            Loaded(() => Texts().Contains("You have no races in your schedule."), "the empty agenda");
            Assert.DoesNotContain(R.LoginRequiredMessage, Texts());
        }

        [Fact]
        public void RecommendedRacesOpenTheirDetailAndOneAddedJoinsMyAgenda()
        {
            NewRunner(_app);
            ShowTab();
            Loaded(() => Texts().Contains("You have no races in your schedule."), "the empty agenda");
            Press("Recomme.");
            // The recommended list holds exactly 20 races, and all of them are upcoming.
            Loaded(() => Ids.Length == 20, "the recommended races");
            Assert.All(Ids, id => Assert.Contains(id, Upcoming.Select(r => r.Id)));

            // Taken before the tap because the rows may change once the detail opens.
            var race = TestServer.Store.Race(Ids[0]);
            TapRow(List, Rows(List)[0]);
            Loaded(() => Texts().Contains(race.Place), "the detail");
            Assert.Equal("Calendar", Screen.Title);
            Press("Add to my agenda");
            Loaded(() => Me.Agenda.Contains(race.Id), "the agenda");
            Back();
            Loaded(() => Ids.SequenceEqual(new[] { race.Id }) && !Texts().Contains("You have no races in your schedule."),
                "my agenda with the race");
        }

        [Fact]
        public void NearbyRacesComeByDistanceWithPagingAndWithoutAPositionSayError()
        {
            NewRunner(_app);
            Environment.SetEnvironmentVariable(Location, "41.38,2.17");
            try
            {
                // The phone's location service starts with its location on.
                DependencyService.Register<IGeolocatorService, GeolocatorService>();
                ShowTab();
                Press("Nearby");
                // The nearest race must be in Barcelona province, so the rows are sorted by
                // distance.
                Loaded(() => Ids.Length == 20, "the near races");
                Assert.Equal("Barcelona", TestServer.Store.Race(Ids[0]).Province);
                Press("Nearby");
                // A second press reloads the list instead of adding to it: still 20 rows, all
                // different.
                Loaded(() => Ids.Length == 20, "the near races again");
                Assert.Equal(20, Ids.Distinct().Count());
                ShowRow(List, Rows(List).Last());
                // Showing the last row twice still loads only one more page, giving 40 rows with
                // no duplicates.
                ShowRow(List, Rows(List).Last());
                Loaded(() => Ids.Length == 40, "the next page");
                Assert.Equal(40, Ids.Distinct().Count());
                ShowRow(List, Rows(List).Last());
                // The third page holds 2 races, so the list ends at 42.
                Loaded(() => Ids.Length == 42, "the last page");

                // Without the last two races, the third page comes back empty and ends the paging.
                var lastTwo = Ids.Skip(40).Select(TestServer.Store.Race).ToList();
                // Canceled races drop out of the server's answer, which leaves exactly 40 nearby
                // races.
                lastTwo.ForEach(r => r.Canceled = true);
                Press("Nearby");
                Loaded(() => Ids.Length == 20, "the near races without them");
                ShowRow(List, Rows(List).Last());
                Loaded(() => Ids.Length == 40, "the second page");
                ShowRow(List, Rows(List).Last());
                Loaded(() => Ids.Length == 40, "the empty page");
                // The races are restored for later tests.
                lastTwo.ForEach(r => r.Canceled = false);
                WithServerDown(() => { ShowRow(List, Rows(List).Last()); Loaded(() => true, "the list"); });
                // A failed page load must not show the location error text.
                Assert.DoesNotContain(R.ErrorGPS, Texts());
            }
            finally
            {
                // Cleared even when an assertion fails, so the next steps and later tests run
                // without a position.
                Environment.SetEnvironmentVariable(Location, null);
            }

            Press("Nearby");
            // Without a position the button turns into a waiting message, and tapping it cancels
            // the search.
            Wait(() => Texts().Contains("Races near your location (tap to cancel)"), "the location");
            Press("Races near your location (tap to cancel)");
            Loaded(() => Texts().Contains("Your location could not be found."), "the location error");
            Assert.Empty(Ids);
        }
    }
}
