/*
 * Sends tag-find commands to online gateways and combines the status each one reports for a
 * command. Both methods read the gateway list from GatewayMonitor at the time of the call.
 * SendFind issues the command to each matching gateway in parallel and returns the TagCommand.
 * GetCommandStatus later polls all online gateways for that command's ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Handheld.Libs.Extensions;
using TellaVio.Handheld.Services;

namespace TellaVio.Handheld.Libs
{
    public class CommandHandler
    {
        private IGatewayService gatewayService;
        private GatewayMonitor gatewayMonitor;

        public CommandHandler(GatewayMonitor gatewayMonitor, IGatewayService gatewayService)
        {
            this.gatewayService = gatewayService;
            this.gatewayMonitor = gatewayMonitor;
        }

        /// <summary>
        /// Returns null when no gateway is online or when no find request completes without a
        /// fault. Otherwise it returns the command as soon as the first request succeeds, without
        /// waiting for the rest. A readerId limits the send to gateways whose reader has that ID.
        /// </summary>
        public async Task<TagCommand> SendFind(string tagID, long? readerId)
        {
            if (gatewayMonitor.OnlineGateways.Count == 0)
                return null;

            var command = new TagCommand { TagID = tagID };

            List<Task> tasks = new List<Task>();
            foreach (var gateway in gatewayMonitor.OnlineGateways)
            {
                if (readerId.HasValue && readerId != gateway.Reader.ID)
                    continue;

                tasks.Add(gatewayService.FindTag(
                    gateway.IpAddress, 
                    gateway.Username, 
                    gateway.Password, 
                    command.ID, 
                    tagID));
            }

            var completedTask = await tasks.WaitForAnyNonFaultedTaskAsync();
            return completedTask == null ? null : command;
        }

        /// <summary>
        /// Gateways are queried one after another; a gateway that throws, or reports any status
        /// other than the two handled cases, adds nothing. Success from any gateway wins; if no
        /// gateway reported Success or In Progress, the result is Failed. Example: one gateway In
        /// Progress and one throwing gives In Progress.
        /// </summary>
        public async Task<string> GetCommandStatus(string commandID)
        {
            bool gotInProgress = false;
            bool gotSuccess = false;
            bool allFailed = true;

            // Unlike SendFind, an empty gateway list is an error here rather than a null result.
            if (gatewayMonitor.OnlineGateways.Count == 0)
                throw new Exception("Unable to find an online gateway to query command status.");

            foreach (var gateway in gatewayMonitor.OnlineGateways)
            {
                try
                {
                    var status = await gatewayService.GetCommandStatus(gateway.IpAddress, gateway.Username, gateway.Password, commandID);
                    switch (status.Status)
                    {
                        case "In Progress":
                            {
                                gotInProgress = true;
                                allFailed = false;
                                break;
                            }
                        case "Success":
                            {
                                gotSuccess = true;
                                allFailed = false;
                                break;
                            }
                    }
                }
                catch (Exception)
                {
                }
            }

            if (gotSuccess)
                return "Success";
            if (allFailed)
                return "Failed";
            if (gotInProgress)
                return "In Progress";
            return "Queued";
        }
    }
}
