/*
 * A user control that loads its strings from a language-specific resource dictionary and ends the
 * whole application when one of its two buttons is pressed. The install and cancel handlers each
 * call Shutdown with a different MainWindow exit code, so the choice is reported through the
 * process exit code. The language is fixed once, in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LogsSpace;
using ValroTec;

namespace ValroTec
{
    /// <summary>
    /// Interaction logic for GridEula.xaml
    /// </summary>
    public partial class GridEula : System.Windows.Controls.UserControl
    {
        public GridEula(string lang)
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the merged dictionary is in place before the
            // control is displayed.
            SetLanguageDictionary(lang);
        }

        private void eulainstall(object sender, RoutedEventArgs e)
        {
            // Ends the application with the install exit code.
            System.Windows.Application.Current.Shutdown(MainWindow.EXIT_CODE_INSTALL);
        }

        private void eulacancel(object sender, RoutedEventArgs e)
        {
            // Ends the application with the never-remind exit code rather than 0.
            System.Windows.Application.Current.Shutdown(MainWindow.EXIT_CODE_NEVER_REMINDER);
        }

        public void SetLanguageDictionary(string lang)
        {
            ResourceDictionary dict = new ResourceDictionary();
            // Matching is by prefix including the hyphen, so a bare "zh" or "de" with no region
            // falls through to the English file.
            if (lang.StartsWith("zh-"))
            {
                switch (lang)
                {
                    case "zh-Hant":
                    case "zh-HK":
                    case "zh-MO":
                    case "zh-TW":
                        dict.Source = new Uri("..\\lang\\StringResource.zh-TW.xaml", UriKind.Relative);
                        break;
                    case "zh-CN":
                    case "zh-Hans":
                    case "zh-Hans-HK":
                    case "zh-Hans-MO":
                    case "zh-SG":
                    // Any other "zh-" tag lands here as well; "zh-Hant-TW", for example, is not
                    // one of the listed cases and gets the zh-CN file.
                    default:
                        dict.Source = new Uri("..\\lang\\StringResource.zh-CN.xaml", UriKind.Relative);
                        break;
                }
            }
            else if (lang.StartsWith("ja-"))
            {
                dict.Source = new Uri("..\\lang\\StringResource.ja-JP.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("de-"))
            {
                dict.Source = new Uri("..\\lang\\StringResource.de.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("fr-"))
            {
                dict.Source = new Uri("..\\lang\\StringResource.fr.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("es-"))
            {
                dict.Source = new Uri("..\\lang\\StringResource.es.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("ko-"))
            {
                dict.Source = new Uri("..\\lang\\StringResource.ko.xaml", UriKind.Relative);
            }
            else if (lang.StartsWith("ru-"))
            {
                dict.Source = new Uri("..\\lang\\StringResource.ru.xaml", UriKind.Relative);
            }
            else
            {
                // Fallback for the empty string and for any tag not listed above, such as "pt-BR".
                dict.Source = new Uri("..\\lang\\StringResource.en-US.xaml", UriKind.Relative);
            }
            // Added to this control's own resources, so it affects lookups inside the control
            // only.
            this.Resources.MergedDictionaries.Add(dict);
        }

    }
}
