/*
 * Keeps a process-wide registry of import workers keyed by file id, with a one-slot semaphore
 * around every read and change of the dictionary. StartImport registers a worker and runs it on
 * the thread pool. Callers then poll ImportProgress and ImportResult with the same id and drop the
 * worker with CleanupImport. A timer removes workers once IsOld reports them old, so results that
 * are not collected in time disappear and their ids then read as null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;

namespace TellaVio.Web.Libs.Import;

public class ImportWorkers
{
    /// <summary>
    /// Every dictionary access, including those in WorkerIsWorking, must happen while this
    /// semaphore is held.
    /// </summary>
    private static readonly SemaphoreSlim semaphore = new(1, 1);

    private static readonly Dictionary<string, ImportWorker> importWorkers = new();
    private const int CLEANUPINTERVAL_MS = 1000 * 3600 * 12; // Every 12 hours
    private const int CLEANUPINTERVAL_SHORT_MS = 1000 * 60 * 5; // Every 5 minutes

    /// <summary>
    /// Static initialization starts the timer when the class is first used. It first fires after
    /// five minutes and then every five minutes, using the short interval.
    /// </summary>
    static Timer timer = new(cleanupOldWorkers, null, CLEANUPINTERVAL_SHORT_MS, CLEANUPINTERVAL_SHORT_MS);

    /// <summary>
    /// This is async void because a timer callback returns nothing, so an exception thrown here
    /// reaches no caller.
    /// </summary>
    private static async void cleanupOldWorkers(object state)
    {
        try
        {
            await semaphore.WaitAsync();
            // Ids are collected first and removed afterwards, because removing entries while
            // enumerating Keys would throw.
            var removeWorkers = new List<string>();
            foreach (var fileId in importWorkers.Keys)
            {
                if (importWorkers[fileId].IsOld())
                {
                    removeWorkers.Add(fileId);
                }
            }

            foreach (var fileId in removeWorkers)
            {
                importWorkers.Remove(fileId);
            }
        }
        finally
        {
            semaphore.Release();
        }
    }

    public static async Task<int?> ImportProgress(string workerId)
    {
        try
        {
            await semaphore.WaitAsync();
            if (!importWorkers.ContainsKey(workerId))
            {
                // Null means no worker holds that id: it was never started, was cleaned up, or
                // expired.
                return null;
            }

            var importWorker = importWorkers[workerId];
            return importWorker.PercentDone;
        }
        finally
        {
            semaphore.Release();
        }
    }

    public static async Task<string[]> ImportResult(string workerId)
    {
        try
        {
            await semaphore.WaitAsync();
            if (!importWorkers.ContainsKey(workerId))
            {
                return null;
            }

            var importWorker = importWorkers[workerId];
            return importWorker.Errors;
        }
        finally
        {
            semaphore.Release();
        }
    }

    public static async void CleanupImport(string workerId)
    {
        try
        {
            await semaphore.WaitAsync();
            if (!importWorkers.ContainsKey(workerId))
            {
                return;
            }

            importWorkers.Remove(workerId);
        }
        finally
        {
            semaphore.Release();
        }
    }

    public static async Task<bool> StartImport<T>(bool doFastImport, string fileId, long companyId, T[] entities,
        bool test, IImportRepository<T> importRepository, string madeBy) where T : TenantBusEntity
    {
        ImportWorker importWorker;
        try
        {
            await semaphore.WaitAsync();
            // A finished worker for the same file id is removed here, so a new import can reuse
            // the id and the Add below succeeds. An unfinished worker blocks the id, and the
            // method returns false.
            var workerIsWorking = WorkerIsWorking(fileId, true);
            if (workerIsWorking) // If already working, return
            {
                return false;
            }

            importWorker = new ImportWorker(fileId);
            importWorkers.Add(fileId, importWorker);
        }
        finally
        {
            semaphore.Release();
        }

        // The worker starts only after the semaphore is released, so polling can proceed while it
        // runs. The task is not awaited, and its errors surface only through Errors.
        _ = Task.Run(() =>
            importWorker.StartTask(doFastImport, companyId, entities, test, importRepository, madeBy));
        return true;
    }

    private static bool WorkerIsWorking(string fileId, bool removeIfDone)
    {
        if (!importWorkers.ContainsKey(fileId))
        {
            return false;
        }

        var importWorker = importWorkers[fileId];
        var isWorking = !importWorker.ImportComplete;
        if (!isWorking && removeIfDone)
        {
            //remove worker
            importWorkers.Remove(fileId);
        }

        return isWorking;
    }
}
