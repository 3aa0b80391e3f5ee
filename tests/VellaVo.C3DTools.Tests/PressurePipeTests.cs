/*
 * Runs the pressure pipe LISP functions through Host and checks the printed lists, argument errors
 * and the pipes' changed elevations, names and descriptions. Some tests add their own pressure
 * pipes to the drawing to cover pipes without fittings or drawn in the other direction.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Xunit;

namespace VellaVo.C3DTools.Tests
{
    // The pressure pipe LISP functions of C3DPressurePipes.cs.
    public class PressurePipeTests : DrawingTest
    {
        /// <summary>
        /// Unlike the gravity tests, it takes a raw handle, so tests can pass the handle of a pipe
        /// they have just added.
        /// </summary>
        private string Call(string function, string handle, string rest = "")
        {
            return Host.Run("(" + function + " \"" + handle + "\"" + rest + ")");
        }

        [Fact]
        public void PipeDataListsTheStraightAndTheCurvedPipe()
        {
            // Each end prints outer top, centre and inner bottom: 5.0 + 0.11 outer radius = 5.11
            // and 5.0 − 0.1 inner radius = 4.9; the wall is (0.22 − 0.2)/2 = 0.01.
            Assert.Equal("(\"PP1\" \"Water main\" \"Water\" \"PVC\" 0.2 0.22 0.01 50.0 50.009999 -0.02 (200.0 50.0) (250.0 50.0) (0.0 0.0) "
                + "5.11 5.0 4.9 4.11 4.0 3.9 0.0 0.0 0.0 \"F1\" \"" + H("F1") + "\" \"F2\" \"" + H("F2") + "\")", Call("smGetPPipeData", H("PP1")));
            Assert.Contains("(250.0 50.0) (270.0 70.0) (252.5 67.5) 4.11 4.0 3.9 3.61 3.5 3.4 17.67767 ", Call("smGetPPipeData", H("PP2")));
        }

        [Fact]
        public void APipeWithoutFittingsHasEmptyNames()
        {
            string handle = SMObjects.addEntityToCurrentDatabase(new PressurePipe(new Point3d(0, 0, 1), new Point3d(10, 0, 2))).Handle.ToString();
            // Without fittings the names and handles are empty, and each triple collapses to the
            // centre, since the new pipe's diameters add no offset.
            Assert.EndsWith("(0.0 0.0) (10.0 0.0) (0.0 0.0) 1.0 1.0 1.0 2.0 2.0 2.0 0.0 0.0 0.0 \"\" \"\" \"\" \"\")", Call("smGetPPipeData", handle));
        }

        [Fact]
        public void ArgumentsAreChecked()
        {
            Assert.Equal("; error: too few arguments \nnil", Host.Run("(smGetPPipeData)"));
            Assert.Equal("; error: too many arguments \nnil", Host.Run("(smGetPPipeData \"1\" \"2\")"));
            Assert.Equal("; error: bad argument type: stringp 1 \nnil", Host.Run("(smGetPPipeData 1)"));
            Assert.Equal("; error: too few arguments \nnil", Host.Run("(smSetPPipeElev \"1\" 1.0)"));
            Assert.Equal("; error: bad argument type: numberp \"1\" \nnil", Host.Run("(smSetPPipeElev \"9\" 1 2.0)"));
            Assert.Equal("; error: too many arguments \nnil", Host.Run("(smGetPPipeElevAt \"1\" 1.0 2.0 3.0)"));
            Assert.Equal("; error: bad argument type: numberp \"2\" \nnil", Host.Run("(smGetPPipeElevAt \"1\" 1.0 \"2\")"));
            Assert.Equal("; error: too few arguments  \nnil", Host.Run("(smGetPPipeNameDesc \"1\" \"a\")"));
            Assert.Equal("; error: bad argument type: stringp 1 \nnil", Host.Run("(smGetPPipeNameDesc \"1\" \"a\" 2)"));
        }

        [Fact]
        public void ElevationsAreSet()
        {
            Assert.Equal("T", Call("smSetPPipeElev", H("PP1"), " 6.0 5.5"));
            PressurePipe pipe = Open<PressurePipe>("PP1");
            Assert.Equal(new Point3d(200, 50, 6), pipe.StartPoint);
            Assert.Equal(5.5, pipe.EndElevation);
            // A fitting's handle prints an error and ends in nil.
            Assert.EndsWith("nil", Call("smSetPPipeElev", H("F1"), " 6.0 5.5"));
        }

        [Fact]
        public void ElevationsAreReadAlongTheStraightAndTheCurvedPipeFromEitherEnd()
        {
            // Midway on PP1 the centre is (5.0 + 4.0)/2 = 4.5, and the list runs outer top 4.61,
            // inner top 4.6, centre, inner bottom 4.4, outer bottom 4.39.
            Assert.Equal("(4.61 4.6 4.5 4.4 4.39)", Call("smGetPPipeElevAt", H("PP1"), " 225.0 51.0"));
            string curved = Call("smGetPPipeElevAt", H("PP2"), " 265.0 55.0");
            Assert.Equal("(3.86 3.85 3.75 3.65 3.64)", curved);
            PressurePipe reversed = new PressurePipe(new Point3d(270, 70, 3.5), new Point3d(265, 55, 3.8), new Point3d(250, 50, 4));
            reversed.InnerDiameter = 0.2;
            reversed.OuterDiameter = 0.22;
            // A pipe through the same points drawn from the far end gives the same list, so
            // direction does not change the result.
            Assert.Equal(curved, Call("smGetPPipeElevAt", SMObjects.addEntityToCurrentDatabase(reversed).Handle.ToString(), " 265.0 55.0"));
        }

        [Fact]
        public void NameAndDescriptionGoToThePipeOfAProfileViewPart()
        {
            // Name and description given through the profile view part land on PP1.
            Assert.Equal("T", Call("smGetPPipeNameDesc", H("PV-PP1"), " \"W1\" \"Main\""));
            Assert.Equal("W1", Open<PressurePipe>("PP1").Name);
            Assert.Equal("Main", Open<PressurePipe>("PP1").Description);
            // Passing the pipe itself returns nil and leaves its name unchanged.
            Assert.Equal("nil", Call("smGetPPipeNameDesc", H("PP2"), " \"W2\" \"Main\""));
            Assert.Equal("PP2", Open<PressurePipe>("PP2").Name);
        }
    }
}
