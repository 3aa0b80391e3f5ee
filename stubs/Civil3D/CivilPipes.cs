// A plain stand-in for the AutoCAD Civil 3D API (Autodesk.Civil.DatabaseServices: gravity and pressure pipe networks), used because the host cannot run here.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public enum PipeSubEntityType
    {
        Straight = 0,
        Curved = 1
    }

    public enum BoundingShapeType
    {
        Cylinder = 0,
        Box = 1
    }

    public enum StructureControlSumpType
    {
        ByDepth = 0,
        ByElevation = 1
    }

    // A pipe's centreline: straight, or an arc in plan through a middle point; Z runs straight.
    internal class PipeRun
    {
        private Segment segment;

        internal PipeRun(Point3d start, Point3d end, double bulge)
        {
            segment = new Segment(start, end, bulge);
        }

        internal PipeRun(Point3d start, Point3d middle, Point3d end) : this(start, end, Segment.BulgeThrough(start, middle, end))
        {
        }

        internal Segment Segment { get { return segment; } }

        internal Point3d Start
        {
            get { return segment.Start; }
            set { segment = new Segment(value, segment.End, segment.Bulge); }
        }

        internal Point3d End
        {
            get { return segment.End; }
            set { segment = new Segment(segment.Start, value, segment.Bulge); }
        }

        internal double Length2d
        {
            get { return new Segment(Segment.Flat(Start), Segment.Flat(End), segment.Bulge).Length; }
        }

        internal double Length3d
        {
            get { return Math.Sqrt(Length2d * Length2d + (End.Z - Start.Z) * (End.Z - Start.Z)); }
        }

        internal double Slope
        {
            get { return (End.Z - Start.Z) / Length2d; }
        }
    }

    public abstract class Part : Entity
    {
        private string partSizeName;

        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string NetworkName { get; set; } = "";
        public string Material { get; set; } = "";
        public ObjectId RefAlignmentId { get; set; }

        // A part without a size refuses to name it.
        public string PartSizeName
        {
            get
            {
                if (partSizeName == null)
                {
                    throw new AutoCAD.Runtime.Exception("eNoPartSize");
                }
                return partSizeName;
            }
            set { partSizeName = value; }
        }

        public ObjectIdCollection GetProfileViewsDisplayingMe()
        {
            return new ObjectIdCollection(Database.Objects<ProfileViewPart>().Where(p => p.ModelPartId == ObjectId).Select(p => p.ProfileViewId).Distinct());
        }

        // Station and offset of a point on the reference alignment; a part without one has neither.
        internal double[] StationOffsetOf(Point3d point)
        {
            if (RefAlignmentId.IsNull)
            {
                throw new AutoCAD.Runtime.Exception("eNoReferenceAlignment");
            }
            double station = 0;
            double offset = 0;
            Drawing.Open<Alignment>(RefAlignmentId).StationOffset(point.X, point.Y, ref station, ref offset);
            return new[] { station, offset };
        }
    }

    public class Pipe : Part
    {
        private readonly PipeRun run;

        /// <summary>
        /// Public here. In Civil 3D, a pipe is not constructed by callers but added through its
        /// network with a part family and size.
        /// </summary>
        public Pipe(Point3d startPoint, Point3d endPoint)
        {
            run = new PipeRun(startPoint, endPoint, 0);
        }

        public Pipe(Point3d startPoint, Point3d middlePoint, Point3d endPoint)
        {
            run = new PipeRun(startPoint, middlePoint, endPoint);
        }

        public Point3d StartPoint { get { return run.Start; } set { run.Start = value; } }
        public Point3d EndPoint { get { return run.End; } set { run.End = value; } }
        public double InnerDiameterOrWidth { get; set; }
        public double OuterDiameterOrWidth { get; set; }
        public double InnerHeight { get; set; }
        public double OuterHeight { get; set; }
        public double WallThickness { get; set; }
        public ObjectId StartStructureId { get; set; }
        public ObjectId EndStructureId { get; set; }

        public PipeSubEntityType SubEntityType
        {
            get { return run.Segment.Bulge == 0 ? PipeSubEntityType.Straight : PipeSubEntityType.Curved; }
        }

        public double Radius { get { return run.Segment.Radius; } }
        public double StartParam { get { return 0; } }
        public double EndParam { get { return 1; } }

        public Point3d GetPointAtParam(double param)
        {
            return run.Segment.PointAt(param);
        }

        public double Bearing
        {
            get
            {
                double a = Math.Atan2(EndPoint.Y - StartPoint.Y, EndPoint.X - StartPoint.X);
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }

        public double Slope { get { return run.Slope; } }
        public double Length2DCenterToCenter { get { return run.Length2d; } }
        public double Length3DCenterToCenter { get { return run.Length3d; } }

        // Less the inner radius of the structure at each connected end.
        public double Length2DToInsideEdge
        {
            get
            {
                double length = run.Length2d;
                foreach (ObjectId id in new[] { StartStructureId, EndStructureId }.Where(i => !i.IsNull && !i.IsErased))
                {
                    length -= Drawing.Open<Structure>(id).InnerDiameterOrWidth / 2;
                }
                return length;
            }
        }

        public double Length3DToInsideEdge
        {
            get { return run.Length3d * Length2DToInsideEdge / run.Length2d; }
        }

        public double StartOffset { get { return StationOffsetOf(StartPoint)[1]; } }

        public double EndOffset { get { return StationOffsetOf(EndPoint)[1]; } }

        // The Z of this pipe's end at a structure.
        internal double CentreZAt(ObjectId structureId)
        {
            return StartStructureId == structureId ? StartPoint.Z : EndPoint.Z;
        }
    }

    public class Structure : Part
    {
        public Point3d Location { get; set; }
        public double Rotation { get; set; }
        public BoundingShapeType BoundingShape { get; set; }
        public double InnerDiameterOrWidth { get; set; }
        public double DiameterOrWidth { get; set; }
        public double InnerLength { get; set; }
        public double RimElevation { get; set; }
        public double SumpElevation { get; set; }
        public double SumpDepth { get; set; }
        public double FloorThickness { get; set; }
        public double WallThickness { get; set; }
        public StructureControlSumpType ControlSumpBy { get; set; }

        public double Station { get { return StationOffsetOf(Location)[0]; } }

        public double Offset { get { return StationOffsetOf(Location)[1]; } }

        private List<Pipe> ConnectedPipes
        {
            get { return Database.Objects<Pipe>().Where(p => p.StartStructureId == ObjectId || p.EndStructureId == ObjectId).ToList(); }
        }

        public int ConnectedPipesCount { get { return ConnectedPipes.Count; } }

        public ObjectId get_ConnectedPipe(int index)
        {
            return ConnectedPipes[index].ObjectId;
        }

        // The rim elevation less the invert of the pipe at this structure.
        public double get_PipeInvertDepth(int index)
        {
            return RimElevation - Invert(ConnectedPipes[index]);
        }

        private double Invert(Pipe pipe)
        {
            return pipe.CentreZAt(ObjectId) - pipe.InnerHeight / 2;
        }

        // By depth the sump goes SumpDepth below the lowest invert; by elevation it stays and the depth follows.
        public void ResizeByPipeDepths()
        {
            List<Pipe> pipes = ConnectedPipes;
            if (pipes.Count == 0)
            {
                return;
            }
            double lowest = pipes.Min(p => Invert(p));
            if (ControlSumpBy == StructureControlSumpType.ByDepth)
            {
                SumpElevation = lowest - SumpDepth;
            }
            else
            {
                SumpDepth = lowest - SumpElevation;
            }
        }
    }

    // A part as drawn in a profile view.
    public class ProfileViewPart : Entity
    {
        public ProfileViewPart(ObjectId modelPartId, ObjectId profileViewId)
        {
            ModelPartId = modelPartId;
            ProfileViewId = profileViewId;
        }

        public ObjectId ModelPartId { get; }
        internal ObjectId ProfileViewId { get; }

        public override Extents3d GeometricExtents
        {
            get
            {
                ProfileView view = Drawing.Open<ProfileView>(ProfileViewId);
                Alignment alignment = Drawing.Open<Alignment>(view.AlignmentId);
                List<Point3d> corners = new List<Point3d>();
                Action<Point3d, double, double> add = (p, low, high) =>
                {
                    double station = 0;
                    double offset = 0;
                    alignment.StationOffset(p.X, p.Y, ref station, ref offset);
                    foreach (double elevation in new[] { low, high })
                    {
                        double x = 0;
                        double y = 0;
                        view.FindXYAtStationAndElevation(station, elevation, ref x, ref y);
                        corners.Add(new Point3d(x, y, 0));
                    }
                };
                Pipe pipe = ModelPartId.Object as Pipe;
                if (pipe != null)
                {
                    add(pipe.StartPoint, pipe.StartPoint.Z - pipe.OuterHeight / 2, pipe.StartPoint.Z + pipe.OuterHeight / 2);
                    add(pipe.EndPoint, pipe.EndPoint.Z - pipe.OuterHeight / 2, pipe.EndPoint.Z + pipe.OuterHeight / 2);
                }
                else
                {
                    Structure structure = Drawing.Open<Structure>(ModelPartId);
                    add(structure.Location, structure.SumpElevation, structure.RimElevation);
                }
                return new Extents3d(new Point3d(corners.Min(c => c.X), corners.Min(c => c.Y), 0), new Point3d(corners.Max(c => c.X), corners.Max(c => c.Y), 0));
            }
        }
    }

    public abstract class PressurePart : Entity
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
    }

    public class PressureFitting : PressurePart
    {
    }

    public class PressurePipe : PressurePart
    {
        private readonly PipeRun run;

        /// <summary>
        /// Likewise public here, whereas Civil 3D adds pressure pipes through their pressure
        /// network rather than by constructor.
        /// </summary>
        public PressurePipe(Point3d startPoint, Point3d endPoint)
        {
            run = new PipeRun(startPoint, endPoint, 0);
        }

        public PressurePipe(Point3d startPoint, Point3d middlePoint, Point3d endPoint)
        {
            run = new PipeRun(startPoint, middlePoint, endPoint);
        }

        public string NetworkName { get; set; } = "";
        public string Material { get; set; } = "";
        public double InnerDiameter { get; set; }
        public double OuterDiameter { get; set; }
        public double WallThickness { get; set; }
        public ObjectId StartFittingId { get; set; }
        public ObjectId EndFittingId { get; set; }
        public Point3d StartPoint { get { return run.Start; } set { run.Start = value; } }
        public Point3d EndPoint { get { return run.End; } set { run.End = value; } }
        public double StartElevation { get { return StartPoint.Z; } }
        public double EndElevation { get { return EndPoint.Z; } }
        public double Slope { get { return run.Slope; } }

        // A Polyline from start to end for a straight pipe, a counterclockwise Arc for a curved one.
        public override void Explode(DBObjectCollection entitySet)
        {
            Segment s = run.Segment;
            if (s.Bulge == 0)
            {
                Polyline line = new Polyline { Elevation = StartPoint.Z };
                line.AddVertexAt(0, new Point2d(StartPoint.X, StartPoint.Y), 0, 0, 0);
                line.AddVertexAt(1, new Point2d(EndPoint.X, EndPoint.Y), 0, 0, 0);
                entitySet.Add(line);
                return;
            }
            Point3d c = s.Center;
            double a = Math.Atan2(StartPoint.Y - c.Y, StartPoint.X - c.X);
            double b = Math.Atan2(EndPoint.Y - c.Y, EndPoint.X - c.X);
            Point3d center = new Point3d(c.X, c.Y, StartPoint.Z);
            entitySet.Add(s.Bulge > 0 ? new Arc(center, s.Radius, a, b) : new Arc(center, s.Radius, b, a));
        }
    }

    public class ProfileViewPressurePart : Entity
    {
        public ProfileViewPressurePart(ObjectId modelPartId)
        {
            ModelPartId = modelPartId;
        }

        public ObjectId ModelPartId { get; }
    }
}
