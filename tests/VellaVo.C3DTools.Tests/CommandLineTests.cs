using Xunit;

namespace VellaVo.C3DTools.Tests
{
    // The example's command line, as the host calls the plug-in.
    public class CommandLineTests : DrawingTest
    {
        [Fact]
        public void LispCallsGetTheirArgumentsTypedAndTheirValuePrinted()
        {
            Assert.Equal("(10.0 30.0 0.0)", Host.Run("(smGetPointLocation 1)"));
            Assert.Equal("\"start\"", Host.Run("(smGetPipeNear \"" + H("P1") + "\" (212 5))"));
            Assert.Equal("\"end\"", Host.Run("(smGetPipeNear \"" + H("P1") + "\" (259.0 5.0 3.0))"));
            Assert.Equal("T", Host.Run("(smSetSectionViewElevations \"" + H("SV-1") + "\" 5.5 25)"));
            Assert.Equal("(25.0 ((25.0 3.5 10.43 \"ETW\")))", Host.Run("(smSOEatSta \"" + H("Corridor 1") + "\" \"Baseline (1)\" 25.0 '(\"ETW\") nil)"));
            Assert.Equal("(\"All Points\" \"Boundary\" \"Trees\")", Host.Run("(smGetPointGroups)"));
            Assert.Equal("; error: bad argument type: stringp 70000 \nnil", Host.Run("(smGetNetworkName 70000)"));
            Assert.Equal("; error: bad argument type: stringp  \nnil", Host.Run("(smGetNetworkName nil)"));
        }

        [Fact]
        public void CommandsRunAndUnknownNamesGetTheHostsMessage()
        {
            Assert.Equal("Drawing Settings - Object Layers - Pipe Layer Name : C-STRM-PIPE", Host.Run("sm_laypipeget"));
            Assert.Equal("Unknown command \"FOO\".", Host.Run("foo"));
            Assert.Equal("; error: no function definition: FOO", Host.Run("(foo 1 \"a\")"));
        }
    }
}
