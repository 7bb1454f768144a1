/*
 * Types for sending an audio file: when to start, the send state, and end-of-transmit parameters.
 */
namespace TurboVUi
{
    public struct EndTransmitThreadStruct
    {
        public AudioID aid;
        public int delayBeforeEnd;
        public int tryCount;
    }

    public enum SENDAUDIOSTART
    {
        IMMEDIATELY,
        WAITFORCLIENTS
    }

    public enum SENDAUDIOSTATE
    {
        IDLE,
        WAITING,
        TRANSFERING
    }
}
