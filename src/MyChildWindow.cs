/*
 * Base WPF window that cannot be resized and opens centred on the screen; subclasses inherit both
 * settings from this constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MinoTia.aFine.Utils.Controls
{
    public class MyChildWindow : Window
    {
        public MyChildWindow()
        {
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

    }
}
