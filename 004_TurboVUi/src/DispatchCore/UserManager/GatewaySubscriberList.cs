using TurboVUi;

namespace DispatchCore.UserManager
{
    /// <summary>
    /// Handlers receive the gateway-side status wrapper for one subscriber.
    /// </summary>
    public delegate void OnSubscriberStatusChangeDel(GatewaySubscriberStatus status);
}
