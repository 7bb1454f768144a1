/*
 * Holds imported contacts keyed by their User, plus the group order read alongside them; the
 * constructor fills a UserHash that GetContact and GetAllContacts then read.
 */
using System;
using System.Collections.Generic;
using TurboVUi;

namespace DispatchCore.UserManager
{
    public class ContactSubscriberList
    {
        readonly UserHash<ContactSubscriber> contactHash;
        public string[] GroupOrder { get; private set; }

        public ContactSubscriberList(ContactSubscriber[] contacts, string[] groupOrder)
        {
            // A null array, or any null entry below, stops construction with an exception, so
            // every stored contact is non-null.
            if (contacts == null) throw new ArgumentNullException("Contacts cannot be null");

            this.contactHash = new UserHash<ContactSubscriber>();
            foreach (ContactSubscriber contact in contacts)
            {
                if (contact == null) throw new ArgumentNullException("Contact cannot be null");
                this.contactHash[contact.User] = contact;
            }

            // A null group order becomes an empty array, so GroupOrder is never null.
            this.GroupOrder = groupOrder == null ? new string[] { } : groupOrder;
        }

        public ContactSubscriber GetContact(User user)
        {
            if (user == null) throw new ArgumentNullException("User cannot be null");

            return this.contactHash[user];
        }

        public IEnumerable<ContactSubscriber> GetAllContacts()
        {
            return this.contactHash.GetValues();
        }
    }
}
