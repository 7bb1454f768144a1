/*
 * Checks HIDButtonManager config parsing and saving, device discovery and button events, using
 * simulated devices made with HIDDevice.Connect and fed with SendReport. Saved reads back what
 * SaveConfigFile writes, so whole configs are compared as strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HIDLib;
using Xunit;

namespace Tests
{
    // HIDDevice keeps its devices and handlers in static state: each test uses its own vendor id.
    public class HIDLibTests
    {
        /// <summary>
        /// Builds text in the saved-file format, one entry per line plus a trailing newline, so it
        /// can equal Saved output exactly.
        /// </summary>
        static string Lines(params string[] lines)
        {
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        static string Saved(HIDButtonManager m)
        {
            string file = Path.GetTempFileName();
            Assert.True(m.SaveConfigFile(file));
            string text = File.ReadAllText(file);
            File.Delete(file);
            return text;
        }

        [Fact]
        public void ConfigRoundTrip()
        {
            string cfg = Lines("DEVICE,Pedal,1523,255", "READ_FEATURE,0,1", "BUTTON,Left,1,1,1,0", "DEVICE,Box,7,8", "BUTTON,Red,2,240,16,0");
            string file = Path.GetTempFileName();
            File.WriteAllText(file, cfg);
            HIDButtonManager m = new HIDButtonManager();
            Assert.True(m.LoadConfigFile(file));
            File.Delete(file);
            Assert.Equal(cfg, Saved(m));
        }

        [Fact]
        public void ConfigRules()
        {
            // A DEVICE line with too few fields, or a READ_FEATURE line holding 300, makes the
            // whole load fail.
            Assert.False(new HIDButtonManager().LoadConfig("DEVICE,Pedal,1"));
            Assert.False(new HIDButtonManager().LoadConfig("DEVICE,Pedal,1,2\nREAD_FEATURE,1,300"));
            HIDButtonManager m = new HIDButtonManager();
            // A BUTTON with no DEVICE before it is dropped while the load still succeeds, and CRLF
            // line ends are accepted.
            Assert.True(m.LoadConfig("BUTTON,Left,1,1,1,0\r\nDEVICE,Pedal,1,2\r\n"));
            Assert.Equal(Lines("DEVICE,Pedal,1,2"), Saved(m));
        }

        [Fact]
        public void AvailableDevices()
        {
            HIDButtonManager m = new HIDButtonManager();
            m.LoadConfig("DEVICE,Pedal,2001,1\nDEVICE,Other,2001,9");
            HIDDevice[] devs = { HIDDevice.Connect("a", 2001, 1), HIDDevice.Connect("b", 2001, 1), HIDDevice.Connect("c", 2001, 2) };
            HIDButtonDevice[] avail = m.GetAvailableDevices();
            // Devices are disconnected before asserting so a failing assert cannot leave them in
            // the static device list for later tests.
            foreach (HIDDevice d in devs)
                d.Disconnect();
            // Two connected devices match Pedal yet give one entry; Other has no connected device,
            // and c matches no config.
            Assert.Single(avail);
            Assert.Equal("Pedal", avail[0].Name);
        }

        [Fact]
        public void PressAndRelease()
        {
            HIDButtonManager m = new HIDButtonManager();
            m.LoadConfig("DEVICE,Pedal,2002,1\nBUTTON,Left,1,1,1,0");
            List<string> events = new List<string>();
            m.OnButtonStateChange += s => events.Add(s.ButtonConfig.Name + " " + s);
            // One device exists before Start and one appears after it, so both must be picked up.
            HIDDevice before = HIDDevice.Connect("p1", 2002, 1);
            m.Start();
            HIDDevice after = HIDDevice.Connect("p2", 2002, 1);
            foreach (HIDDevice dev in new[] { before, after })
            {
                // Repeated reports with the same value add no events: each device yields one press
                // and one release.
                foreach (byte b in new byte[] { 1, 1, 0, 0 })
                    dev.SendReport(new byte[] { 0, b });
                dev.Disconnect();
            }
            Assert.Equal(new[] { "Left PRESSED", "Left RELEASED", "Left PRESSED", "Left RELEASED" }, events);
        }
    }
}
