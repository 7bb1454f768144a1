/*
 * Tests for the subscriber lists, the user combobox, the CSV contact importer and the user image
 * helpers. The list and combobox tests log "alice" in to a GatewayStandIn on a free loopback port.
 * Because the client is added to the GatewaySubscriberList before Connect, the gateway's reports
 * feed the list and any DispatchSubscriberList built on it. Events can arrive on other threads, so
 * every check of live state goes through WaitFor, which keeps pumping messages until the condition
 * holds or about five seconds pass.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DispatchCore.UserManager;
using Gateway;
using mototrbo_lib.XCMP;
using TurboVUi;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs classes of the same collection one at a time. ClientProgramTests shares this
    /// name, and both replace the static Shared.UIHandler.Instance.
    /// </summary>
    [Collection("UIHandler")]
    public class ClientListTests
    {
        /// <summary>
        /// A digital radio user with an empty name. Lookups in these tests go by address type and
        /// id, so the name does not matter.
        /// </summary>
        static User Radio(uint id)
        {
            return User.CreateRadioId(XCMP_CALLCTRL_REMOTE_ADDR_TYPE.XCMP_CALLCTRL_REMOTE_ADDR_TYPE_RADIO_DIGITAL, id, "");
        }

        // Pumps messages while waiting, as the UI thread does.
        static void WaitFor(Func<bool> done)
        {
            // 500 rounds of 10 ms give about five seconds. The final assert makes a timeout fail
            // the test instead of passing silently.
            for (int i = 0; i < 500 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        // The gateway stand-in on a free loopback port, and "alice" logging in to it with her
        // events feeding the list.
        static TurboVUi_Gateway_Client Login(GatewaySubscriberList list, out GatewayStandIn gateway)
        {
            // Port 0 picks a free port, and the listener is stopped so that GatewayStandIn can
            // bind the same port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            gateway = new GatewayStandIn(port);
            gateway.Start();
            TurboVUi_Gateway_Client client = new TurboVUi_Gateway_Client(LICENSE_TYPE.CAPTIVE_HOST, new TurboVUiEndPoint("127.0.0.1", port), "alice", "");
            // The client is registered with the list before Connect, so the statuses that arrive
            // during login are not missed.
            list.AddGatewayClient(client);
            client.Connect();
            return client;
        }

        [Fact]
        public void GatewayClientEventsFeedTheSubscriberLists()
        {
            GatewaySubscriberList gwList = new GatewaySubscriberList();
            DispatchSubscriberList list = new DispatchSubscriberList(gwList);
            int changes = 0;
            list.OnStatusChange += s => Interlocked.Increment(ref changes);
            GatewayStandIn gateway;
            TurboVUi_Gateway_Client client = Login(gwList, out gateway);
            try
            {
                // Skips client entries so that a radio id cannot match a logged-in client such as
                // alice, whose id is 1.
                Func<uint, GatewaySubscriberStatus> status = id => gwList.GetAllUserStatuses().First(s => !s.User.isClient && s.User.id == id);
                WaitFor(() => list.GetAllUserStatuses().Count() == 5);
                Assert.Equal("alice,Truck 1,Truck 2,Base,Talk Group 1", string.Join(",", list.GetAllUserStatuses().Select(s => s.User)));
                Assert.True(list.GetAllUserStatuses().First().IsAvailable);
                Assert.True(status(101).IsAvailable);
                Assert.False(status(102).IsAvailable);
                Assert.Same(client, status(101).Client);
                // At least one change is expected per entry; extra changes are allowed.
                Assert.True(changes >= 5);

                gateway.Execute("emergency 102");
                WaitFor(() => status(102).HasEmergency);
                Assert.False(status(101).HasEmergency);

                client.ImmediateLocationRequest(Radio(101));
                WaitFor(() => status(101).IsGpsLocating);
                Assert.Equal(52.37f, status(101).Latitude);
                Assert.Equal(4.89f, status(101).Longitude);
                Assert.Equal(12.5f, status(101).Speed);
            }
            finally
            {
                client.Disconnect();
                gateway.Stop();
            }
        }

        [Fact]
        public void ComboboxFiltersAndSelectsUsers()
        {
            // The combobox uses Shared.UIHandler.Instance, so a fresh one is installed before the
            // control is built.
            Shared.UIHandler.Instance = new Shared.UIHandler();
            GatewaySubscriberList gwList = new GatewaySubscriberList();
            GatewayStandIn gateway = null;
            TurboVUi_Gateway_Client client = null;
            using (Form form = new Form())
            {
                TurboVUi_User_Combobox cb = new TurboVUi_User_Combobox();
                form.Controls.Add(cb);
                form.Show();
                cb.DispatchSubscriberList = new DispatchSubscriberList(gwList);
                Func<string> rows = () => string.Join(",", cb.Items.Cast<object>());
                try
                {
                    client = Login(gwList, out gateway);
                    // Six rows: the "(Default)" entry plus the five users.
                    WaitFor(() => cb.Items.Count == 6);
                    Assert.Equal("(Default),alice,Truck 1,Truck 2,Base,Talk Group 1", rows());
                    // Trace of the filters: hiding offline radios drops Truck 2 (radio 102 is
                    // offline). Hiding default, clients and groups then leaves Truck 1 and Base.
                    // Swapping online for offline leaves only Truck 2.
                    cb.ShowOfflineRadios = false;
                    Assert.Equal("(Default),alice,Truck 1,Base,Talk Group 1", rows());
                    cb.ShowDefaultUser = false;
                    cb.ShowClients = false;
                    cb.ShowRadioGroups = false;
                    Assert.Equal("Truck 1,Base", rows());
                    cb.ShowOnlineRadios = false;
                    cb.ShowOfflineRadios = true;
                    Assert.Equal("Truck 2", rows());
                    // Clients and groups stay hidden, so the first selections below see only
                    // radios and the default entry.
                    cb.ShowOnlineRadios = true;
                    cb.ShowDefaultUser = true;

                    // Name matching ignores case: "TRUCK 1" finds radio 101.
                    cb.SelectByNameOrId("TRUCK 1");
                    Assert.Equal(101u, cb.SelectedUser.id);
                    // Free text that contains a listed name and an id in parentheses still selects
                    // radio 103.
                    cb.SelectByNameOrId("call base radio(103)");
                    Assert.Equal(103u, cb.SelectedUser.id);
                    // alice's id 1 is a prefix of 102: the longest listed id wins
                    cb.ShowClients = true;
                    cb.SelectByNameOrId("102");
                    Assert.Equal(102u, cb.SelectedUser.id);
                    // With no match, the selection falls back to the default entry, whose id is 0
                    // and whose text is "(Default)".
                    cb.SelectByNameOrId("nobody");
                    Assert.Equal(0u, cb.SelectedUser.id);
                    Assert.Equal("(Default)", cb.Text);

                    // A user given with an empty name is matched to the listed entry, so the name
                    // reads back as "Base".
                    cb.SelectedUser = Radio(103);
                    Assert.Equal("Base", cb.SelectedUser.name);
                    // Assert.Throws needs the exact type, so reading SelectedItem must throw a
                    // plain Exception here.
                    Assert.Throws<Exception>(() => cb.SelectedItem);
                }
                finally
                {
                    client.Disconnect();
                    gateway.Stop();
                }
            }
        }

        [Fact]
        public void ContactListImporterLoadsCsv()
        {
            string path = Path.GetTempFileName();
            // The rows cover these cases: ';'-separated aliases, a quoted field whose commas split
            // it into aliases, a hex id (1A2 = 418, FF = 255), a type in lower case, a blank line,
            // a GroupOrder line, and spaces after commas.
            File.WriteAllLines(path, new string[] {
                "Name,Type,Id,Endpoint,Aliases",
                "Truck 1,PRI,101,127.0.0.1:4600,T1;Unit one",
                "Dispatch,GRP,1",
                "Bob,PRI,5,,\"2 digits, star-O, percent\"",
                "Old MDC,MDC,1A2,,Mobile",
                "",
                "Yard,mdc grp,FF",
                "Order, GroupOrder,Dispatch,Yard",
                "Carl, PRI, 7" });
            // Trailing Endpoint and Aliases columns may be missing, as in the Dispatch and Carl
            // rows.
            ContactSubscriberList list = new ContactListImporter().LoadFrom(path);

            ContactSubscriber truck = list.GetContact(Radio(101));
            Assert.Equal("Truck 1", truck.name);
            Assert.Equal("127.0.0.1", truck.endpoint.host);
            Assert.Equal(4600, truck.endpoint.port);
            Assert.Equal(new[] { "T1", "Unit one" }, truck.aliases);
            Assert.Equal(new[] { "2 digits", "star-O", "percent" }, list.GetContact(Radio(5)).aliases);
            Assert.Equal("Dispatch", list.GetContact(User.CreateDigitalGroupId(1, "")).name);
            ContactSubscriber mdc = list.GetContact(User.CreateRadioId(XCMP_CALLCTRL_REMOTE_ADDR_TYPE.XCMP_CALLCTRL_REMOTE_ADDR_TYPE_RADIO, 418, ""));
            Assert.Equal("Old MDC", mdc.name);
            Assert.Null(mdc.endpoint);
            Assert.Equal("Yard", list.GetContact(User.CreateMDCGroupId(255, "")).name);
            // Id 418 exists only as an MDC radio, so the lookup as a digital radio gives null. The
            // address type is part of the key.
            Assert.Null(list.GetContact(Radio(418)));
            Assert.Equal("Carl", list.GetContact(Radio(7)).name);
            // Six contacts: Truck 1, Dispatch, Bob, Old MDC, Yard and Carl. The blank line and the
            // GroupOrder line add none.
            Assert.Equal(6, list.GetAllContacts().Count());
            Assert.Equal(new[] { "Dispatch", "Yard" }, list.GroupOrder);

            File.WriteAllLines(path, new string[] { "Name,Type,Id", "A,PRI,1", "B,PRI,x1" });
            Exception e = Assert.Throws<Exception>(() => new ContactListImporter().LoadFrom(path));
            Assert.Equal("Error on line: 3", e.Message);
            File.Delete(path);
        }

        [Fact]
        public void ImageIndexesAndClientUniqueId()
        {
            // Indexes 1 to 5 are checked for client, client group, MDC group, digital radio and
            // MDC radio, and index 0 for an unknown user. They line up with the six images of
            // GetUserImageList.
            Assert.Equal(1, TurboVUi_Client_Helper.GetImageIndexFromUser(new User { isClient = true, isAdmin = true }, false));
            Assert.Equal(2, TurboVUi_Client_Helper.GetImageIndexFromUser(new User { isClient = true, isGroup = true }, true));
            Assert.Equal(3, TurboVUi_Client_Helper.GetImageIndexFromUser(User.CreateMDCGroupId(5, ""), true));
            Assert.Equal(4, TurboVUi_Client_Helper.GetImageIndexFromUser(Radio(5), true));
            Assert.Equal(5, TurboVUi_Client_Helper.GetImageIndexFromUser(User.CreateRadioId(XCMP_CALLCTRL_REMOTE_ADDR_TYPE.XCMP_CALLCTRL_REMOTE_ADDR_TYPE_RADIO, 5, ""), false));
            Assert.Equal(0, TurboVUi_Client_Helper.GetImageIndexFromUser(User.CreateUnknownId(), true));

            ImageList images = TurboVUi_Client_Helper.GetUserImageList();
            // Every image is 26x21, so the image at index 5 is 21 pixels high.
            Assert.Equal(new System.Drawing.Size(26, 21), images.ImageSize);
            Assert.Equal(6, images.Images.Count);
            Assert.Equal(21, TurboVUi_Client_Helper.GetImageFromIndex(5).Height);

            // Port 1 is never contacted, since Connect is not called. GetAudioID works on an
            // unconnected client.
            TurboVUi_Gateway_Client client = new TurboVUi_Gateway_Client(LICENSE_TYPE.CAPTIVE_HOST, new TurboVUiEndPoint("127.0.0.1", 1), "x", "");
            Assert.NotEqual(0ul, client.GetAudioID(1).clientUniqueId);
        }
    }
}
