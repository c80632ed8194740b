// Stand-in for the CTI server and its PBX (a server that can't be had): its settings, read from StandIn.exe.config.

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using Renrodor_CSTA2OAI;

namespace StandIn
{
    /// <summary>What the switch stand-in answers with. The defaults are those of the shipped App.config, except that no DeviceNames are set.</summary>
    public class StandInSettings
    {
        public StandInSettings()
        {
            CstaPort = 7001;
            ControlPort = 7002;
            Dialect = string.Empty;
            PbxType = string.Empty;
            PbxIPAddress = "127.0.0.1";
            OutsideAnswerMs = 1000;
            BusyNumbers = new HashSet<string> { "5550000" };
            DeviceNames = new Dictionary<string, string>();
            ReasonCodes = new Dictionary<ReasonCodeType, List<ReasonCode>>
            {
                { ReasonCodeType.logoff, ParseReasonCodes("1=End of shift;2=Lunch") },
                { ReasonCodeType.notready, ParseReasonCodes("10=Break;11=Meeting;12=Training") },
                { ReasonCodeType.work, ParseReasonCodes("20=Wrap-up;21=Callback") }
            };
            Trace = "types";
            ParkService = true;
            Broker = string.Empty;
            BrokerUser = "guest";
            BrokerPassword = "guest";
        }

        /// <summary>CSTA port on 127.0.0.1 (0: any free port).</summary>
        public int CstaPort { get; set; }
        /// <summary>Control port on 127.0.0.1 (0: any free port).</summary>
        public int ControlPort { get; set; }
        /// <summary>
        /// The PBX dialect spoken (Dialect.cs): CSTA (generic), Unify, UnifyOSV, Unify4K or NEC, as TorneLio's
        /// Integration setting names the adapters; empty: the one PbxType names, else generic.
        /// </summary>
        public string Dialect { get; set; }
        /// <summary>SystemQueryResponse.PBXType (the client swaps its CSTA interface on it); empty: the dialect's own.</summary>
        public string PbxType { get; set; }
        /// <summary>SystemQueryResponse.PBXIPAddress; empty stops the client's reason-code chain.</summary>
        public string PbxIPAddress { get; set; }
        /// <summary>How long an outside number rings before it answers.</summary>
        public int OutsideAnswerMs { get; set; }
        /// <summary>Outside numbers that answer busy.</summary>
        public HashSet<string> BusyNumbers { get; private set; }
        /// <summary>Names shown with a number ("id;name").</summary>
        public Dictionary<string, string> DeviceNames { get; private set; }
        /// <summary>QueryReasonCode answers per reason type.</summary>
        public Dictionary<ReasonCodeType, List<ReasonCode>> ReasonCodes { get; private set; }
        /// <summary>none, types (one line per message) or xml (the whole message).</summary>
        public string Trace { get; set; }
        /// <summary>Whether Program starts the parking lot service.</summary>
        public bool ParkService { get; set; }
        /// <summary>host:port of a RabbitMQ broker that Program also serves clients through (BrokerLink); empty: none.</summary>
        public string Broker { get; set; }
        /// <summary>Broker user and password (guest may only connect from the broker's own machine).</summary>
        public string BrokerUser { get; set; }
        public string BrokerPassword { get; set; }

        public static StandInSettings FromAppSettings(NameValueCollection app)
        {
            StandInSettings s = new StandInSettings();
            s.CstaPort = Int(app["CstaPort"], s.CstaPort);
            s.ControlPort = Int(app["ControlPort"], s.ControlPort);
            s.Dialect = app["Dialect"] ?? s.Dialect;
            s.PbxType = app["PbxType"] ?? s.PbxType;
            StandIn.Dialect.Of(s);
            s.PbxIPAddress = app["PbxIPAddress"] ?? s.PbxIPAddress;
            s.OutsideAnswerMs = Int(app["OutsideAnswerMs"], s.OutsideAnswerMs);
            if (app["BusyNumbers"] != null)
            {
                s.BusyNumbers.Clear();
            }
            foreach (string n in (app["BusyNumbers"] ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                s.BusyNumbers.Add(n.Trim());
            }
            foreach (KeyValuePair<string, string> name in Pairs(app["DeviceNames"]))
            {
                s.DeviceNames[name.Key] = name.Value;
            }
            foreach (ReasonCodeType type in Enum.GetValues(typeof(ReasonCodeType)))
            {
                string value = app["ReasonCodes." + type];
                if (value != null)
                {
                    s.ReasonCodes[type] = ParseReasonCodes(value);
                }
            }
            s.Trace = app["Trace"] ?? s.Trace;
            bool park;
            if (bool.TryParse(app["ParkService"], out park))
            {
                s.ParkService = park;
            }
            s.Broker = app["Broker"] ?? s.Broker;
            s.BrokerUser = app["BrokerUser"] ?? s.BrokerUser;
            s.BrokerPassword = app["BrokerPassword"] ?? s.BrokerPassword;
            return s;
        }

        /// <summary>"code=text;code=text" into reason codes.</summary>
        public static List<ReasonCode> ParseReasonCodes(string value)
        {
            List<ReasonCode> list = new List<ReasonCode>();
            foreach (KeyValuePair<string, string> pair in Pairs(value))
            {
                int code;
                if (!int.TryParse(pair.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                {
                    throw new FormatException(string.Format("reason code '{0}' is not a number", pair.Key));
                }
                list.Add(new ReasonCode { Code = code, Info = pair.Value });
            }
            return list;
        }

        /// <summary>"key=text;key=text" into pairs.</summary>
        private static IEnumerable<KeyValuePair<string, string>> Pairs(string value)
        {
            foreach (string item in (value ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = item.IndexOf('=');
                if (eq <= 0)
                {
                    throw new FormatException(string.Format("'{0}' is not key=text", item.Trim()));
                }
                yield return new KeyValuePair<string, string>(item.Substring(0, eq).Trim(), item.Substring(eq + 1).Trim());
            }
        }

        private static int Int(string value, int fallback)
        {
            int n;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : fallback;
        }
    }
}
