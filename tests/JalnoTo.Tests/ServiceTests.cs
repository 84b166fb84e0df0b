using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalnoTo.Models;
using JalnoTo.Services;
using Newtonsoft.Json;
using Xunit;

namespace JalnoTo.Tests
{
    /// <summary>
    /// The client's own rules that only the server makes visible: how the services build a
    /// filtered search and read the replies of registration and password reset.
    /// </summary>
    [Collection("App")]
    public class ServiceTests
    {
        public ServiceTests() => TestServer.EnsureStarted();

        [Fact]
        public async Task CalendarSearchSendsEveryFilterAndPagesByTwenty()
        {
            var calendar = new CalendarService();
            var filter = new FilterModel { Region = "Catalonia", Type = "road", MinDistance = 5000, MaxDistance = 10000 };
            var races = await calendar.GetCalendarFilter<List<RaceModel>>(0, filter);
            Assert.NotEmpty(races);
            Assert.All(races, r =>
            {
                Assert.Equal("road", r.Type);
                Assert.InRange(r.Distance, 5000, 10000);
                Assert.True(r.Date >= DateTime.Today);
            });
            var store = TestServer.Store;
            Assert.All(races, r => Assert.Equal("Catalonia", store.Races.Single(x => x.Id == r.Id).Region));

            var all = await calendar.GetCalendarRaces<List<RaceModel>>(0);
            var next = await calendar.GetCalendarRaces<List<RaceModel>>(1);
            Assert.Equal(20, all.Count);
            Assert.Empty(all.Select(r => r.Id).Intersect(next.Select(r => r.Id)));
        }

        [Fact]
        public async Task ResultsSearchSendsMinimumAndMaximumDistanceUnderTheirOwnNames()
        {
            var races = await new ResultService().GetRaceResultsFiltredByText<List<RaceModel>>(0,
                new FilterModel { MinDistance = 10000, MaxDistance = 21097 });
            Assert.NotEmpty(races);
            Assert.All(races, r => Assert.InRange(r.Distance, 10000, 21097));
            Assert.All(races, r => Assert.True(r.Date < DateTime.Today));
        }

        [Fact]
        public async Task RegisterAndResetPasswordReadTheServersAnswers()
        {
            var users = new UserService();
            var email = $"new{Guid.NewGuid():N}@example.com";
            var account = new Login { Name = "newrunner" + email.Substring(3, 6), Email = email, Pass = "first1" };
            Assert.Equal(1, await users.Register(account));
            Assert.Equal(-2, await users.Register(account));

            Assert.True(await users.ChangeTempPass(email));
            Assert.False(await users.ResetPassword(email, "not-the-one", "second2"));
            var temp = TestServer.Store.Users.Single(u => u.Email == email).TempPass;
            Assert.True(await users.ResetPassword(email, temp, "second2"));
            Assert.Equal("", await users.Login(email, "first1"));
            var token = JsonConvert.DeserializeObject<Token>(await users.Login(email, "second2"));
            Assert.False(string.IsNullOrEmpty(token.AccessToken));
        }
    }
}
