using System;
using GatewayConfigShared;
using GatewayConfigShared.Entities;
using System.Reactive;
using System.Reactive.Subjects;

namespace GatewayConfigShared
{    
    /***
     * Enum describing possible states of gateways search or connection: IDLE, scanning gateways, or communicating with a device.
     */
    public enum OperationState 
    {
        /// <summary>
        /// IDLE comes first, so an unassigned OperationState field starts as IDLE.
        /// </summary>
        IDLE, /*!< No communication is going, manager is available to start a gateway search or to connect to a device. */
        SCANNING, /*!< A device search is going on. */
        COMMUNICATING /*!< A connection with a device is established (device selected out of the ones found in scanning phase), commands can be send and responses are expected. */
    }
}
