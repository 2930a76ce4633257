/*
 * Checks the app's pick lists. The sensor threshold list must hold exactly these six entries in
 * this order. No list may repeat an entry, the hidden choices must be left out, and GetList must
 * build a new list on each call.
 */
using System.Linq;
using TellaVio.Entities.Libs;
using Xunit;

namespace TellaVio.Entities.Tests;

public class PickListTests
{
    [Fact]
    public void SensorThresholdListOffersEachThresholdOnce()
    {
        var list = SensorThresholdType.GetList();

        Assert.Equal(new[] {
            SensorThresholdType.Temperature_Upper_DegC, SensorThresholdType.Temperature_Lower_DegC,
            SensorThresholdType.Acceleration_Upper_G, SensorThresholdType.Battery_Upper_Volts,
            SensorThresholdType.Battery_Lower_Volts, SensorThresholdType.Light_Level_Upper_Lux }, list);
    }

    [Fact]
    public void PickListsHoldNoRepeatsAndLeaveOutTheHiddenChoices()
    {
        var lists = new[] { DeviceAttachmentPort.List, EventType.List, ReaderModel.List, ReportingInterval.GetList(), SensorThresholdType.GetList() };
        foreach (var list in lists)
        {
            // Comparing the count with the distinct count fails on any repeat: a list of six
            // entries with one duplicate has only five distinct values.
            Assert.Equal(list.Count, list.Distinct().Count());
        }

        Assert.DoesNotContain(EventType.ReaderDisconnection, EventType.List);
        Assert.DoesNotContain(DeviceAttachmentPort.Networx, DeviceAttachmentPort.List);
        Assert.Equal(ReportingInterval.Any, ReportingInterval.GetList()[0]);
    }

    [Fact]
    public void EachCallGivesAFreshList()
    {
        var first = SensorThresholdType.GetList();
        // Emptying the returned list must not change what the next call returns, so any shared
        // cached list fails this test.
        first.Clear();

        Assert.NotEmpty(SensorThresholdType.GetList());
    }
}
