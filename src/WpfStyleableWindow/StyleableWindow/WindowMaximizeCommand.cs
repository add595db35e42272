/*
 * Toggles maximized state for the window passed as the command parameter. If the window has a data
 * context, that object does the toggle; otherwise the code flips WindowState itself.
 */
using System;
using System.Windows;

namespace WpfStyleableWindow.StyleableWindow
{
    public class WindowMaximizeCommand : System.Windows.Input.ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            Window window = parameter as Window;

            // A DataContext of any type other than WinBindingAttr makes this cast throw. A null
            // context falls through to toggling WindowState directly.
            var bindingAttr = window != null ? (WinBindingAttr)window.DataContext : null;
            if (window != null)
            {
                if (bindingAttr != null)
                {
                    // The new state comes from the binding object's own flag, not from
                    // window.WindowState.
                    bindingAttr.setWindowMaximize(!bindingAttr.isWindowMaximize());
                }
                else if (window.WindowState == WindowState.Maximized)
                {
                    window.WindowState = WindowState.Normal;
                }
                else
                {
                    window.WindowState = WindowState.Maximized;
                }
            }
        }
    }
}
