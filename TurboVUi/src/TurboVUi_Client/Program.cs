using System;
using System.Windows.Forms;
using ClientSettingsLib;
using DispatchCore.UserManager;
using TurboVUi;

namespace TurboVUi_Client
{
    public static class Program
    {
        /// <summary>
        /// Logs in to the gateway named by the settings; the first argument is the password.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Shared.UIHandler.Instance = new Shared.UIHandler();
            Application.Run(CreateMainForm(GlobalClientSettings.ClientSettings, args.Length > 0 ? args[0] : ""));
        }

        /// <summary>
        /// Connects a gateway client to the server alias named by lastaddress and returns the main
        /// window: a drop-down of the users that gateway reports, titled with the gateway name or
        /// the connection state. Shared.UIHandler.Instance must be set first.
        /// </summary>
        public static Form CreateMainForm(ClientSettings settings, string password)
        {
            ServerAlias server = settings.aliases.Find(a => a.name == settings.lastaddress);
            TurboVUi_Gateway_Client.AudioFormatCompression = settings.AudioFormatCompression;
            TurboVUi_Gateway_Client client = new TurboVUi_Gateway_Client(LICENSE_TYPE.CAPTIVE_HOST, TurboVUiEndPoint.Parse(server.host), settings.lastuser, password);

            GatewaySubscriberList gatewaySubscribers = new GatewaySubscriberList();
            gatewaySubscribers.AddGatewayClient(client);
            TurboVUi_User_Combobox users = new TurboVUi_User_Combobox();
            users.DispatchSubscriberList = new DispatchSubscriberList(gatewaySubscribers);
            users.Dock = DockStyle.Top;

            Form form = new Form();
            form.Text = "Connecting";
            form.Controls.Add(users);

            // The client raises these on its socket thread.
            MethodInvoker showState = delegate
            {
                Shared.UIHandler.Instance.Invoke(new MethodInvoker(delegate
                {
                    form.Text = client.GatewayName != "" ? client.GatewayName : client.IsConnected() ? "Connected" : "Not connected";
                }));
            };
            client.OnConnect += (c, reply) => showState();
            client.OnDisconnect += (c, expired) => showState();
            client.OnGatewayNameUpdate += name => showState();

            client.Connect();
            return form;
        }
    }
}
