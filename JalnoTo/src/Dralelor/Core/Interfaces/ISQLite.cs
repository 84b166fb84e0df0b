using SQLite.Net;

namespace Dralelor.Core.Interfaces
{
    /// <summary>
    /// Gives the platform's connection to the app's local database.
    /// </summary>
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
