/*
 * Builds the app's first page and keeps the signed-in user in step with the local database.
 * GetLoginPage opens the database and creates its tables. It then seeds the country, region and
 * province lists when they are empty, loads any stored user into the UserModel singleton and
 * returns the navigation root. Each Save method copies a value into that singleton, writes its
 * User back through Database and marks the session as logged in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalnoTo.Helpers;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.Properties;
using JalnoTo.Services;
using JalnoTo.Views.Pages;
using Xamarin.Forms;

namespace JalnoTo
{
    public class App
    {
        /// <summary>
        /// Set by GetLoginPage, or lazily by Database. CargarDatos saves through this field
        /// directly, so it must already be set when that method runs.
        /// </summary>
        private DralelorDatabase _database;

        public Page GetLoginPage()
        {
            _database = new DralelorDatabase();
            _database.CreateAllTables();
            // CargarDatos has no await inside, so its whole body runs before the call returns and
            // LoadProfile sees a seeded database.
            CargarDatos();
            LoadProfile();
            return GetMainPage();
        }

        public Page GetMainPage()
        {
            // Only iOS and Android get the accent bar colour, white bar text and the Calendar
            // title; other platforms get a plain navigation page.
            if (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android)
            {
                return new NavigationPage(new IndexPage())
                {
					BarBackgroundColor = PrinotorBaseColors.Accent,
					BarTextColor = Color.White,
                    Title = Resources.Calendar
                };
            }
            return new NavigationPage(new IndexPage());
        }

        public void LoadProfile()
        {
            var userData = Database.GetUser();

            if (userData != null)
            {
                UserModel.Instance.User = userData;

                // A stored user with no access token is still loaded, but IsLogin is left as it
                // was.
                if (!string.IsNullOrEmpty(userData.AccessToken))
                {
                    UserModel.Instance.IsLogin = true;
                }
            }
        }

        public void SaveToken(string token)
        {
            if (!string.IsNullOrWhiteSpace(token))
            {
                UserModel.Instance.User.AccessToken = token;
                var user = UserModel.Instance.User;
                Database.SaveUser(user);
                UserModel.Instance.IsLogin = true;

            }
        }

        public void SaveUserName(string userName)
        {
            if (!string.IsNullOrWhiteSpace(userName))
            {
                UserModel.Instance.UserName = userName;
                var user = UserModel.Instance.User;
                Database.SaveUser(user);
                UserModel.Instance.IsLogin = true;

            }
        }

        public void SaveProfile()
        {
            var user = UserModel.Instance.User;
            Database.SaveUser(user);

            // IsLogin is only ever set to true here; an empty token does not clear it.
            if (!string.IsNullOrEmpty(user.AccessToken))
                UserModel.Instance.IsLogin = true;

        }

        public DralelorDatabase Database
        {
            get { return _database ?? (_database = new DralelorDatabase()); }
        }

        public async Task CargarDatos()
        {
            var country = Database.GetCountryItems();


            // Each table is seeded only when it is empty, so later runs add nothing.
            if (!country.Any())
            {
                var listcountry = new List<CountryModel>();
                foreach (JalnoTo.Helpers.Country variable in Data.Countries)
                {
                    listcountry.Add(new CountryModel { Name = variable.Name });
                }
                _database.SaveData(listcountry);
                country = Database.GetCountryItems();
            }
            var ccaa = Database.GetCcaaItems();
            // Regions are seeded before provinces because each province looks up its region's ID
            // by name in this list.
            if (!ccaa.Any())
            {
                var listccaa = new List<CcaaModel>();
                foreach (Ccaa variable in Data.Ccaas)
                {
                    listccaa.Add(new CcaaModel { Name = variable.Name, IdCountry = variable.IdCountry });
                }
                _database.SaveData(listccaa);
                ccaa = Database.GetCcaaItems();
            }
            var province = Database.GetProvinceItems();
            if (!province.Any())
            {
                var listProvince = new List<ProvinceModel>();
                foreach (var seedProvince in Data.Provinces)
                {
                    // First throws InvalidOperationException when no region name matches exactly,
                    // which stops the seeding before any province is saved.
                    var idccaa = ccaa.First(x => x.Name.Equals(seedProvince.NameCcaa)).ID;
                    listProvince.Add(new ProvinceModel { Name = seedProvince.Name, IdCcaa = idccaa, Area = seedProvince.Area });
                }
                _database.SaveData(listProvince);
                province = _database.GetProvinceItems();
            }
        }
    }
}
