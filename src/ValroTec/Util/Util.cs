/*
 * ProjectStyle selects branding for the windows. MultiLang chooses a string dictionary by the
 * prefix of a culture name and merges it into one window's resources, so that window's Resources
 * lookups return localized text.
 */
using System;
using System.Windows;
using System.Threading;

namespace ValroTec.Util
{
    public enum ProjectStyle
    {
        HM,
        ROG,
        ArmouryCrate
    }

    class MultiLang
    {
        /// <summary>
        /// Uses forceLang when it is non-empty, otherwise the current thread culture name; for
        /// example "en-us" matches no prefix and loads en-US.
        /// </summary>
        public static void SetLanguageDictionary(Window win, String forceLang = "")
        {
            ResourceDictionary rd = new ResourceDictionary();
            String str = Thread.CurrentThread.CurrentCulture.ToString();
            if(forceLang.Length > 0)
            {
                str = forceLang;
            }
            // Prefixes include the dash, so a bare neutral name such as "ja" matches none and gets
            // English.
            if (str.StartsWith("zh-"))
            {
                switch (str)
                {
                    case "zh-Hant":
                    case "zh-HK":
                    case "zh-MO":
                    case "zh-TW":
                        rd.Source = new Uri(@"..\lang\StringResource.zh-TW.xaml", UriKind.Relative);
                        break;

                    case "zh-CN":
                    case "zh-Hans":
                    case "zh-Hans-HK":
                    case "zh-Hans-MO":
                    case "zh-SG":
                        rd.Source = new Uri(@"..\lang\StringResource.zh-CN.xaml", UriKind.Relative);
                        break;

                    // Other Chinese names, such as zh-Hant-TW, fall back to the simplified
                    // dictionary.
                    default:
                        rd.Source = new Uri(@"..\lang\StringResource.zh-CN.xaml", UriKind.Relative);
                        break;
                }
            }
            else if (str.StartsWith("ja-"))
            {
                rd.Source = new Uri(@"..\lang\StringResource.ja-JP.xaml", UriKind.Relative);
            }
            else if (str.StartsWith("de-"))
            {
                rd.Source = new Uri(@"..\lang\StringResource.de.xaml", UriKind.Relative);
            }
            else if (str.StartsWith("fr-"))
            {
                rd.Source = new Uri(@"..\lang\StringResource.fr.xaml", UriKind.Relative);
            }
            else if (str.StartsWith("es-"))
            {
                rd.Source = new Uri(@"..\lang\StringResource.es.xaml", UriKind.Relative);
            }
            else if (str.StartsWith("ko-"))
            {
                rd.Source = new Uri(@"..\lang\StringResource.ko.xaml", UriKind.Relative);
            }
            else if (str.StartsWith("ru-"))
            {
                rd.Source = new Uri(@"..\lang\StringResource.ru.xaml", UriKind.Relative);
            }
            else if (str.StartsWith("it-"))
            {
                rd.Source = new Uri(@"..\lang\StringResource.it.xaml", UriKind.Relative);
            }
            else if (str.StartsWith("cs-"))
            {
                rd.Source = new Uri(@"..\lang\StringResource.cs.xaml", UriKind.Relative);
            }
            else if (str.StartsWith("pt-"))
            {
                rd.Source = new Uri(@"..\lang\StringResource.pt.xaml", UriKind.Relative);
            }
            else if (str.StartsWith("tr-"))
            {
                rd.Source = new Uri(@"..\lang\StringResource.tr.xaml", UriKind.Relative);
            }
            else if (str.StartsWith("nl-"))
            {
                rd.Source = new Uri(@"..\lang\StringResource.nl.xaml", UriKind.Relative);
            }
            else
            {
                rd.Source = new Uri(@"..\lang\StringResource.en-US.xaml", UriKind.Relative);
            }
            // Added to the window's own resources, so it must run before that window reads any
            // string key.
            win.Resources.MergedDictionaries.Add(rd);
        }
    }

    class Util
    {
    }

}
