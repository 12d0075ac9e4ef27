using System.Drawing;
using System.Resources;

namespace BMConversionTool.My.Resources
{
    /// <summary>
    /// The project resources (My.Resources) that the main form reads: the logo shown in PictureBox1.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("BMConversionTool.My.Resources.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static Bitmap calrelor1
        {
            get { return (Bitmap)ResourceManager.GetObject("calrelor1"); }
        }
    }
}
