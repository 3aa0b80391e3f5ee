/*
 * Exercises the gravity pipe network LISP functions through Host, passing an object's handle as
 * the first string argument. Results are checked as printed LISP lists, argument errors as printed
 * error lines followed by nil, and edits by reopening the changed pipes and structures.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Xunit;

namespace VellaVo.C3DTools.Tests
{
    // The gravity pipe network LISP functions of C3DPipeNetworks.cs.
    public class PipeTests : DrawingTest
    {
        /// <summary>
        /// Builds a call such as (smGetPipeData "&lt;handle&gt;") from a sample name; rest is
        /// pasted in as is, so it must start with a space.
        /// </summary>
        private string Call(string function, string name, string rest = "")
        {
            return Host.Run("(" + function + " \"" + H(name) + "\"" + rest + ")");
        }

        [Fact]
        public void PipeDataListsTheStraightAndTheCurvedPipe()
        {
            // P1 falls from centre 10.0 to 9.0 over 50, so slope -0.02 and 3D length √(50²+1²) =
            // 50.009999. Each end gives outer top, centre and invert: 10.0 + 0.225 + 0.05 wall =
            // 10.275, and 10.0 − 0.225 = 9.775.
            Assert.Equal("(\"P1\" \"Storm pipe\" \"Storm\" \"450 mm Concrete Pipe\" \"Reinforced Concrete\" 0.45 9.775 8.775 -5.0 -5.0 0.05 "
                + "50.0 50.009999 48.8 48.809759 -0.02 (210.0 5.0) (260.0 5.0) (0.0 0.0) 10.275 10.0 9.775 9.275 9.0 8.775 0.0 0.0 0.0 "
                + "\"S1\" \"" + H("S1") + "\" \"S2\" \"" + H("S2") + "\")", Call("smGetPipeData", "P1"));
            // For the curved P2 the third point and the last three numbers are filled in, where
            // the straight pipe gives zeros.
            Assert.Contains("(260.0 5.0) (280.0 25.0) (259.625 25.375) 9.275 9.0 8.775 8.775 8.5 8.275 20.378451 4.730792 6.264782 \"S2\"", Call("smGetPipeData", "P2"));
            Assert.Contains(" 0.45 8.775 8.275 -25.0 -5.0 0.05 ", Call("smGetPipeData", "P2"));
        }

        [Fact]
        public void ArgumentsAreCheckedAndAnotherObjectIsRefused()
        {
            // Each bad call prints an error line and the function still returns nil.
            Assert.Equal("; error: too few arguments \nnil", Host.Run("(smGetPipeData)"));
            Assert.Equal("; error: too many arguments \nnil", Host.Run("(smGetPipeData \"1\" \"2\")"));
            Assert.Equal("; error: bad argument type: stringp 1 \nnil", Host.Run("(smGetPipeData 1)"));
            Assert.Equal("; error: too few arguments \nnil", Host.Run("(smGetPipeElevAt \"1\" 1.0)"));
            Assert.Equal("; error: bad argument type: numberp: \n1\" \nnil", Host.Run("(smGetPipeElevAt \"9\" 1 2.0)"));
            Assert.Equal("; error: bad argument type: listp \"2\" \nnil", Host.Run("(smGetPipeNear \"9\" 2.0)"));
            Assert.Equal("; error: too many arguments \nnil", Host.Run("(smSetPipeElev \"1\" 1.0 2.0 3.0)"));
            Assert.Equal("; error: bad argument type: 2D/3D point: 2 \nnil", Host.Run("(smSetPipePoint \"1\" (1 2) 2)"));
            Assert.Equal("; error: too few arguments \nnil", Host.Run("(smGetStructureData)"));
            Assert.Equal("; error: bad argument type: stringp 2.5 \nnil", Host.Run("(smGetNetworkName 2.5)"));
            Assert.Equal("; error: too many arguments \nnil", Host.Run("(smPipeStructureUpdate \"1\" \"2\")"));
            Assert.Equal("; error: bad argument type: stringp 1 \nnil", Host.Run("(smGetPartProfielViewName 1 (1 2))"));

            // A structure handle passed to a pipe function prints the exception message and
            // returns nil instead of data.
            string notAPipe = Call("smGetPipeData", "S1");
            Assert.StartsWith("Exception Message is  : ", notAPipe);
            Assert.EndsWith("\nnil", notAPipe);
            Assert.EndsWith("\nnil", Call("smSetPipeElev", "S1", " 1.0 2.0"));
        }

        [Fact]
        public void UpdatingAPipeResizesTheStructuresAtItsEnds()
        {
            Structure s2 = Open<Structure>("S2");
            s2.ControlSumpBy = StructureControlSumpType.ByElevation;
            // Updating P1 sets each end structure's sump 0.5 below that end's invert: 9.775 →
            // 9.275 and 8.775 → 8.275.
            Assert.Equal("T", Call("smPipeStructureUpdate", "P1"));
            Assert.Equal(9.775 - 0.5, Open<Structure>("S1").SumpElevation, 9);
            Assert.Equal(8.775 - 0.5, s2.SumpElevation, 9);
            // A structure already controlled by elevation keeps that control after the update.
            Assert.Equal(StructureControlSumpType.ByElevation, s2.ControlSumpBy);
        }

        [Fact]
        public void ElevationsAreReadAlongTheStraightAndTheCurvedPipe()
        {
            // Midway on P1 the centre is 9.5; the offsets 0.275 and 0.225 are measured square to
            // the sloped pipe, so 0.275 × cos(atan 0.02) = 0.274945 gives 9.774945.
            Assert.Equal("(9.774945 9.724955 9.5 9.275045 9.225055)", Call("smGetPipeElevAt", "P1", " 235.0 7.0"));
            Assert.Equal("(9.002327 8.952333 8.727362 8.502391 8.452397)", Call("smGetPipeElevAt", "P2", " 275.0 12.0"));
        }

        [Fact]
        public void TheNearEndIsFoundOnThePipeAndInTheProfileView()
        {
            Assert.Equal("\"start\"", Call("smGetPipeNear", "P1", " (230 0)"));
            Assert.Equal("\"end\"", Call("smGetPipeNear", "P1", " (240.0 9.0 0.0)"));
            // Through the profile view part, the point is read in profile-view coordinates; a
            // point past both ends, or a structure, gives nil.
            Assert.Equal("\"start\"", Call("smGetPipeNear", "PV-P1", " (212 309)"));
            Assert.Equal("\"end\"", Call("smGetPipeNear", "PV-P1", " (255 309)"));
            Assert.Equal("nil", Call("smGetPipeNear", "PV-P1", " (350 309)"));
            Assert.Equal("nil", Call("smGetPipeNear", "S1", " (212 309)"));
        }

        [Fact]
        public void TheProfileViewIsNamedForAPointInsideIt()
        {
            Assert.Equal("\"PV-Sewer\"", Call("smGetPartProfielViewName", "PV-P1", " (225 309)"));
            Assert.Equal("nil", Call("smGetPartProfielViewName", "PV-P1", " (225.0 330.0 0.0)"));
            // The name comes only through a profile view part; the pipe itself gives nil.
            Assert.Equal("nil", Call("smGetPartProfielViewName", "P1", " (225 309)"));
        }

        [Fact]
        public void PipeElevationsAndPointsAreSet()
        {
            Assert.Equal("T", Call("smSetPipeElev", "P1", " 11.0 10.0"));
            Pipe p1 = Open<Pipe>("P1");
            // smSetPipeElev sets the start and end centre Z and leaves X and Y.
            Assert.Equal(new Point3d(210, 5, 11), p1.StartPoint);
            Assert.Equal(new Point3d(260, 5, 10), p1.EndPoint);
            Assert.Equal("T", Call("smSetPipePoint", "P1", " (211 6) (261 6 8)"));
            // A 2D start point keeps the start Z of 11, while the 3D end point also sets Z to 8.
            Assert.Equal(new Point3d(211, 6, 11), p1.StartPoint);
            Assert.Equal(new Point3d(261, 6, 8), p1.EndPoint);
        }

        [Fact]
        public void StructureDataListsThePipesAndFallsBackWithoutSizeOrAlignment()
        {
            Assert.Equal("(\"S1\" \"Manhole\" \"Storm\" \"Concentric Cylindrical 1200\" \"Reinforced Concrete\" 1.2 10.0 -5.0 12.0 8.0 0.2 0.15 (210.0 5.0) "
                + "((\"P1\" \"" + H("P1") + "\" 9.775 0.05 (210.0 5.0))) 1.2 0.0 \"Cylinder\")", Call("smGetStructureData", "S1"));
            Assert.Contains("\"Storm\" \"\" \"Reinforced Concrete\" 1.2 60.0 -5.0 12.0 6.8 ", Call("smGetStructureData", "S2"));
            // S3 has no alignment, so its station and offset fall back to -99999.0; S2's empty
            // part size name prints as "".
            Assert.Contains(" 1.2 -99999.0 -99999.0 12.0 8.0 ", Call("smGetStructureData", "S3"));
        }

        [Fact]
        public void TheNetworkIsNamedForPipesStructuresAndTheirViews()
        {
            Assert.Equal("\"Storm\"", Call("smGetNetworkName", "P2"));
            Assert.Equal("\"Storm\"", Call("smGetNetworkName", "S3"));
            Assert.Equal("\"Storm\"", Call("smGetNetworkName", "PV-P1"));
            // A pipe, a structure and a profile view part all name the network; an object outside
            // any network gives "".
            Assert.Equal("\"\"", Call("smGetNetworkName", "L1"));
        }
    }
}
