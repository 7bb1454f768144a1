// Runs the gateway stand-in (GatewayStandIn.cs: stands in for the radio gateway server) on a
// loopback port and executes the commands typed on stdin, one a line.
using System;
using System.Threading;

namespace Gateway
{
    static class Program
    {
        const string Usage =
@"Gateway stand-in on 127.0.0.1:<port> (Gateway.exe <port>). Commands, one a line (<id>: a user id, e.g. radio 101):
  display top|bottom <text>   display2 <line>|<line>...   indicator <id> <state>   indicators <id> <state> ...
  emergency <id>   status <id> on|off   status2 <id> on|off   pcusers   notify <text>
  telemetry   location   ars   gps   callstats   patch <patchId> <ip> ...
  name <text>   radioid <n>   firmware <major> <minor> <build>   time   exitalert
  expire (trial over: clients disconnect)   busy on|off   endtx   history   remove <n>   help   quit";

        static void Main(string[] args)
        {
            GatewayStandIn gateway = new GatewayStandIn(int.Parse(args[0]));
            gateway.Start();
            Console.WriteLine(Usage);
            string line;
            while ((line = Console.ReadLine()) != "quit")
            {
                if (line == null)
                    Thread.Sleep(Timeout.Infinite);
                Console.WriteLine(line.Trim() == "help" ? Usage : gateway.Execute(line));
            }
            gateway.Stop();
        }
    }
}
