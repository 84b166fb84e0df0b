/*
 * Gives shared code a SQLite.Net connection to one database file in the app's personal folder. It
 * is registered as the Android ISQLite dependency.
 */
using System;
using SQLite.Net;
using Xamarin.Forms;
using Dralelor.Core.Interfaces;
using System.IO;
using SQLite.Net.Platform.XamarinAndroid;
[assembly: Dependency(typeof(SQLite_Android))]

public class SQLite_Android : ISQLite
{
    public SQLite_Android() { }
    public SQLiteConnection GetConnection()
    {
        var sqliteFilename = "MasterDB.db3";
        // On Xamarin.Android, Personal resolves to the app's private files directory.
        string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        var path = Path.Combine(documentsPath, sqliteFilename);

        var platform = new SQLitePlatformAndroid();

        // Return the database connection 
        
        return new SQLite.Net.SQLiteConnection(platform, path);
    }
}
