/*
 * Gives each instance its own SQLite database file in the system temp folder, named with a fresh
 * GUID, and hands out one lazily opened async connection to it. GetConnection opens that
 * connection on its first call and reuses it. ResetDatabase and reading NewDatabase both close the
 * connection synchronously and delete the file, so the next GetConnection opens a new connection
 * against a new or replaced file. ResetDatabase can seed the file with supplied bytes, and
 * GetSqlFile reads the current file back whole.
 */
using Microsoft.Extensions.Hosting;
using SQLite;
using System;
using System.IO;
using System.Threading.Tasks;
using TellaVio.HandheldRepository.Libs;

namespace TellaVio.Web.Libs
{
    public class ISQLite_Web : ISQLite
    {
        public int LastDatabaseVersion { get; set; } = 1;

        private string dbpath;
        private SQLiteAsyncConnection db;
        private readonly string TEMPFOLDER = Path.GetTempPath();
        /// <summary>
        /// The GUID in the name stops two instances, even in separate processes, from sharing one
        /// temp file.
        /// </summary>
        private readonly string FILENAME = $"TellaVio.Handheld.{Guid.NewGuid().ToString("N")}.db3";

        /// <summary>
        /// ID is its own GUID and does not match the one in the file name.
        /// </summary>
        private string id = Guid.NewGuid().ToString("N");

        public ISQLite_Web()
        {
            dbpath = Path.Combine(TEMPFOLDER, FILENAME);
        }

        /// <summary>
        /// Opens the connection on first use and reuses it until ResetDatabase or NewDatabase clears it.
        /// </summary>
        public SQLiteAsyncConnection GetConnection([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (db == null)
            {
                db = new SQLiteAsyncConnection(DBPath, false);
                Console.WriteLine("dbpath=" + dbpath);
            }
            return db;
        }



        public void TestCorrupt()
        {
            File.Delete(DBPath);
            String dbName = "TellaVio.Handheld2.db3";

            String paths2 = Environment.GetFolderPath(Environment.SpecialFolder.Personal); //Documents dir

            String filename2 = Path.Combine(paths2, dbName);

            File.Copy(filename2, DBPath);

        }

        public void ResetDatabase(byte[] newFile = null)
        {
            CloseConnection();
            bool exists = File.Exists(DBPath);
            if (exists)
                File.Delete(DBPath);
            db = null;
            // A null or empty array leaves no file in place after the delete.
            if (newFile?.Length > 0)
                File.WriteAllBytes(DBPath, newFile);
        }

        private void CloseConnection()
        {
            if (db != null)
            {
                // Blocks on the async close so the connection no longer holds the file open when
                // the caller deletes it.
                db.CloseAsync().GetAwaiter().GetResult();
                db = null;
            }
        }

        public async Task<byte[]> GetSqlFile()
        {
            byte[] result = File.ReadAllBytes(DBPath);
            return result;
        }

        /// <summary>
        /// Reading this property has side effects: it closes the connection and deletes the file.
        /// It then returns true, because a file that existed is deleted before the result is taken.
        /// </summary>
        public bool NewDatabase
        {
            get
            {
                CloseConnection();
                bool files = File.Exists(DBPath);
                if (files)
                {
                    File.Delete(DBPath);
                    files = false;
                }
                return !files;
            }
        }

        public String DBPath { get { return dbpath; } }

        public string ID { get { return id; } }

    }
}
