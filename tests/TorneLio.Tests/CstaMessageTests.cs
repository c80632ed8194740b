/*
 * Checks that CSTAMessageBuilder writes an agent login as a SetAgentState request its own decoder
 * reads back field by field, and that DecodeMessageType gives an empty string for text it cannot
 * name.
 */
using Renrodor_CSTA2OAI;
using Xunit;

namespace TorneLio.Tests
{
    /// <summary>CSTA requests as CSTAMessageBuilder writes them and the codec reads them back.</summary>
    [Collection("TorneLio")]
    public class CstaMessageTests
    {
        [Fact]
        public void AgentLoginIsASetAgentStateRequestWithoutTheEmptyOptions()
        {
            var builder = new CSTAMessageBuilder();

            string xml = builder.BuildAgentLoginRequest("2001", "A1", "", "G1");

            Assert.StartsWith("<SetAgentState", xml);
            Assert.Equal("SetAgentState", builder.DecodeMessageType(xml));
            var request = (SetAgentState)builder.DecodeMessage(xml);
            Assert.Equal("2001", request.Device);
            Assert.Equal("A1", request.AgentID);
            Assert.Equal(AgentState.LOGIN, request.RequestedAgentState);
            // The empty password argument leaves Password null, not an empty string.
            Assert.Null(request.Password);
            Assert.Equal("G1", request.Group);
            // With agent id, password and group all empty, the builder throws
            // ArgumentNullException instead of writing a request.
            Assert.Throws<System.ArgumentNullException>(() => builder.BuildAgentLoginRequest("2001", "", "", ""));
        }

        [Fact]
        public void TextThatIsNoCstaMessageHasNoType()
        {
            var builder = new CSTAMessageBuilder();

            Assert.Equal(string.Empty, builder.DecodeMessageType("<NoSuchMessage/>"));
            Assert.Equal(string.Empty, builder.DecodeMessageType("not xml"));
            Assert.Equal(string.Empty, builder.DecodeMessageType(""));
        }
    }
}
