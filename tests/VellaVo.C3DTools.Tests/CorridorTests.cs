/*
 * Drives the corridor LISP functions through Host.Run on Corridor 1 of the sample drawing and
 * compares each printed result as a string, error lines included. Call puts the corridor argument
 * first, so each test passes only the remaining arguments.
 */
using System.Linq;
using Autodesk.Civil.DatabaseServices;
using Xunit;

namespace VellaVo.C3DTools.Tests
{
    // The corridor LISP functions of CorridorFunctions.cs.
    public class CorridorTests : DrawingTest
    {
        /// <summary>
        /// rest must be empty or start with a space, since it is appended right after the closing
        /// quote of the corridor argument.
        /// </summary>
        private string Call(string function, string rest)
        {
            return Host.Run("(" + function + " \"" + H("Corridor 1") + "\"" + rest + ")");
        }

        [Fact]
        public void BaselinesAreListedWithTheUnnamedOneNumbered()
        {
            // The baseline without a name is listed as No Name 1, after the named one.
            Assert.Equal("(\"Baseline (1)\" \"No Name 1\")", Call("smGetCorridorBaselineList", ""));
            Assert.Equal("; error: too many arguments \nnil", Call("smGetCorridorBaselineList", " \"a\""));
            Assert.Equal("; error: bad argument type: stringp 1 \nnil", Host.Run("(smGetCorridorBaselineList 1)"));
        }

        [Fact]
        public void BaselineDataGivesAlignmentProfileStationsAndCodes()
        {
            // The data list holds the alignment, site and profile names, the stations 0 to 100 in
            // steps of 25, then the two code lists; the Side Street baseline has nil for the last
            // three, and an unknown baseline gives nil.
            Assert.Equal("(\"Main Road\" \"North\" \"" + H("Main Road") + "\" \"Main Road FG\" \"" + H("Main Road FG") + "\" (0.0 25.0 50.0 75.0 100.0) (\"ETW\") (\"Ditch\"))",
                Call("smGetCorridorBaselineData", " \"Baseline (1)\""));
            Assert.Equal("(\"Side Street\" \"*Siteless*\" \"" + H("Side Street") + "\" \"Side Street FG\" \"" + H("Side Street FG") + "\" nil nil nil)",
                Call("smGetCorridorBaselineData", " \"\""));
            Assert.Equal("nil", Call("smGetCorridorBaselineData", " \"Baseline (2)\""));
            Assert.Equal("; error: too few arguments \nnil", Call("smGetCorridorBaselineData", ""));
            Assert.Equal("; error: bad argument type: stringp 2 \nnil", Call("smGetCorridorBaselineData", " 2"));
        }

        [Fact]
        public void StationOffsetElevationsComeFromLinkAndFeatureLineCodes()
        {
            // After the station come the link code list and the feature line code list; the same
            // ETW code gives elevation 10.43 from links but 11.93 from feature lines.
            Assert.Equal("(25.0 ((25.0 3.5 10.43 \"ETW\")))", Call("smSOEatSta", " \"Baseline (1)\" 25.0 '(\"ETW\") nil"));
            Assert.Equal("(25.0 ((25.0 3.5 11.93 \"ETW\") (25.0 8.0 11.5 \"Ditch\")))", Call("smSOEatSta", " \"Baseline (1)\" 25.0 nil '(\"ETW\" \"Ditch\")"));
            Assert.Equal("(75.0 ((75.0 0.0 11.5 \"Crown\") (75.0 6.0 12.0 \"Daylight\") (75.0 8.0 11.5 \"Ditch\")))",
                Call("smSOEatSta", " \"Baseline (1)\" 75.0 '(\"Crown\" \"Daylight\") '(\"Ditch\")"));
            // A station past the baseline end, or two nil code lists, gives nil; station 30, which
            // is not among the listed stations, prints a message before nil.
            Assert.Equal("nil", Call("smSOEatSta", " \"Baseline (1)\" 150.0 '(\"ETW\") nil"));
            Assert.Equal("nil", Call("smSOEatSta", " \"Baseline (1)\" 25.0 nil nil"));
            Assert.EndsWith("\nnil", Call("smSOEatSta", " \"Baseline (1)\" 30.0 '(\"ETW\") nil"));

            // A station on the boundary of two regions keeps the points of the first.
            Baseline main = Open<Corridor>("Corridor 1").Baselines.First(b => b.Name == "Baseline (1)");
            // The new region starts at 100 and reuses the assembly applied there, so both regions
            // hold points at that station.
            BaselineRegion next = new BaselineRegion(100, 170);
            next.AppliedAssemblies.Add(main.BaselineRegions.First().AppliedAssemblies.GetItemAt(100));
            main.BaselineRegions.Add(next);
            // Only one ETW point is returned, not one from each region.
            Assert.Equal("(100.0 ((100.0 3.5 11.93 \"ETW\")))", Call("smSOEatSta", " \"Baseline (1)\" 100.0 '(\"ETW\") nil"));
        }

        [Fact]
        public void CodeListsAndArgumentsAreChecked()
        {
            // Each code list is checked item by item, and the message names the list that holds
            // the bad item.
            Assert.Equal("; error: bad argument type in link code list: stringp 5 \nnil", Call("smSOEatSta", " \"Baseline (1)\" 25.0 '(\"ETW\" 5) nil"));
            Assert.Equal("; error: bad argument type in feature line code list: stringp 5 \nnil", Call("smSOEatSta", " \"Baseline (1)\" 25.0 nil '(5)"));
            Assert.Equal("; error: bad argument type: listp ETW \nnil", Call("smSOEatSta", " \"Baseline (1)\" 25.0 \"ETW\" nil"));
            // The test expects the integer 25 to be rejected as a station, so stations must be
            // written as reals such as 25.0.
            Assert.Equal("; error: bad argument type: numberp 25 \nnil", Call("smSOEatSta", " \"Baseline (1)\" 25 nil nil"));
            // Both code lists are required even when nil; omitting either reports too few
            // arguments.
            Assert.Equal("; error: too few arguments \nnil", Call("smSOEatSta", " \"Baseline (1)\" 25.0 nil"));
            Assert.Equal("; error: too few arguments \nnil", Call("smSOEatSta", " \"Baseline (1)\" 25.0 '(\"ETW\")"));
            Assert.Equal("; error: too many arguments \nnil", Call("smSOEatSta", " \"Baseline (1)\" 25.0 nil nil nil"));
        }
    }
}
