/*
 * Tracks one background import for a file id. It runs the repository's fast or regular import,
 * passing itself so the repository can report progress through UpdatePercentDone. It then stores
 * the returned errors. The static ImportWorkers registry reads its completion state and age.
 */
using System;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;

namespace TellaVio.Web.Libs.Import;

public class ImportWorker : IImportUpdatable
{
    public DateTime Created = DateTime.Now;

    public ImportWorker(string fileId)
    {
        FileId = fileId;
    }

    public string FileId { get; }

    public int PercentDone { get; set; } = 0;

    public bool ImportComplete { get; set; } = false;

    public string[] Errors { get; set; }

    public async Task StartTask<T>(bool doFastImport, long companyId, T[] entities, bool test,
        IImportRepository<T> importRepository, string madeBy) where T : TenantBusEntity
    {
        try
        {
            if (doFastImport)
            {
                Errors = await importRepository.ImportFast(this, companyId, entities, test, madeBy);
            }
            else
            {
                Errors = await importRepository.Import(this, companyId, entities, test, madeBy);
            }
        }
        catch (Exception ex)
        {
            // Any exception becomes a single error entry, so callers still see a finished import
            // with Errors set.
            Errors = new[] { "Import Process failed. Exception: " + ex };
        }

        // These are set after either path, so a failed import still reads as 100 percent and
        // complete.
        PercentDone = 100;
        ImportComplete = true;
    }

    public void UpdatePercentDone(int percent)
    {
        PercentDone = percent;
    }

    public bool IsOld()
    {
        var ts = DateTime.Now - Created;
        // 700 minutes is about 11.7 hours after construction.
        if (ts.TotalMinutes > 700)
        {
            return true;
        }

        return false;
    }
}
