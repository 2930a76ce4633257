using GatewayConfigShared;
using GatewayConfigShared.Entities;
using System.Reactive;
using System.Reactive.Subjects;

namespace GatewayConfigShared
{    
    /***
     * A delegate to manage new gateway services discovered events.
     */
    public delegate void newGatewayDelegate(AdvertizedGateway gateway);
}
