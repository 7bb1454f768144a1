using TurboVUi;

namespace DispatchCore.UserManager
{
    /// <summary>
    /// One imported contact: the user, its display name, an optional endpoint (null when none)
    /// and its aliases.
    /// </summary>
    public class ContactSubscriber
    {
        public User User;
        public string name;
        public TurboVUiEndPoint endpoint;
        public string[] aliases;

        public ContactSubscriber(User user, string name, TurboVUiEndPoint endpoint, string[] aliases)
        {
            this.User = user;
            this.name = name;
            this.endpoint = endpoint;
            this.aliases = aliases;
        }
    }
}
