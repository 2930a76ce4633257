/*
 * Base class that installs and upgrades an application database from versioned SQL script files,
 * and reads and writes settings in the ApplicationSetting and clientapp tables. Subclasses supply
 * the script folder name, connections, existence checks and a hook that runs before installation.
 * InstallTables reads the installed version (0 when the table or value is missing) and gathers
 * schema and data scripts whose file-name version is higher. It then runs them in version order
 * inside one transaction, running each schema script's data scripts right after it. Every settings
 * accessor opens its own connection and uses Dapper.
 */
using TellaVio.Entities;
using Dapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace TellaVio.Installer.Libs
{
    public abstract class DatabaseInstaller
    {
        protected string _server;
        protected string _database;
        protected string _username;
        protected string _password;
        protected string _connectionString;
        /// <summary>
        /// Scripts are looked up under sqlScripts/&lt;DatabaseType&gt;/schema and
        /// sqlScripts/&lt;DatabaseType&gt;/data below this folder.
        /// </summary>
        public static string appDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        public abstract string DatabaseType { get; }
        private int commandTimeout = 300;


        public DatabaseInstaller(string server, string database, string username, string password, string connectionString)
        {
            _server = server;
            _database = database;
            _username = username;
            _password = password;
            _connectionString = connectionString;


        }

        /// <summary>
        /// DoInstallation runs synchronously, so once the version lookup completes, the caller
        /// waits for the whole upgrade.
        /// </summary>
        public async Task InstallTables()
        {
            DoInstallation(await GetVersionNumber());
        }
        public async Task<double> GetVersionNumber()
        {
            double retVal = 0;
            // A missing settings table counts as version 0, so every script file counts as newer.
            if (await AppSettingsTableExists() == false)
            {
                return 0;
            }
            using (DbConnection conn = GetConnection())
            {
                string sql = "select Version from ApplicationSetting";
                // Reads the first column of the first row; an empty table gives null, which the
                // next check turns into 0.
                string tempVersionNumber = await conn.ExecuteScalarAsync<string>(sql);

                if (string.IsNullOrEmpty(tempVersionNumber))
                {
                    return 0;

                }
                retVal = GetNumericVersion(tempVersionNumber);
            }
            return retVal;
        }
        /// <summary>
        /// Keeps the first dot and drops any later ones. Example: "2.1.3" has its dot at index 1,
        /// becomes "213" and then "2.13". It is parsed with the invariant culture, so '.' is the
        /// separator on every locale.
        /// </summary>
        private double GetNumericVersion(string tempVersionNumber)
        {
            //first, cache the decimal position
            int decimalPosition = tempVersionNumber.IndexOf('.');
            tempVersionNumber = tempVersionNumber.Replace(".", "");
            if (decimalPosition != -1)
                tempVersionNumber = tempVersionNumber.Substring(0, decimalPosition) + "." + tempVersionNumber.Substring(decimalPosition);
            return Convert.ToDouble(tempVersionNumber, CultureInfo.InvariantCulture);
        }
        private void DoInstallation(double versionNumber)
        {
            try
            {
                ArrayList schemaFiles = GetInstallFiles(versionNumber, Path.Combine("sqlScripts", this.DatabaseType, "schema"));
                ArrayList dataFiles = GetInstallFiles(versionNumber, Path.Combine("sqlScripts", this.DatabaseType, "data"));
                // The hook runs after the script files are gathered but before the connection and
                // transaction are created.
                DoBeforeInstallation();

                // All schema and data scripts share this one transaction and are committed
                // together at the end.
                using (IDbConnection conn = GetConnection())
                using (IDbTransaction trans = conn.BeginTransaction())
                {
                    foreach (SqlFile s in schemaFiles)
                    {

                        if (s.Version > versionNumber)
                        {
                            double versionIncrease;
                            // The next schema script's version bounds which data scripts belong to
                            // this one; the last schema script gets 0, meaning no bound. Example:
                            // schema 1.1 and 1.3 with data 1.1, 1.2, 1.3 and 1.4. At 1.1, data 1.1
                            // and 1.2 run; at 1.3, data 1.3 and 1.4 run.
                            int indexOf = schemaFiles.IndexOf(s);
                            if (indexOf < schemaFiles.Count - 1)
                            {
                                SqlFile tempSqlFile = (SqlFile)schemaFiles[indexOf + 1];
                                versionIncrease = tempSqlFile.Version;
                            }
                            else
                            {
                                versionIncrease = 0;
                            }

                            // The label is used only in error messages, for example "SCHEMA1.2".
                            RunTransaction("SCHEMA" + s.Version.ToString(), s.SQL, conn, trans);
                            var tempNumericVersion = s.Version.ToString();
                            //run data for that version now
                            foreach (SqlFile d in dataFiles)
                            {
                                if (d.Version >= s.Version)
                                {
                                    if (d.Version < versionIncrease || versionIncrease == 0)
                                    {
                                        RunTransaction("DATA" + d.Version.ToString(), d.SQL, conn, trans);
                                    }
                                }
                            }
                        }

                    }
                    // Reached only when every script succeeded; otherwise RunTransaction has
                    // already rolled back and thrown.
                    trans.Commit();//batch it all in one
                }

            }
            catch (Exception exp)
            {
                throw new Exception("A problem arose during the data installation: " + exp.Message);
            }
        }
        /// <summary>
        /// Runs each block of a script separated by a blank line (CRLF CRLF or LF LF) as its own
        /// command inside the shared transaction.
        /// </summary>
        public void RunTransaction(string filename, string schemaData, IDbConnection connection, IDbTransaction transaction)
        {
            // Empty text runs nothing; text read by GetInstallFiles always ends with an added ";".
            if (schemaData.Length > 0)
            {
                // A single statement that contains a blank line is sent as two separate commands.
                // Example: "A\r\n\r\nB" gives "A" and "B".
                string[] scripts = schemaData.Split(new string[] {"\r\n\r\n", "\n\n"}, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    
                    foreach (var script in scripts)
                    {
                        if (script.Length > 0)
                        {
                            connection.Execute(script, transaction: transaction);
                        }

                    }

                }
                catch (Exception e)
                {
                    try
                    {
                        // Rolling back ends the shared transaction, so the caller must not commit;
                        // the throw below prevents that.
                        transaction.Rollback();

                    }
                    catch (System.Data.SqlClient.SqlException exp)
                    {
                        // Only a SqlException from the rollback is wrapped; any other rollback
                        // error propagates unchanged.
                        throw new Exception("There was a problem rolling back the seed data transaction after an exception occured: " + exp.Message);

                    }
                    throw new Exception("There was a problem running the installation sql script [" + filename + "]: " + e.Message);


                }

            }

        }
        
        /// <summary>
        /// Reads the version from the part of the file name before the first '-', so
        /// "1.2-tables.sql" gives 1.2. Only files above versionNumber are kept, each with ";"
        /// appended, and the list is sorted ascending through SqlFile.CompareTo. A missing folder
        /// or a name without a numeric prefix aborts the gathering.
        /// </summary>
        private ArrayList GetInstallFiles(double versionNumber, string partialPath)
        {
            ArrayList fileLines = new ArrayList();
            ArrayList sqlFiles = new ArrayList();
            string[] filenames = Directory.GetFiles(Path.Combine(appDirectory, partialPath));
            if (filenames != null && filenames.Length != 0)
            {
                for (int j = 0; j < filenames.Length; j++)
                {
                    try
                    {
                        string filename = filenames[j];
                        string versionNum = (Path.GetFileName(filenames[j]).Split('-')[0]);
                        // Parsed directly, unlike GetNumericVersion, so a prefix with two dots
                        // throws here.
                        double versionDouble = Convert.ToDouble(versionNum, CultureInfo.InvariantCulture);

                        if (versionDouble > versionNumber)
                        {
                            TextReader tr = File.OpenText(filenames[j]);
                            SqlFile sqlFile = new SqlFile(($"{tr.ReadToEnd()};"), versionDouble);
                            sqlFiles.Add(sqlFile);

                        }
                    }
                    catch (Exception exp)
                    {
                        throw new Exception($"Error in gathering sql files: {exp.Message}");
                    }
                }
            }
            sqlFiles.Sort();
            return sqlFiles;
        }

       
        /// <summary>
        /// Success only means GetConnection returned without throwing; on failure the exception
        /// message is passed out through error.
        /// </summary>
        public bool CheckConnection(out string error)
        {
            try
            {
                error = string.Empty;
                bool tableExists = false;
                using (DbConnection conn = GetConnection())
                {
                    tableExists = true;
                }
                return tableExists;
            }
            catch (Exception exp) {
                error = exp.Message;
                return false;
            
            }


        }
        public abstract Task<bool> DatabaseExists(string databaseName);
        public abstract Task<bool> AppSettingsTableExists();
        /// <summary>
        /// Every caller here uses the default argument.
        /// </summary>
        public abstract DbConnection GetConnection(bool withDatabase=true);
        public abstract Task<bool> CreateDatabase(string databaseName);
        /// <summary>
        /// Called once per DoInstallation, before the transaction begins.
        /// </summary>
        protected abstract void DoBeforeInstallation();

        /// <summary>
        /// Like the getters that follow, opens its own connection and reads a single column of
        /// ApplicationSetting; an empty table gives null.
        /// </summary>
        public async Task<string> GetAuthServer()
        {
            string retVal = null;
            using (DbConnection conn = GetConnection())
            {
                string sql = "select authenticationserver from ApplicationSetting";
                retVal = await conn.ExecuteScalarAsync<string>(sql);
            }
            return retVal;
        }
        public async Task<string> GetWebClientID()
        {
            string retVal = null;
            using (DbConnection conn = GetConnection())
            {
                string sql = "select webclientid from ApplicationSetting";
                retVal = await conn.ExecuteScalarAsync<string>(sql);
            }
            return retVal;
        }
        public async Task<string> GetWebClientSecret()
        {
            string retVal = null;
            using (DbConnection conn = GetConnection())
            {
                string sql = "select webclientsecret from ApplicationSetting";
                retVal = await conn.ExecuteScalarAsync<string>(sql);
            }
            return retVal;
        }
        public async Task<string> GetMobileClientID()
        {
            string retVal = null;
            using (DbConnection conn = GetConnection())
            {
                string sql = "select mobileclientid from ApplicationSetting";
                retVal = await conn.ExecuteScalarAsync<string>(sql);
            }
            return retVal;
        }
        public async Task<string> GetMobileClientSecret()
        {
            string retVal = null;
            using (DbConnection conn = GetConnection())
            {
                string sql = "select mobileclientsecret from ApplicationSetting";
                retVal = await conn.ExecuteScalarAsync<string>(sql);
            }
            return retVal;
        }

        public async Task<bool?> GetUsesLocalStorage()
        {
            bool? retVal;
            using (DbConnection conn = GetConnection())
            {
                string sql = "select webclientuselocalstorage from ApplicationSetting";
                // Nullable read, so a NULL column or a missing row comes back as null rather than
                // false.
                retVal = await conn.ExecuteScalarAsync<bool?>(sql);
            }
            return retVal;
        }

        public async Task<bool> GetAuthenticationServerUsesJwt()
        {
            bool retVal=true;
            using (DbConnection conn = GetConnection())
            {
                string sql = "select AuthenticationServerUsesJwt from ApplicationSetting";
                // Non-nullable read: unlike GetUsesLocalStorage, a missing value cannot be
                // reported as null.
                retVal = await conn.ExecuteScalarAsync<bool>(sql);
            }
            return retVal;
        }
        public async Task<string> GetIntrospectThumbprint()
        {
            string retVal = null;
            using (DbConnection conn = GetConnection())
            {
                string sql = "select IntrospectThumbprint from ApplicationSetting";
                retVal = await conn.ExecuteScalarAsync<string>(sql);
            }
            return retVal;
        }

        public async Task<List<ClientApp>> GetClientApps()
        {
            using (DbConnection conn = GetConnection())
            {
                return (await conn.QueryAsync<ClientApp>("select * from clientapp")).ToList();
            }
        }

        /// <summary>
        /// Gives every client except the two built-in IDs a new 50-character secret and stores it.
        /// It returns all rows, with the new secrets set on the changed ones.
        /// </summary>
        public async Task<List<ClientApp>> ResetClientAppSecrets()
        {
            using (DbConnection conn = GetConnection())
            {
                var clientApps= await conn.QueryAsync<ClientApp>("select * from clientapp");
                foreach (var clientApp in clientApps)
                {
                    // The comparison is case-sensitive, so a differently cased ID gets a new
                    // secret.
                    if ((clientApp.ClientID != "TellaVioMobile") &&                        (clientApp.ClientID != "tellavio.web")) {
                        clientApp.Secret = ClientApp.GenerateSecret(50);
                        await conn.ExecuteAsync("update clientapp set secret=@Secret WHERE clientid=@ClientID", 
                            new { clientApp.Secret, clientApp.ClientID});
                    }
                }
                return clientApps.ToList();
            }
        }



        /// <summary>
        /// The update has no WHERE clause, so it writes every ApplicationSetting row. The scalar
        /// result is assigned to a parameter and not used.
        /// </summary>
        public async Task SetAuthServer(string authServer, bool usesJwt, string introspectThumbprint, string webClientId, string webClientSecret, string mobileClientId, string mobileClientSecret, bool useLocalStorage)
        {
           
            using (DbConnection conn = GetConnection())
            {
                string sql = @"update applicationsetting set authenticationserver=@authServer, authenticationserverusesjwt=@usesJwt,introspectthumbprint=@introspectThumbprint,webclientid=@webClientId,webClientSecret=@webClientSecret,mobileclientid=@mobileClientId,mobileClientSecret=@mobileClientSecret, webclientuselocalstorage =@useLocalStorage";
                authServer = await conn.ExecuteScalarAsync<string>(sql, new {authServer,
                    usesJwt ,
                    introspectThumbprint,
                    webClientId,
                    webClientSecret,
                    mobileClientId,
                    mobileClientSecret,
                    useLocalStorage
                });
            }
        }

        /// <summary>
        /// An empty key leaves an already stored key in place. Any other call overwrites the stored
        /// value, even with an empty key when none is stored yet. The method always returns true.
        /// </summary>
        public async Task<bool> InstallLicenseKey(string key)
        {
            string retVal = null;
            using (DbConnection conn = GetConnection())
            {
                string sql = "select licensekey from ApplicationSetting";
                retVal = await conn.ExecuteScalarAsync<string>(sql);
            }
            if (retVal != null && retVal.Length > 0)
            {
                //if there's one in the database, we just have to update the key for backwards compat...we don't care what it's set to
                if (key == null || key.Length == 0)
                {
                    return true;
                }
            }
            using (DbConnection conn = GetConnection())
            {
                string sql = @"update ApplicationSetting set licensekey=@licenseKey";
                await conn.ExecuteAsync(sql, new { licenseKey = key });
            }
            return true;
        }
    }

}
