/*
 * Exercises the alignment, site, profile, sample line, profile view and section view helpers
 * against named objects of the sample drawing. The C# methods are called directly, and the LISP
 * functions go through Host.Run, whose printed result is compared as a string, error lines
 * included. Most expected numbers follow from the Main Road geometry. It is a tangent east from
 * (0,0) to (100,0), then a left-turning arc of radius 50 about (100,50) that ends at (150,50). A
 * station equation takes back station 50 to ahead 1000.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using VellaVo.C3DTools.Example;
using Xunit;

namespace VellaVo.C3DTools.Tests
{
    // Helpers 1 to 8, smGetProfileViewSpilt and smSetSectionViewElevations.
    public class AlignmentTests : DrawingTest
    {
        /// <summary>
        /// Deriving from C3DAlignment gives the tests read access to the static algnName, the
        /// current alignment name that the tests below expect the constructor and AlgnLstName to
        /// set.
        /// </summary>
        private class Current : C3DAlignment
        {
            public static string Name { get { return algnName; } }
        }

        /// <summary>
        /// Flattens a profile's PVIs into station, elevation pairs in PVI order, so PVIs (0,10) and
        /// (100,11) give [0, 10, 100, 11], the shape the expected arrays below are written in.
        /// </summary>
        private static List<double> Pvis(ObjectId profileId)
        {
            return Open<Profile>(profileId).PVIs.SelectMany(p => new[] { p.Station, p.Elevation }).ToList();
        }

        /// <summary>
        /// Zip stops at the shorter sequence, so the length check is what catches a missing or
        /// extra value; each pair is then compared after rounding to 6 decimals, which absorbs the
        /// floating error of values that carry pi.
        /// </summary>
        private static void Near(double[] expected, IEnumerable<double> actual)
        {
            Assert.Equal(expected.Length, actual.Count());
            foreach (var pair in expected.Zip(actual))
            {
                Assert.Equal(pair.First, pair.Second, 6);
            }
        }

        /// <summary>
        /// The site list starts with *Siteless* ahead of the real sites; GetSiteId for a missing
        /// site must hand back a valid id and then the same id on the next call, so the site is
        /// made once and found afterwards.
        /// </summary>
        [Fact]
        public void SitesAreListedFoundAndCreated()
        {
            Assert.Equal(new List<string> { "*Siteless*", "North", "South" }, C3DSite.GetSiteLst());
            Assert.True(C3DSite.Exists("South"));
            Assert.False(C3DSite.Exists("West"));
            Assert.Equal(SampleDrawing.Id("North"), C3DSite.GetSiteId("North"));
            ObjectId west = C3DSite.GetSiteId("West");
            Assert.False(west.IsNull);
            Assert.Equal(west, C3DSite.GetSiteId("West"));
        }

        /// <summary>
        /// Without a site the list spans all sites, and *Siteless* covers only alignments on no
        /// site; a name on another site counts as absent, and GetAlignmentId then gives
        /// ObjectId.Null just as for an unknown name.
        /// </summary>
        [Fact]
        public void AlignmentsAreListedAndFoundPerSite()
        {
            Assert.Equal(new List<string> { "Main Road", "Sewer Line", "Side Street" }, C3DAlignment.SMGetAlgnLst());
            Assert.Equal(new List<string> { "Main Road" }, C3DAlignment.SMGetAlgnLst("North"));
            Assert.Empty(C3DAlignment.SMGetAlgnLst("South"));
            Assert.Equal(new List<string> { "Sewer Line", "Side Street" }, C3DAlignment.SMGetAlgnLst("*Siteless*"));
            Assert.Equal("North", C3DAlignment.SMGetAlgnSite("Main Road"));
            Assert.Equal("*Siteless*", C3DAlignment.SMGetAlgnSite("Side Street"));
            Assert.True(C3DAlignment.ExistAlignment("Main Road", "North"));
            Assert.False(C3DAlignment.ExistAlignment("Main Road", "South"));
            Assert.True(C3DAlignment.ExistAlignment("Side Street"));
            Assert.Equal(SampleDrawing.Id("Main Road"), C3DAlignment.GetAlignmentId("Main Road", "North"));
            Assert.Equal(SampleDrawing.Id("Side Street"), C3DAlignment.GetAlignmentId("Side Street", "*Siteless*"));
            Assert.Equal(ObjectId.Null, C3DAlignment.GetAlignmentId("Main Road", "South"));
            Assert.Equal(SampleDrawing.Id("Sewer Line"), C3DAlignment.GetAlignmentId("Sewer Line"));
            Assert.Equal(ObjectId.Null, C3DAlignment.GetAlignmentId("Nowhere"));
        }

        /// <summary>
        /// Constructing C3DAlignment is expected to load Main Road as the current alignment;
        /// AlgnLstName on a site without alignments leaves no name, and on an unknown site name it
        /// gives Sewer Line, the first entry the *Siteless* list returns.
        /// </summary>
        [Fact]
        public void TheCurrentAlignmentComesFromTheDrawingSettings()
        {
            new C3DAlignment();
            Assert.Equal("Main Road", Current.Name);
            C3DAlignment.AlgnLstName("South");
            Assert.Equal("", Current.Name);
            C3DAlignment.AlgnLstName("Nowhere");
            Assert.Equal("Sewer Line", Current.Name);
        }

        [Fact]
        public void StationsFollowTheStationEquation()
        {
            Assert.Equal(0, C3DAlignment.GetAlignmentStartStation("Main Road", "North", true));
            Assert.Equal(100 + 25 * Math.PI, C3DAlignment.GetAlignmentEndStation("Main Road", "North", false), 9);
            // The arc adds 50 × π/2 = 25π ≈ 78.54, so the raw end is 178.54; past the equation at
            // back 50, stations run from 1000, giving 1000 + (178.54 − 50) = 1050 + 25π ≈ 1128.54.
            Assert.Equal(1050 + 25 * Math.PI, C3DAlignment.GetAlignmentEndStation("Main Road", "North", true), 6);
            // Main Road is not on South, and the start station call returns -10000000 for that
            // case rather than throwing.
            Assert.Equal(-10000000, C3DAlignment.GetAlignmentStartStation("Main Road", "South", true));
            // Raw station 60 lies past back station 50, so it maps to 1000 + (60 − 50) = 1010.
            Assert.Equal(1010, C3DAlignment.SMGetStationEquation(SampleDrawing.Id("Main Road"), 60), 9);
            SettingsAlignment settings = CivilApplication.ActiveDocument.Settings.GetSettings<SettingsAlignment>();
            Assert.Equal(StationFormatType.PlusSign, settings.Station.Format.Value);
            Assert.Equal(2, settings.Station.Precision.Value);

            // SMGetAlgnSta gives one entry for each of the start, the tangent-to-arc point at 100
            // and the end, each with raw and equation station, a type code and a radius, plus the
            // equation list and startEnd, whose second value is the equation end station; an
            // alignment not on the site makes it return false.
            Assert.True(C3DAlignment.SMGetAlgnSta("Main Road", "North", out var stations, out var equations, out var startEnd));
            Assert.Equal(new[] { 0.0, 100 }, stations.Take(2).Select(s => s.station));
            Assert.Equal(100 + 25 * Math.PI, stations[2].station, 9);
            Assert.Equal(new[] { 0.0, 1050.0 }, stations.Take(2).Select(s => s.stationEquation));
            Assert.Equal(new[] { 1, -2, 1 }, stations.Select(s => s.type));
            Assert.Equal(50, stations[1].radius, 9);
            Assert.Equal(50, equations[0].stationBack);
            Assert.Equal(1000, equations[0].stationAhead);
            Assert.Equal(StationEquationType.Increasing, equations[0].stationingDirection);
            Assert.Equal(1128.53981633, startEnd[1], 6);
            Assert.False(C3DAlignment.SMGetAlgnSta("Main Road", "South", out stations, out equations, out startEnd));

            // Adds a decreasing equation at raw 0 with ahead 500, so equation stations start at
            // 500 and fall as raw station grows: raw 20 gives 500 − 20 = 480, the fourth value
            // SMGetAlgnSOD returns, while raw stations still start at 0.
            Open<Alignment>("Main Road").StationEquations.Add(0, 500, StationEquationType.Decreasing);
            Assert.Equal(500, C3DAlignment.GetAlignmentStartStation("Main Road", "North", true));
            Assert.Equal(0, C3DAlignment.GetAlignmentStartStation("Main Road", "North", false));
            Assert.True(C3DAlignment.SMGetAlgnSOD("Main Road", "North", new Point3d(20, 0, 0), "", out double[] sod));
            Assert.Equal(480, sod[3], 9);
        }

        [Fact]
        public void APointIsPlacedByStationAndOffset()
        {
            // The SOD array holds raw station, offset, a third value that is 0 on the tangent and
            // π/2 at the arc end, and equation station; (60, −3) lies 3 to the right of the
            // east-running tangent, so the offset is +3 and the equation station is 1010.
            Assert.True(C3DAlignment.SMGetAlgnSOD("Main Road", "North", new Point3d(60, -3, 0), "", out double[] sod));
            Near(new[] { 60, 3, 0, 1010.0 }, sod);
            // (160, 50) sits 10 east of the arc end (150, 50), where the road heads north, so it
            // is 10 to the right at the end station.
            Assert.True(C3DAlignment.SMGetAlgnSOD("Main Road", "North", new Point3d(160, 50, 0), "", out sod));
            Near(new[] { 100 + 25 * Math.PI, 10, Math.PI / 2, 1050 + 25 * Math.PI }, sod);
            // A point behind the start, and an alignment not on the named site, both make the call
            // return false.
            Assert.False(C3DAlignment.SMGetAlgnSOD("Main Road", "North", new Point3d(-10, 0, 0), "Off the road", out sod));
            Assert.False(C3DAlignment.SMGetAlgnSOD("Main Road", "South", new Point3d(10, 0, 0), "", out sod));

            // SMGetAlgnPnt goes the other way, from raw station and offset to easting and
            // northing: a +2 offset at station 50 lands at northing −2, right of the eastward
            // tangent.
            Assert.True(C3DAlignment.SMGetAlgnPnt("Main Road", "North", 50, 2, out double easting, out double northing));
            Assert.Equal(50, easting, 9);
            Assert.Equal(-2, northing, 9);
            Assert.True(C3DAlignment.SMGetAlgnPnt("Main Road", "North", 100 + 25 * Math.PI, 10, out easting, out northing));
            Assert.Equal(160, easting, 9);
            Assert.Equal(50, northing, 9);
            // The method takes raw stations, as the end point at 100 + 25π shows, and 500 is past
            // the raw end of 178.54, so it returns false.
            Assert.False(C3DAlignment.SMGetAlgnPnt("Main Road", "North", 500, 0, out easting, out northing));
        }

        [Fact]
        public void ProfilesAreListedReadAndDeleted()
        {
            // South, with no alignments, does not appear, while *Siteless* and North do.
            Assert.Contains("*Siteless*", C3DAlignment.GetSiteProfLst());
            Assert.Contains("North", C3DAlignment.GetSiteProfLst());
            Assert.DoesNotContain("South", C3DAlignment.GetSiteProfLst());
            Assert.Equal(new List<string> { "Main Road FG" }, C3DAlignment.GetProfLst("Main Road", "North"));
            Assert.Equal(new List<string> { "Side Street FG" }, C3DAlignment.GetProfLst("Side Street"));
            Assert.True(C3DAlignment.ExistProfile("Main Road FG", "Main Road", "North"));
            Assert.False(C3DAlignment.ExistProfile("Main Road FG", "Main Road", "South"));
            Assert.False(C3DAlignment.ExistProfile("Main Road FG", "Side Street"));
            Assert.Equal(SampleDrawing.Id("Main Road FG"), C3DAlignment.GetProfileId("Main Road FG", "Main Road", "North"));
            Assert.Equal(SampleDrawing.Id("Side Street FG"), C3DAlignment.GetProfileId("Side Street FG", "Side Street"));
            // getProfData returns one record per PVI: Main Road FG has PVIs at stations 0, 100 and
            // 170, and Side Street FG has elevations 9 and 8.
            Assert.Equal(new[] { 0.0, 100, 170 }, C3DAlignment.getProfData("Main Road", "Main Road FG").Select(p => p.station));
            Assert.Equal(new[] { 9.0, 8 }, C3DAlignment.getProfData("Side Street", "Side Street FG", "Reading ").Select(p => p.elevation));
            // Deleting reports true only when a profile was found and removed, so a second delete
            // of the same name gives false.
            Assert.True(C3DAlignment.SMProfDelete("Main Road FG", "Main Road", "North"));
            Assert.False(C3DAlignment.ExistProfile("Main Road FG", "Main Road"));
            Assert.False(C3DAlignment.SMProfDelete("Main Road FG", "Main Road", "North"));
        }

        [Fact]
        public void ProfilesAreCreatedByLayoutFromTheSurfaceAndFromPvis()
        {
            // With the fourth argument false, GetProfileId returns the existing profile of that
            // name; with true it builds a new one and erases the old, so the first id is then
            // erased.
            ObjectId layout = C3DAlignment.GetProfileId("Design", "Main Road", "North", false, "C-PROF", "Style", "Labels");
            Assert.Equal(layout, C3DAlignment.GetProfileId("Design", "Main Road", "North", false, "C-PROF", "Style", "Labels"));
            ObjectId again = C3DAlignment.GetProfileId("Design", "Main Road", "North", true, "C-PROF", "Style", "Labels");
            Assert.NotEqual(layout, again);
            Assert.True(layout.IsErased);

            // Sampling surface EG along Main Road yields PVIs at the start, at the arc start 100
            // and at the end 178.54, with elevations 10, 11 and 12.5.
            ObjectId eg = C3DAlignment.SMPrfAddFromSurface("Main Road", "North", "EG", "Style", "C-EG", "Labels", "EG", 0);
            Near(new[] { 0, 10, 100, 11, 100 + 25 * Math.PI, 12.5 }, Pvis(eg));
            // A second run with the same name and offset returns the same profile and moves it to
            // the new layer C-EG2 instead of adding a profile.
            Assert.Equal(eg, C3DAlignment.SMPrfAddFromSurface("Main Road", "North", "EG", "Style", "C-EG2", "Labels", "EG", 0));
            Assert.Equal("C-EG2", Open<Profile>(eg).Layer);
            // A different offset gives a separate profile even under the same name, whose first
            // PVI elevation is 11 instead of 10.
            ObjectId offset = C3DAlignment.SMPrfAddFromSurface("Main Road", "North", "EG", "Style", "C-EG", "Labels", "EG", -30);
            Assert.NotEqual(eg, offset);
            Assert.Equal(11, Pvis(offset)[1]);
            // An unknown surface name gives ObjectId.Null.
            Assert.Equal(ObjectId.Null, C3DAlignment.SMPrfAddFromSurface("Main Road", "North", "EG 2", "Style", "C-EG", "Labels", "Nope", 0));

            List<Civil3DData.StaElv> replace = new List<Civil3DData.StaElv> { new Civil3DData.StaElv(10, 1), new Civil3DData.StaElv(50, 2), new Civil3DData.StaElv(90, 3) };
            // On an existing profile SMPrfAddPVI replaces all PVIs with the given list; the second
            // call shows that the middle station moves from 50 to 30 too, not only the end
            // elevations.
            C3DAlignment.SMPrfAddPVI("Main Road", "North", "Main Road FG", "Style", "C-PROF", "Labels", replace);
            Assert.Equal(new[] { 10.0, 1, 50, 2, 90, 3 }, Pvis(SampleDrawing.Id("Main Road FG")));
            List<Civil3DData.StaElv> ends = new List<Civil3DData.StaElv> { new Civil3DData.StaElv(10, 4), new Civil3DData.StaElv(30, 5), new Civil3DData.StaElv(90, 6) };
            C3DAlignment.SMPrfAddPVI("Main Road", "North", "Main Road FG", "Style", "C-PROF", "Labels", ends);
            Assert.Equal(new[] { 10.0, 4, 30, 5, 90, 6 }, Pvis(SampleDrawing.Id("Main Road FG")));
            // A profile name not yet on the alignment is created and filled from the same list.
            C3DAlignment.SMPrfAddPVI("Main Road", "North", "New", "Style", "C-PROF", "Labels", replace);
            Assert.Equal(new[] { 10.0, 1, 50, 2, 90, 3 }, Pvis(C3DAlignment.GetProfileId("New", "Main Road")));

            // A profile of one PVI is not rebuilt, and the warning says so.
            Open<Profile>(again).PVIs.AddPVI(20, 7);
            // Console.Out is redirected to capture the warning and put back in finally, so a
            // throwing call does not leave later output going to the StringWriter.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                C3DAlignment.SMPrfAddPVI("Main Road", "North", "Design", "Style", "C-PROF", "Labels", replace);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Warning! Could not create profile: Design", output.ToString());
        }

        [Fact]
        public void SampleLinesAreListedFoundAndCreated()
        {
            // Side Street has no sample line groups, so an empty list comes back rather than an
            // error.
            Assert.Equal(new List<string> { "SLG-1" }, C3DAlignment.GetSampleLineGroups("Main Road", "North"));
            Assert.Empty(C3DAlignment.GetSampleLineGroups("Side Street", "*Siteless*"));
            ObjectId group = C3DAlignment.GetSampleLineGroupId("Main Road", "North", "SLG-1");
            Assert.Equal(SampleDrawing.Id("SLG-1"), group);
            Assert.Equal(ObjectId.Null, C3DAlignment.GetSampleLineGroupId("Main Road", "North", "SLG-2"));
            Point2dCollection points = new Point2dCollection { new Point2d(50, -10), new Point2d(50, 10) };
            // CreateSampleLine adds a named line to an existing group from the 2D points; for a
            // group that does not exist it returns ObjectId.Null instead of making one.
            ObjectId line = C3DAlignment.CreateSampleLine("Main Road", "North", "SLG-1", points, "SL-50");
            Assert.Equal("SL-50", Open<SampleLine>(line).Name);
            Assert.Equal(group, Open<SampleLine>(line).GroupId);
            Assert.Equal(ObjectId.Null, C3DAlignment.CreateSampleLine("Main Road", "North", "SLG-2", points, "SL-60"));
        }

        [Fact]
        public void ProfileViewsAreListedAndFound()
        {
            // Profile views are looked up per alignment, so PV-Sewer, which belongs to Sewer Line,
            // is not found under Main Road.
            Assert.Equal(new List<string> { "PV-Main Road" }, C3DProfileViews.GetProfileViewLst("Main Road"));
            Assert.Empty(C3DProfileViews.GetProfileViewLst("Nowhere"));
            Assert.True(C3DProfileViews.Exists("Main Road", "PV-Main Road"));
            Assert.False(C3DProfileViews.Exists("Main Road", "PV-Sewer"));
            Assert.Equal(SampleDrawing.Id("PV-Sewer"), C3DProfileViews.GetProfileViewId("Sewer Line", "PV-Sewer"));
        }

        [Fact]
        public void ProfileViewSplitsAreReturnedAsStationAndDatum()
        {
            // Splits come back as a LISP list of (station datum) pairs; Sewer Line's view and an
            // unknown alignment both give nil, and wrong argument counts or a non-string argument
            // print an error line before nil.
            Assert.Equal("((0.0 0.0) (100.0 5.0))", Host.Run("(smGetProfileViewSpilt \"Main Road\" \"PV-Main Road\")"));
            Assert.Equal("nil", Host.Run("(smGetProfileViewSpilt \"Sewer Line\" \"PV-Sewer\")"));
            Assert.Equal("nil", Host.Run("(smGetProfileViewSpilt \"Nowhere\" \"PV-Sewer\")"));
            Assert.Equal("; error: too few arguments \nnil", Host.Run("(smGetProfileViewSpilt \"Main Road\")"));
            Assert.Equal("; error: too many arguments \nnil", Host.Run("(smGetProfileViewSpilt \"Main Road\" \"a\" \"b\")"));
            Assert.Equal("; error: bad argument type: stringp 5 \nnil", Host.Run("(smGetProfileViewSpilt \"Main Road\" 5)"));
        }

        [Fact]
        public void SectionViewElevationsAreSetOnlyWithTheMinimumNotAboveTheMaximum()
        {
            string view = "\"" + H("SV-1") + "\"";
            // A successful set returns T and turns off the automatic elevation range.
            Assert.Equal("T", Host.Run("(smSetSectionViewElevations " + view + " 5 25.5)"));
            SectionView section = Open<SectionView>("SV-1");
            Assert.False(section.IsElevationRangeAutomatic);
            Assert.Equal(new[] { 5, 25.5 }, new[] { section.ElevationMin, section.ElevationMax });
            // A minimum above the maximum is rejected with nil and leaves the previous range 5 to
            // 25.5 in place.
            Assert.Equal("nil", Host.Run("(smSetSectionViewElevations " + view + " 30 10)"));
            Assert.Equal(new[] { 5, 25.5 }, new[] { section.ElevationMin, section.ElevationMax });
            Assert.Equal("T", Host.Run("(smSetSectionViewElevations " + view + " 40 50)"));
            Assert.Equal(new[] { 40.0, 50 }, new[] { section.ElevationMin, section.ElevationMax });
            // The check does not depend on the previous range: 50 to 60 is accepted even though 50
            // was the old maximum.
            Assert.Equal("T", Host.Run("(smSetSectionViewElevations " + view + " 50 60)"));
            Assert.Equal("; error: bad argument type: numberp a \nnil", Host.Run("(smSetSectionViewElevations " + view + " \"a\" 50)"));
            Assert.Equal("; error: too few arguments \nnil", Host.Run("(smSetSectionViewElevations)"));
        }
    }
}
