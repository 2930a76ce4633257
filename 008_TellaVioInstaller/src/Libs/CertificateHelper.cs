/*
 * Creates certificates with a bundled makecert executable and installs .cer files into Windows
 * certificate stores. CreateRootCert imports an existing root .cer into the local machine Root
 * store. When the .cer is absent from the given directory, it first runs makecert to produce a
 * self-signed root, then imports it from that directory or from the application's parent
 * directory. CreatePersonalCertificate looks up a certificate by subject in the My store and, if
 * none is found, runs makecert to issue one signed by the root's .pvk and .cer, then returns its
 * spaced thumbprint. Both async methods run on a pool thread and block it with a 200 ms poll until
 * the process Exited handler sets a flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace TellaVio.Installer.Libs
{
    public class CertificateHelper
    {
        /// <summary>
        /// Used both as the root subject CN and as the base name of the .cer and .pvk files.
        /// </summary>
        public const string DEFAULTCERTIFICATENAME = "JalreVex Technologies";
        /// <summary>
        /// Holds only a file name; each method joins it to a directory when it starts the process.
        /// </summary>
        private string makeCertFileName = string.Empty;
        /// <summary>
        /// Chooses by the bitness of the operating system, not of the running process.
        /// </summary>
        public CertificateHelper()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                makeCertFileName = "makecert_64.exe";
            }
            else
            {
                makeCertFileName = "makecert_32.exe";
            }
        }
        
        /// <summary>
        /// Returns true when an existing .cer was imported, or when makecert exited with 0 and its
        /// output was imported. A null or empty directory falls back to the folder of the executing
        /// assembly.
        /// </summary>
        public async Task<bool> CreateRootCert(string certificateName = DEFAULTCERTIFICATENAME, string certificateDirectory = "")
        {
            return await Task.Run(() =>
            {
                try
                {
                    Process process;
                    // Set only by the Exited handler below; the wait loop spins on it.
                    bool returned = false;
                    var appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if (certificateDirectory == null || certificateDirectory.Length == 0)
                    {
                        //no cert directory was passed in. must be the app then
                        certificateDirectory = appPath;
                    }
                    var mypath = Path.Combine(certificateDirectory, $"{certificateName}.cer");
                    var siblingPath = Path.Combine(Constants.APPPARENTDIR, $"{certificateName}.cer");
                    // No makecert run happens in this branch. AddCertificateToStore also adds
                    // nothing when the store already has a certificate matching this issuer name.
                    if (File.Exists(mypath)) {
                        //add it here
                        //we're in our own directory
                        AddCertificateToStore(StoreName.Root, StoreLocation.LocalMachine, certificateName, certificateDirectory);

                    }
                    else { 
                        //add it manually 
                        process = new Process();
                        process.StartInfo.FileName = Path.Combine(certificateDirectory, makeCertFileName);// Location of the makecert.exe
                        // Create a self-signed certificate
                        process.StartInfo.Arguments = $"-n \"CN={certificateName}\" -r -sv \"{certificateName}.pvk\" \"{certificateName}.cer\"";
                        // Makes makecert write the .cer where mypath expects it.
                        process.StartInfo.WorkingDirectory = certificateDirectory;
                        // Without this the Exited event is never raised, and the wait loop below
                        // would never end.
                        process.EnableRaisingEvents = true;
                        Exception handlerError = null;
                        process.Exited += (sender, e) =>
                        {
                            try
                            {
                                var exitCode = process.ExitCode;
                                // If makecert left no .cer at mypath, the import falls back to the
                                // parent of the application directory.
                                var myCertDir = File.Exists(mypath) ? certificateDirectory : Constants.APPPARENTDIR;
                                AddCertificateToStore(StoreName.Root, StoreLocation.LocalMachine, certificateName, myCertDir);
                            }
                            catch (Exception handlerExp)
                            {
                                // Kept for the waiting thread, because an exception inside the
                                // event handler would not reach the outer catch.
                                handlerError = handlerExp;
                            }
                            finally
                            {
                                // Set in finally so the wait ends even when the import fails.
                                returned = true;
                            }
                        };
                        process.Start();
                        // Polls every 200 ms until the Exited handler sets the flag; an error
                        // raised in the handler is rethrown here.
                        while (returned == false)
                        {
                            Thread.Sleep(200);
                        }
                        if (handlerError != null)
                        {
                            // Lands in the outer catch, which shows a message box and returns
                            // false.
                            throw handlerError;
                        }
                        // The store import has already run by this point, but the result still
                        // depends on makecert's exit code.
                        return process.ExitCode == 0;

                    }
                    return true;
                }
                catch (Exception exp)
                {
                    // Every failure in CreateRootCert is reported here and returned as false
                    // instead of being thrown to the caller.
                    MessageBox.Show("Got exception: " + exp.Message + Environment.NewLine + " Stack Trace: " + exp.StackTrace);
                    return false;
                }
            });
        }

        /// <summary>
        /// Copies every certificate of the store into a new list, opening the store read-only. On
        /// failure it shows a message box and rethrows.
        /// </summary>
        public List<X509Certificate2> GetCertificates(StoreName storeName, StoreLocation storeLocation)
        {
            try
            {
                var retVal = new List<X509Certificate2>();
                X509Store store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);
                var certificates = store.Certificates.GetEnumerator() ;
                while (certificates.MoveNext()) {
                    var cert = certificates.Current;
                    retVal.Add(cert);
                }
                store.Close();
                return retVal;
            }
            catch (Exception exp) { 
                MessageBox.Show("GetCertificates Exc " + exp.Message + " Stack Trace: " + exp.StackTrace);
                throw exp;
            }

        }

        /// <summary>
        /// Adds the .cer found at certificatePath only when no certificate in the store matches
        /// certificateName by issuer name. A missing file then throws, which is shown in a message
        /// box and rethrown.
        /// </summary>
        public void AddCertificateToStore(StoreName storeName, StoreLocation storeLocation, string certificateName, string certificatePath)
        {
            try
            {
                X509Store certLocalMachineRoot = new X509Store(storeName, storeLocation);
                // ReadWrite access is required for Add; LocalMachine stores usually need
                // administrator rights to write.
                certLocalMachineRoot.Open(OpenFlags.ReadWrite);
                var certCollection = certLocalMachineRoot.Certificates.Find(X509FindType.FindByIssuerName, certificateName, false);
                if (certCollection.Count == 0)
                {
                    string fullPath = Path.Combine(certificatePath, $"{certificateName}.cer");
                    if (File.Exists(fullPath))
                    {
                        X509Certificate2 certificate = new X509Certificate2(fullPath);
                        certLocalMachineRoot.Add(certificate);
                    }
                    else
                    {
                        throw new Exception($"CER file not found in path {fullPath}");
                    }
                }
                certLocalMachineRoot.Close();
            }
            catch (Exception exp) { 
                MessageBox.Show("AddCert2Store Exc " + exp.Message + " Stack Trace: " + exp.StackTrace);
                throw exp;
            }
        }
        /// <summary>
        /// Removes every character other than letters, digits, space and underscore, then puts a
        /// space after each pair. Example: "AB12CD" gives "AB", then "AB 12" at i=2, then "AB 12
        /// CD" at i=4.
        /// </summary>
        private string FormatThumbprint(string thumbprint)
        {
            thumbprint = System.Text.RegularExpressions.Regex.Replace(thumbprint, @"[^A-Za-z0-9 _]", "");
            string tempThumb = thumbprint.Substring(0, 2);
            for (int i = 2; i <= thumbprint.Length - 2; i += 2)
            {
                tempThumb += " " + thumbprint.Substring(i, 2);
            }
            return tempThumb;
        }
        /// <summary>
        /// Returns the spaced thumbprint of an existing or newly made certificate in the My store
        /// of storeLocation, or null when none is found after makecert runs. Unlike CreateRootCert
        /// it has no catch, so failures reach the caller.
        /// </summary>
        public async Task<string> CreatePersonalCertificate(string rootCertificateName = DEFAULTCERTIFICATENAME, string certificateName = "localhost", StoreLocation storeLocation = StoreLocation.CurrentUser, string rootCertificateDirectory = "", string makeCertPath = "")
        {

            return await Task.Run(() =>
            {
               
                Process process;
                bool returned;
                string thumbprint = null;
                X509Store store = new X509Store(StoreName.My, storeLocation);
                store.Open(OpenFlags.ReadOnly);
                // Matches by subject name; when several match, the first one is used.
                var certCollection = store.Certificates.Find(X509FindType.FindBySubjectName, certificateName, false);
                store.Close();
                if (certCollection.Count != 0)
                {
                    X509Certificate2 existingCert = certCollection[0];
                    thumbprint = FormatThumbprint(existingCert.Thumbprint);


                }
                else
                {
                    returned = false;
                    // With no makecert location given, the executable is expected beside this
                    // assembly.
                    if (makeCertPath == null || makeCertPath.Length == 0)
                    {
                        //makecert wasn't passed in by calling function. Must be  us
                        makeCertPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    }

                    // The probe below always looks for DEFAULTCERTIFICATENAME, not
                    // rootCertificateName. If neither file exists, the directory stays empty and
                    // the issuer paths start with a backslash.
                    if (rootCertificateDirectory == null || rootCertificateDirectory.Length == 0)
                    {

                        //no certificates given. Look for them on our own app path
                        var myPath = Path.Combine(Constants.APPDIR, $"{DEFAULTCERTIFICATENAME}.cer");
                        var parentPath = Path.Combine(Constants.APPPARENTDIR, $"{DEFAULTCERTIFICATENAME}.cer");
                        if (File.Exists(myPath))
                        {
                            rootCertificateDirectory = Constants.APPDIR;
                        }
                        else if (File.Exists(parentPath))
                        {
                            rootCertificateDirectory = Constants.APPPARENTDIR;

                        }
                    }


                    process = new Process();
                    process.StartInfo.FileName = Path.Combine(makeCertPath, makeCertFileName);// Location of the makecert.exe
                    // -sk names the key container, -iv and -ic point at the issuer's private key
                    // and certificate, and -sr with -ss my install the result into the My store of
                    // the chosen location. -pe marks the private key as exportable.
                    process.StartInfo.Arguments = $@"-sk {certificateName} -iv ""{rootCertificateDirectory}\{rootCertificateName}.pvk"" -n ""CN={certificateName}"" -ic ""{rootCertificateDirectory}\{rootCertificateName}.cer"" -sr {storeLocation.ToString()} -ss my -sky exchange -pe ";
                    process.EnableRaisingEvents = true;
                    // The exit code is read but not used. Success is judged only by whether the
                    // certificate now appears in the store, and the result is written back through
                    // the captured store, certCollection and thumbprint variables.
                    process.Exited +=  (sender, e) =>
                    {

                        var exitCode = process.ExitCode;
                        //ok, now we need to get the thumbprint and return it
                        store = new X509Store(StoreName.My, storeLocation);
                        store.Open(OpenFlags.ReadWrite);
                        certCollection = store.Certificates.Find(X509FindType.FindBySubjectName, certificateName, false);
                        if (certCollection.Count != 0)
                        {
                           
                            X509Certificate2 existingCert = certCollection[0];
                            thumbprint = FormatThumbprint(existingCert.Thumbprint);
                        }

                        store.Close();
                        returned = true;
                    };
                    process.Start();
                    // Same 200 ms poll as in CreateRootCert, ended by the flag set at the end of
                    // the handler.
                    while (returned == false)
                    {
                        Thread.Sleep(200);
                    }
                }

                // Stays null when makecert did not leave a certificate with this subject in the
                // store.
                return thumbprint;



            });
        }
    }
}
