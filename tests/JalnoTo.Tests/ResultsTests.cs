/*
 * Drives the app's results tab through simulated user actions against the in-process test server,
 * then checks both what the screen shows and what the server's store now holds. A lazily built
 * seed adds races, results and the user Zoe to the shared store once, so each list is long enough
 * to need a second page. Each test opens the tab through the fixture, logging Zoe in or closing
 * the session for a guest. Because loading is asynchronous, tests wait on the view model's busy
 * flags before reading rows. Helpers read only the first fully visible list, so assertions look at
 * what is on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.Content;
using Facebook;
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.Server;
using JalnoTo.Services;
using JalnoTo.Views.Pages.Results;
using JalnoTo.Xamls.Pages.Results;
using Xamarin.Forms;
using Xunit;
using static JalnoTo.Tests.UserActions;

using R = JalnoTo.Properties.Resources;

namespace JalnoTo.Tests
{
    /// <summary>
    /// The Results tab: results by race with its filter and a race's classification,
    /// results by runner, and my results, acted on as a user does.
    /// </summary>
    [Collection("App")]
    public class ResultsTests
    {
        /// <summary>
        /// Zoe's credentials serve both to log in and to find her user in the store when checking
        /// what the app saved.
        /// </summary>
        const string Zoe = "zoe@example.com", ZoePass = "secret-zoe";
        readonly AppFixture _app;

        public ResultsTests(AppFixture app)
        {
            _app = app;
            // Reading Seed.Value runs the seeding when the first test object is built; the Lazy
            // keeps later constructions from adding the same races and results again.
            _ = Seed.Value;
        }

        /// <summary>
        /// Enough data for a second page of each list: ten past races named "... de Prova" in
        /// Terrassa (two editions of "Cursa de Prova", the latest with 25 runners "Zoe Pager N"; the
        /// eighth "Milla de Prova" has no town), and the runner Zoe, whose results are those 25.
        /// </summary>
        static readonly Lazy<bool> Seed = new Lazy<bool>(() =>
        {
            // Writes straight into the server's store, so the app reaches this data only through
            // its ordinary service calls.
            var s = TestServer.Store;
            // Each race takes the next free id from Store.Next over the existing ids, and its date
            // is Store.Today shifted by days at 9:00, so -20 gives a race twenty days ago.
            int AddRace(string name, int days, int distance, string series, string place = "Terrassa")
            {
                var race = new Race
                {
                    Id = Store.Next(s.Races.Select(r => r.Id)), Name = name, Days = days, Date = Store.Today.AddDays(days).AddHours(9),
                    Country = 2, Region = "Catalonia", Province = "Barcelona", Place = place, Type = "road", Distance = distance, Series = series
                };
                s.Races.Add(race);
                return race.Id;
            }
            int AddResult(int race, string runner, int minutes, int position)
            {
                // Time is "00:{minutes}:00", so Zoe Pager i with 30 + i minutes runs from 00:31:00
                // for i = 1 to 00:55:00 for i = 25, the best and last times the statistics test
                // expects.
                var result = new Result { Id = Store.Next(s.Results.Select(r => r.Id)), RaceId = race, Runner = runner, Time = $"00:{minutes}:00", Position = position };
                s.Results.Add(result);
                return result.Id;
            }
            // The latest edition gets 25 results, five more than the 20 rows of a first page, and
            // their ids become Zoe's results.
            var latest = AddRace("Cursa de Prova", -20, 12000, "prova");
            var zoe = Enumerable.Range(1, 25).Select(i => AddResult(latest, "Zoe Pager " + i, 30 + i, i)).ToList();
            // An older edition with the same name, 400 days back and one result, gives the
            // classification's years picker a second year to switch to.
            var older = AddRace("Cursa de Prova", -400, 12000, "prova");
            AddResult(older, "Xavi Antic", 50, 1);
            // Mia Milla wins each of eight 1609 m races in 10 + i minutes; the eighth has an empty
            // place, so sharing it gives a text without a town and a time of 00:18:00.
            for (var i = 1; i <= 8; i++)
                AddResult(AddRace("Milla de Prova " + i, -20, 1609, "", i == 8 ? "" : "Terrassa"), "Mia Milla", 10 + i, 1);
            // Zoe's Results holds the 25 ids from the latest edition, so My results starts with a
            // full page and five more.
            s.Users.Add(new User { Id = Store.Next(s.Users.Select(u => u.Id)), DisplayName = "zoepager", Email = Zoe, Pass = ZoePass, Name = "Zoe", SecondName = "Pager", Results = zoe });
            return true;
        });

        /// <summary>The results tab as the tab bar opens it, for the user or (null) a guest.</summary>
        ResultsRacesPage OpenTab(string email = Zoe, string password = ZoePass)
        {
            // A null e-mail means a guest: the session is closed instead of logging in.
            if (email == null) UserModel.Instance.CloseSession();
            else _app.LogIn(email, password);
            // Index 2 of the tab bar is the results tab; the cast throws if another page sits
            // there.
            var tab = (ResultsRacesPage)_app.OpenTab(2);
            Settle();
            return tab;
        }

        /// <summary>
        /// An element counts as visible only if it and each ancestor up to the root are; a null
        /// past the root ends the walk as visible, and elements that are not VisualElements defer
        /// to their parent.
        /// </summary>
        static bool Visible(Element e) => e == null || !(e is VisualElement v && !v.IsVisible) && Visible(e.Parent);
        /// <summary>
        /// Hidden lists of other sections are skipped, so this is the list the selected section
        /// shows.
        /// </summary>
        static ListView List => Tree().OfType<ListView>().First(Visible);
        static List<T> Rows<T>() => UserActions.Rows(List).Cast<T>().ToList();
        /// <summary>
        /// Buttons are found by their text with two spaces of padding on each side.
        /// </summary>
        static string Padded(string text) => "  " + text + "  ";

        /// <summary>Scrolls to the list's last row and waits while the next page comes.</summary>
        static void ScrollToEnd<T>(Func<bool> busy)
        {
            ShowRow(List, Rows<T>().Last());
            // The caller passes the busy flag to poll, since the by-race, by-runner and my-results
            // sections each have their own.
            Wait(() => !busy());
        }

        /// <summary>
        /// One view model serves the whole tab, carrying all three busy flags and MyResults.
        /// </summary>
        static ViewModels.ResultsViewModel Vm(Page tab) => (ViewModels.ResultsViewModel)tab.BindingContext;

        [Fact]
        public void ByRaceListPagesAndTheSearchBarFindsRacesByName()
        {
            var tab = OpenTab();
            Press("By race");
            // Waiting for rows as well as the flag keeps the check from passing on an empty list
            // before loading begins.
            Wait(() => !Vm(tab).IsBusy && Rows<RaceModel>().Count > 0);
            // 20 rows make the first page; scrolling to the end must add more.
            Assert.Equal(20, Rows<RaceModel>().Count);
            ScrollToEnd<RaceModel>(() => Vm(tab).IsBusy);
            Assert.True(Rows<RaceModel>().Count > 20);

            Search("Search races", "Prova");
            Wait(() => !Vm(tab).IsBusy);
            // The ten seeded "... de Prova" races: two Cursa editions and eight Milla races.
            Assert.Equal(10, Rows<RaceModel>().Count);
            Assert.All(Rows<RaceModel>(), r => Assert.Contains("Prova", r.Name));
            // Only races that have results are found, not the ones still to be run.
            Search("Search races", "barcelona");
            Wait(() => !Vm(tab).IsBusy);
            Assert.NotEmpty(Rows<RaceModel>());
            Assert.All(Rows<RaceModel>(), r => Assert.True(TestServer.Store.HasResults(TestServer.Store.Race(r.Id)), r.Name));

            Search("Search races", "Nowhere Run");
            Wait(() => !Vm(tab).IsBusy);
            Assert.Empty(Rows<RaceModel>());
            Assert.Contains("No races found.", Texts());

            // Clearing the text restores the unfiltered first page of 20.
            Find<SearchBar>("Search races").Text = "";
            Wait(() => !Vm(tab).IsBusy && Rows<RaceModel>().Count == 20);
        }

        [Fact]
        public void AdvancedFilterChecksTheDistancesShowsItsSummaryAndIsEditedAndReset()
        {
            var tab = OpenTab();
            Press("By race");
            Wait(() => !Vm(tab).IsBusy);
            // The filter button has no text, so it is found by its image file.
            var filterButton = Tree().OfType<Button>().First(b => (b.ImageSource as FileImageSource)?.File == "filtro.png");
            ((IButtonController)filterButton).SendClicked();
            Settle();
            Assert.IsType<ResultsSearchPage>(Screen);

            // Country, region, province, type, month, year: the region list follows the country.
            var pickers = Tree().OfType<Picker>().ToList();
            // The country is chosen first because it fills the region picker, which the next line
            // checks.
            pickers[0].SelectedIndex = pickers[0].Items.IndexOf("Spain");
            Assert.Contains("Catalonia", pickers[1].Items);
            pickers[1].SelectedIndex = pickers[1].Items.IndexOf("Catalonia");
            pickers[2].SelectedIndex = pickers[2].Items.IndexOf("Barcelona");
            pickers[4].SelectedIndex = 0;
            // The year of the races seeded twenty days back, so the latest Cursa and the Milla
            // races fall in it.
            pickers[5].SelectedIndex = pickers[5].Items.IndexOf(Store.Today.AddDays(-20).Year.ToString());
            var distances = Tree().OfType<Entry>().ToList();
            // A minimum of 20 above a maximum of 10 is refused with an alert, and the search page
            // stays open.
            distances[0].Text = "20";
            distances[1].Text = "10";
            Press(Padded("Filter"));
            Assert.Equal(("Error", "The maximum distance must be bigger than the minimum distance."), (LastAlert.Title, LastAlert.Message));
            Assert.IsType<ResultsSearchPage>(Screen);
            // A distance that is not a whole number is refused.
            distances[0].Text = "10.5";
            Press(Padded("Filter"));
            Assert.Equal(("Error", "Format error"), (LastAlert.Title, LastAlert.Message));
            Assert.IsType<ResultsSearchPage>(Screen);

            // 11 to 13 brackets the 12000 m Cursa and leaves out the 1609 m Milla races: entries
            // are read in kilometres while RaceModel.Distance is in metres.
            distances[0].Text = "11";
            distances[1].Text = "13";
            Press(Padded("Filter"));
            Wait(() => Screen == tab && !Vm(tab).IsBusy);
            // The summary is cut to 35 characters.
            var summary = "Spain | Catalonia | Barcelona | ...";
            Assert.Contains(summary, Texts());
            Assert.NotEmpty(Rows<RaceModel>());
            Assert.All(Rows<RaceModel>(), r => Assert.Equal(("Cursa de Prova", 12000), (r.Name, r.Distance)));

            // Editing opens the search page with the filter's values.
            Press(summary);
            Assert.IsType<ResultsSearchPage>(Screen);
            Assert.Equal(("11", "13"), (Tree().OfType<Entry>().First().Text, Tree().OfType<Entry>().Last().Text));
            // Lowering the minimum to 1 lets the 1609 m Milla races in.
            Tree().OfType<Entry>().First().Text = "1";
            Press(Padded("Filter"));
            Wait(() => Screen == tab && !Vm(tab).IsBusy);
            Assert.Contains("Milla de Prova 1", Rows<RaceModel>().Select(r => r.Name));

            // The reset control is found by its ico_run_ko_24.png image; tapping it clears
            // FilterSearch and brings back the unfiltered first page.
            Tap(Tree().OfType<Image>().First(i => (i.Source as FileImageSource)?.File == "ico_run_ko_24.png"));
            Wait(() => !Vm(tab).IsBusy);
            Assert.False(Vm(tab).FilterSearch);
            Assert.Equal(20, Rows<RaceModel>().Count);

            // A minimum alone filters (this year's races, any month).
            ((IButtonController)filterButton).SendClicked();
            Settle();
            // Counting the alerts shown so far lets the later check prove the filter raised none.
            var alerts = Phone.Shown.Count;
            Tree().OfType<Picker>().ElementAt(4).SelectedIndex = 0;
            // Only the minimum is set; the maximum entry keeps the empty text the reset left.
            Tree().OfType<Entry>().First().Text = "20";
            Press(Padded("Filter"));
            Wait(() => Screen == tab && !Vm(tab).IsBusy);
            Assert.Equal(alerts, Phone.Shown.Count);
            Assert.NotEmpty(Rows<RaceModel>());
            // A 20 km minimum means 20000 m or more.
            Assert.All(Rows<RaceModel>(), r => Assert.True(r.Distance >= 20000, r.Name));
        }

        [Fact]
        public void ARaceShowsItsClassificationByPagesItsStatisticsAndItsOtherEditions()
        {
            var tab = OpenTab();
            Press("By race");
            Wait(() => !Vm(tab).IsBusy);
            Search("Search races", "Cursa de Prova");
            Wait(() => !Vm(tab).IsBusy);
            // The first match is the latest edition, as its first runner Zoe Pager 1 shows.
            TapRow(List, Rows<RaceModel>().First());
            var page = Assert.IsType<ResultsTimesViewPage>(Screen);
            var vm = (ViewModels.ResultsTimesViewModel)page.BindingContext;
            // Years being set means the editions picker has been filled.
            Wait(() => !vm.IsBusy && vm.Years != null);

            var list = Tree().OfType<ListView>().Single();
            // Zoe Pager 1 holds position 1 and the fastest time, so leads the classification.
            Assert.Equal("Zoe Pager 1", UserActions.Rows(list).Cast<ResultModel>().First().Runner);
            Assert.Equal(20, UserActions.Rows(list).Count);
            ShowRow(list, UserActions.Rows(list).Last());
            Wait(() => !vm.IsBusy);
            // The second page brings the remaining five of 25.
            Assert.Equal(25, UserActions.Rows(list).Count);
            // The last page was short: showing its last row asks for nothing more.
            ShowRow(list, UserActions.Rows(list).Last());
            Wait(() => !vm.IsBusy);
            Assert.Equal(25, UserActions.Rows(list).Count);

            Press("Statistics");
            var texts = Texts();
            // The best and last times come from the seed's 31 and 55 minutes.
            Assert.Equal(new[] { "Best time", "00:31:00", "Last time", "00:55:00" }, texts.SkipWhile(t => t != "Best time").Take(4));
            Assert.Equal(5, page.FindByName<ChartCaption>("GraphDetails").Values.Count());
            // The chart's numbers add up to the 25 runners of the edition.
            Assert.Equal(25, page.FindByName<PercentChart>("Graph").Values.Sum(v => v.Number));

            var years = Tree().OfType<ListPicker>().Single();
            // Choosing the older edition's year reloads the classification with its single result.
            years.SelectedIndex = years.Items.IndexOf(Store.Today.AddDays(-400).Year.ToString());
            Wait(() => !vm.IsBusy && vm.ResultsTimes.Count == 1);
            Assert.Equal("Xavi Antic", vm.ResultsTimes[0].Runner);
            Assert.True(Tree().OfType<ListView>().Single().IsVisible);
        }

        [Fact]
        public void ByRunnerSearchPagesTheResultsOfThatName()
        {
            var tab = OpenTab();
            Press("By runner");
            Search("Search results", "Zoe Pager");
            // The by-runner section has its own busy flag.
            Wait(() => !Vm(tab).IsBusyResultsRunners);
            // All 25 "Zoe Pager N" results match the name: 20 on the first page, 25 after
            // scrolling.
            Assert.Equal(20, Rows<ResultModel>().Count);
            Assert.All(Rows<ResultModel>(), r => Assert.StartsWith("Zoe Pager", r.Runner));
            ScrollToEnd<ResultModel>(() => Vm(tab).IsBusyResultsRunners);
            Assert.Equal(25, Rows<ResultModel>().Count);

            Search("Search results", "Nobody Atall");
            Wait(() => !Vm(tab).IsBusyResultsRunners);
            Assert.Empty(Rows<ResultModel>());
            Assert.Contains("No runners found.", Texts());
        }

        [Fact]
        public void AFoundResultIsAddedToMyResultsAndTheTabFollows()
        {
            var tab = OpenTab();
            Press("By runner");
            Search("Search results", "Xavi Antic");
            Wait(() => !Vm(tab).IsBusyResultsRunners);
            // The seed gives Xavi Antic a single result, so Single finds exactly one row.
            TapRow(List, Rows<ResultModel>().Single());
            Assert.IsType<ResultRunnerDetailPage>(Screen);
            Assert.Contains("Xavi Antic", Texts());

            // Adding returns to the tab and puts the result first in My results.
            Press(Padded("Add to my results"));
            Wait(() => Screen == tab);
            Assert.Equal("Xavi Antic", Vm(tab).MyResults.First().Runner);
            var zoe = TestServer.Store.Users.Single(u => u.Email == Zoe);
            // On the server, Zoe's stored result ids now include Xavi's result id.
            Assert.Contains(TestServer.Store.Results.Single(r => r.Runner == "Xavi Antic").Id, zoe.Results);

            // A guest is not offered to add it.
            tab = OpenTab(null);
            Press("By runner");
            Search("Search results", "Xavi Antic");
            Wait(() => !Vm(tab).IsBusyResultsRunners);
            TapRow(List, Rows<ResultModel>().Single());
            Assert.DoesNotContain(Padded("Add to my results"), Texts());
        }

        [Fact]
        public void MyResultsPageAndAGuestIsAskedToLogIn()
        {
            var tab = OpenTab();
            Wait(() => !Vm(tab).IsBusyMyResults);
            // Zoe has at least the 25 seeded results, so the first page is full at 20.
            Assert.Equal(20, Rows<ResultModel>().Count);
            ScrollToEnd<ResultModel>(() => Vm(tab).IsBusyMyResults);
            Assert.True(Rows<ResultModel>().Count > 20);

            OpenTab(null);
            Assert.Contains(R.LoginRequiredMessage, Texts());
            // A guest sees the login message and no visible list.
            Assert.DoesNotContain(Tree().OfType<ListView>(), Visible);
        }

        [Fact]
        public void MyResultIsDeletedFromTheActionSheetAndTheListFollows()
        {
            var tab = OpenTab();
            Wait(() => !Vm(tab).IsBusyMyResults);
            var count = Rows<ResultModel>().Count;
            var first = Rows<ResultModel>().First();

            // The queued answer is consumed by the action sheet the next tap shows, so it must be
            // queued before the tap.
            Phone.Answers.Enqueue("Cancel");
            TapRow(List, first);
            Assert.Equal(new[] { "Delete result", "Share", "Post on Facebook", "Cancel" }, LastAlert.Buttons);
            // Cancel leaves the list as it was.
            Assert.Equal(count, Rows<ResultModel>().Count);

            Phone.Answers.Enqueue("Delete result");
            TapRow(List, first);
            Wait(() => Rows<ResultModel>().Count == count - 1);
            Assert.DoesNotContain(first, Rows<ResultModel>());
            // The row's ClasificationId is the result id removed from Zoe's Results on the server.
            Assert.DoesNotContain(first.ClasificationId, TestServer.Store.Users.Single(u => u.Email == Zoe).Results);
        }

        [Fact]
        public void MyResultIsSharedFromTheActionSheetAndFromAFoundResult()
        {
            var tab = OpenTab();
            Wait(() => !Vm(tab).IsBusyMyResults);
            var mine = Rows<ResultModel>().First();
            Phone.Answers.Enqueue("Share");
            TapRow(List, mine);
            // The last intent carries the share intent in its ExtraIntent extra; the test reads
            // that inner intent.
            var send = (Intent)Phone.Intents.Last().GetParcelableExtra(Intent.ExtraIntent);
            Assert.Equal("Share Results", send.GetStringExtra(Intent.ExtraSubject));
            // The seeded place, Terrassa, appears after the race name.
            Assert.Equal($"See my result in {mine.Race} at Terrassa on {mine.Date} with a time of {mine.Time} (shared through JalnoTo) http://www.jalnoto.com/race/{mine.RaceId}",
                send.GetStringExtra(Intent.ExtraText));

            Press("By runner");
            Search("Search results", "Mia Milla");
            Wait(() => !Vm(tab).IsBusyResultsRunners);
            // Milla de Prova 8 is the race seeded with an empty place.
            var found = Rows<ResultModel>().Single(r => r.Race == "Milla de Prova 8");
            TapRow(List, found);
            Press(Padded("Share"));
            // A result with no town says nothing of where.
            send = (Intent)Phone.Intents.Last().GetParcelableExtra(Intent.ExtraIntent);
            Assert.Equal($"See my result in Milla de Prova 8 on {found.Date} with a time of 00:18:00 (shared through JalnoTo) http://www.jalnoto.com/race/{found.RaceId}",
                send.GetStringExtra(Intent.ExtraText));
        }

        [Fact]
        public void ResultIsPostedOnFacebookAfterSigningInThere()
        {
            var tab = OpenTab();
            Wait(() => !Vm(tab).IsBusyMyResults);
            var mine = Rows<ResultModel>().First();
            // Posts from earlier tests remain, so counts are compared against this starting
            // number.
            var posts = FacebookClient.Posts.Count;

            // With no Facebook account on the phone the sign-in is cancelled and nothing is posted.
            Environment.SetEnvironmentVariable("JALNOTO_FACEBOOK_ACCOUNT", null);
            Phone.Answers.Enqueue("Post on Facebook");
            TapRow(List, mine);
            // Nothing should appear, so a fixed settle replaces a wait for a condition.
            Settle(500);
            Assert.Equal(posts, FacebookClient.Posts.Count);

            // The finally clears the variable again, so later tests start without an account.
            Environment.SetEnvironmentVariable("JALNOTO_FACEBOOK_ACCOUNT", "2001;Zoe Pager;zoe@example.com");
            try
            {
                Phone.Answers.Enqueue("Post on Facebook");
                TapRow(List, mine);
                Wait(() => FacebookClient.Posts.Count == posts + 1, "the post");
                // The posted link is the race's page on the site.
                Assert.Equal($"http://www.jalnoto.com/race/{mine.RaceId}", FacebookClient.Posts.Last().Parameters["link"]);

                Press("By runner");
                Search("Search results", "Mia Milla");
                Wait(() => !Vm(tab).IsBusyResultsRunners);
                // Found results can be posted too, with the same message text that sharing uses.
                TapRow(List, Rows<ResultModel>().First());
                Press(Padded("Post on Facebook"));
                Wait(() => FacebookClient.Posts.Count == posts + 2, "the second post");
                Assert.StartsWith("See my result in Milla de Prova", (string)FacebookClient.Posts.Last().Parameters["message"]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("JALNOTO_FACEBOOK_ACCOUNT", null);
            }
        }
    }
}
