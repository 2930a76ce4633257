using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace GatewayConfigShared.Entities
{
    /***
     * Enum describing possible results of a command sent to a gateway through a characteristic
     */
    public enum OperationResult
    {
        /// <summary>
        /// Success is not zero, so a default OperationResult reads as AccessPointNotFound. Results
        /// therefore need to be set explicitly.
        /// </summary>
        AccessPointNotFound, /*!< The requested operation involves a specific access point from which we retrieve Wifi Stations informations and his access point informations
                              * but the interface requested does not exists.
                              */
        AuthenticationFailed, /*!< Gateway does not have valid authentication credentials.  */
        InterfaceDisabled, /*!< The requested interface is not started (for instance trying to scan Wifi stations of an interface in AP mode not started).  */
        Success /*!< Operation is successfull */
    }
}
