/*
 * Opens a SQLite.Net connection to TelnorexDataBase.db3 inside a Telnorex subfolder of the app's
 * personal folder. The folder and any missing parent folders are created on first use, and each
 * call builds a new connection object.
 */
using System;
using System.IO;
using Telnorex.DataAccess.Databases;
using Telnorex.DataAccess.Interfaces;
using SQLite.Net;
using SQLite.Net.Platform.XamarinAndroid;
using File = Java.IO.File;

namespace Telnorex.Droid.Services
{
    public class SqLiteConn : ISqLite
    {
        public SQLiteConnection GetConnection() {
            var sqliteFilename = "TelnorexDataBase.db3";
            // The app's personal folder; the database lives in a "Telnorex" subfolder.
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            var path = new File(documentsPath + "/Telnorex/");
            if (!path.Exists())
            {
                path.Mkdirs();
            }
            // Combines the folder path from the Java File object with the database file name.
            var pathFile = Path.Combine(path.Path, sqliteFilename);

            // Return the database connection 
            return new SQLiteConnection(new SQLitePlatformAndroid(), pathFile);
        }
    }
}
