/*
 * Drives the calendar tab and the race detail through the UserActions helpers, checking both what
 * the screen shows and what reached TestServer's store or the local DralelorDatabase. Most tests
 * start from a fresh runner made by NewRunner, whose session OpenTab stores before it relaunches
 * the app. OpenRace builds on that and narrows the calendar by a search to one race, then opens
 * its detail. WithServerDown swaps the API address for a dead one around a block, so the same
 * screens can be checked when requests fail. Races added to the store and environment variables
 * that a test sets are undone in finally blocks, because the fixture and store outlive each test.
 */
using System;
using System.Linq;
using Android;
using Android.Content;
using Facebook;
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.Services;
using JalnoTo.Services.Social;
using JalnoTo.Xamls.Pages.Calendar;
using Xamarin.Forms;
using Xunit;
using static JalnoTo.Tests.UserActions;

namespace JalnoTo.Tests
{
    /// <summary>
    /// The calendar tab and the race detail, as a runner uses them.
    /// </summary>
    [Collection("App")]
    public class CalendarTests
    {
        /// <summary>
        /// Environment variable holding the API base address; WithServerDown overwrites it and
        /// restores it, and the error texts that follow show the app's requests follow it.
        /// </summary>
        const string Api = "JALNOTO_API_URL";
        readonly AppFixture _app;

        /// <summary>
        /// xUnit passes the one AppFixture of the "App" collection, so the app, its local database
        /// and the store carry over from test to test.
        /// </summary>
        public CalendarTests(AppFixture app) => _app = app;

        /// <summary>A runner of their own (empty agenda, no saved filter), logged in.</summary>
        internal static string NewRunner(AppFixture app)
        {
            // Eight hex digits of a new GUID give a name no earlier test used, so the account
            // starts with an empty agenda and no saved filter even though the store is shared.
            var name = "runner" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A result other than 1 stops the test here instead of at the login that follows.
            Assert.Equal(1, new UserService().Register(new Login { Name = name, Email = name + "@example.com", Pass = "secret9" }).Result);
            // LogIn sets the session in memory only; OpenTab, called next through ShowCalendar,
            // stores it and relaunches the app.
            app.LogIn(name + "@example.com", "secret9");
            return name;
        }

        /// <summary>
        /// Tree() is read on every access, so this follows whichever screen is shown: the race list
        /// on the calendar, the comment list on the comments page.
        /// </summary>
        static ListView List => Tree().OfType<ListView>().First();

        /// <summary>
        /// Re-read on each access, so a Wait over it sees rows that arrive later.
        /// </summary>
        static RaceModel[] Races => Rows(List).Cast<RaceModel>().ToArray();

        /// <summary>Waits until the screen's busy indicator stops and the condition holds.</summary>
        internal static void Loaded(Func<bool> done, string what) =>
            Wait(() => !Tree().OfType<ActivityIndicator>().Any(a => a.IsRunning) && done(), what);

        /// <summary>
        /// The calendar is tab 0; waiting for a first row keeps later counts from reading a list
        /// that is still loading.
        /// </summary>
        void ShowCalendar()
        {
            _app.OpenTab(0);
            Loaded(() => Races.Length > 0, "the first page");
        }

        /// <summary>From the calendar, taps the race found by its name; waits for its detail.</summary>
        Server.Race OpenRace(Func<Server.Race, bool> which)
        {
            // Only races dated today or later are candidates, since these are the ones the
            // calendar lists; First throws when none matches, which fails the test early.
            var race = TestServer.Store.Races.Where(r => r.Date >= DateTime.Today).First(which);
            NewRunner(_app);
            ShowCalendar();
            // Searching by the full name must leave exactly one row, so the chosen race's name has
            // to be unique among upcoming races.
            Search("Search races", race.Name);
            Loaded(() => Races.Length == 1, race.Name);
            TapRow(List, Rows(List)[0]);
            // The detail counts as open once the race's place is shown; Settle lets the remaining
            // loads finish before the caller asserts.
            Loaded(() => Texts().Contains(race.Place), "the detail");
            Settle();
            return race;
        }

        internal static void WithServerDown(Action act)
        {
            // Kept so the finally block restores it, null included when it was unset.
            var api = Environment.GetEnvironmentVariable(Api);
            // A loopback port that was free a moment ago: nothing answers there.
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            Environment.SetEnvironmentVariable(Api, $"http://127.0.0.1:{((System.Net.IPEndPoint)port.LocalEndpoint).Port}/api/");
            port.Stop();
            // The finally block restores the address even when act throws, so later tests reach
            // TestServer again.
            try { act(); }
            finally { Environment.SetEnvironmentVariable(Api, api); }
        }

        /// <summary>
        /// Paging is by 20 rows, and only showing the last row loads more.
        /// </summary>
        [Fact]
        public void CalendarPagesAtTheLastRowAndKeepsTheFirstPage()
        {
            NewRunner(_app);
            ShowCalendar();
            // Every upcoming race in the store is expected on the calendar once all pages are
            // loaded.
            var upcoming = TestServer.Store.Races.Count(r => r.Date >= DateTime.Today);
            Assert.Equal(20, Races.Length);
            // Showing a middle row (index 10) must not load a page, as the unchanged count checks.
            ShowRow(List, Rows(List)[10]);
            Settle();
            Assert.Equal(20, Races.Length);
            // shown counts the rows already loaded. With 47 upcoming races the waits expect 40,
            // then 47; the loop then ends at 60.
            for (var shown = 20; shown < upcoming; shown += 20)
            {
                // Shown again while its page loads, the last row asks for no further page.
                var last = Rows(List).Last();
                ShowRow(List, last);
                ShowRow(List, last);
                Loaded(() => Races.Length == Math.Min(shown + 20, upcoming), "the next page");
            }
            // Once everything is loaded, showing the last row again must add nothing. The checks
            // that follow prove there are no duplicates and no gaps, that rows are in date order,
            // and that only the first page is kept in the local database.
            ShowRow(List, Rows(List).Last());
            Settle();
            Assert.Equal(upcoming, Races.Select(r => r.Id).Distinct().Count());
            Assert.Equal(Races.OrderBy(r => r.Date).Select(r => r.Id), Races.Select(r => r.Id));
            Assert.Equal(Races.Take(20).Select(r => r.Id), new DralelorDatabase().GetCalendar().Select(r => r.Id));

            // After a log out the calendar shows its first page and pages on from the second.
            var tabs = (TabbedPage)Screen.Parent;
            tabs.CurrentPage = tabs.Children[4];
            TapCell("Log out");
            Press("Enter as guest");
            tabs.CurrentPage = tabs.Children[0];
            // After the log out the list is back to 20 rows, and the last row loads the second
            // page (40) instead of resuming where paging stopped.
            Loaded(() => Races.Length == 20, "the first page");
            ShowRow(List, Rows(List).Last());
            Loaded(() => Races.Length == 40, "the second page");
        }

        [Fact]
        public void SearchByNameFindsTheRacesAndClearingBringsTheCalendarBack()
        {
            NewRunner(_app);
            ShowCalendar();
            Search("Search races", "Málaga");
            // The count must be between 1 and 19: some races match, but fewer than a whole page.
            Loaded(() => Races.Length is > 0 and < 20, "the search");
            // The match may be in the name or in the place, so both are joined before the check.
            Assert.All(Races, r => Assert.Contains("Málaga", r.Name + r.Place));

            // A name with "&" is sent whole.
            var race = new Server.Race { Id = Server.Store.Next(TestServer.Store.Races.Select(r => r.Id)), Name = "Mar & Muntanya",
                Place = "Sitges", Country = 2, Type = "trail", Distance = 12000, Date = DateTime.Today.AddDays(400) };
            // Store.Next gives an unused id, and a date 400 days ahead keeps the race upcoming.
            // The finally block removes it so other tests' counts of upcoming races are
            // unaffected.
            TestServer.Store.Races.Add(race);
            try
            {
                Search("Search races", race.Name);
                Loaded(() => Races.Length == 1 && Races[0].Id == race.Id, race.Name);
            }
            finally { TestServer.Store.Races.Remove(race); }

            // An empty result and a failed request show different texts; both are checked so
            // neither can be taken for the other.
            Search("Search races", "Nowhere at all");
            Loaded(() => Texts().Contains("No races found."), "no races");
            WithServerDown(() =>
            {
                Search("Search races", "Málaga");
                Loaded(() => Texts().Contains("No data could be loaded."), "no data");
            });

            // The text is cleared directly rather than through Search; the calendar must come back
            // to its first page of 20.
            Find<SearchBar>("Search races").Text = "";
            Loaded(() => Races.Length == 20, "the whole calendar");
        }

        [Fact]
        public void AdvancedFilterIsSetSavedEditedAndCleared()
        {
            var name = NewRunner(_app);
            ShowCalendar();
            Press("Filter");
            // Index 1 is the country the filter bar then names as Spain; choosing it fills the
            // region picker, whose first entry is "All".
            Find<ListPicker>("CountryPicker").SelectedIndex = 1;
            var regions = Find<ListPicker>("CcaaPicker");
            Assert.Equal(new[] { "All", "Catalonia", "Andalusia", "Community of Madrid", "Valencian Community", "Basque Country" }, regions.Items);
            // Choosing a region fills the province picker with that region's provinces.
            regions.SelectedIndex = 1;
            Assert.Equal(new[] { "All", "Barcelona", "Girona", "Lleida", "Tarragona" }, Find<ListPicker>("ProvincePicker").Items);
            var type = Find<ListPicker>("TypePicker");
            // The type is found by its label, so the test does not depend on the picker's order.
            type.SelectedIndex = type.Items.IndexOf("Road");
            Press("Filter");
            // The bar joins the chosen values with " | "; the province left unset is not shown.
            Loaded(() => Texts().Contains("Spain | Catalonia | Road"), "the filter bar");
            var store = TestServer.Store;
            // RaceModel has no region, so each row is looked up in the store by id; the store's
            // type is lowercase where the picker shows "Road".
            Assert.All(Races, r => Assert.Equal(("Catalonia", "road"), (store.Race(r.Id).Region, r.Type)));
            // The filter is saved locally under the user's e-mail.
            Assert.Equal("Catalonia", new DralelorDatabase().GetFilterToUser(name + "@example.com").Region);

            // Pressing the bar reopens the filter with its values chosen.
            Press("Spain | Catalonia | Road");
            // Intersect keeps the order of Texts(), so this also checks that the three values
            // appear in this order.
            Assert.Equal(new[] { "Spain", "Catalonia", "Road" }, Texts().Intersect(new[] { "Spain", "Catalonia", "Road" }));
            var provinces = Find<ListPicker>("ProvincePicker");
            provinces.SelectedIndex = provinces.Items.IndexOf("Girona");
            Press("Filter");
            // The province now sits between the region and the type in the bar.
            Loaded(() => Texts().Contains("Spain | Catalonia | Girona | Road"), "the edited filter");
            Assert.All(Races, r => Assert.Equal("Girona", store.Race(r.Id).Province));

            // Started again, the stored filter is restored; edited, the list and the bar follow.
            _app.OpenTab(0);
            Loaded(() => Texts().Contains("Spain | Catalonia | Girona | Road"), "the restored filter");
            Press("Spain | Catalonia | Girona | Road");
            type = Find<ListPicker>("TypePicker");
            type.SelectedIndex = type.Items.IndexOf("Trail");
            Press("Filter");
            Loaded(() => Texts().Contains("Spain | Catalonia | Girona | Trail"), "the edited restored filter");
            Assert.All(Races, r => Assert.Equal(("Girona", "trail"), (store.Race(r.Id).Province, r.Type)));
            // Assert.All passes on an empty list, so the list must also be shown to have rows.
            Assert.NotEmpty(Races);

            // Cancel clears the filter: the whole first page is back, the bar is gone and the
            // stored filter is deleted.
            Press("Cancel");
            Loaded(() => Races.Length == 20 && !Texts().Contains("Cancel"), "the whole calendar");
            Assert.Null(new DralelorDatabase().GetFilterToUser(name + "@example.com"));
        }

        [Fact]
        public void RaceDetailShowsEveryFieldItsCommentsAndRating()
        {
            var race = OpenRace(r => r.Name == "Cursa de la Mercè");
            var store = TestServer.Store;
            var expected = new[] { race.Name, race.Date.ToString("dd/MM/yyyy"), race.Time, race.Place, race.Region, "Road",
                race.Distance / 1000 + " Km", race.Editions, race.Price + " €", race.Organizer, "http://" + race.Web,
                $"Comments ({store.Comments.Count(c => c.RaceId == race.Id)})", $"({store.Valorations.Count(v => v.RaceId == race.Id)})" };
            // A Wait rather than an Assert, because comments and ratings load after the detail
            // opens.
            Wait(() => expected.All(Texts().Contains), "every field, the comment count and the rating");
            // The rating's own value is not fixed, only that the label is there.
            Assert.Contains(Texts(), t => t.StartsWith("Rating ("));
        }

        [Fact]
        public void WebLinkAndHowToGetThereOpenTheBrowserAndTheMap()
        {
            var race = OpenRace(r => r.Web != null && r.Lat != null);
            Press("http://" + race.Web);
            // The browser intent's data gains a "/" after the host, so the expected address ends
            // with one.
            Assert.Equal((Intent.ActionView, "http://" + race.Web + "/"), (Phone.Intents.Last().Action, Phone.Intents.Last().Data.ToString()));
            Press("How to get there");
            // The map intent is a geo URI with coordinates to at most four decimals (41.38791
            // becomes 41.3879) and the escaped race name in parentheses.
            Assert.Equal($"geo:0,0?q={race.Lat:0.####},{race.Lon:0.####}({Uri.EscapeDataString(race.Name)})", Phone.Intents.Last().Data.ToString());

            // A race with no latitude does not offer directions at all.
            OpenRace(r => r.Lat == null);
            Assert.DoesNotContain("How to get there", Texts());
        }

        [Fact]
        public void AddingTheRaceToMyAgendaIsStoredAndAFailureSaysSo()
        {
            var race = OpenRace(r => r.Name == "Cursa de la Mercè");
            // The server's record of the logged-in runner, so its agenda can be checked directly.
            var me = TestServer.Store.Users.Single(u => u.Email == UserModel.Instance.UserName);
            Press("Add to my agenda");
            Loaded(() => me.Agenda.Contains(race.Id), "the agenda");
            Assert.DoesNotContain("The race could not be added.", Texts());

            WithServerDown(() =>
            {
                Press("Add to my agenda");
                Wait(() => Texts().Contains("The race could not be added."), "the error");
            });

            // A session the server has ended: the add is refused, it says so and nothing joins the
            // agenda.
            OpenRace(r => r.Id == race.Id);
            me = TestServer.Store.Users.Single(u => u.Email == UserModel.Instance.UserName);
            // Local agenda before the refused add, to show it stays unchanged.
            var agenda = new DralelorDatabase().GetScheduler().Select(r => r.Id).ToList();
            // Removing the token from the store ends the session on the server while the app still
            // holds it.
            TestServer.Store.Tokens.Remove(UserModel.Instance.User.AccessToken);
            Press("Add to my agenda");
            Wait(() => Texts().Contains("The race could not be added."), "the refusal");
            Settle();
            Assert.Equal(agenda, new DralelorDatabase().GetScheduler().Select(r => r.Id));
            Assert.Empty(me.Agenda);
        }

        [Fact]
        public void RatingGivenIsTheStarsChosenAndTheDetailShowsIt()
        {
            // A race nobody has rated, so both the rating and its count start at zero.
            var race = OpenRace(r => !TestServer.Store.Valorations.Any(v => v.RaceId == r.Id));
            Assert.Contains("Rating (0)", Texts());
            Press("Rate");
            // The second star (index 1) gives a rating of 2.
            Tap(Find<StarTapped>("MyStarTapped").Children[1]);
            Press("Send");
            // "Rating (2)" is the rating and "(1)" the number of ratings; the detail stays on
            // screen.
            Wait(() => Texts().Contains("Rating (2)") && Texts().Contains("(1)"), "the new rating");
            Assert.IsType<RaceDetailPageView>(Screen);
            var given = TestServer.Store.Valorations.Single(v => v.RaceId == race.Id);
            // One choice of stars sets all six criteria to the same value.
            Assert.Equal(new double[] { 2, 2, 2, 2, 2, 2 }, new[] { given.Organization, given.Ambient, given.Price, given.Services, given.Tour, given.Difficulty });
        }

        [Fact]
        public void CommentsArePagedByTwenty()
        {
            var race = TestServer.Store.Races.Last(r => r.Date >= DateTime.Today && !TestServer.Store.Comments.Any(c => c.RaceId == r.Id));
            NewRunner(_app);
            var service = new RaceService();
            // The service needs the runner's token set before it can add comments.
            service.SetToken(UserModel.Instance.User.AccessToken);
            // 21 comments, one more than a page.
            for (var i = 0; i < 21; i++)
                Assert.NotNull(service.AddComments<CommentModel>("Comment " + i, race.Id).Result);
            OpenRace(r => r.Id == race.Id);
            // The detail reads 20 even with 21 comments stored, so the label counts at most one
            // page.
            Wait(() => Texts().Contains("Comments (20)"), "the comment count");
            Press("Comments (20)");
            Loaded(() => Rows(List).Count == 20, "the comments");
            // Newest first: the last comment added heads the list.
            Assert.Equal("Comment 20", ((CommentModel)Rows(List)[0]).Content);
            ShowRow(List, Rows(List).Last());
            // Showing the last row loads the 21st comment, the oldest, at the end.
            Loaded(() => Rows(List).Count == 21, "the next page");
            Assert.Equal("Comment 0", ((CommentModel)Rows(List).Last()).Content);
        }

        [Fact]
        public void CommentWrittenJoinsTheListAndTheDetailCount()
        {
            var race = OpenRace(r => !TestServer.Store.Comments.Any(c => c.RaceId == r.Id));
            Press("Comments (0)");
            // With no condition of its own, this waits only for the busy indicator to stop.
            Loaded(() => true, "the comments");
            // A blank comment adds no row and shows no error.
            Press("Send");
            Loaded(() => true, "the blank comment");
            Settle();
            Assert.Empty(Rows(List));
            Assert.DoesNotContain("No data could be loaded.", Texts());
            Type("Write a comment", "See you at the start, it's flat!");
            Press("Send");
            Loaded(() => Rows(List).Count == 1, "the comment");
            Assert.Equal("See you at the start, it's flat!", ((CommentModel)Rows(List)[0]).Content);
            // A null editor text counts as cleared.
            Assert.Equal("", Find<Editor>("Write a comment").Text ?? "");
            Back();
            Wait(() => Texts().Contains("Comments (1)"), "the count");
            // The list shows the text as typed, while the store keeps the apostrophe HTML-encoded.
            Assert.Equal("See you at the start, it&#039;s flat!", TestServer.Store.Comments.Single(c => c.RaceId == race.Id).Content);
        }

        [Fact]
        public void ShareOffersTheRaceAndItsLink()
        {
            var race = OpenRace(r => r.Organizer != null);
            Press("Share");
            // The share intent wraps the send intent in ExtraIntent; its text is read from that
            // inner intent.
            var text = ((Intent)Phone.Intents.Last().GetParcelableExtra(Intent.ExtraIntent)).GetStringExtra(Intent.ExtraText);
            Assert.StartsWith("I added to my schedule the race " + race.Name + " at " + race.Place, text);
            // The text ends with the organizer and a link built from the race id.
            Assert.EndsWith("organized by " + race.Organizer + " (shared through JalnoTo) http://www.jalnoto.com/race/" + race.Id, text);
        }

        [Fact]
        public void PostOnFacebookAfterAnEmailLoginSignsInThereAndPostsTheRace()
        {
            var race = OpenRace(r => r.Organizer != null);
            // Posts before the test, so only the ones it causes are counted.
            var posts = FacebookClient.Posts.Count;
            var statuses = new System.Collections.Generic.List<SocialEnums.FacebookMessageStatus>();
            // Collects every status sent under "messagePublished", in order.
            MessagingCenter.Subscribe<IFacebookApiServices, SocialEnums.FacebookMessageStatus>(this, "messagePublished", (s, status) => statuses.Add(status));
            try
            {
                // Refused, then the sign-in is cancelled: the second try is refused too.
                Press("Post on Facebook");
                // With no account set, a first refusal and a cancelled sign-in lead to a second
                // refusal: two statuses and no post.
                Wait(() => statuses.Count == 2 && !Tree().OfType<ActivityIndicator>().First().IsRunning, "the cancelled sign-in");
                Assert.Equal(posts, FacebookClient.Posts.Count);

                // Sets the account the next sign-in returns.
                Environment.SetEnvironmentVariable("JALNOTO_FACEBOOK_ACCOUNT", "2002;Runner;runner@example.com");
                Press("Post on Facebook");
                Wait(() => FacebookClient.Posts.Count == posts + 1, "the post after the sign-in");
                // The third status is a refusal, sent before the sign-in that lets the post
                // through.
                Assert.Equal(SocialEnums.FacebookMessageStatus.InsufficientPermissions, statuses[2]);
                Assert.False(string.IsNullOrEmpty(UserModel.Instance.FacebookToken));
            }
            finally
            {
                // Cleared and unsubscribed in finally so later tests get neither the account nor
                // this handler.
                Environment.SetEnvironmentVariable("JALNOTO_FACEBOOK_ACCOUNT", null);
                MessagingCenter.Unsubscribe<IFacebookApiServices, SocialEnums.FacebookMessageStatus>(this, "messagePublished");
            }
            // The race's link and the message go out as the post's parameters.
            var post = FacebookClient.Posts.Last().Parameters;
            Assert.Equal("http://www.jalnoto.com/race/" + race.Id, post["link"]);
            Assert.StartsWith("I added to my schedule the race " + race.Name, (string)post["message"]);
        }
    }
}
