/*
 * Builds a fresh sample drawing holding text styles, two drawing settings, plain curves, Civil
 * sites, alignments, profiles, views, a surface, a gravity network, a pressure network, a
 * corridor, COGO points, point groups and a pipe layer setting. Entities reach the drawing through
 * Add, which puts them in the current database. Ids made elsewhere go straight to Note. Note
 * records each id under its sample name in the shared map and appends a "kind name handle" line to
 * the list Build returns. Handle and Id read that map, so they work only after Build has noted the
 * name, and that holds inside Build too, as with Id("Main Road FG").
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;

namespace VellaVo.C3DTools.Example
{
    // A new drawing holding at least one object of every kind a job reads.
    public static class SampleDrawing
    {
        /// <summary>
        /// Sample name to id, shared by every caller. It is cleared at each Build, and a repeated
        /// name keeps only the last id noted.
        /// </summary>
        private static readonly Dictionary<string, ObjectId> named = new Dictionary<string, ObjectId>();
        /// <summary>
        /// The listing of the current Build. It is replaced, not cleared, so a list returned by an
        /// earlier Build is left as it was.
        /// </summary>
        private static List<string> lines;

        // The handle of a sample object by its name, as LISP calls take it.
        public static string Handle(string name)
        {
            // An unknown name makes the dictionary indexer throw KeyNotFoundException, as it does
            // in Id.
            return named[name].Handle.ToString();
        }

        /// <summary>
        /// Gives the same entry as Handle, as an ObjectId for code that opens objects directly.
        /// </summary>
        public static ObjectId Id(string name)
        {
            return named[name];
        }

        // Starts a new drawing, fills it and returns one line per object: kind, name, handle.
        public static List<string> Build()
        {
            // Clearing the map after adding the new drawing keeps ids from any earlier drawing
            // from answering for this one.
            Application.DocumentManager.Add("");
            named.Clear();
            lines = new List<string>();
            Database db = HostApplicationServices.WorkingDatabase;
            CivilDocument civil = CivilApplication.ActiveDocument;

            // Both text styles are listed from one transaction. Standard is listed by the id it
            // already has, and Notes is added to the table and then registered with the
            // transaction before the commit.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                TextStyleTable styles = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite);
                Note("TextStyle", "Standard", styles["Standard"]);
                TextStyleTableRecord notes = new TextStyleTableRecord { Name = "Notes", TextSize = 2.5, ObliquingAngle = 0.25, XScale = 0.8 };
                Note("TextStyle", "Notes", styles.Add(notes));
                tr.AddNewlyCreatedDBObject(notes, true);
                tr.Commit();
            }
            // Settings have no object id, so they get a hand-written listing line instead of Note.
            SMTools.SetDwg("SiteName", "North");
            SMTools.SetDwg("CurrentAlignmentForNorth", "Main Road");
            lines.Add("DrawingSettings SiteName North; CurrentAlignmentForNorth Main Road");

            // Curves for picks and object snaps.
            Add("Line", "L1", new Line(new Point3d(0, -50, 0), new Point3d(20, -50, 0)));
            // Radius 10 about (40,-50) from angle 0 to π/2, so the arc runs from (50,-50) to
            // (40,-40).
            Add("Arc", "A1", new Arc(new Point3d(40, -50, 0), 10, 0, Math.PI / 2));
            Add("Circle", "C1", new Circle(new Point3d(70, -50, 0), Vector3d.ZAxis, 5));
            Polyline pline = new Polyline();
            pline.AddVertexAt(0, new Point2d(0, -80), 0, 0, 0);
            // Bulge 1 on this vertex makes the next segment, from (20,-80) to (40,-80), a half
            // circle of radius 10.
            pline.AddVertexAt(1, new Point2d(20, -80), 1, 0, 0);
            pline.AddVertexAt(2, new Point2d(40, -80), 0, 0, 0);
            Add("Polyline", "PL1", pline);
            Polyline2d pline2d = new Polyline2d();
            // This polyline is added before its vertices are appended, following AutoCAD's rule
            // that such a polyline takes vertices only once it is in a database. The 3D polyline
            // below keeps the same order.
            Add("Polyline2d", "P2D1", pline2d);
            pline2d.AppendVertex(new Vertex2d(new Point3d(50, -80, 0), 0, 0, 0, 0));
            pline2d.AppendVertex(new Vertex2d(new Point3d(70, -80, 0), 0, 0, 0, 0));
            Polyline3d pline3d = new Polyline3d();
            Add("Polyline3d", "P3D1", pline3d);
            pline3d.AppendVertex(new PolylineVertex3d(new Point3d(80, -80, 1)));
            pline3d.AppendVertex(new PolylineVertex3d(new Point3d(100, -80, 2)));
            Leader leader = new Leader();
            leader.AppendVertex(new Point3d(0, -100, 0));
            leader.AppendVertex(new Point3d(10, -110, 0));
            Add("Leader", "LD1", leader);
            FeatureLine featureLine = new FeatureLine();
            featureLine.AddPoint(new Point3d(20, -100, 5));
            featureLine.AddPoint(new Point3d(40, -100, 6));
            featureLine.AddPoint(new Point3d(40, -120, 7));
            Add("FeatureLine", "FL1", featureLine);
            // Uniform scale 2 on all three axes.
            Add("BlockReference", "B1", new BlockReference(new Point3d(100, -100, 0), ObjectId.Null) { ScaleFactors = new Scale3d(2, 2, 2) });

            // Sites, alignments, profiles, views, sample lines and a surface.
            Note("Site", "North", Site.Create(civil, "North"));
            // The two sites need different names, because Site.Create throws on a name already
            // used.
            Note("Site", "South", Site.Create(civil, "South"));
            // Main Road is the only alignment placed in a site; the other two keep an empty site
            // name.
            Alignment road = new Alignment("Main Road") { SiteName = "North" };
            road.Entities.AddFixedLine(new Point3d(0, 0, 0), new Point3d(100, 0, 0));
            // The middle point lies at 45° on a circle of radius 50 about (100,50). That makes
            // this a quarter circle of length 25π ≈ 78.54, leaving the line heading east and
            // ending heading north. The alignment is therefore about 178.54 long.
            road.Entities.AddFixedCurve(new Point3d(100, 0, 0), new Point3d(100 + 50 * Math.Sin(Math.PI / 4), 50 - 50 * Math.Cos(Math.PI / 4), 0), new Point3d(150, 50, 0));
            // From raw station 50 on, stations read 1000 plus the distance past 50, so raw 80
            // shows as 1030.
            road.StationEquations.Add(50, 1000, StationEquationType.Increasing);
            Add("Alignment", "Main Road", road);
            Alignment street = new Alignment("Side Street");
            // Runs 30 due south, matching the 0–30 PVIs of its profile.
            street.Entities.AddFixedLine(new Point3d(0, -10, 0), new Point3d(0, -40, 0));
            Add("Alignment", "Side Street", street);
            Alignment sewer = new Alignment("Sewer Line");
            sewer.Entities.AddFixedLine(new Point3d(200, 0, 0), new Point3d(300, 0, 0));
            Add("Alignment", "Sewer Line", sewer);
            // Station, elevation pairs: (0,10), (100,12), (170,11). The last station stays inside
            // Main Road's length of about 178.54.
            Note("Profile", "Main Road FG", Layout(civil, "Main Road FG", "Main Road", new[] { 0.0, 10, 100, 12, 170, 11 }));
            Note("Profile", "Side Street FG", Layout(civil, "Side Street FG", "Side Street", new[] { 0.0, 9, 30, 8 }));
            TinSurface surface = new TinSurface("EG");
            // A 7 by 4 grid of 28 points with x from 0 to 300 and y from -50 to 100. The divisors
            // are doubles, so (50,50) gives 10 + 0.5 + 1 = 11.5 rather than the 11 that integer
            // division would give.
            for (int x = 0; x <= 300; x += 50)
            {
                for (int y = -50; y <= 100; y += 50)
                {
                    surface.AddVertex(new Point3d(x, y, 10 + x / 100.0 + y / 50.0));
                }
            }
            Add("TinSurface", "EG", surface);
            // With vertical scale 5 and origin (0,200), station 100 at elevation 12 is drawn at
            // (100,260).
            ProfileView roadView = new ProfileView("PV-Main Road", road.ObjectId, new Point3d(0, 200, 0))
            {
                StationStart = 0, StationEnd = 170, ElevationMin = 0, ElevationMax = 20, VerticalScale = 5
            };
            // Split data lines at station 0 with datum 0 and at station 100 with datum 5.
            roadView.SplitDataLines.Add(0, 0);
            roadView.SplitDataLines.Add(100, 5);
            Add("ProfileView", "PV-Main Road", roadView);
            ProfileView sewerView = new ProfileView("PV-Sewer", sewer.ObjectId, new Point3d(200, 300, 0))
            {
                StationStart = 0, StationEnd = 100, ElevationMin = 0, ElevationMax = 25
            };
            Add("ProfileView", "PV-Sewer", sewerView);
            // A section view spanning elevations 0 to 30, tied to no alignment.
            Add("SectionView", "SV-1", new SectionView(0, 30));
            // Hangs off Main Road, so Main Road's GetSampleLineGroupIds finds it.
            Add("SampleLineGroup", "SLG-1", new SampleLineGroup("SLG-1", road.ObjectId));

            // A gravity network: two structures and a straight pipe between them, a curved pipe to a third.
            Structure s1 = AddStructure("S1", new Point3d(210, 5, 0), "Concentric Cylindrical 1200", sewer.ObjectId);
            Structure s2 = AddStructure("S2", new Point3d(260, 5, 0), null, sewer.ObjectId);
            Structure s3 = AddStructure("S3", new Point3d(280, 25, 0), "Concentric Cylindrical 1200", ObjectId.Null);
            // Inverts 10 to 9 over 50, a 2% fall from S1 to S2.
            Pipe p1 = AddPipe("P1", new Pipe(new Point3d(210, 5, 10), new Point3d(260, 5, 9)), s1, s2);
            // Three points make this the curved pipe: start, a point on the curve, end.
            AddPipe("P2", new Pipe(new Point3d(260, 5, 9), new Point3d(275, 12, 8.75), new Point3d(280, 25, 8.5)), s2, s3);
            // Shows P1 in PV-Sewer, the view drawn for Sewer Line.
            Add("ProfileViewPart", "PV-P1", new ProfileViewPart(p1.ObjectId, sewerView.ObjectId));

            // A pressure network: a straight and a curved pipe with fittings at their ends.
            PressureFitting f1 = AddFitting("F1");
            PressureFitting f2 = AddFitting("F2");
            PressureFitting f3 = AddFitting("F3");
            // Falls 1 over 50, from elevation 5 to 4.
            PressurePipe pp1 = AddPressurePipe("PP1", new PressurePipe(new Point3d(200, 50, 5), new Point3d(250, 50, 4)), f1, f2);
            AddPressurePipe("PP2", new PressurePipe(new Point3d(250, 50, 4), new Point3d(265, 55, 3.8), new Point3d(270, 70, 3.5)), f2, f3);
            Add("ProfileViewPressurePart", "PV-PP1", new ProfileViewPressurePart(pp1.ObjectId));

            // A corridor on Main Road with a named and an unnamed baseline.
            Corridor corridor = new Corridor();
            // The profile id comes from the map, so Layout for Main Road FG must already have run.
            Baseline main = new Baseline("Baseline (1)", road.ObjectId, Id("Main Road FG"));
            BaselineRegion region = new BaselineRegion(0, 100);
            AppliedSubassembly lane = new AppliedSubassembly(main);
            foreach (double station in new[] { 0.0, 25, 50, 75, 100 })
            {
                AppliedAssembly assembly = new AppliedAssembly(station);
                // Each assembly spans crown, ETW and daylight. The ETW point's 3.5 and -0.07 match
                // the ETW feature line's offset and a 2% cross fall.
                CalculatedPoint crown = new CalculatedPoint(lane, new Point3d(station, 0, 0));
                CalculatedPoint edge = new CalculatedPoint(lane, new Point3d(station, 3.5, -0.07));
                CalculatedPoint daylight = new CalculatedPoint(lane, new Point3d(station, 6, 0.5));
                assembly.Links.Add(new CalculatedLink(crown, edge, "Crown", "ETW"));
                assembly.Links.Add(new CalculatedLink(edge, daylight, "ETW", "Daylight"));
                region.AppliedAssemblies.Add(assembly);
            }
            main.BaselineRegions.Add(region);
            main.MainBaselineFeatureLines.FeatureLineCollectionMap.Add(FeatureLines(road, "ETW", 3.5, 11.93));
            BaselineFeatureLines offsetLines = new BaselineFeatureLines();
            // The Ditch line at offset 8 goes into the offset-baseline collection, not the main
            // one.
            offsetLines.FeatureLineCollectionMap.Add(FeatureLines(road, "Ditch", 8, 11.5));
            main.OffsetBaselineFeatureLinesCol.Add(offsetLines);
            corridor.Baselines.Add(main);
            // The unnamed baseline, on Side Street with its own profile.
            corridor.Baselines.Add(new Baseline("", street.ObjectId, Id("Side Street FG")));
            Add("Corridor", "Corridor 1", corridor);

            // COGO points, point groups and the pipe layer setting.
            for (int i = 1; i <= 3; i++)
            {
                // Points at (10,30), (20,30) and (30,30), all at elevation 10, listed under the
                // names "1", "2" and "3".
                Note("CogoPoint", i.ToString(), civil.CogoPoints.Add(new Point3d(10 * i, 30, 10)));
            }
            foreach (string group in new[] { "All Points", "Boundary", "Trees" })
            {
                Note("PointGroup", group, civil.PointGroups.Add(group));
            }
            // Listed by hand, since a setting has no id.
            civil.Settings.DrawingSettings.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).LayerName = "C-STRM-PIPE";
            lines.Add("PipeLayerSetting C-STRM-PIPE");
            return lines;
        }

        /// <summary>
        /// Creates an empty layout profile on layer C-ROAD-PROF, then opens it in its own
        /// transaction to add the PVIs. pvis holds station, elevation pairs, so an odd length makes
        /// the last pvis[i + 1] throw IndexOutOfRangeException.
        /// </summary>
        private static ObjectId Layout(CivilDocument civil, string name, string alignment, double[] pvis)
        {
            ObjectId id = Profile.CreateByLayout(name, civil, alignment, "C-ROAD-PROF", "Design", "Standard");
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                Profile profile = (Profile)tr.GetObject(id, OpenMode.ForWrite);
                for (int i = 0; i < pvis.Length; i += 2)
                {
                    profile.PVIs.AddPVI(pvis[i], pvis[i + 1]);
                }
                tr.Commit();
            }
            return id;
        }

        /// <summary>
        /// Samples the alignment at stations 0 to 100 in steps of 25, at a fixed offset and
        /// elevation. For Main Road at station 0, offset 3.5, the heading is east, so PointLocation
        /// gives (0,-3.5). All five stations lie on the first straight line.
        /// </summary>
        private static FeatureLineCollection FeatureLines(Alignment alignment, string code, double offset, double elevation)
        {
            CorridorFeatureLine line = new CorridorFeatureLine(code);
            foreach (double station in new[] { 0.0, 25, 50, 75, 100 })
            {
                double x = 0;
                double y = 0;
                alignment.PointLocation(station, offset, ref x, ref y);
                line.FeatureLinePoints.Add(new FeatureLinePoint(station, new Point3d(x, y, elevation)));
            }
            return new FeatureLineCollection { line };
        }

        /// <summary>
        /// Fixed manhole dimensions; size may be null and alignmentId may be ObjectId.Null.
        /// </summary>
        private static Structure AddStructure(string name, Point3d location, string size, ObjectId alignmentId)
        {
            Structure structure = new Structure
            {
                Name = name, Description = "Manhole", NetworkName = "Storm", PartSizeName = size, Material = "Reinforced Concrete",
                Location = location, InnerDiameterOrWidth = 1.2, DiameterOrWidth = 1.5, InnerLength = 1.2, RimElevation = 12,
                SumpElevation = 8, SumpDepth = 0.5, FloorThickness = 0.2, WallThickness = 0.15, RefAlignmentId = alignmentId
            };
            Add("Structure", name, structure);
            return structure;
        }

        /// <summary>
        /// The start and end structures must already be added, since their ObjectIds are copied
        /// here. The reference alignment is the start structure's.
        /// </summary>
        private static Pipe AddPipe(string name, Pipe pipe, Structure start, Structure end)
        {
            pipe.Name = name;
            pipe.Description = "Storm pipe";
            pipe.NetworkName = "Storm";
            pipe.PartSizeName = "450 mm Concrete Pipe";
            pipe.Material = "Reinforced Concrete";
            pipe.InnerDiameterOrWidth = 0.45;
            pipe.OuterDiameterOrWidth = 0.55;
            pipe.InnerHeight = 0.45;
            pipe.OuterHeight = 0.55;
            pipe.WallThickness = 0.05;
            pipe.StartStructureId = start.ObjectId;
            pipe.EndStructureId = end.ObjectId;
            pipe.RefAlignmentId = start.RefAlignmentId;
            Add("Pipe", name, pipe);
            return pipe;
        }

        /// <summary>
        /// A named fitting listed right away, so pressure pipes can take its id.
        /// </summary>
        private static PressureFitting AddFitting(string name)
        {
            PressureFitting fitting = new PressureFitting { Name = name, Description = "Tee" };
            Add("PressureFitting", name, fitting);
            return fitting;
        }

        /// <summary>
        /// Copies the fitting ids, so both fittings must already be added.
        /// </summary>
        private static PressurePipe AddPressurePipe(string name, PressurePipe pipe, PressureFitting start, PressureFitting end)
        {
            pipe.Name = name;
            pipe.Description = "Water main";
            pipe.NetworkName = "Water";
            pipe.Material = "PVC";
            pipe.InnerDiameter = 0.2;
            pipe.OuterDiameter = 0.22;
            pipe.WallThickness = 0.01;
            pipe.StartFittingId = start.ObjectId;
            pipe.EndFittingId = end.ObjectId;
            Add("PressurePipe", name, pipe);
            return pipe;
        }

        /// <summary>
        /// Any entity goes through SMObjects.addEntityToCurrentDatabase, and the id it returns is
        /// what gets listed.
        /// </summary>
        private static void Add(string kind, string name, Entity entity)
        {
            Note(kind, name, SMObjects.addEntityToCurrentDatabase(entity));
        }

        /// <summary>
        /// Needs lines set by Build. A name seen before replaces its map entry but still adds a
        /// second listing line.
        /// </summary>
        private static void Note(string kind, string name, ObjectId id)
        {
            named[name] = id;
            lines.Add(kind + " " + name + " " + id.Handle);
        }
    }
}
