namespace LorlaTec.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("LorlaTec.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap LBDBannerSM
        {
            get
            {
                return (Bitmap)ResourceManager.GetObject("LBDBannerSM", CultureInfo.CurrentUICulture);
            }
        }
    }
}
