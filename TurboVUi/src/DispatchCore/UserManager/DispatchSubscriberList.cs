/*
 * Forwards one gateway subscriber list to dispatch code: each gateway status change is raised
 * again as a new DispatchSubscriberStatus, and GetAllUserStatuses wraps the gateway list's current
 * statuses.
 */
using System.Collections.Generic;
using TurboVUi;

namespace DispatchCore.UserManager
{
    public delegate void OnDispatchSubscriberStatusChangeDel(DispatchSubscriberStatus status);
    public delegate void OnDispatchSubscriberStatusRemoveDel(User user);

    /// <summary>
    /// The dispatch view of a GatewaySubscriberList: the same subscribers, passed on as
    /// DispatchSubscriberStatus.
    /// </summary>
    public class DispatchSubscriberList
    {
        GatewaySubscriberList gatewayList = null;

        public event OnDispatchSubscriberStatusChangeDel OnStatusChange;
        /// <summary>
        /// Nothing raises this yet: the gateway list never drops a subscriber.
        /// </summary>
        public event OnDispatchSubscriberStatusRemoveDel OnStatusRemove;

        public DispatchSubscriberList(GatewaySubscriberList gatewayList)
        {
            this.gatewayList = gatewayList;
            // Subscribed here and never removed, so the gateway list keeps this object reachable
            // for as long as it lives.
            gatewayList.OnStatusChange += gatewayList_OnStatusChange;
        }

        void gatewayList_OnStatusChange(GatewaySubscriberStatus status)
        {
            // With no listener the status is not wrapped at all.
            if (OnStatusChange != null)
            {
                OnStatusChange(new DispatchSubscriberStatus(status));
            }
        }

        public IEnumerable<DispatchSubscriberStatus> GetAllUserStatuses()
        {
            List<DispatchSubscriberStatus> list = new List<DispatchSubscriberStatus>();
            // A fresh list is built on each call, so the caller gets a snapshot whose membership
            // later gateway changes do not alter.
            foreach (GatewaySubscriberStatus status in gatewayList.GetAllUserStatuses())
            {
                list.Add(new DispatchSubscriberStatus(status));
            }
            return list;
        }
    }
}
