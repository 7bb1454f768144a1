/*
 * Maps users to icons: a static list holds six resource images whose positions are the indexes the
 * Get*Index methods return, and GetUserImageList copies them in the same order into an ImageList
 * so those indexes address it too.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Drawing;
using System.Windows.Forms;

namespace TurboVUi
{
    public class TurboVUi_Client_Helper
    {
        static List<Image> images = new List<Image>();

        /// <summary>
        /// The order here fixes every index below; inserting an image shifts them all.
        /// </summary>
        static TurboVUi_Client_Helper()
        {
            images.Add(TurboVUi_Client.Properties.Resources.user_empty);  //0
            images.Add(TurboVUi_Client.Properties.Resources.pc_admin); //1
            images.Add(TurboVUi_Client.Properties.Resources.pc_standard); //2
            images.Add(TurboVUi_Client.Properties.Resources.radio_group); //3
            images.Add(TurboVUi_Client.Properties.Resources.radio_user_available); //4
            images.Add(TurboVUi_Client.Properties.Resources.radio_user_unavailable); //5
        }

        static public ImageList GetUserImageList()
        {
            ImageList imgList = new ImageList();
            imgList.ColorDepth = ColorDepth.Depth32Bit;
            // Each image is shown at 26 by 21 pixels; the user combobox takes its row height from
            // this.
            imgList.ImageSize = new Size(26, 21);
            imgList.Images.AddRange(images.ToArray());
            return imgList;
        }

        public static Image GetImageFromIndex(int idx)
        {
            return images[idx];
        }

        public static Image GetImageFromUser(User u, bool isAvailable)
        {
            int idx = GetImageIndexFromUser(u, isAvailable);
            return images[idx];
        }

        public static int GetImageIndexFromUser(User u, bool isAvailable)
        {
            // Checked in this order, so a client wins over group or radio flags and a group over
            // radio flags; anything else gets index 0, the empty user.
            if (u.isClient) return GetUserImageIndex(u.isAdmin);
            if (u.isGroup) return GetGroupImageIndex();
            if (u.isMototrboRadio || u.isMDC) return GetRadioImageIndex(isAvailable);
            return 0;
        }

        public static int GetUserImageIndex(bool isAdmin)
        {
            return isAdmin ? 1 : 2;
        }

        public static int GetRadioImageIndex(bool available)
        {
            return available ? 4 : 5;
        }

        public static int GetGroupImageIndex()
        {
            return 3;
        }
    }
}
