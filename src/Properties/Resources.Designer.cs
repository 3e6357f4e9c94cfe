namespace TGPlugin.Properties
{
    /// <summary>
    /// Strongly typed access to the images in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("TGPlugin.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap Settings
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Settings"))); }
        }

        internal static global::System.Drawing.Bitmap connect_icon
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("connect_icon"))); }
        }

        internal static global::System.Drawing.Bitmap disconnect_icon
        {
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("disconnect_icon"))); }
        }
    }
}
