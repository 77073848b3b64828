using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace App.Rendering {
    /// <summary>
    ///   A class for looking up localized strings, etc.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode()]
    internal class Resources2 {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;
        internal Resources2() {
        }
        /// <summary>
        ///  returns the cached ResourceManager instance used by this class
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    System.Resources.ResourceManager manager = new System.Resources.ResourceManager(StringTable.ReadString(2650), typeof(Resources2).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        internal static System.Drawing.Bitmap ICO_BUTTON_CANCEL {
            get {
                object obj = ResourceManager.GetObject(StringTable.ReadString(2721), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap ICO_BUTTON_HELP {
            get {
                object obj = ResourceManager.GetObject(StringTable.ReadString(2756), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap ICO_BUTTON_OK {
            get {
                object obj = ResourceManager.GetObject(StringTable.ReadString(2787), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap ICO_KO {
            get {
                object obj = ResourceManager.GetObject(StringTable.ReadString(2814), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap ICO_OK {
            get {
                object obj = ResourceManager.GetObject(StringTable.ReadString(2827), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap RN4_logo {
            get {
                object obj = ResourceManager.GetObject(StringTable.ReadString(2840), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap IXVANOR_Logo_400px {
            get {
                object obj = ResourceManager.GetObject(StringTable.ReadString(2857), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
