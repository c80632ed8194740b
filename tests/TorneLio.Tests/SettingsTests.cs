/*
 * Checks how CTIConfiguration parses the interface type, connection type and parking-lot settings
 * from keys in the test App.config, each test naming a key and asserting the resulting value.
 * CTIConfiguration is static and also used by RabbitMqTests in the same "TorneLio" collection, so
 * the tests that change a type restore the production key in finally.
 */
using Galsatec.DataRepository.Domain.Services.Entities.Config;
using Renrodor.Connection;
using Xunit;

namespace TorneLio.Tests
{
    /// <summary>The settings rules of CTIConfiguration, read from the test App.config.</summary>
    [Collection("TorneLio")]
    public class SettingsTests
    {
        [Fact]
        public void InterfaceTypeIsParsedIgnoringCaseAndFallsBack()
        {
            try
            {
                CTIConfiguration.SetupCTIInterfaceType("TestIntegrationLowerCase");
                Assert.Equal(CTIInterfaceTypes.Unify4K, CTIConfiguration.CTIInterface);
                // An unknown value gives NotSupported, but a missing key gives None, and an empty
                // key name throws instead of falling back.
                CTIConfiguration.SetupCTIInterfaceType("TestIntegrationUnknown");
                Assert.Equal(CTIInterfaceTypes.NotSupported, CTIConfiguration.CTIInterface);
                CTIConfiguration.SetupCTIInterfaceType("NoSuchKey");
                Assert.Equal(CTIInterfaceTypes.None, CTIConfiguration.CTIInterface);
                Assert.Throws<System.ArgumentNullException>(() => CTIConfiguration.SetupCTIInterfaceType(""));
            }
            finally
            {
                CTIConfiguration.SetupCTIInterfaceType("Integration");
            }
        }

        [Fact]
        public void ConnectionTypeFallsBackToTheTelephonyProvider()
        {
            try
            {
                CTIConfiguration.SetupConnectionType("TestConnectionLowerCase");
                Assert.Equal(ConnectionTypes.RabbitMQ, CTIConfiguration.Connection_type);
                CTIConfiguration.SetupConnectionType("TestConnectionUnknown");
                // Unlike the interface type, an unknown value and a missing key both fall back to
                // TSP_Renrodor.
                Assert.Equal(ConnectionTypes.TSP_Renrodor, CTIConfiguration.Connection_type);
                CTIConfiguration.SetupConnectionType("NoSuchKey");
                Assert.Equal(ConnectionTypes.TSP_Renrodor, CTIConfiguration.Connection_type);
            }
            finally
            {
                CTIConfiguration.SetupConnectionType("ConnectionType");
            }
        }

        [Fact]
        public void ParkingLotUriIsNormalisedAndHandedToTheParkClientSettings()
        {
            // The assertions below read static values that SetupParkinglot sets, and the same URI
            // must also reach the "cnfgClient" ConfigClientSettings.
            CTIConfiguration.SetupParkinglot();

            const string expected = "http://127.0.0.1:8085/ConfigService/Configuration.svc";
            Assert.Equal(expected, CTIConfiguration.ParkinglotURI);
            Assert.Equal(expected, Galsatec.SettingsManager.GetSettings<ConfigClientSettings>("cnfgClient").Url);
            Assert.Equal("SITE1", CTIConfiguration.ParkinglotSiteName);
            Assert.True(CTIConfiguration.ConsultRetrieveParkedCall);
        }
    }
}
