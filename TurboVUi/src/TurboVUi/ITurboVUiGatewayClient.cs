/*
 * Declares five gateway-client events: location responses, call status, call alerts, user status
 * and emergencies.
 */
using AsyncSocket;

namespace TurboVUi
{
    public interface ITurboVUiGatewayClient
    {
        event OnImmediateLocationResponseDel OnImmediateLocationResponse;
        event OnCallStatusChangeDel OnCallStatusChange;
        event OnCallAlertDel OnCallAlert;
        event OnChangeUserStatusDel OnChangeUserStatus;
        event OnEmergencyReceiveDel OnEmergencyReceive;

    }
}
