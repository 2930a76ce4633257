using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Services;
using Plugin.BluetoothLE;
using PubSub;

namespace TellaVio.Handheld.ViewModels
{
    /// <summary>
    /// For Page: <see cref="AssetPage"/>
    /// </summary>
    public class AssetViewModel
    {
    }
}
