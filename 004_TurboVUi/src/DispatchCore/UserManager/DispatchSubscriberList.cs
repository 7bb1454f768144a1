using TurboVUi;

namespace DispatchCore.UserManager
{
    public delegate void OnDispatchSubscriberStatusChangeDel(DispatchSubscriberStatus status);
    /// <summary>
    /// Removal passes only the User, because no status is left to report.
    /// </summary>
    public delegate void OnDispatchSubscriberStatusRemoveDel(User user);
}
