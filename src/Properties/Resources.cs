/*
 * Gives typed access to the embedded resources: a ResourceManager for this assembly is created on
 * first use and kept, and UPload_00 reads the progress window's bitmap through it.
 */
using System.Drawing;
using System.Resources;

namespace Igc2GoogleEarth.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    // The base name must match the embedded resource name, or lookups throw
                    // MissingManifestResourceException.
                    resourceManager = new ResourceManager("Igc2GoogleEarth.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceManager;
            }
        }

        /// <summary>
        /// The picture of the progress window.
        /// </summary>
        internal static Bitmap UPload_00 => (Bitmap)ResourceManager.GetObject("UPload_00");
    }
}
