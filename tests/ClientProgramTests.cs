/*
 * Tests for the client program. The first reads settings from an XML file in a throwaway folder
 * and checks the fixed rewrite of the public demo alias. The second builds the main form against a
 * GatewayStandIn and waits until the form reports "Connected" and lists the users. It shares the
 * UIHandler collection with ClientListTests because both replace Shared.UIHandler.Instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using ClientSettingsLib;
using CustomSerializer;
using TurboVUi;
using Xunit;

namespace Tests
{
    [Collection("UIHandler")]
    public class ClientProgramTests
    {
        [Fact]
        public void SettingsFileIsReadAndDemoHostFixed()
        {
            // Folder is static, so the old value is saved here and restored in finally for other
            // tests.
            string folder = FileSettingsSerializer.Folder;
            FileSettingsSerializer.Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                Directory.CreateDirectory(FileSettingsSerializer.Folder);
                ClientSettings defaults = new ClientSettings();
                // In an empty folder, loading returns false and the defaults stay, including
                // lastuser "demo".
                Assert.False(defaults.LoadSettings());
                Assert.Equal("demo", defaults.lastuser);

                File.WriteAllText(Path.Combine(FileSettingsSerializer.Folder, "ClientSettings.xml"),
                    "<ClientSettings><lastuser>alice</lastuser><lastaddress>Local</lastaddress><aliases>" +
                    "<ServerAlias><name>Public Demo Gateway</name><host>10.1.1.1</host></ServerAlias>" +
                    "<ServerAlias><name>Local</name><host>127.0.0.1:4600</host></ServerAlias></aliases></ClientSettings>");
                // The loaded settings are read from GlobalClientSettings.ClientSettings, not from
                // the instance that did the load.
                Assert.True(new ClientSettings().LoadSettings());
                ClientSettings settings = GlobalClientSettings.ClientSettings;
                Assert.Equal("alice", settings.lastuser);
                Assert.Equal("127.0.0.1:4600", settings.aliases.Find(a => a.name == settings.lastaddress).host);
                // The host given in the file for "Public Demo Gateway" is replaced by a fixed host
                // on load.
                Assert.All(settings.aliases.FindAll(a => a.name == "Public Demo Gateway"), a => Assert.Equal("203.0.113.10", a.host));
            }
            finally
            {
                FileSettingsSerializer.Folder = folder;
            }
        }

        [Fact]
        public void MainFormListsTheUsersTheGatewayReports()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Gateway.GatewayStandIn gateway = new Gateway.GatewayStandIn(port);
            gateway.Start();
            try
            {
                Shared.UIHandler.Instance = new Shared.UIHandler();
                ClientSettings settings = new ClientSettings();
                settings.aliases.Add(new ServerAlias("Local Gateway", "127.0.0.1:" + port));
                settings.lastaddress = "Local Gateway";
                settings.lastuser = "dispatcher";

                Form form = TurboVUi_Client.Program.CreateMainForm(settings, "");
                // The test relies on the first control of the main form being the user combobox.
                ComboBox users = (TurboVUi_User_Combobox)form.Controls[0];
                DateTime end = DateTime.Now.AddSeconds(10);
                // Pumps messages for up to ten seconds until both the users and the "Connected"
                // title have arrived. The asserts after this loop report whichever of the two did
                // not.
                while ((users.Items.Count < 6 || form.Text != "Connected") && DateTime.Now < end)
                    Application.DoEvents();

                Assert.Equal("Connected", form.Text);
                string[] names = users.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                // Contains is used, so the order of the rows is not checked, only their presence.
                foreach (string name in new[] { "(Default)", "dispatcher", "Truck 1", "Truck 2", "Base", "Talk Group 1" })
                    Assert.Contains(name, names);
            }
            finally
            {
                gateway.Stop();
            }
        }
    }
}
