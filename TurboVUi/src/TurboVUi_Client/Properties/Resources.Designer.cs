namespace TurboVUi_Client.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TurboVUi_Client.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static global::System.IO.UnmanagedMemoryStream callalert
        {
            get
            {
                return ResourceManager.GetStream("callalert", resourceCulture);
            }
        }

        internal static global::System.IO.UnmanagedMemoryStream ding1
        {
            get
            {
                return ResourceManager.GetStream("ding1", resourceCulture);
            }
        }

        internal static global::System.IO.UnmanagedMemoryStream ding2
        {
            get
            {
                return ResourceManager.GetStream("ding2", resourceCulture);
            }
        }

        internal static global::System.IO.UnmanagedMemoryStream emerg
        {
            get
            {
                return ResourceManager.GetStream("emerg", resourceCulture);
            }
        }

        internal static global::System.IO.UnmanagedMemoryStream error_honk
        {
            get
            {
                return ResourceManager.GetStream("error_honk", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap pc_admin
        {
            get
            {
                object obj = ResourceManager.GetObject("pc_admin", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap pc_standard
        {
            get
            {
                object obj = ResourceManager.GetObject("pc_standard", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.IO.UnmanagedMemoryStream ptt
        {
            get
            {
                return ResourceManager.GetStream("ptt", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap radio_group
        {
            get
            {
                object obj = ResourceManager.GetObject("radio_group", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap radio_user_available
        {
            get
            {
                object obj = ResourceManager.GetObject("radio_user_available", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap radio_user_unavailable
        {
            get
            {
                object obj = ResourceManager.GetObject("radio_user_unavailable", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap user_empty
        {
            get
            {
                object obj = ResourceManager.GetObject("user_empty", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
