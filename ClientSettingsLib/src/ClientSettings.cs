/*
 * Holds the client's preferences, such as audio devices, window behaviour, volumes, server aliases
 * and quick texts, and exposes one shared instance of them. GlobalClientSettings's static
 * constructor builds that instance and calls LoadSettings on it before its field is first read.
 * ClientSettings.LoadSettings runs the inherited loader first and then rewrites the host of the
 * demo gateway alias.
 */
using System.Collections.Generic;

namespace ClientSettingsLib
{
    public class GlobalClientSettings
    {
        public static ClientSettings ClientSettings;

        static GlobalClientSettings()
        {
            ClientSettings = new ClientSettings();
            ClientSettings.LoadSettings();
        }
    }
    
    public class ServerAlias
    {
        public string name;
        public string host;
    
        public ServerAlias()
        {
            this.name = null;
            this.host = null;
        }

        public ServerAlias(string name, string host)
        {
            this.name = name;
            this.host = host;
        }
    }

    public class ClientSettings : CustomSerializer.FileSettingsSerializer
    {
        public string InputAudioDevice = "";
        public string OutputAudioDevice = "";
        public bool AlwaysOnTop = false;
        public bool VisibleOnCall = false;
        public bool VisibleOnHotkey = false;
        public bool SystemtrayOnClose = false;
        
        public bool SetPrivateCallOnRecv = false;

        public string lastuser = "demo";
        public string lastaddress = "Public Demo Gateway";

        public float PCVolume = 0.5f;
        public float RadioVolume = 1.0f;
        public float EffectsVolume = 0.3f;

        public bool ClearTextsOnWindowClose = false;

        public bool EnablePCCrossMute = false;
        public int CrossMuteID = 1;

        public int UserAvailTimeoutMins = 10;

        public List<ServerAlias> aliases = new List<ServerAlias>();

        public List<string> quickTextStrings = new List<string>();

        public TurboVUi.AudioFormatCompression AudioFormatCompression = TurboVUi.AudioFormatCompression.Normal;

        public ClientSettings()
        {
            // Default settings
            aliases.Add(new ServerAlias("Public Demo Gateway", "203.0.113.10"));
        }

        // To fix the host for the default server
        public new bool LoadSettings()
        {
            bool ok = base.LoadSettings();
            foreach (ServerAlias server in aliases)
            {
                // The match is exact and case-sensitive, and every alias with this name gets the
                // host, duplicates included.
                if (server.name == "Public Demo Gateway")
                {
                    server.host = "203.0.113.10";
                }
            }
            // The host correction runs even when the base load reports failure, and the base
            // result is passed on unchanged.
            return ok;
        }
    }
}
