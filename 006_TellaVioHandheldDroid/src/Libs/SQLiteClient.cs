/*
 * Implements ISQLite on Android around one SQLite database file in the documents folder.
 * GetConnection opens a single async connection lazily and reuses it. ResetDatabase and
 * NewDatabase can delete the file and clear the cached connection, so the next GetConnection opens
 * a fresh one. NewDatabase also compares the stored database version with the current constant,
 * drops an outdated file and saves the current version.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SQLite;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Constants;
using TellaVio.HandheldRepository.Libs;


namespace TellaVio.Handheld.Droid.Libs
{
    public class SQLiteClient : ISQLite
    {
        SQLiteAsyncConnection db;
        private string id = Guid.NewGuid().ToString("N");

        public SQLiteClient()
        {
        }
        public SQLiteAsyncConnection GetConnection([CallerMemberName] string propertyName = "")
        {
            // The connection is created on the first call and then shared by all callers until db
            // is set to null; propertyName is not used.
            if (db == null)
            { db = new SQLiteAsyncConnection(DBPath, false); }

             return db;
        }

        public void TestCorrupt()
        {
            // The working file is replaced by a copy of TellaVio.Handheld2.db3 from the same
            // folder, and File.Copy throws if that file does not exist.
            File.Delete(DBPath);

            string fileName = "TellaVio.Handheld2.db3";
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            var path = System.IO.Path.Combine(documentsPath, fileName);

            File.Copy(path, DBPath);
        }

        public void ResetDatabase(byte[] newFile = null)
        {
            // Close pooled connections so the file is released and the next open uses the new file.
            SQLiteAsyncConnection.ResetPool();
            var ex = File.Exists(DBPath);
            if (ex)
            { File.Delete(DBPath); }
            db = null;
            // A null or empty array leaves no file behind, so the next connection starts an empty
            // database.
            if (newFile != null && newFile.Length > 0)
            {
                File.WriteAllBytes(DBPath, newFile);
            }
        }

        public Task<byte[]> GetSqlFile()
        {
            throw new NotSupportedException();
         }

        public bool NewDatabase {
            get {
                var ex = File.Exists(DBPath);
                var version = Settings.DatabaseVersion;
                // A stored version of -1 never causes a delete; for example, a stored 3 against a
                // current 4 deletes the existing file.
                if ((version != -1) && (version != Constants.CURRENT_DATABASE_VERSION) && ex)
                {
                    File.Delete(DBPath);
                    ex = false;
                    db = null;
                }
                Settings.DatabaseVersion = Constants.CURRENT_DATABASE_VERSION;

                // Reading this property changes state, and it returns true when no file existed or
                // when the file was just deleted.
                return !ex;
            }
        }
        public string DBPath
        {
            get {
                string fileName = "TellaVio.Handheld.db3";
                string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                var path = System.IO.Path.Combine(documentsPath, fileName);
                return path;
            }
        }
        public string ID { get { return id; } }
    }

}
