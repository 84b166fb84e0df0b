using JalnoTo.Models;
using Xunit;

namespace JalnoTo.Tests
{
    /// <summary>
    /// The session rules that logging in, the Facebook sign-in and logging out rest on.
    /// </summary>
    [Collection("App")]
    public class SessionTests
    {
        [Fact]
        public void SessionKeepsItsUserAndTellsEveryFacebookTokenAndEnds()
        {
            var session = UserModel.Instance;
            session.User = null;
            Assert.NotNull(session.User);

            session.UserName = "ana@example.com";
            Assert.Equal("ana@example.com", session.User.Name);

            var told = 0;
            ChangedEventHandler count = (s, e) => told++;
            session.FacebookChanged += count;
            session.FacebookToken = "fb-token";
            session.FacebookToken = "";
            session.FacebookChanged -= count;
            Assert.Equal(2, told);

            session.IsLogin = true;
            session.CloseSession();
            Assert.False(session.IsLogin);
            Assert.Null(session.UserName);
            Assert.Null(session.User.AccessToken);
        }
    }
}
