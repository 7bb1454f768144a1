using System.Windows.Forms;

namespace Shared
{
    /// <summary>
    /// Runs delegates on the UI thread. The program sets Instance once, on its UI thread, before
    /// any window is made: Shared.UIHandler.Instance = new Shared.UIHandler();
    /// </summary>
    public class UIHandler : Control
    {
        public static UIHandler Instance = null;

        public UIHandler()
        {
            // The handle ties this control to the thread that creates it.
            CreateHandle();
        }
    }
}
