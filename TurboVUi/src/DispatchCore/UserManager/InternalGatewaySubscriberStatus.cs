using System;
using TurboVUi;

namespace DispatchCore.UserManager
{
    /// <summary>
    /// The changing state of one subscriber, written by GatewaySubscriberList from the gateway
    /// client's events and read through GatewaySubscriberStatus.
    /// </summary>
    public class InternalGatewaySubscriberStatus
    {
        public User User;
        public TurboVUi_Gateway_Client Client;
        public bool IsAvailable;
        public DateTime LastUpdated;
        public float Latitude;
        public float Longitude;
        public float Speed;
        public bool IsGpsLocating;
        public bool HasEmergency;
        public bool HasCallAlert;
        public bool IsReceiving;
        public bool IsTransmitting;

        public InternalGatewaySubscriberStatus(User user)
        {
            this.User = user;
        }
    }
}
