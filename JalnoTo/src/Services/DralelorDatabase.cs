/*
 * Wraps one SQLite connection, obtained from a platform service, and offers synchronous reads and
 * writes for the app's models. Every method after the constructor serializes on a single static
 * lock. Countries, regions and provinces get CRUD methods where an ID of zero means a new row.
 * Dashboard lists are cached by clearing a table and refilling it with rows numbered from zero,
 * then read back as their model types. User, profile, rating and per-user filter data sit in small
 * tables read through FirstOrDefault, and CreateAllTables has to run before any other method
 * touches a table.
 */
using System;
using Dralelor.Core.Interfaces;
using JalnoTo.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite.Net;
using Xamarin.Forms;
using JalnoTo.Models.DatabaseModels;
using System.Diagnostics;

namespace JalnoTo.Services
{
    /// <summary>
    /// A simple database class that provides basic SQLite plumbing and 
    /// cached storage for the app's models.
    /// </summary>
    public class DralelorDatabase
    {
        /// <summary>
        /// Assigned once in the constructor and shared by every method, so all later access goes
        /// through Locker.
        /// </summary>
        private readonly SQLiteConnection _database;//platform dependent Database implementation.

        /// <summary>
        /// Default constructor for our DB.  It obtains the platform specific
        /// SQLite connection.
        /// </summary>
        public DralelorDatabase()
        {
            try
            {
                // Get resolves the ISQLite implementation registered for the running platform. If
                // none is registered it yields null, and the next line throws.
                var sqlite = DependencyService.Get<ISQLite>();
                _database = sqlite.GetConnection();

            }
            catch (Exception ex)
            {
                // The error is only logged before being rethrown, so construction fails and no
                // instance exists without a connection.
                Debug.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates every table the other methods read or write, one by one in this order. It must
        /// run before those methods, or their queries find no table.
        /// </summary>
        public void CreateAllTables()
        {
            try
            {
                lock (Locker)
                {
                    _database.CreateTable<CountryModel>();
                    _database.CreateTable<CcaaModel>();
                    _database.CreateTable<ProvinceModel>();
                    _database.CreateTable<UserDataModel>();
                    _database.CreateTable<DBCalendar>();
                    _database.CreateTable<DBScheduler>();
                    _database.CreateTable<DBRecommended>();
                    _database.CreateTable<DBResultsRaces>();
                    _database.CreateTable<DBMyResults>();
                    _database.CreateTable<DBMyFriends>();
                    _database.CreateTable<ProfileModel>();
                    _database.CreateTable<RateModel>();
                    _database.CreateTable<FilterModel>();
                    _database.CreateTable<DBFilterWithUserModel>();
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown so a failed schema setup still reaches the caller; tables
                // created before the failing one remain.
                Debug.WriteLine(ex.Message);
                throw;
            }
        }

        public IEnumerable<CountryModel> GetCountryItems()
        {
            lock (Locker)
            {
                // ToList runs the query while the lock is held, so the caller gets a filled list
                // rather than a deferred query that would use the connection later, outside the
                // lock.
                return _database.Table<CountryModel>().Select(i => i).ToList();
            }
        }

        public CountryModel GetCountryItem(int id) 
        {
            lock (Locker) 
            {
                // Yields null when no row has this ID.
                return _database.Table<CountryModel>().FirstOrDefault(x => x.ID == id);
            }
        }

        public int SaveData<T>(List<T> items)
        {
            lock (Locker)
            {
                // The true argument asks SQLite.Net to run all the inserts in one transaction; the
                // result is the count of rows inserted.
                return _database.InsertAll(items, true);
            }
        }

        public int SaveCountryItem(CountryModel item) 
        {
            lock (Locker) 
            {
                // An ID of zero marks an item not yet stored, so it is inserted; any other ID
                // updates the row with that primary key. The result is the item's ID after an
                // update, but Insert's return value, the count of rows added, after an insert.
                if (item.ID != 0) 
                {
                    _database.Update(item);
                    return item.ID;
                }
                else 
                {
                    return _database.Insert (item);
                }
            }
        }

        public int RemoveCountryItem(CountryModel item) 
        {
            lock (Locker) 
            {
                // Delete matches the row by the item's primary key and returns how many rows were
                // removed.
                return _database.Delete(item);
            }
        }

        #region CcaaModels

        public IEnumerable<CcaaModel> GetCcaaItems()
        {
            lock (Locker)
            {
                return _database.Table<CcaaModel>().Select(i => i).ToList();
            }
        }

        public IEnumerable<CcaaModel> GetCcaaItemsFromIdCountry(int idCountry)
        {
            lock (Locker)
            {
                // For example, idCountry 3 returns only regions whose IdCountry is 3; an unknown
                // id gives an empty list, not null.
                return _database.Table<CcaaModel>().Select(i => i).Where(x => x.IdCountry == idCountry).ToList();
            }
        }

        public CcaaModel GetCcaaItem(int id) 
        {
            lock (Locker) 
            {
                return _database.Table<CcaaModel>().FirstOrDefault(x => x.ID == id);
            }
        }

        public int SaveCcaaItem(CcaaModel item) 
        {
            lock (Locker) 
            {
                // Same ID-zero rule and the same two kinds of return value as SaveCountryItem.
                if (item.ID != 0) 
                {
                    _database.Update(item);
                    return item.ID;
                }
                else 
                {
                    return _database.Insert (item);
                }
            }
        }

        public int RemoveCcaaItem(CcaaModel item) 
        {
            lock (Locker) 
            {
                return _database.Delete(item);
            }
        }

        #endregion

        #region ProvincesModels

        public IEnumerable<ProvinceModel> GetProvinceItems()
        {
            lock (Locker)
            {
                return _database.Table<ProvinceModel>().Select(i => i).ToList();
            }
        }

        public IEnumerable<ProvinceModel> GetProvinceItemsFromCcaa(int idCcaa)
        {
            lock (Locker)
            {
                // Keeps only provinces whose IdCcaa matches; no match gives an empty list.
                return _database.Table<ProvinceModel>().Select(i => i).Where(x => x.IdCcaa == idCcaa).ToList();
            }
        }

        public ProvinceModel GetProvinceItem(int id) 
        {
            lock (Locker) 
            {
                return _database.Table<ProvinceModel>().FirstOrDefault(x => x.ID == id);
            }
        }

        public int SaveProvinceItem(ProvinceModel item) 
        {
            lock (Locker) 
            {
                if (item.ID != 0) 
                {
                    _database.Update(item);
                    return item.ID;
                }
                else 
                {
                    return _database.Insert (item);
                }
            }
        }

        public int RemoveProvinceItem(ProvinceModel item) 
        {
            lock (Locker) 
            {
                return _database.Delete(item);
            }
        }

        #endregion

        #region USER DATA

        public void SaveUser(UserDataModel user)
        {
            lock (Locker)
            {
                // InsertOrReplace overwrites a row with the same primary key instead of adding a
                // second one.
                _database.InsertOrReplace(user);
            }
        }

        public void SaveFacebookToken(string facebookToken)
        {
            lock (Locker)
            {
                // Only the first stored user receives the token; with an empty table nothing is
                // written and the token is dropped.
                UserDataModel user = _database.Table<UserDataModel>().Select(i => i).FirstOrDefault();

                if(user != null)
                {
                    user.FacebookToken = facebookToken;

                    _database.InsertOrReplace(user);
                }
            }
        }

        public UserDataModel GetUser()
        {
            lock (Locker)
            {
                // Yields null when no user has been saved or after RemoveUser.
                return _database.Table<UserDataModel>().Select(i => i).FirstOrDefault();
            }
        }

        public void RemoveUser()
        {
            lock (Locker)
            {
                // Errors from clearing the table are caught and ignored, so callers cannot tell
                // whether the user row was removed.
                try
                {
                    _database.DeleteAll<UserDataModel>();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region DashBoard

        /// <summary>
        /// Marked async but contains no await, so the whole body runs synchronously on the caller's
        /// thread and the returned task is already complete; await is not allowed inside a lock
        /// block anyway.
        /// </summary>
        public async Task SetCalendar(IEnumerable<RaceModel> races)
        {
            lock (Locker)
            {
                // Clearing first makes the table hold exactly the given races, dropping rows left
                // from earlier calls.
                _database.DeleteAll<DBCalendar>();

                List<DBCalendar> dbList = new List<DBCalendar>();

                // IdDB numbers rows by position, so three races get 0, 1 and 2; keys stay unique
                // within one call even when two races share an Id.
                var contadorId = 0;

                foreach (RaceModel item in races)
                {
                    dbList.Add(new DBCalendar
                    {
                        IdDB = contadorId++,
                        Id = item.Id,
                        Name = item.Name,
                        Area = item.Area,
                        Canceled = item.Canceled,
                        Date = item.Date,
                        Distance = item.Distance,
                        Editions = item.Editions,
                        Place = item.Place,
                        Type = item.Type
                    });
                }

                _database.InsertOrReplaceAll(dbList);
            }
        }

        public IEnumerable<RaceModel> GetCalendar()
        {
            lock (Locker)
            {
                // Earliest date first. Returning the DBCalendar list as IEnumerable of RaceModel
                // needs DBCalendar to convert to RaceModel by reference.
                return _database.Table<DBCalendar>().OrderBy(x => x.Date).ToList();
            }
        }

        /// <summary>
        /// Same clear-and-refill pattern as SetCalendar, applied to the DBScheduler table.
        /// </summary>
        public async Task SetScheduler(IEnumerable<RaceModel> races)
        {
            lock (Locker)
            {
                _database.DeleteAll<DBScheduler>();

                List<DBScheduler> dbList = new List<DBScheduler>();

                var contadorId = 0;

                foreach (RaceModel item in races)
                {
                    dbList.Add(new DBScheduler
                    {
                        IdDB = contadorId++,
                        Id = item.Id,
                        Name = item.Name,
                        Area = item.Area,
                        Canceled = item.Canceled,
                        Date = item.Date,
                        Distance = item.Distance,
                        Editions = item.Editions,
                        Place = item.Place,
                        Type = item.Type
                    });
                }

                _database.InsertOrReplaceAll(dbList);
            }
        }

        public IEnumerable<RaceModel> GetScheduler()
        {
            lock (Locker)
            {
                // Latest date first, the reverse of the calendar order.
                return _database.Table<DBScheduler>().OrderByDescending(x => x.Date).ToList();
            }
        }

        /// <summary>
        /// Same clear-and-refill pattern, applied to the DBRecommended table.
        /// </summary>
        public async Task SetRecommended(IEnumerable<RaceModel> races)
        {
            lock (Locker)
            {
                _database.DeleteAll<DBRecommended>();

                List<DBRecommended> dbList = new List<DBRecommended>();

                var contadorId = 0;

                foreach (RaceModel item in races)
                {
                    dbList.Add(new DBRecommended
                    {
                        IdDB = contadorId++,
                        Id = item.Id,
                        Name = item.Name,
                        Area = item.Area,
                        Canceled = item.Canceled,
                        Date = item.Date,
                        Distance = item.Distance,
                        Editions = item.Editions,
                        Place = item.Place,
                        Type = item.Type
                    });
                }

                _database.InsertOrReplaceAll(dbList);
            }
        }

        public IEnumerable<RaceModel> GetRecommended()
        {
            lock (Locker)
            {
                // Latest date first, like the scheduler.
                return _database.Table<DBRecommended>().OrderByDescending(x => x.Date).ToList();
            }
        }

        /// <summary>
        /// Same clear-and-refill pattern, applied to the DBResultsRaces table.
        /// </summary>
        public async Task SetResultsRaces(IEnumerable<RaceModel> races)
        {
            lock (Locker)
            {
                _database.DeleteAll<DBResultsRaces>();

                List<DBResultsRaces> dbList = new List<DBResultsRaces>();

                var contadorId = 0;

                foreach (RaceModel item in races)
                {
                    dbList.Add(new DBResultsRaces
                    {
                        IdDB = contadorId++,
                        Id = item.Id,
                        Name = item.Name,
                        Area = item.Area,
                        Canceled = item.Canceled,
                        Date = item.Date,
                        Distance = item.Distance,
                        Editions = item.Editions,
                        Place = item.Place,
                        Type = item.Type
                    });
                }

                _database.InsertOrReplaceAll(dbList);
            }
        }

        public IEnumerable<RaceModel> GetResultsRaces()
        {
            lock (Locker)
            {
                // No ordering is applied, so rows come back in whatever order SQLite returns them.
                var results = _database.Table<DBResultsRaces>();
                // Cast does not convert; it succeeds only if each row object is itself a
                // RaceModel. The list is made inside the lock.
                return results.Cast<RaceModel>().ToList();
            }
        }

        /// <summary>
        /// Same clear-and-refill pattern, but it copies ResultModel fields such as time and runner
        /// into DBMyResults rows.
        /// </summary>
        public async Task SetMyResults(IEnumerable<ResultModel> races)
        {
            lock (Locker)
            {
                _database.DeleteAll<DBMyResults>();

                List<DBMyResults> dbList = new List<DBMyResults>();

                var contadorId = 0;

                foreach (ResultModel item in races)
                {
                    dbList.Add(new DBMyResults
                    {
                        IdDB = contadorId++,
                        ClasificationId = item.ClasificationId,
                        Date = item.Date,
                        Distance = item.Distance,
                        ImportId = item.ImportId,
                        Place = item.Place,
                        Race = item.Race,
                        RaceId = item.RaceId,
                        Runner = item.Runner,
                        Time = item.Time,
                        Year = item.Year
                    });
                }

                _database.InsertOrReplaceAll(dbList);
            }
        }

        public IEnumerable<ResultModel> GetMyResults()
        {
            lock (Locker)
            {
                var results = _database.Table<DBMyResults>();
                // Same as GetResultsRaces: the list is made inside the lock, and each row must
                // itself be a ResultModel for Cast to succeed.
                return results.Cast<ResultModel>().ToList();
            }
        }

        /// <summary>
        /// Same clear-and-refill pattern, copying each RunnerModel's contact and friendship fields
        /// into DBMyFriends rows.
        /// </summary>
        public async Task SetMyFriends(IEnumerable<RunnerModel> friends)
        {
            lock (Locker)
            {
                _database.DeleteAll<DBMyFriends>();

                List<DBMyFriends> dbList = new List<DBMyFriends>();

                var contadorId = 0;

                foreach (RunnerModel item in friends)
                {
                    dbList.Add(new DBMyFriends
                    {
                        IdDB = contadorId++,
                        Address = item.Address,
                        Date = item.Date,
                        City = item.City,
                        Id = item.Id,
                        IsFriend = item.IsFriend,
                        Name = item.Name,
                        Picture = item.Picture
                    });
                }

                _database.InsertOrReplaceAll(dbList);
            }
        }

        public IEnumerable<RunnerModel> GetMyFriends()
        {
            lock (Locker)
            {
                var results = _database.Table<DBMyFriends>();
                // Same pattern: rows must already be RunnerModel instances, and the query runs
                // inside the lock.
                return results.Cast<RunnerModel>().ToList();
            }
        }

        /// <summary>
        /// Empties the six dashboard caches and the profile table. Country, region, province, user,
        /// rating and filter tables keep their rows.
        /// </summary>
        public void RemoveAllCache()
        {
            lock (Locker)
            {
                _database.DeleteAll<DBCalendar>();
                _database.DeleteAll<DBMyFriends>();
                _database.DeleteAll<DBMyResults>();
                _database.DeleteAll<DBRecommended>();
                _database.DeleteAll<DBResultsRaces>();
                _database.DeleteAll<DBScheduler>();
                _database.DeleteAll<ProfileModel>();
            }
        }

        public async Task SetProfileDB(ProfileModel profile)
        {
            lock (Locker)
            {
                // Replaces any stored profile with the same primary key, or adds the profile as a
                // new row.
                _database.InsertOrReplace(profile);
            }
        }

        public ProfileModel GetProfileDB(int id)
        {
            lock (Locker)
            {
                // Returns the first stored profile, or null when the table is empty, for example
                // right after RemoveAllCache.
                return _database.Table<ProfileModel>().FirstOrDefault();
            }
        }

        public async Task SetRateApp(RateModel rate)
        {
            lock (Locker)
            {
                // Deleting first leaves this rating as the only row, so GetRateApp's
                // FirstOrDefault returns it.
                _database.DeleteAll<RateModel>();
                _database.InsertOrReplace(rate);
            }
        }

        public RateModel GetRateApp()
        {
            lock (Locker)
            {
                return _database.Table<RateModel>().FirstOrDefault();
            }
        }

        #endregion

        #region Filter

        /// <summary>
        /// Stores one filter row per user name, reusing that user's row when it exists. A null
        /// filter instead deletes the user's rows.
        /// </summary>
        public async Task SetFilterToUser(FilterModel filterModel, string userName)
        {
            lock (Locker)
            {
                if (filterModel == null)
                {
                    // Deletes every row with this user name, including several if duplicates
                    // exist, and stops without writing anything.
                    _database.Table<DBFilterWithUserModel>().Delete(x => x.UserName == userName);

                    return;
                }

                // All rows are loaded so the code can both find this user and compute a new UserId
                // from the existing ones.
                var listas = _database.Table<DBFilterWithUserModel>().ToList();

                var db = new DBFilterWithUserModel();

                if (listas.Any(x => x.UserName == userName))
                {
                    // Reusing the found row keeps its UserId and other stored fields, so only the
                    // filter and name below change.
                    db = listas.FirstOrDefault(x => x.UserName == userName);
                }
                else if (listas.Any())
                {
                    // A new user gets one more than the highest UserId in use; with rows holding 1
                    // and 4 the new one gets 5.
                    db.UserId = listas.Max(x => x.UserId) + 1;
                }
                else
                {
                    // In an empty table the first user starts at 1.
                    db.UserId = 1;
                }

                db.filterModel = filterModel;
                db.UserName = userName;

                // Whether this replaces or adds a row depends on the row's primary key.
                _database.InsertOrReplace(db);
            }
        }

        public FilterModel GetFilterToUser(string userName)
        {
            lock (Locker)
            {
                // Yields null when the user has no row. Otherwise the stored row is returned, and
                // DBFilterWithUserModel must convert implicitly to FilterModel for this to
                // compile.
                return _database.Table<DBFilterWithUserModel>().FirstOrDefault(x => x.UserName == userName);
            }
        }

        #endregion

        /// <summary>
        /// Static, so every DralelorDatabase instance serializes on this one object, even though
        /// each instance holds its own connection.
        /// </summary>
        private static readonly object Locker = new object();
    }
}
