using TellaVio.AlarmMonitoringService.Libs.Extensions;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Web.Libs.Printing;
using Microsoft.Extensions.Logging;
using Seagull.BarTender.Print;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TellaVio.AlarmMonitoringService.Libs.Workers
{
	/// <summary>
	/// Initialise with constructor.
	/// Call Start to start working in a saparate thread.
	/// 
	/// This Timer/Task takes care of jobs in job queue.
	/// </summary>
	public class PrintWorker
	{

		DataCache cache;
        
		private Seagull.BarTender.Print.Engine engine;
		private Microsoft.Extensions.Logging.ILogger<PrintWorker> logger;
		private IPrintJobRepository printJobDao;
		private IAssetRepository assetDao;
		private ILocationRepository locationDao;
		private ITemplateRepository templateRepository;
		private readonly ConfigSettings configSettings;

		private Timer timer;
		private int lastProcessed = -1;
		private List<PrintJob> toProcess = new List<PrintJob>();

		public PrintWorker(
			DataCache cache,
			Microsoft.Extensions.Logging.ILogger<PrintWorker> logger,
			IPrintJobRepository printJobDao,
			IAssetRepository assetDao,
			ILocationRepository locationDao,
			ITemplateRepository templateRepository,
			ConfigSettings configSettings)

		{
			this.cache = cache;
			this.logger = logger;
			this.printJobDao = printJobDao;
			this.assetDao = assetDao;
			this.locationDao = locationDao;
			this.templateRepository = templateRepository;
			this.configSettings = configSettings;
		}

		/// <summary>
		/// DoWork Called periodically by the timer
		/// </summary>
		/// <param name="state"></param>
		async public void DoWork(Object state)
		{
			try
			{
				logger.LogDebug($"PrintWorker.Ready to Work...");
				// The timer is paused before any work so a slow pass cannot overlap the next tick;
				// the finally block re-arms it once, so each pass runs alone.
				timer?.Change(Timeout.Infinite, Timeout.Infinite);
				logger.LogDebug($"PrintWorker.Escaped lock...");
				// Returning here still reaches the finally block, so the timer is re-armed and the
				// check repeats on the next pass.
				if (!cache.isInitialized)
				{ // not ready yet!
					return;
				}
				logger.LogDebug("PrintWorker.Working...");

				// get new tasks to do:
				string machineName = Environment.MachineName;
				// lastProcessed stays -1 in this class, so the repository receives the same marker
				// on every pass.
				List<PrintJob> jobs = await this.printJobDao.GetNew(machineName, lastProcessed);

				var printJobs = new List<PrintJob>();
				// Jobs held back from the previous pass run before the new ones; the list is
				// cleared at once so a job is only re-added if it fails again.
				printJobs.AddRange(toProcess);   // re-process inconsistent jobs
				logger.LogDebug("Re-processing {0} print jobs..", toProcess.Count);
				toProcess.Clear();
				printJobs.AddRange(jobs);
				logger.LogDebug($"PrintWorker. print jobs count={printJobs.Count}");
				foreach (PrintJob printJob in printJobs)
				{
					string printSummary = string.Format("print job with table {0} and ID {1}", printJob.TableName, printJob.RecordID);
					try
					{
						//get template
						Template template = await templateRepository.Get(printJob.TemplateID);

						// get entity

						bool entityNotFound = false;
						if (printJob.TableName.Equals("Asset"))
						{
							Asset asset = await this.assetDao.Get(printJob.RecordID);
							if (asset != null)
							{
								printSummary = $"print job for asset {asset.Name} with id {asset.ID}";
								logger.LogDebug("printing print job for asset " + asset.Name);
								//Process Printing for Asset
								Dictionary<string, object> printFields = new Dictionary<string, object>();
								printFields.Add("lblName", asset.Name);
								printFields.Add("lblDepartmentCode", asset.DepartmentCode);
								printFields.Add("lblAssetType", asset.AssetType);
								printFields.Add("lblDescription", asset.Description);
								printFields.Add("lblRfidTag", asset.RfidTag);
								printFields.Add("lblLocationName", asset.LocationName);
								printFields.Add("lblValleVikID", asset.ValleVikID);
								// add custom fields
								AddPrintField(printFields, "asset.text1", "text1", cache.CustomFields, asset.Text1);
								AddPrintField(printFields, "asset.text2", "text2", cache.CustomFields, asset.Text2);
								AddPrintField(printFields, "asset.text3", "text3", cache.CustomFields, asset.Text3);
								AddPrintField(printFields, "asset.text4", "text4", cache.CustomFields, asset.Text4);
								AddPrintField(printFields, "asset.text5", "text5", cache.CustomFields, asset.Text5);
								AddPrintField(printFields, "asset.text6", "text6", cache.CustomFields, asset.Text6);
								AddPrintField(printFields, "asset.text7", "text7", cache.CustomFields, asset.Text7);
								AddPrintField(printFields, "asset.text8", "text8", cache.CustomFields, asset.Text8);
								AddPrintField(printFields, "asset.text9", "text9", cache.CustomFields, asset.Text9);
								AddPrintField(printFields, "asset.text10", "text10", cache.CustomFields, asset.Text10);
								AddPrintField(printFields, "asset.text11", "text11", cache.CustomFields, asset.Text11);
								AddPrintField(printFields, "asset.text12", "text12", cache.CustomFields, asset.Text12);
								AddPrintField(printFields, "asset.text13", "text13", cache.CustomFields, asset.Text13);
								AddPrintField(printFields, "asset.text14", "text14", cache.CustomFields, asset.Text14);
								AddPrintField(printFields, "asset.date1", "date1", cache.CustomFields, asset.Date1);
								AddPrintField(printFields, "asset.date2", "date2", cache.CustomFields, asset.Date2);
								AddPrintField(printFields, "asset.date3", "date3", cache.CustomFields, asset.Date3);
								AddPrintField(printFields, "asset.date4", "date4", cache.CustomFields, asset.Date4);
								AddPrintField(printFields, "asset.date5", "date5", cache.CustomFields, asset.Date5);
								AddPrintField(printFields, "asset.listvalue1", "listvalue1", cache.CustomFields, asset.ListValue1);
								AddPrintField(printFields, "asset.listvalue2", "listvalue2", cache.CustomFields, asset.ListValue2);
								AddPrintField(printFields, "asset.listvalue3", "listvalue3", cache.CustomFields, asset.ListValue3);
								AddPrintField(printFields, "asset.listvalue4", "listvalue4", cache.CustomFields, asset.ListValue4);
								AddPrintField(printFields, "asset.listvalue5", "listvalue5", cache.CustomFields, asset.ListValue5);

								PrintOut(printFields, template);

							}
							else
							{
								entityNotFound = true;
								// log the error and move on to the next job
								logger.LogError("Asset with id of {0} not found", printJob.RecordID);
							}
						} // end printjob of Asset
						else
						{ // must be a Location printJob
							Location location = await this.locationDao.Get(printJob.RecordID);
							if (location != null)
							{
								printSummary = $"print job for location {location.Name} with id {location.ID}";
								logger.LogDebug("printing print job for location " + location.Name);
								//Process Printing for Location
								Dictionary<string, object> printFields = new Dictionary<string, object>();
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
						} // end printjob of Location
						if (entityNotFound)
						{
							// Created must have a value here, or reading Value throws and the
							// outer catch marks the job complete with that error.
							double numSeconds = (DateTimeOffset.Now - printJob.Created.Value).TotalSeconds;
							// A missing record is retried on later passes for up to 60 seconds
							// after the job was created, then the job is closed; this bounds the
							// retries.
							if (numSeconds < 60)
							{ // not without limit 
								logger.LogDebug("entity not found. SecondsSince={0}", numSeconds);
								// keep it to run next time when it may exist.
								toProcess.Add(printJob);
								// Skipping the update leaves the job open in storage while it
								// waits in toProcess for the next pass.
								continue;
							}
							else
							{ // bail on the print job
								logger.LogDebug("entity not found. SecondsSince={0} so bailing on printjob", numSeconds);
								printJob.Completed = true;
								printJob.Message = "Entity not found in database skipping print job.";
								await this.printJobDao.Update(printJob, machineName);

							}
						}
						else
						{  // Printing Done or Print Failed
							// Complete the printjob
							printJob.Completed = true;
							printJob.Message = ($"Print Successful");
							logger.LogDebug("printWorker. print success. Updating.");
							await this.printJobDao.Update(printJob, machineName);
							logger.LogDebug("printWorker. print success. Updated.");
						}
					} //  end of try
					catch (Exception e)
					{
						// Log the error and mark the job as done as it will not be done in the future - because of exception
						logger.LogError("Got error in printing {0}. Error message:{1}", printSummary, e.FullMessage());

						// Any exception closes the job for good; it is not added to toProcess and
						// is not retried.
						printJob.Completed = true;
						printJob.Message = string.Format("Got error in printing:{0}", e.FullMessage());
						await this.printJobDao.Update(printJob, machineName);

					}
				} // end forloop

			} // try block of DoWork
			catch (Exception e)
			{
				logger.LogError("PrintWorker.DoWork exception - {0}", e.FullMessage());
			}
			finally
			{      // call the timer one more time.
				// The due time comes from configuration and the period is Infinite, so the next
				// pass starts that long after this one ends, whatever the period set in Start.
				timer?.Change(configSettings.PrintTaskTimerTicks, Timeout.Infinite);
			}

		} // end of DoWork method.


		/// <summary>
		/// Retrieves the customfield name and builds out a valid print snippet and adds it to a dictionary to then be constructed into
		/// a print file once all fields have been enumerated.
		/// </summary>
		/// <param name="printFields"></param>
		/// <param name="cfName"></param>
		/// <param name="localValue"></param>
		/// <param name="customFields"></param>
		/// <param name="fieldValue"></param>
		private void AddPrintField(Dictionary<string, object> printFields, string cfName, string localValue, List<CustomField> customFields, object fieldValue)
		{
			// The key is "lbl" plus the custom field name with spaces and dots removed, e.g.
			// "Serial No." becomes "lblSerialNo".
			string printFieldKey = FormatNameForPrint(CustomFieldHelper.GetCustomFieldNameValue(cfName, localValue, cache.CustomFields));
			// The first value added under a key wins; a later custom field that maps to the same
			// key, or one that clashes with a fixed label field, is dropped silently.
			if (!printFields.ContainsKey(printFieldKey))
			{
				printFields.Add(printFieldKey, fieldValue);
			}
		}

		/// <summary>
		/// Writes a two-line CSV file: a header of the field keys and one data row, in the
		/// dictionary's enumeration order, under a new GUID file name in the template folder.
		/// </summary>
		private void PrintOutFile(Dictionary<string, object> printFields, string path)
		{
			//Can comma seperated and body with csv data

			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			var filename = Guid.NewGuid().ToString("N") + ".csv";

			var filepath = Path.Combine(path, filename);

			var returnString = new StringBuilder();

			List<string> printKeys = new List<string>(printFields.Keys);
			// The first key and value are written without a leading comma so the loop can add one
			// before each later item.
			returnString.Append(CsvField(printKeys[0]));
			//Build first line
			for (int k = 1; k < printKeys.Count; k++)
			{
				returnString.Append(",").Append(CsvField(printKeys[k]));
			}

			returnString.Append(Environment.NewLine);

			//Build data line
			string value = (string)printFields[printKeys[0]];
			returnString.Append(CsvField(value));
			for (int k = 1; k < printKeys.Count; k++)
			{
				try
				{
					Object objValue = printFields[printKeys[k]];
					if (objValue != null)
						value = objValue.ToString();
					else
						value = "";
				}
				catch (Exception)
				{
					logger.LogError("Got error in converting keyList to string ({0},{1})", printKeys[k], printFields[printKeys[k]]);
					value = "";
				}

				if (value == null)
					value = "";

				returnString.Append(",").Append(CsvField(value));
			}

			try
			{
				File.WriteAllText(filepath, returnString.ToString());
			}
			catch (Exception e)
			{
				// Rethrown, so the job is marked with the error and not as printed.
				logger.LogError("Got error in writing print data to file {0}", e.Message);
				throw;
			}
		}

		/// <summary>
		/// A field with a comma, quote or line break is wrapped in quotes, its quotes doubled.
		/// </summary>
		private static string CsvField(string field)
		{
			return field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
		}


		private bool InitBartender()
		{
			try
			{
				// The engine is created once and reused while it is alive; a dead engine is
				// replaced on the next print.
				if (engine != null && engine.IsAlive)
				{ // already initialized
					return true;
				}
				// else initialize. allow dialogs so that license expiry dialog shows up.
				engine = new Engine(true);
				return engine.IsAlive; //true upon success
			}
			catch (Exception e)
			{ logger.LogError("Got InitBartender error: {0}", e.FullMessage()); throw e; }
		}

		private void PrintOutBartender(Dictionary<string, object> printFields, string path)
		{
			LabelFormatDocument btFormat = null;
			try
			{
				if (InitBartender())
				{
					// The lock serialises use of the shared engine, so only one label document is
					// open and printing at a time.
					lock (engine)
					{
						try
						{
							// get format
							btFormat = engine.Documents.Open(path);
							//copies lblSubStrings
							foreach (SubString lblSubString in btFormat.SubStrings)
							{
								logger.LogDebug("processing bartender substring " + lblSubString.Name + ".");
								if (printFields.ContainsKey(lblSubString.Name))
								{
									string printValToEncode = string.Empty;
									if (printFields[lblSubString.Name] != null)
									{
										printValToEncode = printFields[lblSubString.Name].ToString();
										logger.LogDebug("printFields[" + lblSubString.Name + "] not null, printValToEncode=" + printValToEncode);
									}
									else
									{
										logger.LogDebug("printFields[" + lblSubString.Name + "] IS NULL so not encoding printValToEncode");
									}
									// encode at least empty value
									btFormat.SubStrings[lblSubString.Name].Value = printValToEncode;

								}
								else
								{
									logger.LogDebug("printFields does not contain key " + lblSubString.Name + ".");
								}
							}
							// A non-success result is thrown, so the job is marked with the error.
							Result res = btFormat.Print();
							if (res != Result.Success)
							{
								logger.LogError("Tried printing but got Bartender error " + res.ToString());
								throw new Exception("Print result " + res.ToString());
							}
						}
						catch (Exception e)
						{
							logger.LogError(string.Format("PrintWorker.PrintOutBartender Exception:{0}", e.Message));
							throw e;
						}
						finally
						{
							if (btFormat != null)
							{
								// The document is closed without saving, so field values never
								// persist into the template file.
								btFormat.Close(SaveOptions.DoNotSaveChanges);
							}
						}
					} // end of lock
				}
				else
				{
					string msg = "Bartender Engine instance not initialized. Cannot Print.";
					logger.LogError(msg);
					throw new Exception(msg);
				}
			}// end of main try
			catch (Exception ex)
			{
				logger.LogError(string.Format("PrintWorker.PrintOutBartender Engine Exception:{0}", ex.Message));
				throw ex;
			}
		}

		private void PrintOut(Dictionary<string, object> printFields, Template template)
		{
			// Only the exact value "File" selects CSV output; any other value, including null,
			// prints through BarTender.
			if (template.PrintMethod == "File")
			{
				PrintOutFile(printFields, template.FileName);
			}
			else //default to Bartender.
			{
				PrintOutBartender(printFields, template.FileName);
			}
		}


		private string FormatNameForPrint(string name)
		{
			return string.Format("lbl{0}", name.Replace(" ", "").Replace(".", ""));
		}

		public void Start()
		{
			if (this.configSettings.UseForPrinting)
			{
				// The first pass runs 10 seconds after start; the 7.5-second period has no effect
				// because DoWork resets the timer to one-shot.
				this.timer = new System.Threading.Timer(DoWork, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(7.5));
			}
			else
			{
				logger.LogError("PrintWorker Not Starting up as ConfigSettings did not enable it.");
			}





		} // end of Start method

		public void Stop()
		{
			if (this.timer != null)
			{
				// Disposing the timer does not wait for a pass that is already running; that pass
				// then finds the field set to null here and does not re-arm it.
				this.timer.Dispose();
				this.timer = null;
			}
		}




	} // end of print worker class
} // end namespace
