// Stand-in for the CTI server and its PBX (a server that can't be had): the console program that runs it with the parking lot service.

using System;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace StandIn
{
    /// <summary>
    /// Reads StandIn.exe.config ("--dialect NAME" overrides its Dialect, "--broker HOST:PORT" its Broker), starts
    /// the parking lot service (ParkService, unless ParkService=false), the CSTA server, the control port and the
    /// broker link (when Broker is set), prints one ready line, and runs until killed or until its standard input
    /// closes. Lines typed on standard input are control commands too. Standard input from /dev/null (as
    /// start.sh gives it) is not taken as closed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            StandInSettings settings;
            try
            {
                settings = StandInSettings.FromAppSettings(ConfigurationManager.AppSettings);
                settings.Dialect = Dialect.FromArguments(args) ?? settings.Dialect;
                settings.Broker = BrokerLink.FromArguments(args) ?? settings.Broker;
                BrokerLink.Endpoint(settings.Broker);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("StandIn: bad setting: " + e.Message);
                return 2;
            }
            CstaServer server = new CstaServer(settings.CstaPort, null, settings);
            ParkService park = null;
            if (settings.ParkService)
            {
                try
                {
                    park = new ParkService(server);
                    park.Start();
                    server.Park = park;
                }
                catch (Exception e)
                {
                    Console.WriteLine("StandIn: parking lot service not started: " + e.Message);
                    park = null;
                }
            }
            ControlPort control = new ControlPort(server, settings.ControlPort);
            try
            {
                server.Start();
                control.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("StandIn: cannot listen: " + e.Message);
                return 1;
            }
            // clients with ConnectionType RabbitMQ: also through the broker (it keeps trying while the broker is away)
            BrokerLink broker = BrokerLink.FromSettings(server, settings);
            if (broker != null)
            {
                broker.Start();
            }
            Console.WriteLine("StandIn ready: CSTA 127.0.0.1:{0}, control 127.0.0.1:{1}{2}", server.Port, control.Port,
                (park == null ? ", no parking lot service" : ", parking lot service http://127.0.0.1:" + park.Port) +
                (broker == null ? string.Empty : ", broker " + broker.Host + ":" + broker.Port));
            Console.Out.Flush();
            if (StdinIsDevNull())
            {
                Thread.Sleep(Timeout.Infinite);
            }
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine(server.Control(line));
                }
            }
            control.Stop();
            if (broker != null)
            {
                broker.Stop();
            }
            server.Stop();
            if (park != null)
            {
                park.Stop();
            }
            return 0;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static bool StdinIsDevNull()
        {
            try
            {
                byte[] buffer = new byte[256];
                int n = readlink("/proc/self/fd/0", buffer, buffer.Length);
                return n > 0 && Encoding.ASCII.GetString(buffer, 0, n) == "/dev/null";
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
