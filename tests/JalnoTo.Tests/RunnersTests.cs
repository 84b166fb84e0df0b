using System;
using System.Linq;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.Server;
using JalnoTo.Services;
using JalnoTo.ViewModels;
using JalnoTo.Views.Pages.Runners;
using JalnoTo.Xamls.Pages.Menu;
using JalnoTo.Xamls.Pages.PrivateMessages;
using Xamarin.Forms;
using Xunit;
using static JalnoTo.Tests.UserActions;
using R = JalnoTo.Properties.Resources;

namespace JalnoTo.Tests
{
    /// <summary>
    /// The runners tab: search, friends, a runner's page, follow and unfollow, private messages.
    /// Runners whose data a test changes are registered for that test.
    /// </summary>
    [Collection("App")]
    public class RunnersTests
    {
        readonly AppFixture _app;

        public RunnersTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>Registers a runner on the server (password "secret"): its e-mail and id.</summary>
        internal static (string Email, int Id) Register(string name)
        {
            var email = name + "@example.com";
            // Registration must return 1; the new id is then read back from the store by the
            // e-mail.
            Assert.Equal(1, new UserService().Register(new Login { Name = name, Email = email, Pass = "secret" }).Result);
            return (email, TestServer.Store.Users.Single(u => u.Email == email).Id);
        }

        /// <summary>
        /// Already accepted and read, so both runners count as friends without any request being
        /// answered.
        /// </summary>
        internal static void MakeFriends(int a, int b) =>
            TestServer.Store.Friends.Add(new Friendship { From = a, To = b, Accepted = true, Read = true, Date = DateTime.Now });

        /// <summary>ButtonDralelor pads its text with two spaces each side.</summary>
        internal static string Padded(string text) => "  " + text + "  ";

        /// <summary>The list the screen shows (the runners page keeps its other list hidden).</summary>
        internal static ListView List => Tree().OfType<ListView>().First(l => ((VisualElement)l.Parent).IsVisible);

        /// <summary>
        /// The current screen's binding context is cast to BaseViewModel; a screen with another
        /// context makes the cast throw.
        /// </summary>
        internal static void WaitIdle() => Wait(() => !((BaseViewModel)Screen.BindingContext).IsBusy, "the page to load");

        /// <summary>Puts the cursor in the editor, as a tap on it does.</summary>
        internal static Editor FocusEditor()
        {
            // Single makes the screen hold exactly one editor.
            var editor = Tree().OfType<Editor>().Single();
            ((IVisualElementController)editor).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            return editor;
        }

        /// <summary>The runners tab selected by a logged-in runner (IndexPage calls LoadData).</summary>
        ResultsRunnersPage OpenTab(string email, string password = "secret")
        {
            _app.LogIn(email, password);
            // Index 3 of the tab bar is the runners tab.
            var tab = (ResultsRunnersPage)_app.OpenTab(3);
            Settle();
            return tab;
        }

        /// <summary>
        /// A sub-list is chosen by tapping the ImageAndLabel whose label matches the caption.
        /// </summary>
        static void SelectList(string caption) => Tap(Tree().OfType<ImageAndLabel>().Single(t => t.Label.Text == caption));

        static string Name(object row) => ((RunnerModel)row).Name;

        [Fact]
        public void SearchFindsRunnersByNamePageByPageAndAGuestGetsNoList()
        {
            // 21 runners pager00 to pager20, one more than the 20 rows of a first page; the
            // two-digit format makes pager20 the last.
            for (var i = 0; i < 21; i++) Register("pager" + i.ToString("00"));
            OpenTab("ana@example.com", "secret1");
            SelectList(R.Runners);

            Search(R.Runner, "nobody");
            // A search with no match shows the empty-filter text instead of rows.
            Wait(() => Texts().Contains(R.NoRunnersFilter), "no match");

            Search(R.Runner, "pager");
            Wait(() => Rows(List).Count == 20, "the first page");
            ShowRow(List, Rows(List).Last());
            Wait(() => Rows(List).Count == 21, "the next page");
            Assert.Equal("pager20", Name(Rows(List).Last()));
            Assert.DoesNotContain(R.NoRunnersFilter, Texts());

            // After closing the session the same tab shows the login message and an empty friends
            // list.
            UserModel.Instance.CloseSession();
            var guestTab = (ResultsRunnersPage)_app.OpenTab(3);
            Assert.Contains(R.LoginRequiredMessage, Texts());
            Assert.Empty(((RunnerViewModel)guestTab.BindingContext).Friends);
        }

        [Fact]
        public void MyFriendsShowWhenTheTabOpens()
        {
            OpenTab("ana@example.com", "secret1");

            // Ana's two friends come from the store's existing data and show without choosing a
            // list.
            Wait(() => Rows(List).Count == 2, "the friends");
            Assert.Equal(new[] { "Jordi Ferrer", "Pablo López" }, Rows(List).Select(Name));
        }

        [Fact]
        public void RunnersPageShowsTheNameAndTheResultsPageByPage()
        {
            var runner = Register("resultful");
            // 21 existing result ids are given to the new runner, one more than a page.
            TestServer.Store.User(runner.Id).Results.AddRange(TestServer.Store.Results.Take(21).Select(r => r.Id));
            OpenTab("ana@example.com", "secret1");
            SelectList(R.Runners);
            Search(R.Runner, "resultful");
            Wait(() => Rows(List).Count == 1, "the runner");

            TapRow(List, Rows(List)[0]);
            Assert.IsType<RunnerDetailPage>(Screen);
            Assert.Contains("resultful", Texts());
            Wait(() => Rows(List).Count == 20, "the first results");
            ShowRow(List, Rows(List).Last());
            Wait(() => Rows(List).Count == 21, "the next results");
        }

        [Fact]
        public void FollowAsksTheRunnerAndUnfollowTakesTheFriendOffTheList()
        {
            var me = Register("follower");
            var other = Register("followed");
            var friend = Register("oldfriend");
            MakeFriends(me.Id, friend.Id);
            OpenTab(me.Email);

            SelectList(R.Runners);
            Search(R.Runner, "followed");
            Wait(() => Rows(List).Count == 1, "the runner");
            TapRow(List, Rows(List)[0]);
            WaitIdle();
            Press(Padded(R.Follow));
            // A follow leaves a pending request (Accepted false) on the server and goes back to
            // the runners tab.
            Wait(() => TestServer.Store.Friends.Any(f => f.From == me.Id && f.To == other.Id && !f.Accepted) && Screen is ResultsRunnersPage,
                "the request");

            SelectList(R.PrivacyFriends);
            // Only oldfriend is listed, since the follow request is not accepted.
            Assert.Equal(new[] { "oldfriend" }, Rows(List).Select(Name));
            TapRow(List, Rows(List)[0]);
            WaitIdle();
            Press(Padded(R.UnFollow));
            Wait(() => Rows(List).Count == 0, "the friends list to follow");
            // The list empties first; the server's friendship removal is awaited separately.
            Wait(() => !TestServer.Store.AreFriends(me.Id, friend.Id), "the server");
        }

        [Fact]
        public void MessageToAFriendNeedsATextAndReachesTheFriend()
        {
            var me = Register("writer");
            var friend = Register("reader");
            MakeFriends(me.Id, friend.Id);
            OpenTab(me.Email);
            Wait(() => Rows(List).Count == 1, "the friend");
            TapRow(List, Rows(List)[0]);
            WaitIdle();

            Press(Padded(R.PrivateMessageSendMessage));
            Assert.IsType<PrivateMessageDetailPageView>(Screen);
            Press(R.Send);
            // Sending with no text shows the empty-content message and no message is stored.
            Wait(() => Texts().Contains(R.PrivateMessageEmptyContentSend), "the check");

            var editor = FocusEditor();
            // The editor starts empty after the refused send.
            Assert.Equal("", editor.Text);
            editor.Text = "See you at the start";
            Press(R.Send);
            Wait(() => Screen is RunnerDetailPage, "the message page to close");
            Assert.Contains(TestServer.Store.Messages, m => m.Sender == me.Id && m.Receiver == friend.Id && m.Content == "See you at the start");
        }

        [Fact]
        public void ReceivedMessagesOpenMarkedReadAndTakeAReply()
        {
            _app.LogIn("ana@example.com", "secret1");
            // Tab 4 holds the private messages cell.
            _app.OpenTab(4);
            TapCell(R.PrivateMessageMainHeader);
            Assert.IsType<PrivateMessagesPageView>(Screen);
            var list = Tree().OfType<ListView>().Single();
            Wait(() => Rows(list).Count >= 2, "the messages");
            var fromPablo = Rows(list).Cast<PrivateMessage>().First(m => m.Content == "¿Corres la maratón de Sevilla?");

            TapRow(list, fromPablo);
            Assert.IsType<PrivateMessageDetailPageView>(Screen);
            Assert.Contains("pablolm", Texts());
            // Opening the message marks it read on the server.
            Wait(() => TestServer.Store.Messages.Single(m => m.Id == fromPablo.Id).IsRead, "the message marked read");
            WaitIdle();
            FocusEditor().Text = "Sí, ens veiem";
            Press(R.Send);
            Wait(() => Screen is PrivateMessagesPageView, "the message page to close");
            // The reply goes from sender id 1 back to the original message's sender.
            Assert.Contains(TestServer.Store.Messages, m => m.Sender == 1 && m.Receiver == fromPablo.Sender && m.Content == "Sí, ens veiem");

            _app.LogIn(Register("lonely").Email, "secret");
            // A freshly registered runner has no messages, so the inbox page shown directly must
            // show the empty text.
            _app.Show(new NavigationPage(new PrivateMessagesPageView()));
            Wait(() => Texts().Contains(R.NoPrivateMessages), "the empty inbox");
        }
    }
}
