/*
 * Polls the print job repository on a timer and turns each new job into label output. For each job
 * it loads the asset, location or employee the job points to and copies that record's values into
 * a dictionary keyed by label field names. PrintOut then either writes the dictionary to a new CSV
 * file or fills and prints a BarTender label format, as the job's template says. Each job is
 * written back as completed, with a success or error message. Jobs whose record is not found yet
 * are held in toProcess and retried on later ticks until they are a minute old. A second timer
 * reports this machine as alive every minute.
 */
using TellaVio.Entities;
using TellaVio.PrintServer.Libs.Extensions;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Printing;
using Microsoft.Extensions.Logging;
using Seagull.BarTender.Print;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace TellaVio.PrintServer.Libs.Workers
{
    public class BatchJobWorker
    {
        /// <summary>
        /// Drives RunBatchJob. The callback pauses it while a batch runs and re-arms it afterwards,
        /// so a new batch does not start while one is still awaiting the repository or printer.
        /// </summary>
        private Timer batchTimer;
        /// <summary>
        /// Fires UpdateServerStatus every SERVERSTATUS_MS and is never paused during a call.
        /// </summary>
        private Timer serverStatusTimer;

        /// <summary>
        /// Gap between the end of one batch and the start of the next, because RunBatchJob re-arms
        /// the timer with this value in its finally block.
        /// </summary>
        public const int BATCHTIME_MS = 1000;
        public const int SERVERSTATUS_MS = 60000;

        private readonly IPrintJobRepository printJobRepository;
        private readonly ITemplateRepository templateRepository;
        private readonly IAssetRepository assetRepository;
        private readonly IEmployeeRepository employeeRepository;
        private readonly IServerStatusRepository serverStatusRepository;
        private readonly ILocationRepository locationRepository;
        private readonly ILogger<BatchJobWorker> logger;
        
        /// <summary>
        /// Shared cache that supplies this machine's name (which scopes GetNew and every Update),
        /// the software version and the custom field definitions.
        /// </summary>
        private readonly DataCache cache;
        /// <summary>
        /// Jobs whose record was missing and that are under 60 seconds old. Each batch puts them
        /// ahead of the new jobs and clears the list; jobs still missing are added back.
        /// </summary>
        List<PrintJob> toProcess = new List<PrintJob>();
        /// <summary>
        /// Created lazily by InitBartender and reused while it stays alive. PrintOutBartender locks
        /// on it while a format is open.
        /// </summary>
        private Engine engine;
        private long lastPrintJobId = -1;
        public BatchJobWorker(IPrintJobRepository printJobRepository,
            ITemplateRepository templateRepository, IAssetRepository assetRepository,
            IEmployeeRepository employeeRepository,
            IServerStatusRepository serverStatusRepository,
            ILocationRepository locationRepository, ILogger<BatchJobWorker> logger,
            DataCache dataCache)
        {
            this.printJobRepository = printJobRepository;
            this.templateRepository = templateRepository;
            this.assetRepository = assetRepository;
            this.employeeRepository = employeeRepository;
            this.serverStatusRepository = serverStatusRepository;
            this.locationRepository = locationRepository;
            this.logger = logger;
            this.cache = dataCache;
        }
        /// <summary>
        /// Arms both timers with the same random first delay of 500 to 4999 ms, since Random.Next
        /// excludes its upper bound.
        /// </summary>
        public void Start()
        {
            //Spread these over 0.5 - 5 seconds
            var rand = new Random();
            var dueTime = rand.Next(500,5000);
            this.batchTimer = new Timer(this.RunBatchJob, null, dueTime, BATCHTIME_MS);
            this.serverStatusTimer = new Timer(this.UpdateServerStatus,null,dueTime,SERVERSTATUS_MS);
        }

        /// <summary>
        /// Records this computer name and software version as last seen, under a fixed role text. A
        /// failure is only logged, and the next minute's tick tries again.
        /// </summary>
        async void UpdateServerStatus(object state)
        {
            try
            {
                await this.serverStatusRepository.UpdateLastSeen(null,this.cache.ComputerName,this.cache.SoftwareVersion,"Print Server - Batch");
            }
            catch (Exception e)
            {
                this.logger.LogError("Got error in updating server status: " + e.FullMessage());
            }
        }
        /// <summary>
        /// Processes one batch. Because the method is async void, it returns to the timer thread at
        /// the first await. The timer is therefore paused on the first line and restarted only in
        /// finally, after every job is handled.
        /// </summary>
        async void RunBatchJob(object state)
        {
            //Jobs may add up if the server goes offline
            try {
                this.batchTimer.Change(-1, -1);
                this.logger.LogInformation("PrintWorker.Working...");
                // Fetched before the retry list is copied, so if this call throws, toProcess is
                // kept intact for the next tick.
                var jobs = await printJobRepository.GetNew(cache.ComputerName,lastPrintJobId);

                // Retried jobs go first, then new ones. toProcess is emptied before the loop
                // because the loop itself adds back jobs whose record is still missing.
                var toPrint = new List<PrintJob>();
                toPrint.AddRange(toProcess);
                this.logger.LogInformation("Re-processing {0} print jobs..", this.toProcess.Count);
                this.toProcess.Clear();
                toPrint.AddRange(jobs);
                foreach (var printJob in toPrint)
                {
                    var printSummary = $"print job with table {printJob.TableName} and ID {printJob.RecordID}";
                        // Each job has its own try, so a failing job is marked completed with its
                        // error and the loop moves on to the next job.
                        try
                        {
                            var template = await this.templateRepository.Get(null, printJob.TemplateID);
                            var entityNotFound = false;
                            // Instance Equals is ordinal and case-sensitive, so only exactly
                            // Asset, Location or Employee selects a branch.
                            if (printJob.TableName.Equals("Asset"))
                            {
                                var asset = await assetRepository.Get(null, printJob.RecordID);
                                if (asset != null)
                                {
                                    printSummary = $"print job for asset {asset.Name} with id {asset.ID}";
                                    this.logger.LogInformation("printing print job for asset " + asset.Name);

                                    // Fixed fields go in first. If a custom field label later
                                    // formats to the same key (a slot renamed to name gives
                                    // lblname), AddPrintField leaves the fixed value in place.
                                    var printFields = new Dictionary<string, object>();
                                    var customfields = await cache.GetCustomFields();
                                    printFields.Add("lblname", asset.Name);
                                    printFields.Add("lbldepartmentcode", asset.DepartmentCode);
                                    printFields.Add("lblassettype", asset.AssetType);
                                    printFields.Add("lbldescription", asset.Description);
                                    printFields.Add("lblrfidtag", asset.RfidTag);
                                    printFields.Add("lbllocationname", asset.LocationName);
                                    printFields.Add("lblvtagid", asset.ValleVikID);
                                // Each slot's key is lbl plus the custom field's display name with
                                // spaces and dots removed, or lbl plus the local name when no
                                // custom field matches. For example, asset.text1 named Serial No.
                                // gives lblSerialNo; with no match it gives lbltext1.
                                AddPrintField(printFields, "asset.text1", "text1", customfields, asset.Text1);
                                AddPrintField(printFields, "asset.text2", "text2", customfields, asset.Text2);
                                AddPrintField(printFields, "asset.text3", "text3", customfields, asset.Text3);
                                AddPrintField(printFields, "asset.text4", "text4", customfields, asset.Text4);
                                AddPrintField(printFields, "asset.text5", "text5", customfields, asset.Text5);
                                AddPrintField(printFields, "asset.text6", "text6", customfields, asset.Text6);
                                AddPrintField(printFields, "asset.text7", "text7", customfields, asset.Text7);
                                AddPrintField(printFields, "asset.text8", "text8", customfields, asset.Text8);
                                AddPrintField(printFields, "asset.text9", "text9", customfields, asset.Text9);
                                AddPrintField(printFields, "asset.text10", "text10", customfields, asset.Text10);
                                AddPrintField(printFields, "asset.text11", "text11", customfields, asset.Text11);
                                AddPrintField(printFields, "asset.text12", "text12", customfields, asset.Text12);
                                AddPrintField(printFields, "asset.text13", "text13", customfields, asset.Text13);
                                AddPrintField(printFields, "asset.text14", "text14", customfields, asset.Text14);

                                AddPrintField(printFields, "asset.date1", "date1", customfields, asset.Date1);
                                AddPrintField(printFields, "asset.date2", "date2", customfields, asset.Date2);
                                AddPrintField(printFields, "asset.date3", "date3", customfields, asset.Date3);
                                AddPrintField(printFields, "asset.date4", "date4", customfields, asset.Date4);
                                AddPrintField(printFields, "asset.date5", "date5", customfields, asset.Date5);

                                AddPrintField(printFields, "asset.listvalue1", "listvalue1", customfields, asset.ListValue1);
                                AddPrintField(printFields, "asset.listvalue2", "listvalue2", customfields, asset.ListValue2);
                                AddPrintField(printFields, "asset.listvalue3", "listvalue3", customfields, asset.ListValue3);
                                AddPrintField(printFields, "asset.listvalue4", "listvalue4", customfields, asset.ListValue4);
                                AddPrintField(printFields, "asset.listvalue5", "listvalue5", customfields, asset.ListValue5);

                                // An exception from printing propagates to the per-job catch
                                // below, which stores it as the job's message.
                                PrintOut(printFields, template);
                                }
                                else
                                {
                                    entityNotFound = true;
                                    logger.LogError("Asset with id of {0} not found", printJob.RecordID);
                                }
                            }
                            else if (printJob.TableName.Equals("Location"))
                            {
                                var location = await locationRepository.Get(null, printJob.RecordID);
                                if (location != null)
                                {
                                    printSummary = $"print job for location {location.Name} with id {location.ID}";
                                    this.logger.LogDebug("printing print job for location " + location.Name);
                                    var printFields = new Dictionary<string, object>();
                                    // Keys here are mixed case (lblName), unlike the lower-case
                                    // asset keys. They must match the format's substring names
                                    // exactly, because the dictionary's default comparer is
                                    // case-sensitive.
                                    printFields.Add("lblName", location.Name);
                                    printFields.Add("lblSite", location.Site);
                                    printFields.Add("lblBuilding", location.Building);
                                    printFields.Add("lblFloor", location.Floor);
                                    printFields.Add("lblRoom", location.Room);
                                    printFields.Add("lblDescription", location.Description);
                                    printFields.Add("lblRfidTag", location.RfidTag);

                                    PrintOut(printFields, template);
                                }
                                else
                                {
                                    entityNotFound = true;
                                }
                            }
                            else if (printJob.TableName.Equals("Employee"))
                            {
                                var employee = await employeeRepository.Get(null, printJob.RecordID);
                                if (employee != null)
                                {
                                    printSummary = $"print job for employee {employee.FirstName} {employee.LastName} with id {employee.ID}";
                                    this.logger.LogDebug("printing print job for employee " + employee.FirstName + " " + employee.LastName);
                                    var printFields = new Dictionary<string, object>();
                                    printFields.Add("lblFirstName", employee.FirstName);
                                    printFields.Add("lblLastName", employee.LastName);
                                    printFields.Add("lblEmail", employee.Email);
                                    printFields.Add("lblPhone", employee.Phone);
                                    printFields.Add("lblRfidTag", employee.RfidTag);
                                    PrintOut(printFields, template);
                                }
                                else
                                {
                                    entityNotFound = true;
                                }
                            }
                            // A missing record is retried while the job is under 60 seconds old,
                            // counted from Created. For example, a job created 20 s ago goes back
                            // to toProcess and is tried again about a second after this batch
                            // ends; at 61 s it is closed with the not-found message and nothing is
                            // printed. A job without a Created value throws here and is handled by
                            // the per-job catch.
                            if (entityNotFound)
                            {
                                //if it is more than a minute old, give up
                                var secSince = DateTimeOffset.Now.Subtract(printJob.Created.Value).TotalSeconds;
                                if(secSince < 60)
                                {
                                    logger.LogInformation("entity not found. SecondsSince={0}", secSince);
                                    toProcess.Add(printJob);
                                    // Skips the success update below, so nothing is written back
                                    // for this job in this batch.
                                    continue;
                                }
                                else
                                {
                                    logger.LogInformation("entity not found. SecondsSince={0} so bailing on printjob", secSince);
                                    //Really old... do not set printed tags.
                                    printJob.Completed = true;
                                    printJob.Message = "Entity not found in database skipping print job.";
                                    await printJobRepository.Update(null, printJob, cache.ComputerName);
                                    continue;
                                }
                                    
                            }
                            printJob.Completed = true;
                            printJob.Message = "Print Successful";
                            await printJobRepository.Update(null, printJob, cache.ComputerName);
                        }
                        catch (Exception ex)
                        {
                            // Completed is set even on failure, so the job is written back with
                            // the error text instead of being retried. If this Update throws, the
                            // outer catch ends the rest of the batch.
                            this.logger.LogError("Got error in printing {0}. Error message:{1}", printSummary, ex.FullMessage());
                            printJob.Completed = true;
                            printJob.Message = String.Format("Got error in printing:{0}", ex.FullMessage());
                            await printJobRepository.Update(null, printJob, cache.ComputerName);
                        }
                    
                }
            }
            catch (Exception e)
            {
                this.logger.LogError("BatchJobWorker.RunBatchJob error:{0}", e.FullMessage());
            }
            finally
            {
                // Runs after success or failure alike, so polling always resumes.
                this.batchTimer.Change(BATCHTIME_MS, BATCHTIME_MS);
            }
        }

        //Handles merging the custom printfield entries, etc.
        void AddPrintField(Dictionary<string, object> printFields, string cfName, string localValue, List<CustomField> customFields, object fieldValue)
        {
            // Uses the Value of the custom field named cfName as the label name, or localValue
            // when none matches. If the formatted key already exists the call does nothing, so the
            // first value added under a key wins.
            var lblValue = FormatNameForPrint(CustomFieldHelper.GetCustomFieldNameValue(cfName, localValue, customFields));
            if (!printFields.ContainsKey(lblValue))
            {
                printFields.Add(lblValue, fieldValue);
            }
        }

        /// <summary>
        /// Example: Purchase Date gives lblPurchaseDate, and asset.text1 gives lblassettext1.
        /// </summary>
        string FormatNameForPrint(string name)
        {
            return String.Format("lbl{0}", name.Replace(" ", "").Replace(".", "")) ;
        }

        /// <summary>
        /// Writes one job's fields into the folder given by path, creating it when missing. The
        /// file name is a 32-digit hex GUID, so each job gets its own file and none is overwritten.
        /// </summary>
        void PrintOutFile(Dictionary<string, object> printFields, string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string fileName = Guid.NewGuid().ToString("N") + ".csv";
            string fullPath = Path.Combine(path, fileName);

            //Build the CSV file data as a Comma separated string.
            StringBuilder sb = new StringBuilder();

            //Add Header row for CSV file.
            var keyList = new List<string>(printFields.Keys);
            // Writes one header row and one data row in insertion order. A value holding a comma,
            // quote or line break is wrapped in quotes, with its quotes doubled. An
            // empty printFields makes keyList[0] throw.
            sb.Append(CsvField(keyList[0]));
            for (int i = 1; i < keyList.Count; i++)
            {
                sb.Append(',').Append(CsvField(keyList[i]));
            }

            sb.Append(Environment.NewLine);
            // The first value is cast to string; later values go through ToString, and a null one
            // becomes an empty field.
            string dataAsString = (string)printFields[keyList[0]];
            sb.Append(CsvField(dataAsString));

            //Add data for first row after header.
            for (int i = 1; i < keyList.Count; i++)
            {
                // If ToString throws, the error is logged and an empty field is written, so one
                // bad value does not stop the file.
                try
                {
                    var theData = printFields[keyList[i]];
                    if (theData != null)
                    {
                        dataAsString = theData.ToString();
                    }
                    else
                    {
                        dataAsString = "";
                    }
                }
                catch (Exception)
                {
                    this.logger.LogError("Got error in converting keyList to string ({0},{1})", keyList[i], printFields[keyList[i]]);
                    dataAsString = "";
                }

                if (dataAsString == null)
                {
                    dataAsString = "";
                }
                sb.Append(',').Append(CsvField(dataAsString));
            }
            try
            {
                // A write failure is logged and rethrown, so the job is marked with an error.
                File.WriteAllText(fullPath, sb.ToString());
            }
            catch (Exception ex)
            {
                this.logger.LogError("Got error in writing print data to file {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Example: a,b is written as "a,b", while Room 12 passes through unchanged.
        /// </summary>
        static string CsvField(string value)
        {
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// An existing engine is reused while IsAlive is true. Otherwise a new engine replaces it,
        /// and its IsAlive is the result. A constructor failure is logged and rethrown to
        /// PrintOutBartender.
        /// </summary>
        bool InitBartender()
        {
            try
            {
                if (engine != null && engine.IsAlive)
                {
                    //Engine is fine.
                    return true;
                }
                engine = new Engine(true);
                return engine.IsAlive;
            }
            catch (Exception x)
            {
                this.logger.LogError("Got InitBartender error: {0}", x.FullMessage());
                throw x;
            }
        }
        /// <summary>
        /// Opens the label format at path, copies matching non-null values into its named
        /// substrings and prints it once. Substrings with no key or a null value keep the value
        /// stored in the format. Every failure is logged and thrown, so RunBatchJob records the
        /// error on the job.
        /// </summary>
        void PrintOutBartender(Dictionary<string, object> printFields, string path)
        {
            try
            {

                if (InitBartender())
                {
                    // Held from opening the format until it is closed, so the shared engine works
                    // on one document at a time.
                    lock (engine)
                    {
                        LabelFormatDocument format = null;
                        try
                        {
                            format = this.engine.Documents.Open(path);
                            foreach (SubString s in format.SubStrings)
                            {
                                this.logger.LogDebug("processing bartender substring " + s.Name + ".");
                                if (printFields.ContainsKey(s.Name))
                                {
                                    var value = printFields[s.Name];
                                    if (value != null)
                                    {
                                        format.SubStrings[s.Name].Value = value.ToString();
                                        this.logger.LogDebug("printFields[" + s.Name + "] not null, encoding value=" + value.ToString());
                                    }
                                    else
                                    {
                                        this.logger.LogDebug("printFields[" + s.Name + "] IS NULL so not encoding value");
                                    }
                                }
                                else
                                {
                                    this.logger.LogDebug("printFields does not contain key " + s.Name + ".");
                                }
                            }
                            // Any result other than Success is turned into an exception, so a
                            // refused print is not reported as a successful job.
                            var result = format.Print();
                            if (result != Result.Success)
                            {
                                var msg = "Tried printing but got Bartender Print Result " + result.ToString();
                                this.logger.LogError(msg);
                                throw new Exception(msg);
                            }
                        }
                        catch (Exception Ex)
                        {
                            this.logger.LogError(string.Format("PrintWorker.PrintOutBartender Exception:{0}", Ex.Message));
                            throw Ex;
                        }
                        finally
                        {
                            // Closed without saving so the filled values never change the format
                            // file. It is closed even when printing failed, so the document is not
                            // left open in the engine.
                            if (format != null)
                                format.Close(SaveOptions.DoNotSaveChanges);
                        }
                    }
                }
                else
                {
                    var msg = "Bartender Engine instance not initialized. Cannot Print.";
                    this.logger.LogError(msg);
                    throw new Exception(msg);
                }
            }
            catch (Exception e)
            {
                this.logger.LogError(string.Format("PrintWorker.PrintOutBartender Engine Exception:{0}", e.Message));
                throw e;
            }
        }

        /// <summary>
        /// Exactly File (case-sensitive) writes a CSV into the folder named by FileName. Any other
        /// PrintMethod, including null, prints the BarTender format at FileName.
        /// </summary>
        internal void PrintOut(Dictionary<string, object> printFields, Template template)
        {
            if (template.PrintMethod == "File")
            {
                PrintOutFile(printFields, template.FileName);
            }
            else
            {
                PrintOutBartender(printFields, template.FileName);
            }
        }

        public void Stop()
        {
        }
    }
}  
