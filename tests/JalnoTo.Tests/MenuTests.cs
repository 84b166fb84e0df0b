/*
 * Opens the menu tab as a logged-in runner and checks the pages it leads to: profile, edition,
 * password change and e-mail, friend requests, private messages, the Facebook switch, rating the
 * app, the terms and log out. OpenMenu logs in through the fixture, which stores the session and
 * relaunches the app on tab 4. Changes are checked on screen, in the store's records (Stored) and
 * in the local DralelorDatabase. Tests that change a runner's data first make a new account with
 * Register, and such accounts log in with "secret". Handlers subscribed to MessagingCenter are
 * removed in finally blocks so they do not outlive the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using JalnoTo.Helpers;
using JalnoTo.Helpers.MenuCell;
using JalnoTo.Models;
using JalnoTo.Server;
using JalnoTo.Services;
using JalnoTo.ViewModels;
using JalnoTo.Views.Pages;
using JalnoTo.Views.Pages.Runners;
using JalnoTo.Xamls.Pages.Login;
using JalnoTo.Xamls.Pages.Menu;
using JalnoTo.Xamls.Pages.Profile;
using Xamarin.Forms;
using Xunit;
using static JalnoTo.Tests.RunnersTests;
using static JalnoTo.Tests.UserActions;
using R = JalnoTo.Properties.Resources;

namespace JalnoTo.Tests
{
    /// <summary>
    /// The menu tab and the pages it opens. Runners whose data a test changes are registered for
    /// that test.
    /// </summary>
    [Collection("App")]
    public class MenuTests
    {
        readonly AppFixture _app;
        /// <summary>
        /// The same local database the app reads and writes, used to seed its cache and read back
        /// what it kept.
        /// </summary>
        readonly DralelorDatabase _database = new DralelorDatabase();

        public MenuTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>The menu tab selected by a logged-in runner whose user is stored, as a login
        /// leaves it.</summary>
        MenuPageView OpenMenu(string email, string password = "secret")
        {
            _app.LogIn(email, password);
            var menu = (MenuPageView)_app.OpenTab(4);
            WaitIdle();
            return menu;
        }

        /// <summary>
        /// The menu's cells, taken from its single TableView with the sections flattened; Single
        /// throws when the screen has no TableView or more than one.
        /// </summary>
        internal static IEnumerable<Cell> Cells => Tree().OfType<TableView>().Single().Root.SelectMany(section => section);

        /// <summary>
        /// The one text cell with this label; its Detail shows counts such as unread messages.
        /// </summary>
        static TextCell Entry(string text) => Cells.OfType<TextCell>().Single(c => c.Text == text);


        /// <summary>
        /// The store's record for the id, read live so Waits see the server's changes.
        /// </summary>
        static User Stored(int id) => TestServer.Store.User(id);

        [Fact]
        public void HeaderShowsTheCachedProfileThenTheServersAndTheProfilePageEveryField()
        {
            // With the cache emptied and a cached profile under id 1, a menu built before any load
            // must show the cached name.
            _database.RemoveAllCache();
            _database.SetProfileDB(new ProfileModel { Id = 1, DisplayName = "cached ana" });
            _app.LogIn("ana@example.com", "secret1");
            var menu = new MenuPageView();
            Assert.Contains("cached ana", Texts(menu));

            // Through the tab, the server's display name replaces the cached one.
            OpenMenu("ana@example.com", "secret1");
            Assert.Contains("anapuig", Texts());

            TapCell(R.MyProfile);
            Assert.IsType<ProfilePageView>(Screen);
            WaitIdle();
            var shown = Texts();
            foreach (var text in new[] { R.Name + ": ", "Ana", "Puig", "ana@example.com", "Club Atletisme Barcelona", "AX1234",
                "Carrer de Mallorca 100", "08036", "Barcelona", "Spain", "Catalonia", "Female", "12345678Z" })
                Assert.Contains(text, shown);
        }

        [Fact]
        public void EditionChecksTheRequiredFieldsAndTheServerAndHeaderFollow()
        {
            var me = Register("editor");
            // Privacy 3 is expected to appear as PrivacyPrivate on the edition page.
            Stored(me.Id).Privacy = 3;
            Stored(me.Id).Country = "Portugal";
            OpenMenu(me.Email);
            TapCell(R.ProfileEdit);
            Assert.IsType<ProfileEditionPageView>(Screen);
            Assert.Contains(R.PrivacyPrivate, Texts());

            // Saving with required fields empty gives SomeFields; a malformed e-mail gives
            // EmailFormat.
            Press(R.Save);
            Assert.Equal(R.SomeFields, LastAlert.Message);
            Type(R.Name, "Edu");
            Type(R.Email, "edu@");
            Press(R.Save);
            Assert.Equal(R.EmailFormat, LastAlert.Message);

            Type(R.Email, "editor@example.com");
            Type(R.Username, "edu");
            Type(R.Club, "Runners Girona");
            // A valid save returns to the menu, whose header shows the new user name before the
            // server is checked.
            Press(R.Save);
            Assert.IsType<MenuPageView>(Screen);
            Assert.Contains("edu", Texts());
            Wait(() => Stored(me.Id).DisplayName == "edu", "the server");
            Assert.Equal(("Edu", "Runners Girona"), (Stored(me.Id).Name, Stored(me.Id).Club));

            // The e-mail alone is changed and reaches the store.
            TapCell(R.ProfileEdit);
            Type(R.Email, "edu@runners.info");
            Press(R.Save);
            Wait(() => Stored(me.Id).Email == "edu@runners.info", "the new e-mail");

            // A user name another runner already has is refused with NoProfile.
            TapCell(R.ProfileEdit);
            Type(R.Username, "anapuig");
            Press(R.Save);
            Wait(() => LastAlert.Message == R.NoProfile, "the refusal of a taken user name");
        }

        [Fact]
        public void PasswordChangeChecksTheEntriesAndTheNewOneLogsIn()
        {
            var me = Register("changer");
            OpenMenu(me.Email);
            TapCell(R.ChangePassword);

            // Each pair breaks one rule in turn: empty, short, then different; the error text must
            // be on screen.
            foreach (var (password, repeat, error) in new[] { ("", "", R.AllFields), ("abc", "abc", R.ShortPass), ("abcdef", "abcdeg", R.PassMatch) })
            {
                Type(R.PutNewPassword, password);
                Type(R.PutRepeatPassword, repeat);
                Press(Padded(R.Ok));
                Assert.Contains(error, Texts());
            }

            // Only the repeat is retyped; the new password field still holds "abcdef" from the
            // last round.
            Type(R.PutRepeatPassword, "abcdef");
            Press(Padded(R.Ok));
            Wait(() => Screen is MenuPageView, "the page to close");
            // A login with the new password must return a non-empty answer.
            Assert.NotEqual("", new UserService().Login(me.Email, "abcdef").Result);
        }

        [Fact]
        public void PasswordEmailIsSentForTheProfilesAddress()
        {
            var me = Register("forgetful");
            OpenMenu(me.Email);

            TapCell(R.SendPassword);
            // The mail counts as sent once the store gives the runner a temporary password.
            Wait(() => Stored(me.Id).TempPass != null, "the recovery mail");
        }

        [Fact]
        public void FriendRequestsAreCountedOpenedReadAndAcceptedOrRejected()
        {
            var me = Register("popularrunner");
            var asker = Register("askerrunner");
            var other = Register("otherasker");
            foreach (var from in new[] { asker.Id, other.Id })
                TestServer.Store.Friends.Add(new Friendship { From = from, To = me.Id, Date = DateTime.Now });
            var counts = new List<int>();
            // Every count published under the Notifications message is kept, so the last one can
            // be checked.
            MessagingCenter.Subscribe<UserModel, int>(this, MessageCenterEnum.Notifications.ToString(), (s, count) => counts.Add(count));
            try
            {
                _app.LogIn(me.Email, "secret");
                // A runners page built after the login gives the view model whose friend list must
                // follow the accept.
                var runners = (RunnerViewModel)new ResultsRunnersPage().BindingContext;
                OpenMenu(me.Email);
                // The menu shows "2" and the last published count is 2.
                Assert.Equal(("2", 2), (Entry(R.Notifications).Detail, counts.Last()));

                TapCell(R.Notifications);
                var list = Tree().OfType<ListView>().Single();
                Wait(() => Rows(list).Count == 2, "the requests");
                TapRow(list, Rows(list).Cast<NotificationsModel>().Single(n => n.Id == asker.Id));
                WaitIdle();
                // Opening a request marks it read in the store.
                Assert.True(TestServer.Store.Friends.Single(f => f.From == asker.Id).Read);
                Press(Padded(R.Accept));
                // After accepting, one request is left, the two runners are friends and the
                // runners tab lists the new friend.
                Wait(() => Screen.Title == R.Notifications && Rows(list).Count == 1, "the list to follow");
                Assert.True(TestServer.Store.AreFriends(me.Id, asker.Id));
                Wait(() => runners.Friends.Any(f => f.Name == "askerrunner"), "the runners tab");

                TapRow(list, Rows(list)[0]);
                WaitIdle();
                // Rejecting removes the request from the store and leaves the list empty.
                Press(Padded(R.Reject));
                Wait(() => Texts().Contains(R.NoNotifications), "the empty list");
                Assert.DoesNotContain(TestServer.Store.Friends, f => f.From == other.Id);

                Back();
                // Back on the menu both the cell and the published count reach 0.
                Wait(() => Entry(R.Notifications).Detail == "0" && counts.Last() == 0, "the count");
            }
            finally
            {
                MessagingCenter.Unsubscribe<UserModel, int>(this, MessageCenterEnum.Notifications.ToString());
            }
        }

        [Fact]
        public void UnreadMessagesAreCountedOnTheMenuAndAMessageIsReadAndDeleted()
        {
            var me = Register("inboxrunner");
            var from = Register("inboxwriter");
            var messages = TestServer.Store.Messages;
            foreach (var text in new[] { "First note", "Second note" })
                messages.Add(new Message { Id = Store.Next(messages.Select(m => m.Id)), Sender = from.Id, Receiver = me.Id, Content = text, Date = Store.Now() });
            OpenMenu(me.Email);
            Assert.Equal("2", Entry(R.PrivateMessageMainHeader).Detail);

            TapCell(R.PrivateMessageMainHeader);
            var list = Tree().OfType<ListView>().Single();
            Wait(() => Rows(list).Count == 2, "the messages");
            TapRow(list, Rows(list).Cast<PrivateMessage>().Single(m => m.Content == "First note"));
            WaitIdle();
            // Two Backs return from the message and the list to the menu, where one message is
            // still unread.
            Back();
            Back();
            Wait(() => Entry(R.PrivateMessageMainHeader).Detail == "1", "the count");

            TapCell(R.PrivateMessageMainHeader);
            list = Tree().OfType<ListView>().Single();
            Wait(() => Rows(list).Count == 2, "the messages");
            var second = Rows(list).Cast<PrivateMessage>().Single(m => m.Content == "Second note");
            // The row's cell is found by its index among the templated items, and its delete
            // action is activated as a long press would.
            var cell = ((ITemplatedItemsView<Cell>)list).TemplatedItems[Rows(list).IndexOf(second)];
            ((IMenuItemController)cell.ContextActions.Single(a => a.Text == R.PrivateMessageDelete)).Activate();
            Wait(() => Rows(list).Count == 1, "the list without it");
            Assert.DoesNotContain(second.Id, Rows(list).Cast<PrivateMessage>().Select(m => m.Id));
            // The store keeps the message and marks it deleted by the receiver.
            Assert.True(messages.Single(m => m.Id == second.Id).DeletedByReceiver);
        }

        [Fact]
        public void FacebookSwitchConnectsThroughTheSignInAndDisconnects()
        {
            const string Account = "JALNOTO_FACEBOOK_ACCOUNT";
            OpenMenu(Register("social").Email);
            var facebook = Cells.OfType<MenuSwitchCell>().Single().ConnectSwitch;
            try
            {
                // With no account set, the sign-in is cancelled and the switch turns off again.
                facebook.IsToggled = true;
                Wait(() => !facebook.IsToggled, "the cancelled sign-in");

                Environment.SetEnvironmentVariable(Account, "fb77;Social;social@example.com");
                facebook.IsToggled = true;
                // After the sign-in the token is held in memory and in the stored user, and the
                // switch stays on.
                Wait(() => !string.IsNullOrEmpty(UserModel.Instance.FacebookToken), "the sign-in");
                Assert.True(facebook.IsToggled);
                Assert.Equal(UserModel.Instance.FacebookToken, _database.GetUser().FacebookToken);

                // Turning the switch off empties the token in both places.
                facebook.IsToggled = false;
                Assert.Equal(("", ""), (UserModel.Instance.FacebookToken, _database.GetUser().FacebookToken));
            }
            finally
            {
                Environment.SetEnvironmentVariable(Account, null);
            }
        }

        [Fact]
        public void RateAppKeepsTheAnswerAndRatedOpensTheStore()
        {
            var me = Register("rater");
            OpenMenu(me.Email);
            // Intents before the test, so the check can show that "later" opens nothing.
            var intents = Phone.Intents.Count;

            // Queues the answer the rating dialog will get.
            Phone.Answers.Enqueue(R.RateAppLater);
            TapCell(R.RateApp);
            // "Later" is kept as the answer and starts no intent.
            Wait(() => _database.GetRateApp()?.Answer == RateAppMessage.Later, "the answer");
            Assert.Equal(intents, Phone.Intents.Count);

            Phone.Answers.Enqueue(R.RateAppRated);
            TapCell(R.RateApp);
            // "Rated" is recorded on the server and kept locally, and a store intent is started.
            Wait(() => Stored(me.Id).AppRated && _database.GetRateApp().Answer == RateAppMessage.Rated, "the server and the kept answer");
            Assert.Equal("market://details?id=com.quatadex.runedia", Phone.Intents.Last().Data.ToString());
        }

        [Fact]
        public void TermsOpenReadOnly()
        {
            OpenMenu("ana@example.com", "secret1");

            TapCell(R.RegisterTermsOfUse);
            Assert.IsType<ConditionsPageView>(Screen);
            // Opened from the menu, the terms hide their buttons.
            Assert.False(Screen.FindByName<VisualElement>("ButtonsStackLayout").IsVisible);
        }

        [Fact]
        public void LogOutEndsTheSessionEmptiesTheListsAndShowsTheLogin()
        {
            var me = Register("leaver");
            MakeFriends(me.Id, Register("stayer").Id);
            _app.LogIn(me.Email, "secret");
            var runners = (RunnerViewModel)new ResultsRunnersPage().BindingContext;
            OpenMenu(me.Email);
            // Waits until the friend list and the cached profile are loaded, so the log out has
            // something to empty.
            Wait(() => runners.Friends.Count == 1 && _database.GetProfileDB(me.Id) != null, "the friends and the profile");

            // Logging out ends the session, deletes the stored user and cached profile, empties
            // the friend list and shows the login page.
            TapCell(R.Logout);
            Assert.False(UserModel.Instance.IsLogin);
            Assert.Null(_database.GetUser());
            Assert.Null(_database.GetProfileDB(me.Id));
            Assert.Empty(runners.Friends);
            Assert.IsType<LoginPage>(Screen);
        }
    }
}
