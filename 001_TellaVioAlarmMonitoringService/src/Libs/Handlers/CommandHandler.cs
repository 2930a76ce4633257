/*
 * Runs outbound gateway commands for this machine and tracks them until the gateway reports a
 * final result. Two per-gateway lists are kept in step: a working list of commands already sent,
 * keyed by the handle the bridge returned, and a waiting list of commands parked until the gateway
 * is up, unthrottled and under the concurrency cap. LaunchCommands runs one pass in a fixed order:
 * it syncs the lists with the cache, drains waiting entries, schedules newly queued commands, then
 * schedules retries. Handle consumes responses and decides whether a command succeeded, is still
 * pending on other gateways, or has finally failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TellaVio.AlarmMonitoringService.Libs.Extensions;
using TellaVio.AlarmMonitoringService.Libs.Messages;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using Microsoft.Extensions.Logging;
using TellaVio.Devices.Interfaces;
using TellaVio.Client;

namespace TellaVio.AlarmMonitoringService.Libs.Handlers
{
  /// <summary>
  /// One instance owns both lists for its whole life, and every pass and every response reads and
  /// changes them, so the two lists must always hold exactly one entry per cached gateway.
  /// </summary>
  public class CommandHandler : HandlerBase
  {
    /// <summary>
    /// Commands sent and awaiting a response, one entry per gateway; a CommandInProgress here is
    /// registered under the handle the bridge returned.
    /// </summary>
    private List<GatewayCommands> _workingGatewayCommands;
    /// <summary>
    /// Commands that could not be sent yet, one entry per gateway, added without a handle; the same
    /// CommandInProgress object may sit here for several gateways at once.
    /// </summary>
    private List<GatewayCommands> _waitingGatewayCommands;
    public const double GATEWAY_TIMEOUT_MINUTES = -30;
    public const int MAX_CONCURRENT_COMMANDS = 20;
    public const int WORKING_COMMAND_MAX_TIME_MINUTES = 30;
    /// <summary>
    /// Number of attempts before a failed command is marked Failed in the repository; never below
    /// 5.
    /// </summary>
    public int maxRetries;
    /// <summary>
    /// Cutoff passed to the repository when fetching newly queued commands; it moves forward only
    /// at the end of a completed GetQueuedCommands pass.
    /// </summary>
    private DateTimeOffset lastQueuedCommandCheck;
    /// <summary>
    /// Counts LaunchCommands passes since the last sweep of stale working commands in UpdateCache.
    /// </summary>
    private int removeOldCIPCount;

    readonly ConfigSettings configSettings;
    private IQueuedCommandRepository queuedCommandRepository;
    /// <summary>
    /// Bridges keyed by QueuedCommand.CommandType; a command type with no entry makes the indexer
    /// throw.
    /// </summary>
    private Dictionary<string, ICommandBridge> commandBridges;

    public CommandHandler(DataCache cache, ConfigSettings configSettings, IQueuedCommandRepository queuedCommandRepository, Dictionary<string, ICommandBridge> commandBridges,
      IAlarmRepository alarmDao, IAlarmAckRepository alarmAckDao, IAssetRepository assetDao, IMapAreaRepository mapAreaRepository, ILogger<CommandHandler> logger) : base(cache, logger, alarmDao, alarmAckDao, assetDao, mapAreaRepository)
    {
      maxRetries = 5;
      // Starts a year and an hour in the past, so the first fetch uses a cutoff well before
      // startup.
      lastQueuedCommandCheck = DateTimeOffset.Now.AddHours(-1).AddYears(-1);
      this.configSettings = configSettings;
      // Clamps the configured value: a setting of 3 gives 5, and a setting of 8 gives 8.
      maxRetries = configSettings.MaxCommandRetries < 5? 5 : configSettings.MaxCommandRetries;
      this.queuedCommandRepository = queuedCommandRepository;
      this.commandBridges = commandBridges;
      _workingGatewayCommands = new List<GatewayCommands>();
      _waitingGatewayCommands = new List<GatewayCommands>();

    }
    /// <summary>
    /// Runs one scheduling pass, presumably from a timer. Each step catches and logs its own
    /// exceptions, so a failure in one step does not stop the steps after it.
    /// </summary>
    public async Task LaunchCommands()
    {

      // When AMS processing is off, nothing is synced, sent or failed, including the
      // UpdateFailures call below.
      if (!configSettings.ProcessCommandsWithAms)
      {
        logger.LogInformation($"ConfigSettings.ProcessCommandWithAms is false so not processing any new commands");
        return;
      }
      // One timestamp for the whole pass, stamped as LastAttempt on every command sent during it.
      DateTime dbDate = DateTime.Now;
      // Syncing first ensures every cached gateway has working and waiting entries. Later steps
      // look these entries up by gateway ID and expect them to exist.
      UpdateCache();
      // Waiting commands go out before new ones, so older work takes the free slots first.
      await SendWaitingCommands(dbDate);
      await GetQueuedCommands(dbDate);
      await GetRetryCommands(dbDate);
      try
      {
        // Runs even if the steps above logged errors; its own failure is logged and does not reach
        // the caller.
        await queuedCommandRepository.UpdateFailures();
      }
      catch (Exception exc)
      {
        logger.LogError("Got LaunchCommands UpdateFailures error:" + exc.FullMessage());
      }
    }

    /// <summary>
    /// Processes one gateway response. Non-final responses only reload the queued command and log.
    /// Final responses remove the command from this gateway's working list and, on success or on
    /// the last failed copy past the retry limit, write the status.
    /// </summary>
    public async Task Handle(CommandResponseMessage message)
    {
      try
      {
        IGateway gateway = message.IGateway;
        int commandHandle = message.CommandHandle;
        bool success = message.Success;
        bool final = message.Final;
        string response = message.Response;
        string failureMessage = message.FailureMessage;
        // Responses are matched first by gateway, then by handle within that gateway, because
        // handles are tracked per gateway.
        GatewayCommands gc = _workingGatewayCommands.FirstOrDefault(p => p.GatewayID == gateway.ID);
        logger.LogDebug($"_____________processCommandResp: ResponseTime={System.DateTime.Now.ToString("HH:mm:ss.fff")}, gateway={gc?.GatewayID}, succ={success}, final={final} resp={response},cmdHandle={commandHandle}");
        if (gc != null)
        {

          // Unknown handles are ignored, so responses to commands this instance did not send leave
          // the lists untouched.
          CommandInProgress cip = gc.Get(commandHandle);
          if (cip == null)
          {
            logger.LogDebug($"Coudln't find command for commandHandle {commandHandle} coming in from gateway with ID {gc.GatewayID}. Is somebody other than the AMS sending commands to the gateway?");
            return;
          }
          // Reloads from the repository so RetryCount and status reflect the stored row, not the
          // copy taken at scheduling time.
          cip.QueuedCommand = await queuedCommandRepository.Get(cip.QueuedCommand.ID.Value);

          QueuedCommand qc = cip.QueuedCommand;

          // Looked up before checking finality, so an unmapped command type throws here and the
          // outer catch logs it.
          ICommandBridge commandBridge = commandBridges[qc.CommandType];
          logger.LogDebug($"_____________processCommandResp:  gateway={gc.GatewayID}, qc={qc.ID}, ValleVikID={qc.ValleVikID}, succ={success}, final={final} resp={response},cmdHandle={commandHandle}");
          // A success from any one gateway settles the shared command, even if other gateways
          // still hold copies.
          if (final && success)
          {
            // Success is set on the shared CommandInProgress object. When a copy running on
            // another gateway later reports a final failure, the !cip.Success check below keeps it
            // from overwriting this result.
            cip.Success = true;
            // Removal finds the handle by searching; the handle argument is used only in the log
            // line.
            gc.Remove(cip, commandHandle);
            qc.Status = "Success";
            qc.Reason = failureMessage;
            await queuedCommandRepository.UpdateStatus(qc.ID.Value, "Success", failureMessage);
            await commandBridge.UpdateCommandData(gateway, success, final, response, qc);
            logger.LogDebug($"_____________________________________processCommandResp: bFinal. SUCCESS gateway={gc.GatewayID}, vtAGID={qc.ValleVikID}. Status={qc.Status}");

            //once a command succeeds we don't need to send any other version if the nec are all running on different nodes.
            foreach (GatewayCommands waitingGc in _waitingGatewayCommands.Where(p => p.Has(cip)))
            {
              waitingGc.Remove(cip);
            }

          }
          else if (final)
          {
            logger.LogDebug($"_____________________________________processCommandResp: bFinal. FAILED gateway={gc.GatewayID}, vtaGID={qc.ValleVikID}. Status={qc.Status}");
            // Only this gateway's copy is removed. Copies on other working or waiting lists keep
            // running.
            gc.Remove(cip, commandHandle);

            //A single command will get sent to a gateway 2 or more times to guarantee a successful launch by at least 1 AMs.
            //When one of the commands succeed it removes all other versions of that commands from other gateways in
            //that location.
            //But in the case where a command fails, we won't know that until all the versions of ran.
            //And so in those cases we'll need to fail the command.  We know that if more than one commandInProgress still has this cip, 
            //then we'll need to wait.
            if (!cip.Success)
            {
              // True when no gateway's working list still holds this command, meaning no other
              // sent copy can still report success.
              bool lastWorkingCip = _workingGatewayCommands.Where(p => p.Has(cip)).Count() == 0;
              // Only waiting copies on gateways currently "Up" count. For example, if the only
              // other copy is parked on a gateway that is Down, this is true and the command can
              // fail now.
              bool lastWaitingOnlineCip = _waitingGatewayCommands.Where(p => p.Has(cip) && cache.GetConnectionStatus(cache.GetIGatewayByID(p.GatewayID)) == "Up").Count() == 0;
              logger.LogDebug($"_____________________________________processCommandResp.bFinal. command failed. lastWaitingOnlineCip={lastWaitingOnlineCip}. lastWorkingCip={lastWorkingCip}, ValleVikID={qc.ValleVikID}. Status={qc.Status}");

              // All three must hold. For example, with maxRetries 5, a stored RetryCount of 4
              // leaves the command open even when no copies remain.
              if (lastWaitingOnlineCip && lastWorkingCip && Convert.ToInt32(qc.RetryCount) >= maxRetries)
              {
                qc.Status = "Failed";
                qc.Reason = failureMessage;
                await this.queuedCommandRepository.UpdateStatus(qc.ID.Value, "Failed", failureMessage);
                logger.LogDebug($"_____________________________________processCommandResp.bFinal. command FAILURE. FAILING QUEUEDCOMMAND ValleVikID={qc.ValleVikID}. Status={qc.Status}");
              }
            }
          }
        }
      }
      catch (Exception exception)
      {
        logger.LogError("Got error in Handling command response:" + exception.FullMessage());
      }
    }

    /// <summary>
    /// Schedules the repository's retry commands for this machine onto each gateway whose waiting
    /// list is empty, skipping gateways that are Down.
    /// </summary>
    private async Task GetRetryCommands(DateTime dbDate)
    {
        try
        {
            // Fetched once per pass and then filtered per gateway by ReaderID.
            List<QueuedCommand> allRetryCommands = await queuedCommandRepository.GetRetryCommandsByAms(System.Environment.MachineName);
            int i = 0;
            while (i < _workingGatewayCommands.Count)
            {
                var currGC = _workingGatewayCommands[i];
                IGateway gateway = cache.GetIGatewayByID(currGC.GatewayID) as IGateway;

                // retries only go out once nothing is waiting for this gateway
                if (_waitingGatewayCommands.SingleOrDefault(p => p.GatewayID == currGC.GatewayID).CommandsInProgress.Count <= 0)
                {
                    // For example, a gateway with 18 commands in progress gets 2 slots. A
                    // rate-limited gateway is capped to 1 slot.
                    int availableSlots = MAX_CONCURRENT_COMMANDS - currGC.CommandsInProgress.Count;
                    if (availableSlots > 1 && gateway.is_rate_limited())
                    {
                        availableSlots = 1;
                    }

                    // Unlike ScheduleCommandInProgress, which requires "Up", this check only
                    // excludes "Down".
                    if (availableSlots >= 1 && cache.GetConnectionStatus(gateway) != "Down")
                    {
                        // Slots here only decide whether this gateway's retries are considered;
                        // they are not counted down per command. ScheduleCommandInProgress
                        // rechecks capacity for each command and parks the overflow in a waiting
                        // list.
                        List<QueuedCommand> qcRetryList = allRetryCommands.Where(p => p.ReaderID == currGC.GatewayID).ToList();

                        logger.LogDebug("GetRetryCommands. available={0}, got total :{1}", availableSlots, qcRetryList.Count);

                        foreach (QueuedCommand qc in qcRetryList)
                        {
                            CommandInProgress cip = new CommandInProgress
                            {
                                CommandID = qc.ID.Value,
                                QueuedCommand = qc,
                                TimeOfIssue = DateTime.Now
                            };

                            // ScheduleCommandInProgress returns true on every path that does not
                            // throw, so each retry that gets through scheduling is recorded as an
                            // attempt.
                            if (await ScheduleCommandInProgress(cip, currGC))
                            {
                                await queuedCommandRepository.UpdateLastAttempt(qc.ID.Value, true, string.Empty);
                            }
                        }
                    }
                }
                i++;
            }
        }
        catch (Exception exception)
      {
        logger.LogError("Got GetRetryCommands error:" + exception.FullMessage());
      }
    }

    /// <summary>
    /// Picks up commands queued since the last completed pass and schedules each onto the working
    /// entry of the gateway named by its ReaderID.
    /// </summary>
    private async Task GetQueuedCommands(DateTime dbDate)
    {
      try
      {

        // Only commands queued since the previous check are returned; the time is updated only
        // after a full pass, so commands from a failed pass are fetched again here.
        DateTimeOffset checkTime = DateTimeOffset.Now;
        // The cutoff is captured before the fetch. Commands queued while this pass runs therefore
        // fall after the next cutoff and are fetched on the following pass.
        List<QueuedCommand> allQueuedCommands = await queuedCommandRepository.GetQueuedCommandsByAms(System.Environment.MachineName, lastQueuedCommandCheck);


        int i = 0;
        while (i < _workingGatewayCommands.Count)
        {
          var currGC = _workingGatewayCommands[i];
          IReader reader = cache.GetIGatewayByID(currGC.GatewayID);
          // Commands whose ReaderID matches no working entry are not scheduled in this loop.
          List<QueuedCommand> qcQueuedList = allQueuedCommands.Where(p => p.ReaderID == currGC.GatewayID).ToList();

          logger.LogDebug("GETQUEUEDCOMMANDS. got total :{0}", qcQueuedList.Count);
          foreach (QueuedCommand qc in qcQueuedList)
          {
            CommandInProgress cip = new CommandInProgress
            {
              CommandID = qc.ID.Value,
              QueuedCommand = qc,
              TimeOfIssue = DateTime.Now
            };
            logger.LogDebug("GetQC: {0} and ValleVikID={1}, and readerid=", qc.CommandText, qc.ValleVikID);

            // The second argument is false here, while GetRetryCommands passes true for the same
            // call.
            if (await ScheduleCommandInProgress(cip, currGC))
            {
              qc.Status = "In Progress";
              qc.LastAttempt = dbDate;
              await queuedCommandRepository.UpdateLastAttempt(qc.ID.Value, false, string.Empty);
            };
          }
          i++;
        }
        // Reached only when the pass has no exception.
        lastQueuedCommandCheck = checkTime;

      }
      catch (Exception exception)
      {
        logger.LogError("Got GetQueuedCommands error:" + exception.FullMessage());
      }
    }

    /// <summary>
    /// These command types go only to their own gateway and are never fanned out to other gateways
    /// at the same location.
    /// </summary>
    bool IsNetworkCommand(QueuedCommand cmd)
    {
      switch (cmd.CommandType)
      {
        case "Set Security":
        case "Reset Network":
        case "Set Reporting Interval":
          return true;
        default:
          return false;

      }
    }
    /// <summary>
    /// Sends one command to every gateway chosen for it. Each target with capacity gets it at once;
    /// each other target parks the same CommandInProgress object in that gateway's waiting list.
    /// </summary>
    private async Task<bool> ScheduleCommandInProgress(CommandInProgress cip, GatewayCommands primaryGC)
    {
      QueuedCommand qc = cip.QueuedCommand;
      // The command's own reader decides the fan-out. If that reader is not in the cache, the
      // command goes to every gateway.
      IGateway gateway = cache.GetIGatewayByID(qc.ReaderID.Value) as IGateway;
      List<GatewayCommands> matchingGC = null;

      bool isNetworkCommand = IsNetworkCommand(qc);
      if (gateway != null && !isNetworkCommand)
      {
        // Non-network commands go to every gateway with the same location and reader model, the
        // primary one included. For example, gateways A and B in one location with the same model
        // both get a command queued for A.
        matchingGC = GetMatchingGCByLocation(primaryGC, _workingGatewayCommands);

      }
      else if (gateway != null)
      {
        // Network commands go only to their own gateway.
        matchingGC = new List<GatewayCommands> { primaryGC };
      }
      else
      {
        matchingGC = _workingGatewayCommands;
      }

      logger.LogDebug($@"_______________ScheduleCommandInProgress: matchingGCS count={matchingGC.Count}");
      foreach (var tempGC in matchingGC)
      {
        IGateway primaryGateway = cache.GetIGatewayByID(tempGC.GatewayID) as IGateway;
        int availableSlots = MAX_CONCURRENT_COMMANDS - tempGC.CommandsInProgress.Count;
        bool isThrottled = IsGatewayThrottled(primaryGateway);
        string connectionStatus = cache.GetConnectionStatus(primaryGateway);

        logger.LogDebug($@"_______________iterating through GCs. tempGC: {tempGC.GatewayID} and gateway = {primaryGateway.ID} and tempGC.GatewayID={tempGC.GatewayID} and isThrottled={isThrottled} and availableSlots={availableSlots}");

        // Sending needs the gateway "Up", not throttled, and under MAX_CONCURRENT_COMMANDS.
        if (connectionStatus == "Up" && !isThrottled && (availableSlots > 0))
        {
          // When RunCommand returns false, the command is placed on neither list for this gateway.
          var ran = await RunCommand(cip, tempGC);
          logger.LogDebug($@"_______________ScheduleCommandInProgress: ran command. Ran? {ran},Cmd:{cip.QueuedCommand.PrintOut()}on gateway:{tempGC.GatewayID}");
        }
        else
        {
          logger.LogDebug($@"_______________ScheduleCommandInProgress: I have to wait!! {cip.QueuedCommand.PrintOut()}on gateway:{tempGC.GatewayID} available slots ={availableSlots}, isThrottled={isThrottled}, conn status:{connectionStatus}");
          // Assumes UpdateCache created a waiting entry for every working entry.
          GatewayCommands waitingMatch = _waitingGatewayCommands.SingleOrDefault(p => p.GatewayID == tempGC.GatewayID);
          logger.LogDebug($@"_______________waitingMatch GCs {waitingMatch.GatewayID} and CIP count={waitingMatch.CommandsInProgress.Count}");
          waitingMatch.Add(cip);
        }

      }
      // Returns true on every path that does not throw, whether the command was sent or parked.
      return true;
    }

    /// <summary>
    /// Returns the entries in gcList whose reader shares both LocationID and ReaderModel with gc's
    /// reader. This includes gc itself when it appears in gcList.
    /// </summary>
    private List<GatewayCommands> GetMatchingGCByLocation(GatewayCommands gc, List<GatewayCommands> gcList)
    {
      List<GatewayCommands> matches = new List<GatewayCommands>();

      // SingleOrDefault throws if the cache holds two readers with the same ID.
      var reader = cache.Readers.SingleOrDefault(p => gc.GatewayID == p.ID);
      foreach (var candidate in gcList)
      {
        //(accounting for null LocationID's...which, shouldn't be)
        //also, we don't want to match commands with to gateawys with different reader models as commands might not be 
        //the same.
        var candidateReader = cache.Readers.SingleOrDefault(p => candidate.GatewayID == p.ID);
        if (candidateReader.LocationID == reader.LocationID && candidateReader.ReaderModel == reader.ReaderModel)
        {
          matches.Add(candidate);
        }
      }

      return matches;

    }
    /// <summary>
    /// Drains each gateway's waiting list into its working list, oldest first, as far as free slots
    /// and throttling allow.
    /// </summary>
    private async Task SendWaitingCommands(DateTime dbDate)
    {
      try
      {
        foreach (GatewayCommands gc in _waitingGatewayCommands)
        {
          // Empty waiting lists are skipped before any gateway lookup.
          if (gc.CommandsInProgress.Count == 0)
          {
            continue;
          }
          //get the workingGC that has the same gateway ID
          GatewayCommands workingGC = _workingGatewayCommands.SingleOrDefault(p => p.GatewayID == gc.GatewayID);

          IGateway gateway = cache.GetIGatewayByID(workingGC.GatewayID) as IGateway;
          // Gateways that are not "Down" are tried here; the per-command throttle check follows in
          // the loop.
          if (cache.GetConnectionStatus(gateway) == "Down")
          {
            continue;
          }
          // Capacity is counted on the working list, because that holds what the gateway is
          // actually running.
          int availableSlots = MAX_CONCURRENT_COMMANDS - workingGC.CommandsInProgress.Count;

          if (availableSlots > 0)
          {
            List<int> toRemove = new List<int>(); //indexes to remove from waiting slots.
            // For a rate-limited gateway, the first successful send puts a fresh command at the
            // end of the working list. IsGatewayThrottled then returns true, so at most one
            // command goes out per pass.
            for (int i = 0; i < gc.CommandsInProgress.Count && availableSlots > 0 && !IsGatewayThrottled(gateway); i++)
            {
              CommandInProgress cip = gc.CommandsInProgress[i];
              QueuedCommand qc = cip.QueuedCommand;
                // TimeOfIssue is reset to the real send time, so throttling and the 30-minute
                // stale sweep measure from the send, not from when the command was parked.
                cip.TimeOfIssue = DateTime.Now;
                bool ran = await RunCommand(gc.CommandsInProgress[i], workingGC);
                logger.LogDebug($@"SendWaitingCommands. ran? {ran}. timeofissue={cip.TimeOfIssue.ToString("HH:mm:ss.fff")}");
                if (!ran)
                {
                  //errors should be logged in the RunCommand function, so this is just a reminder in the logs.
                  logger.LogError($@"SendWaitingCommands. tried to run but got error!! {gc.CommandsInProgress[i].QueuedCommand.PrintOut()}");
                }
                else
                {
                  qc.LastAttempt = dbDate;
                  await queuedCommandRepository.UpdateLastAttempt(qc.ID.Value, false, string.Empty);

                }
                // Slots and the removal list change whether or not the send succeeded, so a
                // command that fails to send also leaves the waiting list.
                availableSlots--;
                toRemove.Add(i);
            }

            //removing in a separate loop b/c we don't want to remove items in our above loop that would mess with our indexes.
            for (int j = toRemove.Count - 1; j >= 0; j--)
            {
              // Indexes are removed from last to first so earlier ones stay valid. For example,
              // with toRemove [0, 1], index 1 goes first; removing 0 first would shift the old
              // index 1 down to 0.
              gc.CommandsInProgress.RemoveAt(toRemove[j]);
            }

          }
        }
      }
      catch (Exception exception)
      {
        logger.LogError("Got SendWaitingCommands error:{0}", exception.FullMessage());
      }
    }

    /// <summary>
    /// Given a CIP and a GatewayCommands object, this will call the appropriate commandBridge and send the command
    /// </summary>
    /// <param name="cip"></param>
    /// <param name="gatewayCommands"></param>
    /// <returns>Whether the command was sent or not</returns>
    private async Task<bool> RunCommand(CommandInProgress cip, GatewayCommands gatewayCommands)
    {
      // Throws if the command type has no bridge. The exception is outside the try below and
      // reaches the caller's catch.
      ICommandBridge commandBridge = commandBridges[cip.QueuedCommand.CommandType];
      IGateway iGateway = cache.GetIGatewayByID(gatewayCommands.GatewayID) as IGateway;

      QueuedCommand qc = cip.QueuedCommand;
      logger.LogDebug($@"______________________________RunCommand: Started for on Gateway {gatewayCommands.GatewayID} with data {qc.CommandType}.{qc.CommandText}");
      // -1 means no handle; the NotSupportedException and other exception paths leave it at -1.
      int commandHandle = -1;

      try
      {
        // The handle returned here is what Handle later receives in CommandResponseMessage to find
        // this command.
        commandHandle = commandBridge.SendCommand(cip.QueuedCommand, iGateway);
        logger.LogDebug($@"______________________________RunCommand: Called SendCommand on Gateway {gatewayCommands.GatewayID} with data {qc.CommandType}.{qc.CommandText}. Got back cmdHandle={commandHandle} ");
      }
      catch (NotSupportedException nie)
      {
        // The command is failed immediately and saved with this machine's name, with no retry.
        qc.Status = "Failed";
        qc.Reason = "This command is not supported by the reader.";
        await queuedCommandRepository.Update(qc, Environment.MachineName);
      }
      catch (Exception exc)
      {
        string error = $"Error in trying SendCommand {qc.CommandType}.{qc.CommandText} for gateway {iGateway.Name}: {exc.Message}";
        logger.LogError(error);
      }

      // Only a real handle puts the command on the working list. Without one, no response could be
      // matched to it.
      if (commandHandle != -1)
      {
        // The handle is registered so Handle can find this CommandInProgress with
        // GatewayCommands.Get.
        gatewayCommands.Add(cip, commandHandle);
        logger.LogDebug($@"______________________________RunCommand: {qc.CommandText} on {gatewayCommands.GatewayID}got commandhandle {commandHandle} and cip count is {gatewayCommands.CommandsInProgress.Count}");
        return true;
      }
      else
      {
        // Looks up the reader record through the gateway object to get its name for the log.
        string error = $"____________________________________________________Error in trying SendCommand {qc.CommandType}.{qc.CommandText} for gateway {cache.ReaderByIReader[(IReader)iGateway].Name}: {iGateway.ID}:Got -1 for from Gateway!!!!";
        logger.LogError(error);
        return false;
      }
    }

    /// <summary>
    /// Adds or removes gateways from the master GatewayCommands list, depending on the devices in the cache.
    /// </summary>
    public void UpdateCache()
    {
      try
      {
        // Stale entries are collected first and removed afterwards, so neither list changes while
        // it is being enumerated.
        List<GatewayCommands> toBeRemoved = GetRemovedGatewayCommands(_workingGatewayCommands);
        List<GatewayCommands> toBeRemoved2 = GetRemovedGatewayCommands(_waitingGatewayCommands);
        foreach (var gwc in toBeRemoved)
        {
          _workingGatewayCommands.Remove(gwc);
        }
        foreach (var gwc in toBeRemoved2)
        {
          _waitingGatewayCommands.Remove(gwc);
        }

        // A gateway is considered new when it has no working entry. Its working and waiting
        // entries are then added together, which keeps the two lists paired.
        foreach (var gateway in cache.IGateways)
        {
          // The existing check keeps repeated calls from adding duplicate entries.
          if (_workingGatewayCommands.Count(p => p.GatewayID == gateway.ID) == 0)
          {
            _workingGatewayCommands.Add(new GatewayCommands(gateway.ID, logger));
            _waitingGatewayCommands.Add(new GatewayCommands(gateway.ID, logger));
          }
        }
        // The counter goes from 0 up to 20 and the sweep runs when it reaches 20, so the sweep
        // runs once every 21 calls.
        if (removeOldCIPCount >= MAX_CONCURRENT_COMMANDS)
        {
          // for safety reasons remove all working CIP which didnt get response within WORKING_COMMAND_MAX_TIME_MINUTES
          _workingGatewayCommands.ForEach(p =>
          {
            var deadline = DateTime.Now.Subtract(new TimeSpan(0, WORKING_COMMAND_MAX_TIME_MINUTES, 0));
            // ToList takes a snapshot first, because p.Remove changes CommandsInProgress while the
            // stale commands are still being visited.
            p.CommandsInProgress.Where(q => q.TimeOfIssue < deadline).ToList().ForEach(q =>
            {
              logger.LogDebug("*****************______________***************************************REMOVING OLD CIP!!!!!: " + q.QueuedCommand.ValleVikID + ". timeOfIssue=" + q.TimeOfIssue.ToString("HH:mm:ss.fff") + ". " + deadline.ToString("HH:mm:ss.fff") + ". working count=" + p.CommandsInProgress.Count);
              p.Remove(q);
            });
          });
          // Reset only after a sweep, so the counting starts over.
          removeOldCIPCount = 0;
        }
        else
        {
          removeOldCIPCount++;
        }
        
      }
      catch (Exception exception)
      {
        logger.LogError("Got UpdateCache error:{0}", exception.FullMessage());
      }
    }

    /// <summary>
    /// Returns TRUE if we expect to make the next command request within the next 1 minute after the most recent request
    /// </summary>
    /// <param name="gateway"></param>
    /// <returns></returns>
    private bool IsGatewayThrottled(IGateway gateway)
    {
      // Gateways without rate limiting are never throttled.
      if (!gateway.is_rate_limited())
      {
        return false;
      }
      // A rate-limited gateway without a working entry is treated as an error, and the exception
      // reaches the caller.
      GatewayCommands gwCommands = _workingGatewayCommands.SingleOrDefault(p => p.GatewayID == gateway.ID);
      if (gwCommands == null)
      {
        throw new Exception("NewCommandProcessor: IsGatewayThrottled GatewayCommands not found that matches IGateway!!");
      }
      if (gwCommands.CommandsInProgress.Count > 0)
      {
        // Add appends, so the last entry is the most recently added command.
        CommandInProgress cip = gwCommands.CommandsInProgress[gwCommands.CommandsInProgress.Count - 1];
        DateTime cutoffTime = DateTime.Now.Subtract(new TimeSpan(0, 1, 0));
        // For example, if the last command was issued at 12:00:30 and it is now 12:01:10, the
        // cutoff is 12:00:10 and the gateway is throttled until 12:01:30.
        bool isThrottled = cip.TimeOfIssue > cutoffTime;
        logger.LogDebug($"______________________________________________IsGatewayThrottled. isThrottled:{isThrottled}. cutoff:{cutoffTime.ToString("HH:mm:ss.fff")}mostRecent:{cip.TimeOfIssue.ToString("HH:mm:ss.fff")}");

        return isThrottled;
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// Returns the entries whose gateway ID is no longer in the cache, so the caller can remove
    /// them after enumeration ends.
    /// </summary>
    List<GatewayCommands> GetRemovedGatewayCommands(List<GatewayCommands> gatewayCommands)
    {
      List<GatewayCommands> toBeRemoved = new List<GatewayCommands>();
      foreach (var gwc in gatewayCommands)
      {
        if (cache.GetIGatewayByID(gwc.GatewayID) == null)
        {
          toBeRemoved.Add(gwc);
        }
      }
      return toBeRemoved;
    }
    /// <summary>
    /// Per-gateway command set. CommandsInProgress holds every command in order of addition.
    /// Handles maps each bridge handle to the commands registered under it. Entries added without a
    /// handle appear only in CommandsInProgress.
    /// </summary>
    class GatewayCommands
    {
      ILogger logger;
      public GatewayCommands(long gatewayId, ILogger logger)
      {
        GatewayID = gatewayId;
        CommandsInProgress = new List<CommandInProgress>();
        Handles = new Dictionary<int, List<CommandInProgress>>();
        this.logger = logger;

      }
      public long GatewayID { get; set; }
      public List<CommandInProgress> CommandsInProgress { get; set; }


      /// <summary>
      /// One handle can hold several commands, so each value is a list.
      /// </summary>
      private Dictionary<int, List<CommandInProgress>> Handles { get; set; }


      /// <summary>
      /// Returns the first command registered under the handle, or null when the handle is unknown
      /// or its list is empty.
      /// </summary>
      public CommandInProgress Get(int handle)
      {
        if (Handles.ContainsKey(handle))
        {
          List<CommandInProgress> list = Handles[handle];
          if (list != null && list.Count > 0) return list[0];
          else return null;

        }
        else return null;
      }

      /// <summary>
      /// The -1 default marks "no handle". Entries in waiting lists are added this way, so they can
      /// only be found through CommandsInProgress.
      /// </summary>
      public void Add(CommandInProgress cip, int handle = -1)
      {

        CommandsInProgress.Add(cip);
        // Because -1 is never stored as a key, Remove can use -1 as its "not found" value.
        if (handle != -1)
        {


          if (!Handles.ContainsKey(handle))
          {
            Handles.Add(handle, new List<CommandInProgress>());
          }
          Handles[handle].Add(cip);

        }
      }

      /// <summary>
      /// Checks CommandsInProgress only. Handle and the schedulers use this to find the gateways
      /// that still hold a shared command.
      /// </summary>
      public bool Has(CommandInProgress cip)
      {
        return this.CommandsInProgress.Contains(cip);
      }
      /// <summary>
      /// Removes the command from CommandsInProgress and from the first handle list that holds it.
      /// The handle argument only appears in the log line.
      /// </summary>
      public void Remove(CommandInProgress cip, int handle = -1)
      {

        StringBuilder stringBuilder = new StringBuilder("______________________________________________________________________gatewaycommands.Remove: handle=").Append(handle).Append(". ");

        //removing from running commands list
        if (CommandsInProgress.Contains(cip))
        {
          stringBuilder.Append(" removing cip. ");
          CommandsInProgress.Remove(cip);
        }

        // The handle is found by searching rather than taken from the argument, so callers that
        // pass -1, such as the stale sweep, still clear the handle entry.
        int keyToFind = -1;
        foreach (int key in Handles.Keys)
        {
          if (Handles[key].Contains(cip))
          {
            keyToFind = key;
            break;
          }
        }
        stringBuilder.Append("found key=").Append(keyToFind).Append(". ");
        if (keyToFind != -1)
        {
          stringBuilder.Append("HandleContainsKey=").Append(Handles.ContainsKey(keyToFind)).Append(". ");
          if (Handles.ContainsKey(keyToFind))
          {
            List<CommandInProgress> cipList = Handles[keyToFind];
            stringBuilder.Append($@"cipList count={cipList.Count.ToString()}").Append(" and cipList contains cip=").Append(cipList.Contains(cip)).Append(". ");

            if (cipList != null && cipList.Contains(cip))
            {

              stringBuilder.Append("Removing cip from list");
              cipList.Remove(cip);
              // A handle whose list becomes empty is dropped, so Get no longer finds it.
              if (cipList.Count == 0)
              {
                stringBuilder.Append("cipList len = 0");
                Handles.Remove(keyToFind);
              }
            }
          }
        }
        logger.LogInformation(stringBuilder.ToString());
      }
    }
  }
}
