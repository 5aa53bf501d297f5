/*
 * Empty subclasses of the WPF tab control and tab item, adding no behaviour.
 */
using System.Windows.Controls;

namespace MinoTia.aFine.Utils.Controls
{
    /// <summary>
    /// Class that contains some of the controls that are used in main application prototype.
    /// </summary>
    public class MyTabControl : TabControl
    {
    }

    public class MyTabItem : TabItem
    {
    }
}
