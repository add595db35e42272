using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace ValroTec.Tests
{
    public class LanguageDictionaryTests
    {
        private static readonly string[] Keys =
        {
            "title", "license_title_header", "license_title_content", "download_content",
            "download_content_2", "download_content_3", "btn_intsall", "btn_cancel", "CheckLicense",
            "LicenseTextBox", "open_app", "end_app", "never_reminder_setup", "network_request_title",
            "btn_yes", "confirm", "wait_download_setup_label", "wait_install_label",
            "normal_download_title", "wait_download_normal_label",
            "armourycrate_progressbar_network_downloading_title",
            "armourycrate_progressbar_network_downloading",
            "armourycrate_progressbar_network_state_fail_title",
            "armourycrate_progressbar_network_state_fail_content",
            "downalod_interrupt_service_not_found", "downalod_interrupt_service_check",
            "downalod_interrupt_disconnect", "downalod_interrupt_service_file_not_found",
            "downalod_interrupt_service_file_update", "btn_no", "cancel_check_content",
            "grid_eula_title", "grid_eula_content", "armourycrate_eula_title",
            "armourycrate_eula_content", "armourycrate_driver_title", "armourycrate_driver_content"
        };

        /// <summary>
        /// The keys whose text DownLoadProgress.changeProductName rewrites with the product name.
        /// </summary>
        private static readonly string[] ProductNameKeys = { "title", "wait_download_setup_label", "wait_install_label" };

        private static string SourceDir()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "ValroTec.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "src", "ValroTec");
        }

        [Fact]
        public void EveryDictionaryThatMultiLangAndGridEulaNameDefinesEveryKey()
        {
            string src = SourceDir();
            string code = File.ReadAllText(Path.Combine(src, "Util", "Util.cs"))
                + File.ReadAllText(Path.Combine(src, "GridEula.xaml.cs"));
            string[] names = Regex.Matches(code, @"StringResource\.[\w-]+\.xaml")
                .Select(m => m.Value).Distinct().ToArray();
            Assert.Equal(14, names.Length);

            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            foreach (string name in names)
            {
                XElement root = XDocument.Load(Path.Combine(src, "lang", name)).Root;
                Assert.Equal("ResourceDictionary", root.Name.LocalName);
                var strings = root.Elements().ToDictionary(e => (string)e.Attribute(x + "Key"), e => e.Value);
                foreach (string key in Keys)
                {
                    Assert.True(strings.ContainsKey(key) && strings[key].Length > 0, name + " lacks " + key);
                }
                foreach (string key in ProductNameKeys)
                {
                    Assert.Contains("Q-Installer", strings[key]);
                }
            }
        }
    }
}
