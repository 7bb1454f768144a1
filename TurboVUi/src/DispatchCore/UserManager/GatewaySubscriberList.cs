/*
 * Gathers per-user status from gateway client events into one table keyed by User and passes each
 * change on. AddGatewayClient hooks the five client handlers. Each handler gets or creates the
 * user's record through GetStatus, sets its fields, then calls Changed, which stamps the time and
 * raises OnStatusChange with a new GatewaySubscriberStatus wrapping the record. GetAllUserStatuses
 * wraps every stored record the same way. Only the lookup-and-create step is locked; field writes
 * happen after GetStatus returns.
 */
using System;
using System.Collections.Generic;
using TurboVUi;

namespace DispatchCore.UserManager
{
    /// <summary>
    /// Handlers receive the gateway-side status wrapper for one subscriber.
    /// </summary>
    public delegate void OnSubscriberStatusChangeDel(GatewaySubscriberStatus status);

    /// <summary>
    /// The status of every subscriber the added gateway clients report, kept up to date from
    /// their events.
    /// </summary>
    public class GatewaySubscriberList
    {
        /// <summary>
        /// GetStatus treats a null from this indexer as a user not seen yet, and creates and stores
        /// the record then.
        /// </summary>
        readonly UserHash<InternalGatewaySubscriberStatus> statusHash = new UserHash<InternalGatewaySubscriberStatus>();

        /// <summary>
        /// Raised after each event that changed a subscriber's status.
        /// </summary>
        public event OnSubscriberStatusChangeDel OnStatusChange;

        public void AddGatewayClient(ITurboVUiGatewayClient client)
        {
            // Nothing in this class removes these handlers, so a client added twice has each of
            // its events handled twice.
            client.OnChangeUserStatus += client_OnChangeUserStatus;
            client.OnCallStatusChange += client_OnCallStatusChange;
            client.OnCallAlert += client_OnCallAlert;
            client.OnEmergencyReceive += client_OnEmergencyReceive;
            client.OnImmediateLocationResponse += client_OnImmediateLocationResponse;
        }

        public IEnumerable<GatewaySubscriberStatus> GetAllUserStatuses()
        {
            List<GatewaySubscriberStatus> list = new List<GatewaySubscriberStatus>();
            // Each call builds a new list of new wrappers, so callers never hold the table itself.
            foreach (InternalGatewaySubscriberStatus status in statusHash.GetValues())
            {
                list.Add(new GatewaySubscriberStatus(status));
            }
            return list;
        }

        /// <summary>
        /// The user's status, made on first sight; the client reporting it becomes its Client.
        /// </summary>
        InternalGatewaySubscriberStatus GetStatus(TurboVUi_Gateway_Client client, User user)
        {
            lock (statusHash)
            {
                InternalGatewaySubscriberStatus status = statusHash[user];
                if (status == null)
                {
                    status = new InternalGatewaySubscriberStatus(user);
                    statusHash[user] = status;
                }
                // Client is overwritten on every event, so it names whichever client reported this
                // user last.
                status.Client = client;
                return status;
            }
        }

        void Changed(InternalGatewaySubscriberStatus status)
        {
            // The time is stamped before the event is raised, so handlers already see the new
            // LastUpdated.
            status.LastUpdated = DateTime.Now;
            if (OnStatusChange != null)
            {
                // Handlers run on the thread that raised the client event, as part of this call.
                OnStatusChange(new GatewaySubscriberStatus(status));
            }
        }

        void client_OnChangeUserStatus(TurboVUi_Gateway_Client client, UserAvailabilityStruct userStatus, bool isCurrent)
        {
            InternalGatewaySubscriberStatus status = GetStatus(client, userStatus.user);
            status.IsAvailable = userStatus.available;
            Changed(status);
        }

        /// <summary>
        /// Both ends of a call are marked receiving or transmitting; IDLE clears both.
        /// </summary>
        void client_OnCallStatusChange(TurboVUi_Gateway_Client client, CALL_DIRECTION dir, User toUser, User fromUser, uint group, byte priority)
        {
            foreach (User user in new User[] { toUser, fromUser })
            {
                // A null end is skipped, so a call with only one known party updates just that
                // user.
                if (user == null) continue;

                InternalGatewaySubscriberStatus status = GetStatus(client, user);
                // Example: RECEIVE gives IsReceiving true and IsTransmitting false; TRANSMIT gives
                // the reverse.
                status.IsReceiving = dir == CALL_DIRECTION.RECEIVE;
                status.IsTransmitting = dir == CALL_DIRECTION.TRANSMIT;
                Changed(status);
            }
        }

        void client_OnCallAlert(TurboVUi_Gateway_Client sender, User user)
        {
            InternalGatewaySubscriberStatus status = GetStatus(sender, user);
            // This class only ever sets this flag to true; the same holds for HasEmergency below.
            status.HasCallAlert = true;
            Changed(status);
        }

        void client_OnEmergencyReceive(TurboVUi_Gateway_Client sender, User user)
        {
            InternalGatewaySubscriberStatus status = GetStatus(sender, user);
            status.HasEmergency = true;
            Changed(status);
        }

        /// <summary>
        /// A failed fix keeps the last known position.
        /// </summary>
        void client_OnImmediateLocationResponse(TurboVUi_Gateway_Client sender, ImmediateLocationResponseMsg msg)
        {
            InternalGatewaySubscriberStatus status = GetStatus(sender, msg.user);
            // IsGpsLocating simply mirrors whether this fix succeeded.
            status.IsGpsLocating = msg.success;
            if (msg.success)
            {
                status.Latitude = msg.latitude;
                status.Longitude = msg.longitude;
                status.Speed = msg.speed;
            }
            Changed(status);
        }
    }
}
