/*
 * Calls the shared helpers directly and checks their results on the freshly built sample drawing:
 * drawing and user settings, text styles, UCS transforms, editor input and output, angle and
 * rounding maths, arcs and point geometry, and host facts. Some tests change system variables, the
 * console or the UCS, and rely on the next test's fresh drawing, or on a finally block, to undo
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace VellaVo.C3DTools.Tests
{
    // Helpers 9, 10, 11, 13, 14, 16 and 17 of DESIGN.md.
    public class HelperTests : DrawingTest
    {
        [Fact]
        public void DrawingSettingsKeepWhatIsSetAndGiveTheDefaultForAMissingKey()
        {
            SMTools.SetDwg("Layer", "C-ROAD");
            SMTools.SetDwg("Layer", "C-ROAD-2");
            SMTools.SetDwg("Count", 7);
            // The second SetDwg overwrote the first, and asking with a list default gives the
            // stored string wrapped in a one-item list.
            Assert.Equal("C-ROAD-2", SMTools.GetDwg("Layer", "none"));
            Assert.Equal(new List<string> { "C-ROAD-2" }, SMTools.GetDwg("Layer", new List<string>()));
            Assert.Equal(7, SMTools.GetDwg("Count", 0));
            // A missing key gives back the default unchanged, whatever its type.
            Assert.Equal("none", SMTools.GetDwg("Missing", "none"));
            Assert.Equal(2.5, SMTools.GetDwg("Missing", 2.5));
            Assert.True(SMTools.GetDwg("Missing", true));
        }

        [Fact]
        public void UserSettingsKeepAValidStoredValueAndWriteOtherwise()
        {
            Assert.Equal("", SMTools.GetEnv("NeverSet"));
            // The third argument decides whether a stored value stands: "AC" keeps the stored "A",
            // "XY" lets "B" replace it, and " " keeps the stored "B".
            Assert.Equal("A", SMTools.SetEnv("Mode", "A", ""));
            Assert.Equal("A", SMTools.SetEnv("Mode", "B", "AC"));
            Assert.Equal("A", SMTools.GetEnv("Mode"));
            Assert.Equal("B", SMTools.SetEnv("Mode", "B", "XY"));
            Assert.Equal("B", SMTools.SetEnv("Mode", "C", " "));
            Assert.Equal("B", SMTools.GetEnv("Mode"));
            Assert.True(SMTools.RegistryGlobal(SMDefaults.ProfleKeyName).Contains("Mode"));
        }

        [Fact]
        public void TextStylesAreReadAndAMissingOneGivesMinusOne()
        {
            Assert.False(SMTools.GetTextStyleId("Notes").IsNull);
            Assert.Equal(2.5, SMTools.GetTextStyleSize("Notes"));
            Assert.Equal(0.25, SMTools.GetTextStyleObliquingAngle("Notes"));
            Assert.Equal(0.8, SMTools.GetTextStyleWidthFactor("Notes"));
            // Standard has no fixed height, so its size reads 0; an unknown style gives a null id
            // and -1 for each number.
            Assert.Equal(0.0, SMTools.GetTextStyleSize("Standard"));
            Assert.Equal(1.0, SMTools.GetTextStyleWidthFactor("Standard"));
            Assert.Equal(ObjectId.Null, SMTools.GetTextStyleId("Nope"));
            Assert.Equal(-1, SMTools.GetTextStyleSize("Nope"));
            Assert.Equal(-1, SMTools.GetTextStyleObliquingAngle("Nope"));
            Assert.Equal(-1, SMTools.GetTextStyleWidthFactor("Nope"));
        }

        [Fact]
        public void CoordinatesFollowTheSpaceAndItsUcs()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            db.Ucsorg = new Point3d(10, 0, 0);
            db.Ucsxdir = Vector3d.YAxis;
            db.Ucsydir = new Vector3d(-1, 0, 0);
            db.Pucsorg = new Point3d(0, 5, 0);
            Assert.False(SMTools.IsPaperSpace(db));
            // Worked case: x axis along world Y from origin (10,0,0), so UCS point (1,0,0) is
            // (10,0,0) + 1·(0,1,0) = (10,1,0).
            Assert.Equal(new Point3d(10, 1, 0), new Point3d(1, 0, 0).TransformBy(SMTools.GetUcsMatrix(db)));

            // Turning TileMode off alone is not enough; paper space counts only once the editor's
            // current viewport is the paper-space viewport.
            db.TileMode = false;
            Assert.False(SMTools.IsPaperSpace(db));
            Application.DocumentManager.MdiActiveDocument.Editor.CurrentViewportObjectId = db.PaperSpaceVportId;
            Assert.True(SMTools.IsPaperSpace(db));
            // Now the paper-space UCS origin (0,5,0) applies, so (1,0,0) maps to (1,5,0), not
            // through the model-space UCS.
            Assert.Equal(new Point3d(1, 5, 0), new Point3d(1, 0, 0).TransformBy(SMTools.GetUcsMatrix(db)));

            Matrix3d ucs = Matrix3d.Displacement(new Vector3d(1, 2, 3));
            Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem = ucs;
            Assert.Equal(new Point3d(1, 2, 3), EditorUtils.CurrentUserCoordinateSystem().CoordinateSystem3d.Origin);
        }

        [Fact]
        public void EditorWritesReadsAndCyclesItsProgressMark()
        {
            TextWriter console = Console.Out;
            TextReader input = Console.In;
            StringWriter output = new StringWriter();
            // The editor's output and input are captured through the console here, so redirecting
            // it lets the test read the prompts and feed one line.
            Console.SetOut(output);
            Console.SetIn(new StringReader("Main Road 2\n"));
            try
            {
                EditorUtils.Write("\n{0} of {1}", 1, 2);
                Assert.Equal("Main Road 2", EditorUtils.PromptForString("\nName: "));
                EditorUtils.Regen();
                SMTools.LoadCycle("Loading ");
                // The first 22 characters are "\n1 of 2" (7), "\nName: " (7) and "Loading " (8);
                // Regen adds nothing, and the 23rd character is the progress mark that LoadCycle
                // appends.
                Assert.Equal("\n1 of 2\nName: Loading ", output.ToString().Substring(0, 22));
                Assert.Equal(23, output.ToString().Length);
                // The input line is used up, so the next prompt reads an empty string.
                Assert.Equal("", EditorUtils.PromptForString("Again: "));
            }
            finally
            {
                // Restore the real console even when an assertion fails, or later tests would
                // write into this StringWriter.
                Console.SetOut(console);
                Console.SetIn(input);
            }
        }

        [Fact]
        public void LoadCycleTurnsThroughFourMarks()
        {
            List<string> marks = new List<string>();
            for (int i = 0; i < 5; i++)
            {
                marks.Add(SMTools.LoadCycleError(""));
            }
            // The first four marks differ and the fifth repeats the first, so the cycle has four
            // steps.
            Assert.Equal(4, new HashSet<string>(marks.GetRange(0, 4)).Count);
            Assert.Equal(marks[0], marks[4]);
        }

        [Fact]
        public void MathConvertsRoundsAndNormalizesAngles()
        {
            Assert.Equal(Math.PI, SMMath.DTR(180), 12);
            Assert.Equal(90, SMMath.RTD(Math.PI / 2), 12);
            // NormR adds whole turns: -3π/2 + 2π = π/2.
            Assert.Equal(Math.PI / 2, SMMath.NormR(-3 * Math.PI / 2), 12);
            Assert.Equal(0, SMMath.LATR(Math.PI), 12);
            Assert.Equal(Math.PI / 4, SMMath.LATR(Math.PI / 4), 12);
            // AATR gives the second angle minus the first, normalized: π/2 − π = −π/2, which
            // becomes 3π/2.
            Assert.Equal(3 * Math.PI / 2, SMMath.AATR(Math.PI, Math.PI / 2), 12);
            Assert.Equal(0, SMMath.AATR(1, 1));
            // Negative places round left of the point, 1234.5 to 1200; Fix truncates instead, so
            // 1.2399 gives 1.23 where Round gives 1.24.
            Assert.Equal(1200, SMMath.Round(1234.5, -2));
            Assert.Equal(1.24, SMMath.Round(1.2399, 2));
            Assert.Equal(1.23, SMMath.Fix(1.2399, 2), 12);
            Assert.Equal(1200, SMMath.Fix(1299, -2));
            Assert.Equal(SMMath.DTR(46), SMMath.RTRnd(SMMath.DTR(45.6)), 12);
            // AUPREC 2 keeps 45.6° as 45°36', while the default rounding gave a whole 46°.
            Application.SetSystemVariable("AUPREC", 2);
            Assert.Equal(SMMath.DTR(45 + 36.0 / 60), SMMath.RTRnd(SMMath.DTR(45.6)), 12);
            Assert.Equal(2, SMMath.NumDP(2.5, 2));
            Assert.Equal(0, SMMath.NumDP(3.0, 2));
            // 2.999 counts as having no decimals at two places, like 3.0.
            Assert.Equal(0, SMMath.NumDP(2.999, 2));
            Assert.Equal(7, SMMath.smMax(3, 7, -1));
            Assert.Equal(Math.PI / 2, SMMath.smAngle(new Point3d(1, 1, 0), new Point3d(1, 5, 0)), 12);
        }

        [Fact]
        public void ArcsComeFromABulgeAndFromThreePoints()
        {
            // Bulge 1 on a 2-unit chord is a half circle: radius 1, angle π, length π·1. radiusAlt
            // is the radius times 25.4, and the centre comes back at Z 0, not at the points' Z of
            // 4.
            SMMath.Bulge2Arc half = SMMath.smBulge2Arc(new Point3d(0, 0, 4), new Point3d(2, 0, 4), 1, false);
            Assert.Equal(1, half.radius, 12);
            Assert.Equal(Math.PI, half.delta, 12);
            Assert.Equal(Math.PI, half.length, 12);
            Assert.Equal(25.4, half.radiusAlt, 12);
            Assert.Equal(new Point3d(1, 0, 0), half.radPnt);
            Assert.Equal(0, half.tangent);
            Assert.Equal(0, SMMath.smBulge2Arc(new Point3d(0, 0, 0), new Point3d(5, 1, 0), 1, false).tangentAlt);

            SMMath.Arc3Pnts arc = SMMath.smArc3Pnts(new Point3d(0, 0, 0), new Point3d(1, 1, 0), new Point3d(2, 0, 0));
            Assert.Equal(1, arc.radPnt.X, 12);
            Assert.Equal(0, arc.radPnt.Y, 12);
            // All three points lie on the circle centred at (1,0) with radius 1, and stPnt is the
            // last point given.
            Assert.Equal(new Point3d(2, 0, 0), arc.stPnt);
        }

        [Fact]
        public void PointsArePlacedMeasuredAndIntersected()
        {
            Point3d p = SMPoints.Polar(new Point3d(1, 1, 3), Math.PI / 2, 2);
            Assert.Equal(3, p.Y, 12);
            // Polar moves only in plan and keeps the base point's Z of 3.
            Assert.Equal(3, p.Z);
            Assert.Equal(3, SMPoints.Polar(new Point2d(1, 1), 0, 2).X, 12);
            Assert.Equal(5 * Math.PI / 4, SMPoints.Angle(new Point3d(0, 0, 0), new Point3d(-1, -1, 0)), 12);
            Assert.Equal(7 * Math.PI / 4, SMPoints.Angle(new Point2d(0, 0), new Point2d(1, -1)), 12);
            Assert.Equal(new Point3d(1, 2, 0), SMPoints.XYZ2XY(new Point3d(1, 2, 3)));
            Assert.Equal(new Point3d(1, 2, 9), SMPoints.XY2XYZ(new Point3d(1, 2, 3), 9));
            Assert.True(SMPoints.Inters(new Point3d(0, 0, 0), new Point3d(2, 2, 0), new Point3d(0, 2, 0), new Point3d(2, 0, 0), out Point3d x));
            Assert.Equal(new Point3d(1, 1, 0), x);
            // Two parallel horizontal lines do not meet, so Inters returns false.
            Assert.False(SMPoints.Inters(new Point2d(0, 0), new Point2d(1, 0), new Point2d(0, 1), new Point2d(1, 1), out Point2d none));
            Point3d onView = SMPoints.profilePoint(new Point3d(0, 0, 0), 10, 0, 50, 100, 101, 0);
            Assert.Equal(50, onView.X, 12);
            Assert.Equal(10, onView.Y, 12);
        }

        [Fact]
        public void HostFactsAreRead()
        {
            Assert.Equal(23.1, SMTools.AutoCADVersion(), 12);
            Assert.Equal(3, SMTools.GetColorId(3).ColorIndex);
            Assert.Equal(1, SMTools.smOsmode(1, false));
            Assert.Equal((short)1, Application.GetSystemVariable("OSMODE"));
            Assert.Equal(0, SMTools.smOsmode(0, true));
            Assert.Equal((short)0, Application.GetSystemVariable("OSMODE"));
            Assert.Equal(0, SMTools.smOsmode(0, false));
            string a = Path.GetTempFileName();
            string b = Path.GetTempFileName();
            File.SetCreationTime(b, File.GetCreationTime(a));
            // Giving b the creation time of a makes the two compare equal; a missing file compares
            // unequal.
            Assert.True(SMTools.IsDateEq(a, b));
            Assert.False(SMTools.IsDateEq(a, b + ".none"));
            File.Delete(a);
            File.Delete(b);
        }
    }
}
