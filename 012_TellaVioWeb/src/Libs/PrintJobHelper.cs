/*
 * Turns a stored print job into a label-name to text dictionary and publishes it, with the job and
 * its template, as a PrintJobGroupMessage on the default PubSub hub. ProcessPrintJob loads the
 * template first and stops when it is missing or has no PrintClientID. It then picks Asset,
 * Location or Employee by the job's TableName and reads that record for the job's company. Asset
 * jobs also take custom field names from the data cache through AddPrintField and
 * FormatNameForPrint. A missing record marks the job completed and saves it, and any exception is
 * only logged.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs.Printing;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using TellaVio.Web.Libs.Messages;
using TellaVio.Web.Libs.Printing;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Web.Libs
{
    public class PrintJobHelper
    {
        private readonly IDataCache dataCache;
        private readonly ITemplateRepository templateRepository;
        private readonly IAssetRepository assetRepository;
        private readonly ILocationRepository locationRepository;
        private readonly IEmployeeRepository employeeRepository;
        private readonly IPrintJobRepository printJobRepository;
        private readonly IPrintClientRepository printClientRepository;
        private readonly ILogger<PrintJobHelper> logger;

        public PrintJobHelper(IDataCache dataCache,
                              ITemplateRepository templateRepository,
                              IAssetRepository assetRepository,
                              ILocationRepository locationRepository,
                              IEmployeeRepository employeeRepository,
                              IPrintJobRepository printJobRepository,
                              IPrintClientRepository printClientRepository,
                              ILogger<PrintJobHelper> logger)
        {
            this.dataCache = dataCache;
            this.templateRepository = templateRepository;
            this.assetRepository = assetRepository;
            this.locationRepository = locationRepository;
            this.employeeRepository = employeeRepository;
            this.printJobRepository = printJobRepository;
            this.printClientRepository = printClientRepository;
            this.logger = logger;
            
        }

        /// <summary>
        /// No path rethrows: the template checks return early and the catch logs failures, so the
        /// returned task doesn't show whether anything was published.
        /// </summary>
        public async Task ProcessPrintJob(PrintJob printJob)
        {
            try
            {
                // A null template is only logged; the job is left unchanged and not marked
                // completed, unlike the missing-record case below.
                var template = await this.templateRepository.Get(printJob.CompanyID, printJob.TemplateID);
                if (template == null)
                {
                    this.logger.LogError($"PrintJobHelper.ProcessPrintJob - printJob {printJob.ID} has a templateID field of {printJob.TemplateID} which isn't found in the database");
                    return;
                }

                // Templates without a print client are skipped with an information log, which
                // again leaves the job as it is.
                if (template.PrintClientID == null)
                {
                    this.logger.LogInformation($"PrintJobHelper.ProcessPrintJob - printJob {printJob.ID} has not printClientID assigned so not processing.");
                    return;
                }

                var printClient = await this.printClientRepository.Get(template.PrintClientID.Value);

                string description = $"print job with table {printJob.TableName} and ID {printJob.RecordID}";

                var entityNotFound = false;
                // string.Equals is ordinal and case-sensitive, so "asset" matches no branch; any
                // TableName other than the three shown publishes nothing and leaves entityNotFound
                // false, so the job isn't updated either.
                if (printJob.TableName.Equals("Asset"))
                {
                    // CompanyID is read through .Value here, so a job without a company ID throws,
                    // and the catch below logs the failure.
                    var asset = await this.assetRepository.Get(printJob.CompanyID.Value, printJob.RecordID);

                    if (asset != null)
                    {
                        description = $"print job for asset {asset.Name} with id {asset.ID}";
                        this.logger.LogInformation("printing print job for asset " + asset.Name);

                        // Fixed asset labels use all-lowercase keys, while the Location and
                        // Employee branches use camel case; Dictionary keys are case-sensitive, so
                        // the template's label names must match exactly.
                        var printFields = new Dictionary<string, string>
                        {
                            { "lblname", asset.Name },
                            { "lbldepartmentcode",asset.DepartmentCode },
                            { "lblassettype", asset.AssetType },
                            { "lbldescription", asset.Description },
                            { "lblrfidtag", asset.RfidTag },
                            { "lbllocationname", asset.LocationName },
                            { "lblvtagid", asset.ValleVikID},
                        };

                        // Each custom column goes under its display name when a custom field
                        // named, e.g., "asset.text1" exists, and under the local name otherwise:
                        // with no entry the key is "lbltext1", and a Value of "Serial No." gives
                        // "lblSerialNo".
                        await this.AddPrintField(printFields, "asset.text1", "text1", asset.Text1);
                        await this.AddPrintField(printFields, "asset.text2", "text2", asset.Text2);
                        await this.AddPrintField(printFields, "asset.text3", "text3", asset.Text3);
                        await this.AddPrintField(printFields, "asset.text4", "text4", asset.Text4);
                        await this.AddPrintField(printFields, "asset.text5", "text5", asset.Text5);
                        await this.AddPrintField(printFields, "asset.text6", "text6", asset.Text6);
                        await this.AddPrintField(printFields, "asset.text7", "text7", asset.Text7);
                        await this.AddPrintField(printFields, "asset.text8", "text8", asset.Text8);
                        await this.AddPrintField(printFields, "asset.text9", "text9", asset.Text9);
                        await this.AddPrintField(printFields, "asset.text10", "text10", asset.Text10);
                        await this.AddPrintField(printFields, "asset.text11", "text11", asset.Text11);
                        await this.AddPrintField(printFields, "asset.text12", "text12", asset.Text12);
                        await this.AddPrintField(printFields, "asset.text13", "text13", asset.Text13);
                        await this.AddPrintField(printFields, "asset.text14", "text14", asset.Text14);

                        // The date format comes from the cached application setting and is read
                        // once for all five dates.
                        var appSetting = await this.dataCache.GetApplicationSetting();
                        var dateFormat = appSetting.DateFormat;

                        // Unset dates are added as null values rather than skipped, so the label
                        // key still exists.
                        await this.AddPrintField(printFields, "asset.date1", "date1", asset.Date1 == null ? null : asset.Date1.Value.ToString(dateFormat));
                        await this.AddPrintField(printFields, "asset.date2", "date2", asset.Date2 == null ? null : asset.Date2.Value.ToString(dateFormat));
                        await this.AddPrintField(printFields, "asset.date3", "date3", asset.Date3 == null ? null : asset.Date3.Value.ToString(dateFormat));
                        await this.AddPrintField(printFields, "asset.date4", "date4", asset.Date4 == null ? null : asset.Date4.Value.ToString(dateFormat));
                        await this.AddPrintField(printFields, "asset.date5", "date5", asset.Date5 == null ? null : asset.Date5.Value.ToString(dateFormat));


                        await this.AddPrintField(printFields, "asset.listvalue1", "listvalue1", asset.ListValue1);
                        await this.AddPrintField(printFields, "asset.listvalue2", "listvalue2", asset.ListValue2);
                        await this.AddPrintField(printFields, "asset.listvalue3", "listvalue3", asset.ListValue3);
                        await this.AddPrintField(printFields, "asset.listvalue4", "listvalue4", asset.ListValue4);
                        await this.AddPrintField(printFields, "asset.listvalue5", "listvalue5", asset.ListValue5);

                        // Publishing hands the finished field set on; nothing here waits for
                        // printing or marks the job completed on success.
                        var group = new PrintJobGroup() { PrintJob = printJob, Template = template, PrintFields = printFields };
                        PubSub.Hub.Default.Publish(new PrintJobGroupMessage(group));
                    }
                    else
                    {
                        entityNotFound = true;
                        // Only the Asset branch logs its own error; the Location and Employee
                        // misses rely on the shared log below.
                        this.logger.LogError("Asset with id of {0} not found", printJob.RecordID);
                    }
                }
                else if (printJob.TableName.Equals("Location"))
                {
                    var location = await this.locationRepository.Get(printJob.CompanyID.Value, printJob.RecordID);

                    if (location != null)
                    {
                        description = $"print job for location {location.Name} with id {location.ID}";
                        this.logger.LogDebug("printing print job for location " + location.Name);

                        // Location labels use fixed names only; no custom field lookup happens in
                        // this branch.
                        var printFields = new Dictionary<string, string>
                        {
                            { "lblName", location.Name },
                            { "lblSite",location.Site },
                            { "lblBuilding", location.Building },
                            { "lblFloor", location.Floor },
                            { "lblRoom", location.Room },
                            { "lblDescription", location.Description },
                            { "lblRfidTag", location.RfidTag },
                        };

                        var group = new PrintJobGroup() { PrintJob = printJob, Template = template, PrintFields = printFields };
                        PubSub.Hub.Default.Publish(new PrintJobGroupMessage(group));
                    }
                    else
                    {
                        entityNotFound = true;
                    }
                }
                else if (printJob.TableName.Equals("Employee"))
                {
                    var employee = await this.employeeRepository.Get(printJob.CompanyID.Value, printJob.RecordID);
                    if (employee != null)
                    {
                        description = $"print job for employee {employee.FirstName} {employee.LastName} with id {employee.ID}";
                        this.logger.LogDebug("printing print job for employee " + employee.FirstName + " " + employee.LastName);

                        // Employee labels use fixed names only; no custom field lookup happens in
                        // this branch.
                        var printFields = new Dictionary<string, string>
                        {
                            { "lblFirstName", employee.FirstName },
                            { "lblLastName",employee.LastName },
                            { "lblEmail", employee.Email },
                            { "lblPhone", employee.Phone },
                            { "lblRfidTag", employee.RfidTag }
                        };

                       

                        var group = new PrintJobGroup() { PrintJob = printJob, Template = template, PrintFields = printFields };
                        PubSub.Hub.Default.Publish(new PrintJobGroupMessage(group));
                    }
                    else
                    {
                        entityNotFound = true;
                    }
                }


                // A missing record is the one failure that changes the job: it is flagged
                // Completed with a message and written back.
                if (entityNotFound)
                {
                    this.logger.LogInformation("entity not found. so bailing on printjob");
                    printJob.Completed = true;
                    printJob.Message = "Entity not found in database skipping print job.";

                    // The update takes the company ID and a fixed "Web Server" string as its third
                    // argument.
                    await this.printJobRepository.Update(printJob.CompanyID.Value, printJob, "Web Server");

                }
            }
            catch (Exception e)
            {
                // Catching here keeps a failing job from stopping the caller; the log line carries
                // the job ID and e.FullMessage().
                this.logger.LogError($"PrintJobHelper.ProcessPrintJob {printJob.ID} threw error: {e.FullMessage()}");
            }
        }

        /// <summary>
        /// Looks up the display name for cfName among the cached custom fields, formats it into a
        /// label key and adds fieldValue only if that key is new. The fixed entries go in first, so
        /// a custom field renamed to "name" maps to "lblname" and is dropped. When two custom
        /// fields format to the same key, the earlier call wins. The custom field list is fetched
        /// from the cache on every call.
        /// </summary>
        private async Task AddPrintField(Dictionary<string, string> printFields, string cfName, string localValue, string fieldValue)
        {
            var customfieldnames = await dataCache.GetCustomFields();
            var fieldName = FormatNameForPrint(CustomFieldHelper.GetCustomFieldNameValue(cfName, localValue, customfieldnames));
            if (!printFields.ContainsKey(fieldName))
            {
                printFields.Add(fieldName, fieldValue);
            }
        }

        /// <summary>
        /// Removes spaces and dots but no other characters, keeps the casing, and prefixes "lbl":
        /// "Serial No." becomes "lblSerialNo".
        /// </summary>
        private string FormatNameForPrint(string name)
        {
            var result = $"lbl{name.Replace(" ", "").Replace(".", "")}";

            return result;
        }
    }

  
    
}
