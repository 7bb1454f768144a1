using System.Collections.Generic;
using TurboVUi;

namespace DispatchCore.UserManager
{
    /// <summary>
    /// Values keyed by user; two users are the same key when User.IsEqualTo says so.
    /// </summary>
    public class UserHash<T>
    {
        readonly List<User> users = new List<User>();
        readonly List<T> values = new List<T>();

        /// <summary>
        /// Get gives default(T) for a user not held; set adds or replaces.
        /// </summary>
        public T this[User user]
        {
            get
            {
                lock (this)
                {
                    int idx = IndexOf(user);
                    return idx < 0 ? default(T) : values[idx];
                }
            }
            set
            {
                lock (this)
                {
                    int idx = IndexOf(user);
                    if (idx < 0)
                    {
                        users.Add(user);
                        values.Add(value);
                    }
                    else
                    {
                        users[idx] = user;
                        values[idx] = value;
                    }
                }
            }
        }

        /// <summary>
        /// A copy, so callers may enumerate while other threads add.
        /// </summary>
        public IEnumerable<T> GetValues()
        {
            lock (this)
            {
                return values.ToArray();
            }
        }

        int IndexOf(User user)
        {
            return users.FindIndex(u => u.IsEqualTo(user));
        }
    }
}
