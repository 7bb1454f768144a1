/*
 * A WinForms drop-down of users that lists entries from a DispatchSubscriberList, draws each with
 * an icon, and resolves typed text to a user. Setting the subscriber list or any Show flag
 * rebuilds the items, while status events rebuild only when an unlisted user appears. Typed text
 * is matched when Enter is pressed or focus leaves after typing, and the result is read through
 * SelectedUser because SelectedItem is hidden.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DispatchCore.UserManager;

namespace TurboVUi
{
    public class TurboVUi_User_Combobox : ComboBox
    {
        /// <summary>
        /// These flags filter which statuses ReloadUserList turns into items; each is read only
        /// during a rebuild.
        /// </summary>
        bool showClients = true;
        bool showOfflineRadios = true;
        bool showOnlineRadios = true;
        bool showRadioGroups = true;
        ImageList imageList = null;
        public bool showDefaultUser = true;
        /// <summary>
        /// Set by any key press and cleared once focus loss resolves the text, so leaving the box
        /// without typing keeps the current selection.
        /// </summary>
        bool hasKeyPressed = false;
        DispatchSubscriberList subscriberList = null;

        public TurboVUi_User_Combobox()
            : base()
        {
            imageList = TurboVUi_Client_Helper.GetUserImageList();

            this.Sorted = false;
            this.DrawMode = DrawMode.OwnerDrawFixed;
            // Matches the row height to the 21-pixel icons so each row fits one image.
            this.ItemHeight = imageList.ImageSize.Height;
            this.KeyPress += new KeyPressEventHandler(TurboVUi_User_Combobox_KeyPress);
            this.GotFocus += new EventHandler(TurboVUi_User_Combobox_GotFocus);
            this.LostFocus += new EventHandler(TurboVUi_User_Combobox_LostFocus);

            // Starts with a list over a new GatewaySubscriberList so the control works before a
            // real list is assigned; the setter subscribes and fills the items.
            this.DispatchSubscriberList = new DispatchSubscriberList(new GatewaySubscriberList());
        }

        public DispatchSubscriberList DispatchSubscriberList
        {
            get
            {
                return subscriberList;
            }
            set
            {
                // Detaches from the previous list first, so its events no longer rebuild this
                // control.
                if (subscriberList != null)
                {
                    subscriberList.OnStatusChange -= subscriberList_OnStatusChange;
                    subscriberList.OnStatusRemove -= subscriberList_OnStatusRemove;
                }

                subscriberList = value;

                subscriberList.OnStatusChange += subscriberList_OnStatusChange;
                subscriberList.OnStatusRemove += subscriberList_OnStatusRemove;

                ReloadUserList();
            }
        }

        void subscriberList_OnStatusRemove(User user)
        {
            if (ContainsUser(user))
            {
                ReloadUserList();
            }
        }

        void subscriberList_OnStatusChange(DispatchSubscriberStatus status)
        {
            // A change for a user already listed does nothing here; an unlisted user triggers a
            // full rebuild, which still applies the Show filters, so a filtered-out user causes a
            // rebuild on each of its changes.
            if (!ContainsUser(status.User))
            {
                ReloadUserList();
            }
        }

        private bool ContainsUser(User user)
        {
            // Locks on the control itself, the same lock SelectByNameOrId and the SelectedUser
            // setter take while walking Items.
            lock (this)
            {
                foreach (ComboBoxItem item in Items)
                {
                    if (user.IsEqualTo(item.User))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool ShowClients
        {
            get
            {
                return showClients;
            }
            set
            {
                this.showClients = value;
                ReloadUserList();
            }
        }

        public bool ShowOfflineRadios
        {
            get
            {
                return showOfflineRadios;
            }
            set
            {
                this.showOfflineRadios = value;
                ReloadUserList();
            }
        }

        public bool ShowOnlineRadios
        {
            get
            {
                return showOnlineRadios;
            }
            set
            {
                this.showOnlineRadios = value;
                ReloadUserList();
            }
        }

        public bool ShowRadioGroups
        {
            get
            {
                return showRadioGroups;
            }
            set
            {
                this.showRadioGroups = value;
                ReloadUserList();
            }
        }

        public bool ShowDefaultUser
        {
            get
            {
                return this.showDefaultUser;
            }
            set
            {
                this.showDefaultUser = value;
                ReloadUserList();
            }
        }

        void TurboVUi_User_Combobox_GotFocus(object sender, EventArgs e)
        {
            // Selects all the text on focus, so typing replaces it.
            this.Select(0, Text.Length);
        }

        void TurboVUi_User_Combobox_LostFocus(object sender, EventArgs e)
        {
            if (hasKeyPressed)
            {
                SelectByNameOrId(Text);
                hasKeyPressed = false;
            }
        }

        void TurboVUi_User_Combobox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                // Enter resolves the text at once and marks the key handled; the flag below is
                // still set, so a later focus loss resolves it again.
                SelectByNameOrId(Text);
                e.Handled = true;
            }
            hasKeyPressed = true;
        }

        // Should not be called
        new public object SelectedItem 
        {
            // Hides the base property only when reached through this type; code holding the
            // control as a ComboBox still gets the base one, as this class does through
            // base.SelectedItem.
            get
            {
                throw new Exception("This property has been replaced by SelectedUser");
            }
            set
            {
                throw new Exception("This property has been replaced by SelectedUser");
            }
        }

        /// <summary>
        /// Tries, in order, exact name, then text containing a listed name, then text starting with
        /// a listed id. In each step the longest listed name or id that matches wins, the first of
        /// equal ones. With no match the unknown-id user is selected.
        /// </summary>
        public void SelectByNameOrId(string str)
        {
            lock (this)
            {
                // Lower-cased once so every comparison below ignores case; listed names are
                // lowered per item.
                str = str.ToLower();

                // first loop tries to find against exact name
                foreach (object obj in Items)
                {
                    ComboBoxItem cbx = (ComboBoxItem)obj;
                    if (str == cbx.User.name.ToLower())
                    {
                        SelectedUser = cbx.User;
                        return;
                    }
                }

                // second loop tries to find against '{name} radio({id})'
                User found = null;
                foreach (object obj in Items)
                {
                    ComboBoxItem cbx = (ComboBoxItem)obj;
                    if (!string.IsNullOrEmpty(cbx.User.name))
                    {
                        // Example: "bob radio(1234)" contains "bob", so the item named Bob is
                        // chosen here, unless a longer listed name such as "Bobby" is in it too.
                        if (str.Contains(cbx.User.name.ToLower()) && (found == null || cbx.User.name.Length > found.name.Length))
                        {
                            found = cbx.User;
                        }
                    }
                }
                if (found != null)
                {
                    SelectedUser = found;
                    return;
                }

                // third loop tries to find just by id
                foreach (object obj in Items)
                {
                    ComboBoxItem cbx = (ComboBoxItem)obj;
                    // found is still null here, since the name loop returns whenever it sets it.
                    // Example: with ids 12 and 1234 listed, text "1234x" starts with both, and
                    // 1234 wins as the longer.
                    if (str.StartsWith(cbx.User.id.ToString()) && (found == null || cbx.User.id.ToString().Length > found.id.ToString().Length))
                    {
                        found = cbx.User;
                    }
                }
                if (found != null)
                {
                    SelectedUser = found;
                    return;
                }
            }

            // We could not find a result
            this.SelectedUser = User.CreateUnknownId();
        }

        public User SelectedUser
        {
            get
            {
                // No selection, or an item that is not a ComboBoxItem, reads as the unknown-id
                // user instead of null.
                ComboBoxItem cbx = base.SelectedItem as ComboBoxItem;

                return cbx == null ? 
                    User.CreateUnknownId() : 
                    cbx.User;
            }

            set
            {
                lock (this)
                {
                    // Does not stop at the first match, so the last equal item is selected; with
                    // no match the selection stays as it was, which also applies to the unknown-id
                    // fallback of SelectByNameOrId.
                    foreach (ComboBoxItem cbx in Items)
                    {
                        if (cbx.User.IsEqualTo(value))
                        {
                            base.SelectedItem = cbx;
                        }
                    }
                }
            }
        }

        void ReloadUserList()
        {
            // Every rebuild, whether from a setter or a status event, runs as this delegate
            // through Shared.UIHandler.Instance.Invoke.
            Shared.UIHandler.Instance.Invoke(
                new MethodInvoker(delegate
                {
                    // Clearing drops the current selection, and nothing restores it after the
                    // rebuild.
                    Items.Clear();

                    if (showDefaultUser)
                    {
                        // The default entry, when shown, is always first.
                        Items.Add(new ComboBoxItem());
                    }

                    foreach (DispatchSubscriberStatus status in DispatchSubscriberList.GetAllUserStatuses())
                    {
                        User user = status.User;
                        // Clients show only while available, single Mototrbo radios split by
                        // availability, and Mototrbo groups show whatever their availability.
                        // Example: with ShowOfflineRadios false, an unavailable single radio is
                        // skipped.
                        bool show = (showClients && user.isClient && status.IsAvailable)
                            || (showOnlineRadios && user.isMototrboRadio && !user.isGroup && status.IsAvailable)
                            || (showOfflineRadios && user.isMototrboRadio && !user.isGroup && !status.IsAvailable)
                            || (ShowRadioGroups && user.isMototrboRadio && user.isGroup);

                        if (show) Items.Add(new ComboBoxItem(status));
                    }
                }
            ));
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Background and focus box are drawn first so the icon and text paint over them.
            e.DrawBackground();
            e.DrawFocusRectangle();
            Size imageSize = imageList.ImageSize;
            Rectangle bounds = e.Bounds;

            // Any exception while drawing is swallowed, so a failed row is left without icon or
            // text.
            try
            {
                // e.Index is -1 when there is no item to draw; the indexer then throws and the
                // catch below ends the draw.
                if (Items[e.Index] != null)
                {
                    if (Items[e.Index] is ComboBoxItem)
                    {
                        ComboBoxItem cbx = Items[e.Index] as ComboBoxItem;
                        int imgIdx = TurboVUi_Client_Helper.GetImageIndexFromUser(cbx.User, cbx.IsAvailable);
                        imageList.Draw(e.Graphics, bounds.Left, bounds.Top, imgIdx);

                        // Unavailable users are greyed; the default entry counts as available.
                        Color foreColor = cbx.IsAvailable ? e.ForeColor : Color.FromArgb(140, 140, 140);
                        // Any user with id 0 is labelled "(Default)" here, whether or not it is
                        // the empty entry.
                        string str = (cbx.User.id == 0) ? "(Default)" : cbx.User.ToString();
                        using (SolidBrush brush = new SolidBrush(foreColor))
                            e.Graphics.DrawString(str, e.Font, brush, bounds.Left + imageSize.Width + 5, bounds.Top + 3);
                    }
                    else
                    {
                        object obj = Items[e.Index];
                        using (SolidBrush brush = new SolidBrush(e.ForeColor))
                            e.Graphics.DrawString(obj.ToString(), e.Font, brush, bounds.Left + imageSize.Width + 5, bounds.Top + 3);
                    }
                }

                base.OnDrawItem(e);
            }
            catch { }
        }
    }

    /// <summary>
    /// One combo row: wraps a status, or null for the default entry, which then reports the
    /// unknown-id user and counts as available.
    /// </summary>
    class ComboBoxItem
    {
        DispatchSubscriberStatus status = null;

        public ComboBoxItem()
        {
            status = null;
        }

        public ComboBoxItem(DispatchSubscriberStatus status)
        {
            this.status = status;
        }

        public User User
        {
            get
            {
                return (status == null) ? User.CreateUnknownId() : status.User;
            }
        }

        public bool IsAvailable
        {
            get
            {
                return (status == null) ? true : status.IsAvailable;
            }
        }

        public override string ToString()
        {
            return (status == null) ? 
                "(Default)" :
                status.User.ToString();
        }
    }
}
