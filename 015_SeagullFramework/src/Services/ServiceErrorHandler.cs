/*
 * WCF service behavior that, when applied to a host, attaches a ServiceErrorHandler to every
 * channel dispatcher. That handler turns any exception thrown by an operation into a fault message
 * carrying the exception's text. It logs every exception except communication ones.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Seagull.Framework.Extensions;

namespace Seagull.Framework.Services
{
    public class ServiceErrorHandler : IErrorHandler, IServiceBehavior
    {
        /// <summary>
        /// Shared by all instances, including those created in ApplyDispatchBehavior.
        /// </summary>
        private static readonly Logging.Log _log = new Logging.Log();
        /// <summary>
        /// Name of the service
        /// </summary>
        public string ServiceName { get; set; }

        public virtual void AddBindingParameters(ServiceDescription serviceDescription,
           ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public virtual void ApplyDispatchBehavior(ServiceDescription serviceDescription,
           ServiceHostBase serviceHostBase)
        {
            //  apply error handing to target behavior
            ServiceErrorHandler errorHandler = new ServiceErrorHandler();
            // A new handler is made on each call, carrying the service description's name; that
            // same instance is added to every dispatcher.
            errorHandler.ServiceName = serviceDescription.Name;

            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                // Entries that are not a ChannelDispatcher give null here and get no handler.
                ChannelDispatcher channelDispatcher = channelDispatcherBase as ChannelDispatcher;

                if (channelDispatcher != null)
                {
                    channelDispatcher.ErrorHandlers.Add(errorHandler);
                }
            }
        }

        public virtual void Validate(ServiceDescription serviceDescription,
           ServiceHostBase serviceHostBase)
        {
        }
        /// <summary>
        /// Provide chance of ending WCF session over IErrorHandler cause Channel
        /// to fallt when TimeOut.
        /// </summary>
        public virtual bool HandleError(Exception ex)
        {
            // Communication exceptions are not logged. Returning true tells WCF the error is
            // handled, so the session and instance context are not aborted.
            if (ex is CommunicationException)
            {
                return true;
            }
            //  log the error 
            _log.Error(ex.FlattenMessage());
            //  want other error handling to manager to handle
            return true;
        }

        public virtual void ProvideFault(Exception error,
           MessageVersion version, ref Message fault)
        {
            // A FaultException keeps its own fault code; any other exception gets a code with an
            // empty name. Either way the client receives error.Message as the fault reason.
            FaultException faultException = new FaultException(
               error.Message, error is FaultException ?
               (error as FaultException).Code : new FaultCode(""));
            MessageFault messageFault = faultException.CreateMessageFault();
            fault = Message.CreateMessage(version, messageFault, faultException.Action);
        }
    }
}
