/*
 * Runs the Player against a clean user profile. Its registry key and application-data folder are
 * wiped, and the sample module is copied into a fresh content folder named in the key. The first
 * test starts the Player unregistered and then registered, expecting the license server to refuse.
 * The second expects the installed sample to be listed but not opened without a license. Dialogs
 * are closed by ContentModuleTests.WithDialogs, which leaves the Player form itself open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LorviVio.Player;
using Microsoft.Win32;
using Xunit;

namespace LorviVio.Tests
{
    public class PlayerTests
    {
        /// <summary>A clean user profile for the Player, with the sample module installed in its content folder.</summary>
        static Player.Player NewPlayer()
        {
            // false: a key that isn't there is no error. Deleting the key also removes any
            // Registered value, so each Player starts unregistered.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\LorviVio\Player", false);
            string profile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LorviVio", "Player");
            if (Directory.Exists(profile))
                Directory.Delete(profile, true);
            string content = TestDirs.New("content");
            ContentModuleTests.CopySample(Path.Combine(content, "Sample"));
            // The Player finds its content folder through this value.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\LorviVio\Player"))
                key.SetValue("ContentDirectory", content);
            return new Player.Player();
        }

        [Fact]
        public void StartAsksToRegisterAndTheLicenseServerRefuses()
        {
            Player.Player player = NewPlayer();
            List<string> texts = new List<string>();
            // texts gathers every text box of each dialog, where the messages show.
            List<string> seen = ContentModuleTests.WithDialogs(player, player.Start, f => texts.AddRange(f.Controls.OfType<TextBox>().Select(t => t.Text)));

            Assert.Equal("MessageBoxForm: Please Register", seen[0]);
            Assert.Contains("Internet Explorer is not installed or cannot be found.", texts);   // registering opens it
            Assert.Equal("StartupDialog: LorviVio Player", seen.Last());
            Assert.False(player.Licensed);
            Assert.Null(player.License);
            Assert.Contains("License file does not exist", File.ReadAllText(Path.Combine(player.LicenseDirectory, "ClientLicense.log")));
            // The service proxy is connected even though no license was found.
            Assert.True(player.Proxy.Connected);

            // Registered, the Player asks the license server, which refuses; it offers to register again.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\LorviVio\Player", true))
                key.SetValue("Registered", "true");
            // Registered now, CheckLicense(true) asks the license service, whose
            // PlayerLicense.asmx here answers false or nothing; the Player only offers to register
            // again and writes no license file.
            seen = ContentModuleTests.WithDialogs(player, () => Assert.False(new PlayerLicenseMgr(Registry.CurrentUser.OpenSubKey(@"Software\LorviVio\Player"), player).CheckLicense(true)), f => { });
            Assert.Equal(new[] { "ReregisterDlg: Register Again" }, seen);
            Assert.False(File.Exists(Path.Combine(player.LicenseDirectory, "Player.license.xml")));
            player.Dispose();
        }

        [Fact]
        public void InstalledUnlicensedModuleIsListedButNotOpened()
        {
            Player.Player player = NewPlayer();
            ContentModuleTests.WithDialogs(player, player.Start, f => { });
            Assert.Equal("Sample Storage Costs", Content.InstalledContent.Single().Title);

            ListViewItem row = null;
            Button newProject = null;
            ContentModuleTests.WithDialogs(player, () => new InstalledModulesDialog(player).ShowDialog(player), f =>
            {
                ListView list = ContentModuleTests.Find<ListView>(f);
                row = list.Items[0];
                row.Selected = true;
                newProject = f.Controls.OfType<Button>().Single(b => b.Text == "New Project");
            });
            // Title, version and license state, from columns 0, 1 and 3 of the first row.
            Assert.Equal(new[] { "Sample Storage Costs", "1.00", "No valid license" }, new[] { row.Text, row.SubItems[1].Text, row.SubItems[3].Text });
            // Without a valid license, New Project stays disabled.
            Assert.False(newProject.Enabled);

            List<string> seen = ContentModuleTests.WithDialogs(player, () => player.OpenContentModule(Content.InstalledContent[0], false), f => { });
            // Opening fails with one message box titled Content Module and leaves no active
            // content.
            Assert.Equal(new[] { "MessageBoxForm: Content Module" }, seen);
            Assert.Null(Content.ActiveContent);
            player.Dispose();
        }
    }
}
