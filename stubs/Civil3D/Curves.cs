// A plain stand-in for the AutoCAD Civil 3D API (Autodesk.AutoCAD.DatabaseServices: curves and blocks), used because the host cannot run here.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Vertex2dType
    {
        SimpleVertex = 0,
        SplineControlVertex = 2
    }

    public enum Vertex3dType
    {
        SimpleVertex = 0,
        ControlVertex = 1
    }

    // One piece of a curve: straight when the bulge is 0, else a circular arc in plan
    // (bulge = tan(sweep / 4), positive counterclockwise); Z runs straight from end to end.
    internal struct Segment
    {
        public Segment(Point3d start, Point3d end, double bulge)
        {
            Start = start;
            End = end;
            Bulge = bulge;
        }

        public Point3d Start { get; }
        public Point3d End { get; }
        public double Bulge { get; }

        public double Sweep { get { return 4 * Math.Atan(Math.Abs(Bulge)); } }
        public double Chord { get { return Math.Sqrt((End.X - Start.X) * (End.X - Start.X) + (End.Y - Start.Y) * (End.Y - Start.Y)); } }
        public double Radius { get { return Bulge == 0 ? 0 : Chord / (2 * Math.Sin(Sweep / 2)); } }

        public Point3d Center
        {
            get
            {
                double c = Chord;
                double d = Math.Sign(Bulge) * Radius * Math.Cos(Sweep / 2);
                return new Point3d((Start.X + End.X) / 2 - d * (End.Y - Start.Y) / c, (Start.Y + End.Y) / 2 + d * (End.X - Start.X) / c, (Start.Z + End.Z) / 2);
            }
        }

        public double Length
        {
            get { return Bulge == 0 ? Start.DistanceTo(End) : Radius * Sweep; }
        }

        private double StartAngle
        {
            get { Point3d c = Center; return Math.Atan2(Start.Y - c.Y, Start.X - c.X); }
        }

        public Point3d PointAt(double t)
        {
            if (t == 0)
            {
                return Start;
            }
            if (t == 1)
            {
                return End;
            }
            double z = Start.Z + (End.Z - Start.Z) * t;
            if (Bulge == 0)
            {
                return new Point3d(Start.X + (End.X - Start.X) * t, Start.Y + (End.Y - Start.Y) * t, z);
            }
            Point3d c = Center;
            double a = StartAngle + Math.Sign(Bulge) * Sweep * t;
            return new Point3d(c.X + Radius * Math.Cos(a), c.Y + Radius * Math.Sin(a), z);
        }

        public Vector3d DerivativeAt(double t)
        {
            if (Bulge == 0)
            {
                return End - Start;
            }
            double a = StartAngle + Math.Sign(Bulge) * Sweep * t;
            double k = Math.Sign(Bulge) * Sweep * Radius;
            return new Vector3d(-k * Math.Sin(a), k * Math.Cos(a), End.Z - Start.Z);
        }

        // The fraction of the segment nearest the point; in plan only when flat is set.
        public double ClosestFraction(Point3d p, bool flat)
        {
            if (Bulge == 0)
            {
                Vector3d d = End - Start;
                Vector3d v = p - Start;
                if (flat)
                {
                    d = new Vector3d(d.X, d.Y, 0);
                    v = new Vector3d(v.X, v.Y, 0);
                }
                double len2 = d.DotProduct(d);
                return len2 == 0 ? 0 : Math.Max(0, Math.Min(1, v.DotProduct(d) / len2));
            }
            Point3d c = Center;
            double rel = Math.Sign(Bulge) * (Math.Atan2(p.Y - c.Y, p.X - c.X) - StartAngle);
            rel = rel % (2 * Math.PI);
            if (rel < 0)
            {
                rel += 2 * Math.PI;
            }
            if (rel <= Sweep)
            {
                return rel / Sweep;
            }
            return Flat(PointAt(0)).DistanceTo(Flat(p)) <= Flat(PointAt(1)).DistanceTo(Flat(p)) ? 0 : 1;
        }

        public Segment Transform(Matrix3d m)
        {
            return new Segment(Start.TransformBy(m), End.TransformBy(m), m.Determinant < 0 ? -Bulge : Bulge);
        }

        public static Point3d Flat(Point3d p)
        {
            return new Point3d(p.X, p.Y, 0);
        }

        // The bulge of the arc through three points.
        public static double BulgeThrough(Point3d start, Point3d middle, Point3d end)
        {
            Vector3d a = Flat(start) - Flat(middle);
            Vector3d b = Flat(end) - Flat(middle);
            double turn = (Flat(middle) - Flat(start)).CrossProduct(b).Z;
            if (turn == 0)
            {
                return 0;
            }
            double inscribed = Math.Acos(Math.Max(-1, Math.Min(1, a.DotProduct(b) / (a.Length * b.Length))));
            return Math.Sign(turn) * Math.Tan((Math.PI - inscribed) / 2);
        }
    }

    // Every curve is made of segments; the parameter runs one unit per segment.
    public abstract class Curve : Entity
    {
        internal abstract List<Segment> Segments { get; }

        public virtual Point3d StartPoint { get { return Segments[0].Start; } }
        public virtual Point3d EndPoint { get { return Segments[Segments.Count - 1].End; } }
        public double StartParam { get { return 0; } }
        /// <summary>
        /// In this stub every curve's parameter runs from 0 to its segment count, so a Line ends at
        /// 1 and a Circle at 2. In AutoCAD a line's parameter runs over its length, and an arc's or
        /// circle's runs over its angle in radians.
        /// </summary>
        public double EndParam { get { return Segments.Count; } }

        private void Locate(double value, out int index, out double t)
        {
            if (value < -1e-9 || value > EndParam + 1e-9)
            {
                throw new Runtime.Exception("eInvalidInput");
            }
            index = Math.Min((int)Math.Floor(Math.Max(0, value)), Segments.Count - 1);
            t = Math.Max(0, Math.Min(1, value - index));
        }

        public Point3d GetPointAtParameter(double value)
        {
            Locate(value, out int index, out double t);
            return Segments[index].PointAt(t);
        }

        public Vector3d GetFirstDerivative(double value)
        {
            Locate(value, out int index, out double t);
            return Segments[index].DerivativeAt(t);
        }

        public double GetParameterAtPoint(Point3d point)
        {
            double param = ClosestParameter(point, false);
            if (GetPointAtParameter(param).DistanceTo(point) > 1e-6)
            {
                throw new Runtime.Exception("eInvalidInput");
            }
            return param;
        }

        /// <summary>
        /// The extend argument is ignored here. The point always lies on the curve as drawn,
        /// whereas AutoCAD with extend set may return a point on the curve's extension.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            return GetPointAtParameter(ClosestParameter(givenPoint, false));
        }

        // Projects along the direction, which the stand-in takes as the Z axis (a plan view).
        public Point3d GetClosestPointTo(Point3d givenPoint, Vector3d direction, bool extend)
        {
            // A direction with any X or Y part throws eNotImplementedYet in this stub, whereas
            // AutoCAD projects along whatever direction is given.
            if (direction.X != 0 || direction.Y != 0)
            {
                throw new Runtime.Exception("eNotImplementedYet");
            }
            return GetPointAtParameter(ClosestParameter(givenPoint, true));
        }

        public double GetDistAtPoint(Point3d point)
        {
            double param = GetParameterAtPoint(point);
            Locate(param, out int index, out double t);
            return Segments.Take(index).Sum(s => s.Length) + Segments[index].Length * t;
        }

        // The parameter at a distance along the curve from its start.
        internal double ParameterAtDistance(double distance)
        {
            for (int i = 0; i < Segments.Count; i++)
            {
                double len = Segments[i].Length;
                if (distance <= len || i == Segments.Count - 1)
                {
                    return i + (len == 0 ? 0 : Math.Min(1, distance / len));
                }
                distance -= len;
            }
            return 0;
        }

        internal double Length2d
        {
            get { return Segments.Sum(s => s.Length); }
        }

        private double ClosestParameter(Point3d point, bool flat)
        {
            double best = 0;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < Segments.Count; i++)
            {
                double t = Segments[i].ClosestFraction(point, flat);
                Point3d p = Segments[i].PointAt(t);
                double d = flat ? Segment.Flat(p).DistanceTo(Segment.Flat(point)) : p.DistanceTo(point);
                if (d < bestDistance - 1e-12)
                {
                    bestDistance = d;
                    best = i + t;
                }
            }
            return best;
        }

        internal virtual IEnumerable<Point3d> SnapPoints(string mode)
        {
            foreach (Segment s in Segments)
            {
                if (mode == "end")
                {
                    yield return s.Start;
                    yield return s.End;
                }
                else if (mode == "mid")
                {
                    yield return s.PointAt(0.5);
                }
                else if (mode == "cen" && s.Bulge != 0)
                {
                    yield return s.Center;
                }
            }
        }
    }

    // A curve kept as its own list of segments.
    public abstract class SegmentedCurve : Curve
    {
        internal List<Segment> Pieces { get; private set; } = new List<Segment>();

        internal override List<Segment> Segments { get { return Pieces; } }

        public override void TransformBy(Matrix3d transform)
        {
            Pieces = Pieces.Select(s => s.Transform(transform)).ToList();
        }

        public override object Clone()
        {
            SegmentedCurve copy = (SegmentedCurve)base.Clone();
            copy.Pieces = new List<Segment>(Pieces);
            return copy;
        }

        // Adds a vertex at the end: the first one starts the curve.
        internal void AddPoint(Point3d point, double bulgeBefore)
        {
            if (pending.HasValue)
            {
                Pieces.Add(new Segment(pending.Value, point, bulgeBefore));
                pending = null;
            }
            else if (Pieces.Count == 0)
            {
                pending = point;
            }
            else
            {
                Pieces.Add(new Segment(Pieces[Pieces.Count - 1].End, point, bulgeBefore));
            }
        }

        private Point3d? pending;
    }

    public class Line : SegmentedCurve
    {
        public Line(Point3d pointer1, Point3d pointer2)
        {
            AddPoint(pointer1, 0);
            AddPoint(pointer2, 0);
        }
    }

    public class Polyline : SegmentedCurve
    {
        private readonly List<double> bulges = new List<double>();
        private readonly List<Point2d> vertices = new List<Point2d>();

        public double Elevation { get; set; }

        /// <summary>
        /// The widths are ignored here, so GetBulgeAt is the only vertex data read back. AutoCAD
        /// keeps a start and end width for each vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            vertices.Insert(index, pt);
            bulges.Insert(index, bulge);
            Rebuild();
        }

        public double GetBulgeAt(int index)
        {
            return bulges[index];
        }

        private void Rebuild()
        {
            Pieces.Clear();
            for (int i = 0; i + 1 < vertices.Count; i++)
            {
                Pieces.Add(new Segment(new Point3d(vertices[i].X, vertices[i].Y, Elevation), new Point3d(vertices[i + 1].X, vertices[i + 1].Y, Elevation), bulges[i]));
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            double elevation = Elevation;
            for (int i = 0; i < vertices.Count; i++)
            {
                Point3d p = new Point3d(vertices[i].X, vertices[i].Y, elevation).TransformBy(transform);
                vertices[i] = new Point2d(p.X, p.Y);
                bulges[i] = transform.Determinant < 0 ? -bulges[i] : bulges[i];
                Elevation = p.Z;
            }
            Rebuild();
        }

        public override object Clone()
        {
            Polyline copy = new Polyline { Elevation = Elevation, Layer = Layer };
            for (int i = 0; i < vertices.Count; i++)
            {
                copy.AddVertexAt(i, vertices[i], bulges[i], 0, 0);
            }
            return copy;
        }
    }

    public class Leader : SegmentedCurve
    {
        /// <summary>
        /// The flag only records a value in this stub and never changes the segments, which stay
        /// straight. In AutoCAD a splined leader is drawn as a curve.
        /// </summary>
        public bool IsSplined { get; set; }

        public void AppendVertex(Point3d pt)
        {
            AddPoint(pt, 0);
        }
    }

    public class Arc : Curve
    {
        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            Center = center;
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point3d Center { get; private set; }
        public double Radius { get; private set; }
        public double StartAngle { get; private set; }
        public double EndAngle { get; private set; }
        /// <summary>
        /// The normal is fixed to the Z axis in this stub, whatever the arc was built or
        /// transformed with.
        /// </summary>
        public Vector3d Normal { get { return Vector3d.ZAxis; } }

        private double Sweep
        {
            get
            {
                double s = (EndAngle - StartAngle) % (2 * Math.PI);
                return s <= 0 ? s + 2 * Math.PI : s;
            }
        }

        public double Length { get { return Radius * Sweep; } }

        internal override List<Segment> Segments
        {
            get
            {
                return new List<Segment> { new Segment(At(StartAngle), At(EndAngle), Math.Tan(Sweep / 4)) };
            }
        }

        private Point3d At(double angle)
        {
            return new Point3d(Center.X + Radius * Math.Cos(angle), Center.Y + Radius * Math.Sin(angle), Center.Z);
        }

        public override void TransformBy(Matrix3d transform)
        {
            Point3d s = StartPoint.TransformBy(transform);
            Point3d e = EndPoint.TransformBy(transform);
            if (transform.Determinant < 0)
            {
                Point3d swap = s;
                s = e;
                e = swap;
            }
            Center = Center.TransformBy(transform);
            Radius = Center.DistanceTo(s);
            StartAngle = Math.Atan2(s.Y - Center.Y, s.X - Center.X);
            EndAngle = Math.Atan2(e.Y - Center.Y, e.X - Center.X);
        }
    }

    public class Circle : Curve
    {
        /// <summary>
        /// The normal argument is ignored here, so the circle always lies in a plane parallel to
        /// XY. In AutoCAD the circle lies in the plane of the given normal.
        /// </summary>
        public Circle(Point3d center, Vector3d normal, double radius)
        {
            Center = center;
            Radius = radius;
        }

        public Point3d Center { get; private set; }
        public double Radius { get; private set; }

        internal override List<Segment> Segments
        {
            get
            {
                Point3d a = new Point3d(Center.X + Radius, Center.Y, Center.Z);
                Point3d b = new Point3d(Center.X - Radius, Center.Y, Center.Z);
                return new List<Segment> { new Segment(a, b, 1), new Segment(b, a, 1) };
            }
        }

        internal override IEnumerable<Point3d> SnapPoints(string mode)
        {
            return mode == "cen" ? new[] { Center } : new Point3d[0];
        }

        public override void TransformBy(Matrix3d transform)
        {
            Point3d edge = StartPoint.TransformBy(transform);
            Center = Center.TransformBy(transform);
            Radius = Center.DistanceTo(edge);
        }
    }

    public abstract class Vertex : Entity
    {
        internal Vertex(Point3d position)
        {
            Position = position;
        }

        public Point3d Position { get; internal set; }

        internal virtual double SegmentBulge { get { return 0; } }
    }

    public class Vertex2d : Vertex
    {
        /// <summary>
        /// Only the position and bulge are kept in this stub. The widths and tangent that AutoCAD
        /// stores on a 2D vertex are dropped.
        /// </summary>
        public Vertex2d(Point3d position, double bulge, double startWidth, double endWidth, double tangent) : base(position)
        {
            Bulge = bulge;
        }

        public double Bulge { get; }
        public Vertex2dType VertexType { get; set; } = Vertex2dType.SimpleVertex;

        internal override double SegmentBulge { get { return Bulge; } }
    }

    public class PolylineVertex3d : Vertex
    {
        public PolylineVertex3d(Point3d position) : base(position)
        {
        }

        public Vertex3dType VertexType { get; set; } = Vertex3dType.SimpleVertex;
    }

    // A polyline whose vertices are objects it owns: it must be in the drawing before they are appended.
    public abstract class VertexPolyline : Curve
    {
        private readonly List<Vertex> vertices = new List<Vertex>();

        internal ObjectId Append(Vertex vertex)
        {
            vertices.Add(vertex);
            return Database.Add(vertex, ObjectId);
        }

        internal override List<Segment> Segments
        {
            get
            {
                return Enumerable.Range(0, vertices.Count - 1).Select(i => new Segment(vertices[i].Position, vertices[i + 1].Position, vertices[i].SegmentBulge)).ToList();
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            vertices.ForEach(v => v.Position = v.Position.TransformBy(transform));
        }
    }

    public class Polyline2d : VertexPolyline
    {
        public ObjectId AppendVertex(Vertex2d vertexToAdd)
        {
            return Append(vertexToAdd);
        }
    }

    public class Polyline3d : VertexPolyline
    {
        public ObjectId AppendVertex(PolylineVertex3d vertexToAdd)
        {
            return Append(vertexToAdd);
        }
    }

    public class BlockReference : Entity
    {
        /// <summary>
        /// The block table record argument is ignored in this stub, so the reference is tied to no
        /// block definition.
        /// </summary>
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
        }

        public Point3d Position { get; private set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1, 1, 1);

        /// <summary>
        /// Only the insertion point moves in this stub. ScaleFactors and the orientation stay as
        /// they were, whereas AutoCAD also scales and rotates the reference when the matrix scales
        /// or rotates.
        /// </summary>
        public override void TransformBy(Matrix3d transform)
        {
            Position = Position.TransformBy(transform);
        }
    }
}
