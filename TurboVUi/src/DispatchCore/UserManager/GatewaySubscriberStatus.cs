/*
 * A read-only view over an InternalGatewaySubscriberStatus: every property passes straight through
 * to the wrapped object on each read, so values follow it rather than being captured at
 * construction. The constructor rejects null, so no getter has to check.
 */
using System;
using AsyncSocket;
using TurboVUi;

namespace DispatchCore.UserManager
{
    public class GatewaySubscriberStatus
    {
        /// <summary>
        /// Set once by the constructor and never replaced; all getters read this same instance.
        /// </summary>
        InternalGatewaySubscriberStatus status = null;

        public GatewaySubscriberStatus(InternalGatewaySubscriberStatus internalStatus)
        {
            if (internalStatus == null) throw new ArgumentNullException("internalStatus");

            status = internalStatus;
        }

        public bool IsAvailable
        {
            get
            {
                return status.IsAvailable;
            }
        }

        /// <summary>
        /// Comes from the wrapped status, not from when this wrapper was made.
        /// </summary>
        public DateTime LastUpdated
        {
            get
            {
                return status.LastUpdated;
            }
        }

        public TurboVUi_Gateway_Client Client
        {
            get
            {
                return status.Client;
            }
        }

        /// <summary>
        /// Position and speed are forwarded as floats with no conversion or range check here.
        /// </summary>
        public float Latitude
        {
            get
            {
                return status.Latitude;
            }
        }

        public float Longitude
        {
            get
            {
                return status.Longitude;
            }
        }

        public float Speed
        {
            get
            {
                return status.Speed;
            }
        }

        public bool IsGpsLocating
        {
            get
            {
                return status.IsGpsLocating;
            }
        }

        public bool HasEmergency
        {
            get
            {
                return status.HasEmergency;
            }
        }

        public bool HasCallAlert
        {
            get
            {
                return status.HasCallAlert;
            }
        }

        public bool IsReceiving
        {
            get
            {
                return status.IsReceiving;
            }
        }

        public bool IsTransmitting
        {
            get
            {
                return status.IsTransmitting;
            }
        }

        public User User
        {
            get
            {
                return status.User;
            }
        }
    }
}
