/*
 * Closes the window passed as the command parameter. The command always reports itself executable
 * and does nothing for parameters that aren't a Window.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WpfStyleableWindow.StyleableWindow
{
    public class WindowCloseCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            //コマンドにてウィンドウを閉じるのに使用している、、
            Window window = parameter as Window;
            if (window != null) window.Close();
        }
    }
}
