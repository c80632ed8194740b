using System.Windows.Forms;
using Renrodor.Connection.RenrodorRabbit;
using StandIn;
using Xunit;
using static TorneLio.RenrodorApplicationClientBase;
using LinkState = TorneLio.RenrodorApplicationClientBase.LinkState;

namespace TorneLio.Tests
{
    /// <summary>
    /// The CTI link over the RabbitMQ broker on 127.0.0.1:5672 (.ci/run and ./broker.sh start it): the program's own
    /// adapter with ConnectionType RabbitMQ against the stand-in CTI server serving through the same broker.
    /// </summary>
    [Collection("TorneLio")]
    public class RabbitMqTests
    {
        private readonly ProgramFixture program;

        public RabbitMqTests(ProgramFixture program)
        {
            this.program = program;
            program.ClearCalls();
        }

        [Fact]
        public void CallFromTheWindowConnectsOverTheBroker()
        {
            IRenrodorCTIInterface socketAdapter = RenrodorGlobalData.cti_interface__;
            int serverPort = CTIConfiguration.ServerPort;
            BrokerLink broker = new BrokerLink(program.Server, "127.0.0.1", 5672, null, null);
            IRenrodorCTIInterface adapter = null;
            try
            {
                Assert.True(broker.Start(), "no RabbitMQ broker answers on 127.0.0.1:5672 (.ci/run and ./broker.sh start one)");
                socketAdapter.Stop();
                Wait.Until(() => !program.Server.IsMonitored("2001"));

                // as Program.Main does, with ConnectionType RabbitMQ and the broker's port
                CTIConfiguration.SetupConnectionType("TestConnectionLowerCase");
                CTIConfiguration.ServerPort = 5672;
                adapter = RenrodorCTIInterfaceFactory<IRenrodorCTIInterface>.Create(CTIConfiguration.CTIInterface);
                RenrodorGlobalData.cti_interface__ = adapter;
                adapter.Start();
                Assert.IsType<RenrodorRabbitConnection>(adapter.Connection);
                Wait.Until(() => adapter.LinkState == LinkState.up && broker.LinkCount == 1 && program.Server.IsMonitored("2001"), 20000);

                string line = "1";
                string err = null;
                bool made = false;
                program.Form.Invoke(new MethodInvoker(() => made = program.Form.HandleMakeCallRequest(ref line, "5551234", out err)));
                Assert.True(made, err);
                Wait.Until(() => program.LineState("1") == CallState.connected);
                Assert.EndsWith(" connected", program.Server.DeviceState("2001"));
                program.ClearCalls();
            }
            finally
            {
                if (adapter != null)
                {
                    adapter.Stop();
                }
                broker.Stop();
                CTIConfiguration.SetupConnectionType("ConnectionType");
                CTIConfiguration.ServerPort = serverPort;
                // a new socket adapter as Program makes it: a stopped one may not start a session again (a
                // MonitorStopResponse that comes after Stop leaves it "registering")
                RenrodorGlobalData.cti_interface__ = RenrodorCTIInterfaceFactory<IRenrodorCTIInterface>.Create(CTIConfiguration.CTIInterface);
                RenrodorGlobalData.cti_interface__.Start();
                Wait.Until(() => RenrodorGlobalData.cti_interface__.LinkState == LinkState.up && program.Server.IsMonitored("2003"), 30000);
            }
        }
    }
}
