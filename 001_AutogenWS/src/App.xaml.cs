/*
 * Hooks the AppDomain's unhandled-exception event at startup, so a crash shows a message box with
 * a fixed first line and the exception's full text.
 */
using System;
using System.Windows;

namespace Autogen_WS
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App() : base()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                var text = e.ExceptionObject.ToString();
                MessageBox.Show("fjdisaojferioa" + Environment.NewLine + text);
            };
        }
    }
}
