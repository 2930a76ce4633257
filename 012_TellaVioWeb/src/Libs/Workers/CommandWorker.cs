/*
 * Runs per-gateway command queues: each connected reader gets a ReaderCommandProcessor that holds
 * commands waiting to be sent and commands already sent and awaiting a reply. Commands enter a
 * processor from the repository when a gateway connects, from the data cache on a 2 s poll, and
 * from the repository's retry list on a 30 s poll. Replies arrive through the PubSub hub and are
 * matched by CommandID to update the stored command's status. The hub handlers and the timer
 * callbacks all take the same one-slot semaphore, so the processor collections are only touched by
 * one handler at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Extensions;
using TellaVio.Web.Libs.Messages;
using ExtensionsForException = TellaVio.Web.Libs.Exceptions.ExtensionsForException;

namespace TellaVio.Web.Libs.Workers
{
    public class CommandWorker
    {

        /// <summary>
        /// Timer periods in milliseconds. The new-command and retry timers re-arm with these values
        /// only after a run finishes, so runs never overlap. The period therefore counts from the
        /// end of one run to the start of the next.
        /// </summary>
        public const int NEW_COMMANDS_TIMER_MS = 2000;
        public const int CLEANUP_TIMER_MS = 30000;
        public const int RETRY_COMMANDS_TIMER_MS = 30000;
            
        private readonly ILogger<CommandWorker> logger;
        private readonly IQueuedCommandRepository queuedCommandRepository;
        private readonly IDataCache dataCache;
        private System.Threading.Timer newCommandsTimer;
        private System.Threading.Timer retryCommandTimer;
        private System.Threading.Timer cleanupTimer;
        /// <summary>
        /// One slot: every hub handler and timer callback below waits on it before reading or
        /// changing the two processor collections.
        /// </summary>
        private System.Threading.SemaphoreSlim semaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// The dictionary and the list below always hold the same processors. The dictionary finds
        /// a processor by reader ID. The list gives a fixed scan order for matching replies and
        /// allows removal by index while walking backwards.
        /// </summary>
        private System.Collections.Generic.Dictionary<long, ReaderCommandProcessor> readerIdCommandProcessors = new System.Collections.Generic.Dictionary<long, ReaderCommandProcessor>();
        private System.Collections.Generic.List<ReaderCommandProcessor> readerCommandProcessors = new System.Collections.Generic.List<ReaderCommandProcessor>();
        

        /// <summary>
        /// Hub subscriptions start here, so replies and gateway connections are handled as soon as
        /// the worker exists. The polling timers start only when Start is called.
        /// </summary>
        public CommandWorker(ILogger<CommandWorker> logger, IQueuedCommandRepository queuedCommandRepository, IDataCache dataCache)
        {
            this.logger = logger;
            this.queuedCommandRepository = queuedCommandRepository;
            this.dataCache = dataCache;

            PubSub.Hub.Default.Subscribe<CommandResponseMessage>((msg) => {CommandResponse(msg);});
            PubSub.Hub.Default.Subscribe<TellaVio.Web.Libs.Messages.MqttGatewayConnectedMessage>((msg) => { NewGatewayConnected(msg); });
        }

        /// <summary>
        /// The async void handler catches and logs every error itself, because nothing awaits it.
        /// The finally block frees the semaphore on both success and failure.
        /// </summary>
        async void NewGatewayConnected(TellaVio.Web.Libs.Messages.MqttGatewayConnectedMessage obj)
        {
            await semaphore.WaitAsync();
            try
            {
                var readerId = obj.ConnectedMqttClient.Reader.ID.Value;
                logger.LogInformation("############# NewGatewayConnected {0}", readerId);

                ReaderCommandProcessor rcp;
                // A reconnecting gateway keeps its existing processor. Any commands already
                // waiting in that processor stay queued, and the repository's queued commands are
                // added after them.
                if(readerIdCommandProcessors.ContainsKey(readerId))
                {
                    rcp = readerIdCommandProcessors[readerId];
                }
                else
                {
                    rcp = new ReaderCommandProcessor(readerId, this.queuedCommandRepository, this.dataCache, this.logger);
                    readerIdCommandProcessors.Add(readerId, rcp);
                    readerCommandProcessors.Add(rcp);
                }
                
                // Commands loaded here are only enqueued. They are sent later, one per tick, when
                // NewCommands calls RunNextQueudCommand.
                var commands = await queuedCommandRepository.GetQueuedByReader(readerId);
                logger.LogInformation("############# Got {0} queued commands", commands.Count);
                foreach(var command in commands)
                {
                    logger.LogInformation("############# Adding command {0}", command.PrintOut());
                    await rcp.AddCommand(command);
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Got error in NewGatewayConnected-" + ex.Message);
            }
            finally
            {
                semaphore.Release();
            }
            
        }

        async void CommandResponse(CommandResponseMessage obj)
        {
            await semaphore.WaitAsync();
            try
            {
                var resultFound = false;
                // Processors are tried in list order, and the first one whose active commands
                // contain the reply's CommandID claims the reply. A reply for a command already
                // removed, for example after it aged out, matches nothing and is only logged.
                foreach (ReaderCommandProcessor rcp in readerCommandProcessors)
                {
                    if (await rcp.ProcessCommandResponse(obj))
                    {
                        resultFound = true;
                        break;
                    }
                }
                if (!resultFound)
                {
                    this.logger.LogError("Couldn't find the command response with Command ID of {0}", obj.CommandID);
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Got error in CommandResponse-" + ex.Message);
            }
            finally
            {
                semaphore.Release();
            }
        }



        public async System.Threading.Tasks.Task Stop()
        {
        }

        /// <summary>
        /// Each Timer starts counting when it is created. New-command polling first fires after
        /// 2000 ms and retry after 5000 ms. Cleanup first fires after 30000 ms and repeats every
        /// 30000 ms without being paused while it runs.
        /// </summary>
        public void Start()
        {
            this.newCommandsTimer = new System.Threading.Timer(this.NewCommands, null, NEW_COMMANDS_TIMER_MS, NEW_COMMANDS_TIMER_MS);
            this.retryCommandTimer = new System.Threading.Timer(this.RetryCommands, null, 5000, RETRY_COMMANDS_TIMER_MS);
            this.cleanupTimer = new System.Threading.Timer(this.CleanupOldData, null, CLEANUP_TIMER_MS, CLEANUP_TIMER_MS);
        }

        /// <summary>
        /// Disconnected gateways are dropped before old commands are aged out, so stale entries are
        /// pruned only in processors whose readers are still connected.
        /// </summary>
        private async void CleanupOldData(object state)
        {
            try
            {
                await semaphore.WaitAsync();
                await RemoveDisconnectedGateways();
                await RemoveOldCommands();
            }
            finally
            {
                semaphore.Release();
            }

        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift the next item to be checked. A processor
        /// whose reader is missing from the cache's connected clients is removed together with its
        /// queued commands. The method contains no awaits, so it runs synchronously.
        /// </summary>
        private async System.Threading.Tasks.Task RemoveDisconnectedGateways()
        {
            var connectedClients = this.dataCache.GetConnectedMqttClients();
            for(int i=readerCommandProcessors.Count-1; i>=0; i--)
            {
                var curr = readerCommandProcessors[i];
                var index = connectedClients.FindIndex(p => p.Reader.ID.Value == curr.ReaderID);
                if (index == -1)
                {
                    readerCommandProcessors.RemoveAt(i);
                    readerIdCommandProcessors.Remove(curr.ReaderID);
                }
            }
        }

        private async System.Threading.Tasks.Task RemoveOldCommands()
        {
            foreach(var readerProcessor in readerCommandProcessors)
            {
                readerProcessor.RemoveOldCommands();
            }
        }

        /// <summary>
        /// While it runs, the timer is switched off with Change(-1, -1), where -1 means infinite.
        /// The finally block re-arms it to 30000 ms, which counts from the end of this run.
        /// </summary>
        private async void RetryCommands(object state)
        {
            try
            {
                await semaphore.WaitAsync();
                this.retryCommandTimer.Change(-1, -1);
                var connectedClients = this.dataCache.GetConnectedMqttClients();
                var connectedReaderIDs = connectedClients.Select(p => p.Reader.ID.Value).ToList();
                // A single repository query covers every connected reader. Its results are split
                // per reader below.
                var queuedCommands = await queuedCommandRepository.GetRetryByReaders(connectedReaderIDs);
                foreach(var client in connectedClients)
                {
                    var reader = client.Reader;
                    this.readerIdCommandProcessors.TryGetValue(reader.ID.Value, out var commandProcessor);
                    // A reader can be connected before NewGatewayConnected has created its
                    // processor, so one is created here and added to both collections to keep them
                    // in step.
                    if(commandProcessor == null)
                    {
                        logger.LogInformation("RetryCommands - no ReaderCommandProcessor Yet for reader {0}. Creating", reader.Name);
                        commandProcessor = new ReaderCommandProcessor(reader.ID.Value, this.queuedCommandRepository, this.dataCache, this.logger);
                        this.readerCommandProcessors.Add(commandProcessor);
                        this.readerIdCommandProcessors.Add(reader.ID.Value, commandProcessor);
                    }
                    // Compares the nullable reader IDs. A retry command whose ReaderID is null
                    // matches no reader and is skipped.
                    var commandsForReader = queuedCommands.Where(p => p.ReaderID == reader.ID).ToList();
                    // Retry commands are only enqueued here. The next NewCommands tick dispatches
                    // them.
                    foreach(var command in commandsForReader)
                    {
                        logger.LogInformation("RetryCommands - Adding QueuedCommand {0}", command.ToString());
                        await commandProcessor.AddCommand(command);
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Got error in RetryCommands-" + ex.Message);
                
            }
            finally
            {
                this.semaphore.Release();
                this.retryCommandTimer.Change(RETRY_COMMANDS_TIMER_MS, RETRY_COMMANDS_TIMER_MS);
                this.logger.LogInformation("***************RetryCommands DONE");
            }
        }

        /// <summary>
        /// Runs on the new-command timer with the same pause and re-arm pattern as RetryCommands,
        /// so the next run starts 2000 ms after this one ends.
        /// </summary>
        private async void NewCommands(object state)
        {
            try
            {
                await semaphore.WaitAsync();
                this.newCommandsTimer.Change(-1, -1);

                var clients = this.dataCache.GetConnectedMqttClients();

                foreach (var client in clients)
                {
                    var reader = client.Reader;
                    this.readerIdCommandProcessors.TryGetValue(reader.ID.Value, out var commandProcessor);
                    if(commandProcessor == null)
                    {
                        logger.LogInformation("NewCommands - no ReaderCommandProcessor Yet for reader {0}. Creating", reader.Name);
                        commandProcessor = new ReaderCommandProcessor(reader.ID.Value, this.queuedCommandRepository, this.dataCache, this.logger);
                        this.readerCommandProcessors.Add(commandProcessor);
                        this.readerIdCommandProcessors.Add(reader.ID.Value, commandProcessor);
                    }
                    // Pulls from the cache until it returns null, so each tick moves every pending
                    // cache command for this reader into the processor's queue.
                    for (var queuedCommand = await dataCache.GetNextQueuedCommand(reader.ID.Value); queuedCommand != null; queuedCommand = await dataCache.GetNextQueuedCommand(reader.ID.Value))
                    {
                        logger.LogInformation("NewCommands - Adding QueuedCommand {0}", queuedCommand.ToString());
                        await commandProcessor.AddCommand(queuedCommand);
                    }
                    

                    // Dispatches at most one command per reader per tick. For example, ten
                    // commands queued for one reader are sent over roughly ten ticks, about 20 s
                    // or more, provided fewer than 50 are awaiting replies.
                    await commandProcessor.RunNextQueudCommand();

                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Got error in NewCommands-" + ex.Message);
                
            }
            finally
            {
                this.semaphore.Release();
                this.newCommandsTimer.Change(NEW_COMMANDS_TIMER_MS, NEW_COMMANDS_TIMER_MS);
            }
        }

        /// <summary>
        /// Owns one reader's commands. queuedCommands keeps the FIFO order of commands not yet
        /// sent. activeCommands holds commands sent and awaiting a reply, and that list is capped
        /// at MAX_SIMULTANEOUS_COMMANDS.
        /// </summary>
        public class ReaderCommandProcessor
        {
            public long ReaderID { get; }
            private Queue<QueuedCommand> queuedCommands = new Queue<QueuedCommand>();
            private List<MqttCommand> activeCommands = new List<MqttCommand>();
            public const int MAX_SIMULTANEOUS_COMMANDS = 50;

            private readonly IQueuedCommandRepository queuedCommandRepository;
            private readonly IDataCache dataCache;
            private readonly ILogger<CommandWorker> logger;
            public const string COMMAND_RESPONSE_OK = "Ok";
            public const string COMMAND_RESPONSE_ERR = "Err";
            public const string COMMAND_RESPONSE_PROGRESS = "Progress";
            

            public ReaderCommandProcessor(long readerID, IQueuedCommandRepository queuedCommandRepository, IDataCache dataCache, ILogger<CommandWorker> logger)
            {
                this.ReaderID = readerID;
                this.queuedCommandRepository = queuedCommandRepository;
                this.dataCache = dataCache;
                this.logger = logger;
            }

            /// <summary>
            /// Walks backwards so that index-based removal does not skip elements. Aged-out
            /// commands are dropped from memory only; their stored status is left unchanged.
            /// </summary>
            public void RemoveOldCommands()
            {
                for(int i=activeCommands.Count-1; i>=0; i--)
                {
                    var curr = activeCommands[i];
                    if (curr.IsOld)
                    {
                        activeCommands.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// Returns true whenever the CommandID belongs to this processor, even for a status
            /// outside the three handled cases. Such a command stays active and gets no repository
            /// update until it ages out.
            /// </summary>
            public async System.Threading.Tasks.Task<bool> ProcessCommandResponse(CommandResponseMessage msg)
            {
                MqttCommand command = null;
                var index = activeCommands.FindIndex(p => p.CommandID == msg.CommandID);
                if (index != -1)
                {
                    command = activeCommands[index];
                    logger.LogInformation("Command {0} Result {1}", command.QueuedCommand.ToString(), msg.Status);
                    // Ok marks the stored command "Success" and frees its slot. Progress records
                    // an attempt that did not fail and keeps the command active. Err records a
                    // failed attempt with the gateway's message and frees the slot.
                    switch (msg.Status)
                    {
                        case COMMAND_RESPONSE_OK:
                            await this.queuedCommandRepository.UpdateStatus(command.QueuedCommand.CompanyID.Value, command.QueuedCommand.ID.Value, "Success", "");
                            activeCommands.RemoveAt(index);
                            break;
                        case COMMAND_RESPONSE_PROGRESS:
                            await this.queuedCommandRepository.UpdateLastAttempt(command.QueuedCommand.CompanyID.Value, command.QueuedCommand.ID.Value, false, string.Empty);
                            break;
                        case COMMAND_RESPONSE_ERR:
                            await this.queuedCommandRepository.UpdateLastAttempt(command.QueuedCommand.CompanyID.Value, command.QueuedCommand.ID.Value, true, msg.Msg);
                            activeCommands.RemoveAt(index);
                            break;
                    }
                    return true;
                }
                return false;
            }
            

            public async System.Threading.Tasks.Task AddCommand(QueuedCommand qc)
            {
                this.queuedCommands.Enqueue(qc);
            }

            public async System.Threading.Tasks.Task RunAvailableCommands()
            {
                if (this.activeCommands.Count < MAX_SIMULTANEOUS_COMMANDS)
                {
                    await RunNextQueudCommand();
                }
            }

            /// <summary>
            /// Each call sends at most one command. The cap check runs before anything is dequeued,
            /// so when 50 commands are active the queue is left untouched.
            /// </summary>
            public async System.Threading.Tasks.Task RunNextQueudCommand()
            {
                try
                {
                    if (this.activeCommands.Count >= MAX_SIMULTANEOUS_COMMANDS)
                    {
                        return;
                    }
                    if (this.queuedCommands.Count == 0)
                    {
                        return;
                    }
                    var next = this.queuedCommands.Dequeue();
                    var mqttCommand = new MqttCommand(next);
                    
                    // The command is counted as active before its payload is built and published.
                    // If either step throws, the command has already left the queue; it stays
                    // active until RemoveOldCommands drops it after 30 minutes.
                    this.activeCommands.Add(mqttCommand);
                    var mqttPayload = await mqttCommand.GetMqttPayload(dataCache);
                    // The hub message carries the fresh CommandID. ProcessCommandResponse later
                    // uses that ID to match the gateway's reply.
                    PubSub.Hub.Default.Publish<SendCommandMessage>(new SendCommandMessage(mqttCommand.QueuedCommand.ReaderID.Value, mqttCommand.CommandID, mqttPayload));
                }
                catch (Exception ex)
                {
                    this.logger.LogError("ReaderCommandProcessor.RunNextQueued error: {0}", ExtensionsForException.FullMessage(ex));
                }
                
            }
            

            /// <summary>
            /// Wraps one send of a QueuedCommand. Each instance gets a new 32-hex-digit GUID ("N"
            /// format, no hyphens), so a retried QueuedCommand goes out under a different CommandID
            /// each time.
            /// </summary>
            public class MqttCommand
            {
                public const int OLDCOMMANDTHRESHOLD_MINUTES = 30;
                public string CommandID { get; set; } = Guid.NewGuid().ToString("N");

                public QueuedCommand QueuedCommand { get; set; }
                public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.Now;

                public enum CommandStatusType { QUEUED, INPROGRESS, SUCCESS }

                public CommandStatusType CommandStatus { get; set; } = CommandStatusType.QUEUED;


                public MqttCommand(QueuedCommand command)
                {
                    this.QueuedCommand = command;
                }

                /// <summary>
                /// The age is measured from when this object was created, which is just before the
                /// send. For example, a command sent 31 minutes ago gives 31 &gt; 30 and is old,
                /// while one sent exactly 30 minutes ago is not.
                /// </summary>
                public bool IsOld
                {
                    get
                    {
                        double totalMinutes = (DateTimeOffset.Now - this.Timestamp).TotalMinutes;
                        return totalMinutes > OLDCOMMANDTHRESHOLD_MINUTES;
                    }
                }

                /// <summary>
                /// The JSON the gateway is sent: this send's CommandID (its reply carries it back),
                /// the gateway's id and the command for the ValleVik.
                /// </summary>
                public async System.Threading.Tasks.Task<string> GetMqttPayload(IDataCache dataCache)
                {
                    // If the cache has no such reader, the null-conditional leaves Gateway null in
                    // the JSON rather than throwing.
                    var reader = await dataCache.GetReader(QueuedCommand.ReaderID.Value);
                    return Newtonsoft.Json.JsonConvert.SerializeObject(new { CommandID, Gateway = reader?.PhysicalID, QueuedCommand.ValleVikID, QueuedCommand.CommandType, QueuedCommand.CommandText });
                }
                
                

            }
            

        }

        

    }
}
