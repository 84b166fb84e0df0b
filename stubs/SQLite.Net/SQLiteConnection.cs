// Stand-in for SQLite.Net-PCL (not served by any registry): the few members JalnoTo calls,
// handed on to sqlite-net-pcl, whose connection does the real work.
using System.Collections;

namespace SQLite.Net.Interop
{
    /// <summary>The platform a connection runs on; sqlite-net-pcl finds its native library itself.</summary>
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    public class SQLitePlatformAndroid : Interop.ISQLitePlatform
    {
    }
}

namespace SQLite.Net
{
    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        public SQLiteConnection(Interop.ISQLitePlatform platform, string databasePath) : base(databasePath)
        {
        }

        public int InsertOrReplaceAll(IEnumerable objects)
        {
            return InsertAll(objects, "OR REPLACE");
        }
    }
}
