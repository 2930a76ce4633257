/*
 * Turns a JSON payload from a Zebra reader into tag observations and hands them to the data cache.
 * The payload may be a single message object or an array of them; any other JSON shape yields no
 * observations. Heartbeat messages, messages with a blank tag id and tags blacklisted for the
 * reader's company are all skipped. Each remaining observation goes to either the batch store or
 * the regular one, depending on the reader's BatchMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Web.Libs.Caching;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TellaVio.Web.Libs.Helpers.Zebra;

public class ZebraMessageHelper
{
    private readonly IDataCache dataCache;
    private readonly ILogger<ZebraMessageHelper> logger;

    public ZebraMessageHelper(IDataCache dataCache, ILogger<ZebraMessageHelper> logger)
    {
        this.dataCache = dataCache;
        this.logger = logger;
    }

    public async Task HandleTagObservation(Reader reader, string payload)
    {
        var zebraTagMessages = new List<ZebraTagMessage>();
        // Parsing once to a JToken only decides the shape; the payload is then deserialized a
        // second time into typed messages.
        var obj = JToken.Parse(payload);
        if (obj is JArray)
        {
            //is array
            var msgs = JsonConvert.DeserializeObject<ZebraTagMessage[]>(payload);
            zebraTagMessages = msgs.ToList();
        }
        else if (obj is JObject)
        {
            //is object
            var msg = JsonConvert.DeserializeObject<ZebraTagMessage>(payload);
            zebraTagMessages.Add(msg);
        }

        foreach (var zebraTagMessage in zebraTagMessages)
        {
            // Heartbeats are dropped before their data is read.
            if (zebraTagMessage.type == ZebraTagMessage.TYPE_HEARTBEAT)
            {
                logger.LogInformation("ZebraMessageHelper.HandleTagObservation. GOT HEARTBEAT MESSAGE SO IGNORING.");
                continue;
            }
            // Received is stamped with the server's local time when the message is handled. The
            // message's own timestamp is never read here.
            var tagObservation = new TagObservation()
            {
                TagID = zebraTagMessage.data.idHex,
                AntennaID = zebraTagMessage.data.antenna,
                ReaderID = reader.ID,
                CompanyID = reader.CompanyID.Value,
                RSSI = zebraTagMessage.data.peakRssi,
                Received = DateTimeOffset.Now
            };
            if (!string.IsNullOrWhiteSpace(tagObservation.TagID))
            {
                // The blacklist is looked up per company, so the same tag id can be blocked for
                // one company and accepted for another.
                var blackedListed = await dataCache.TagBlacklisted(tagObservation.TagID, tagObservation.CompanyID.Value);
                if (blackedListed)
                {
                    logger.LogInformation($"ZebraMessageHelper.HandleTagObservation - Tag Blacklisted {tagObservation.TagID}");
                    continue;
                }
                if (reader.BatchMode)
                {
                    logger.LogInformation("ZebraMessageHelper.HandleTagObservation. Adding to DataCache.Batch: " +
                                              tagObservation);
                    await dataCache.AddBatchTagObservation(tagObservation);
                }
                else
                {
                    logger.LogInformation("ZebraMessageHelper.HandleTagObservation. Adding to DataCache: " +
                                              tagObservation);
                    await dataCache.AddTagObservation(tagObservation);
                }
            }
        }

    }
}

/// <summary>
/// Property names are lower-case to mirror the JSON fields. The type value "heartbeat" marks a
/// message that HandleTagObservation ignores.
/// </summary>
public class ZebraTagMessage
{
    public const string TYPE_HEARTBEAT = "heartbeat";
    public string timestamp { get; set; }
    public ZebraTagDataMessageData data { get; set; }
    public string type { get; set; }
    public class ZebraTagDataMessageData
    {
        public int antenna { get; set; }
        public string idHex { get; set; }
        public int peakRssi { get; set; }
    }
}
