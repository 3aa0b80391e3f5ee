/*
 * Runs the COGO point and point group LISP functions and the pipe layer commands through Host,
 * then checks the printed results and, for the layer, the drawing settings directly. Each test
 * starts from the sample drawing's own points, groups and settings.
 */
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;
using Xunit;

namespace VellaVo.C3DTools.Tests
{
    // COGO points and point groups (C3DCOGOPoints.cs, C3DPipeNetworks.cs) and the pipe layer commands (Layers.cs).
    public class PointTests : DrawingTest
    {
        [Fact]
        public void PointLabelsAreMovedAndReadByNumber()
        {
            // A point number may be given as an integer or a whole real such as 2.0; locations
            // print with Z 0.
            Assert.Equal("T", Host.Run("(smSetPointLocation 2 5.0 6.0)"));
            Assert.Equal("(5.0 6.0 0.0)", Host.Run("(smGetPointLocation 2.0)"));
            Assert.Equal("(10.0 30.0 0.0)", Host.Run("(smGetPointLocation 1)"));
            Assert.Equal("T", Host.Run("(smSetPointLocation 3.0 7.5 8.5)"));
            Assert.Equal("(7.5 8.5 0.0)", Host.Run("(smGetPointLocation 3)"));
            // An unknown point number prints an error naming it and returns nil.
            Assert.Equal("Error: Point number 70000 not found. \nnil", Host.Run("(smGetPointLocation 70000)"));
            Assert.Equal("Error: Point number 9 not found. \nnil", Host.Run("(smSetPointLocation 9 1.0 2.0)"));
        }

        [Fact]
        public void PointArgumentsAreChecked()
        {
            Assert.Equal("; error: too few arguments \nnil", Host.Run("(smSetPointLocation 1 2.0)"));
            Assert.Equal("; error: too many argumentse \nnil", Host.Run("(smSetPointLocation 1 2.0 3.0 4.0)"));
            // A point number given as a string fails the fixnum check.
            Assert.Equal("; error: bad argument type: fixnump \"1\" \nnil", Host.Run("(smSetPointLocation \"1\" 2.0 3.0)"));
            Assert.Equal("; error: bad argument type: numberp \"2\" \nnil", Host.Run("(smSetPointLocation 1 2 3.0)"));
            Assert.Equal("; error: too few arguments \nnil", Host.Run("(smGetPointLocation)"));
            Assert.Equal("; error: too many arguments \nnil", Host.Run("(smGetPointLocation 1 2)"));
            Assert.Equal("; error: bad argument type: fixnump \"a\" \nnil", Host.Run("(smGetPointLocation \"a\")"));
        }

        [Fact]
        public void NamedPointGroupsGoFirstInTheDrawOrder()
        {
            Assert.Equal("(\"All Points\" \"Boundary\" \"Trees\")", Host.Run("(smGetPointGroups)"));
            // Named groups move to the front in the order given, and the other groups keep their
            // order behind them.
            Assert.Equal("T", Host.Run("(smSetPointGroups '(\"Trees\"))"));
            Assert.Equal("(\"Trees\" \"All Points\" \"Boundary\")", Host.Run("(smGetPointGroups)"));
            // An unknown group is reported, the known ones are still moved, and the call still
            // returns T.
            Assert.Equal("Point Group <Nope> not found. \nT", Host.Run("(smSetPointGroups '(\"Nope\" \"Boundary\"))"));
            Assert.Equal("(\"Boundary\" \"Trees\" \"All Points\")", Host.Run("(smGetPointGroups)"));
        }

        [Fact]
        public void PointGroupArgumentsAreChecked()
        {
            Assert.Equal("; error: too few arguments \nnil", Host.Run("(smSetPointGroups \"Trees\")"));
            Assert.Equal("; error: bad argument type: stringp 5 \nnil", Host.Run("(smSetPointGroups '(\"Trees\" 5))"));
            Assert.Equal("; error: too many arguments \nnil", Host.Run("(smGetPointGroups \"Trees\")"));
        }

        [Fact]
        public void ThePipeLayerIsSetLockedAndRead()
        {
            // Both commands print the same line, so the layer the set command wrote is the one the
            // get command reads.
            Assert.Equal("Drawing Settings - Object Layers - Pipe Layer Name : G-PIPE-COOL", Host.Run("SM_LAYPIPESET"));
            Assert.Equal("Drawing Settings - Object Layers - Pipe Layer Name : G-PIPE-COOL", Host.Run("SM_LAYPIPEGET"));
            SettingsObjectLayer pipe = CivilApplication.ActiveDocument.Settings.DrawingSettings.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Pipe);
            // Setting the layer also locks it and adds the suffix modifier "-*".
            Assert.True(pipe.Locked);
            Assert.Equal(ObjectLayerModifierType.Suffix, pipe.Modifier);
            Assert.Equal("-*", pipe.ModifierValue);
        }
    }
}
