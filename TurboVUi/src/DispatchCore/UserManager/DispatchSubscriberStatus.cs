using TurboVUi;

namespace DispatchCore.UserManager
{
    /// <summary>
    /// The dispatch view of one subscriber; reads the wrapped gateway status at call time.
    /// </summary>
    public class DispatchSubscriberStatus
    {
        GatewaySubscriberStatus status = null;

        public DispatchSubscriberStatus(GatewaySubscriberStatus status)
        {
            this.status = status;
        }

        public User User
        {
            get
            {
                return status.User;
            }
        }

        public bool IsAvailable
        {
            get
            {
                return status.IsAvailable;
            }
        }
    }
}
