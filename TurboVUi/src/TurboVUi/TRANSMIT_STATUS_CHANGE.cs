/*
 * Outcomes passed to OnTransmitStatusChangeDel handlers when transmit status changes.
 */
namespace TurboVUi
{
    public enum TRANSMIT_STATUS_CHANGE
    {
        SUCCESS,
        RADIO_BUSY,
        SERVER_END
    }
}
