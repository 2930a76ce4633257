/*
 * Records that a reader disconnected, pairing the reader with the local time at which the message
 * was created.
 */
using TellaVio.Devices;
using TellaVio.Devices.Interfaces;
using System;

namespace TellaVio.AlarmMonitoringService.Libs.Messages
{
	public class ReaderDisconnectedMessage
    {
		public DateTime Timestamp { get; set; } = DateTime.Now;

		public ReaderDisconnectedMessage(IReader iReader)
        {
			IReader = iReader;
		}

		public IReader IReader { get; set; }
	}
}
