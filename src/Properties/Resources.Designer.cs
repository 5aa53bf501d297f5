using System.Resources;

namespace MinoTia.aFine.Utils.Properties
{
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
                    resourceMan = new ResourceManager("MinoTia.aFine.Utils.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string ErrorMessageBox_Caption
        {
            get { return ResourceManager.GetString("ErrorMessageBox_Caption"); }
        }

        internal static string ErrorMessageBox_DetailsButton
        {
            get { return ResourceManager.GetString("ErrorMessageBox_DetailsButton"); }
        }

        internal static string ErrorMessageBox_Tab1
        {
            get { return ResourceManager.GetString("ErrorMessageBox_Tab1"); }
        }

        internal static string ErrorMessageBox_Tab2
        {
            get { return ResourceManager.GetString("ErrorMessageBox_Tab2"); }
        }
    }
}
