using System;
using System.Linq;

namespace Seagull.Framework.Services.Host
{
    /// <summary>
    /// Settings that describe one hosted WCF service: where it lives, how it is named and hosted,
    /// and its address.
    /// </summary>
    public class WcfServiceItem
    {
        /// <summary>
        /// Gets or sets the name of the assembly that has the service.
        /// </summary>
        public string ServiceAssemblyName { get; set; }

        /// <summary>
        /// Gets or sets the name of the class that is of type <see cref="IHostService"/> or type <see cref="System.ServiceModel.ServiceContractAttribute"/> attribute.
        /// </summary>
        /// <remarks>
        /// This is needed if the assembly has more than one service in it, otherwise it will be ignored.
        /// </remarks>
        public string ServiceClassName { get; set; }
        
        /// <summary>
        /// Gets or sets the name of the service.
        /// </summary>
        /// <remarks>
        /// This can only be set if the service type's constructor has string parameter(s).  If only one string parameter, it's value
        /// will be set to the description.
        /// </remarks>
        public string ServiceDescription { get; set; }

        /// <summary>
        /// Gets or sets the type of the service host to use.  Default is <see cref="WcfServiceHost"/>.
        /// </summary>
        /// <remarks>
        /// The service host must inherit from type <see cref="System.ServiceModel.ServiceHost"/>.
        /// </remarks>
        public Type ServiceHost { get; set; }

        /// <summary>
        /// Gets or sets the base address of the service.  If not set, this will be either retrieved from the configuration file (if available)
        /// or a random base address will be used.
        /// </summary>
        public string BaseAddress { get; set; }
    }
}
