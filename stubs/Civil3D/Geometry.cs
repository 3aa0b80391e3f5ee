// A plain stand-in for the AutoCAD Civil 3D API (Autodesk.AutoCAD.Geometry), used because the host cannot run here.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d : IEquatable<Point2d>
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public double GetDistanceTo(Point2d point)
        {
            return Math.Sqrt((point.X - X) * (point.X - X) + (point.Y - Y) * (point.Y - Y));
        }

        public bool Equals(Point2d other) { return X == other.X && Y == other.Y; }
        public override bool Equals(object obj) { return obj is Point2d p && Equals(p); }
        public override int GetHashCode() { return HashCode.Combine(X, Y); }
        public override string ToString() { return "(" + X + "," + Y + ")"; }
    }

    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point3d Origin { get { return new Point3d(0, 0, 0); } }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double DistanceTo(Point3d point)
        {
            return (point - this).Length;
        }

        public Point3d TransformBy(Matrix3d m)
        {
            return m.Apply(this, 1.0);
        }

        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point3d operator +(Point3d a, Vector3d v) { return new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z); }
        /// <summary>
        /// Points compare exactly here, coordinate by coordinate, whereas AutoCAD's == on points
        /// uses the global tolerance. Points that differ by rounding are unequal in this stub.
        /// </summary>
        public static bool operator ==(Point3d a, Point3d b) { return a.Equals(b); }
        public static bool operator !=(Point3d a, Point3d b) { return !a.Equals(b); }

        public bool Equals(Point3d other) { return X == other.X && Y == other.Y && Z == other.Z; }
        public override bool Equals(object obj) { return obj is Point3d p && Equals(p); }
        public override int GetHashCode() { return HashCode.Combine(X, Y, Z); }
        public override string ToString() { return "(" + X + "," + Y + "," + Z + ")"; }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
        public static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }

        public Vector3d GetNormal()
        {
            double len = Length;
            return new Vector3d(X / len, Y / len, Z / len);
        }

        public double DotProduct(Vector3d v) { return X * v.X + Y * v.Y + Z * v.Z; }

        public Vector3d CrossProduct(Vector3d v)
        {
            return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        }

        // The angle of the vector projected on the plane, from the plane's X axis about its normal.
        public double AngleOnPlane(Plane plane)
        {
            double x = DotProduct(plane.XAxis);
            double y = DotProduct(plane.Normal.CrossProduct(plane.XAxis));
            double a = Math.Atan2(y, x);
            return a < 0 ? a + 2 * Math.PI : a;
        }

        public Vector3d TransformBy(Matrix3d m)
        {
            Point3d p = m.Apply(new Point3d(X, Y, Z), 0.0);
            return new Vector3d(p.X, p.Y, p.Z);
        }

        public static Vector3d operator *(double s, Vector3d v) { return new Vector3d(s * v.X, s * v.Y, s * v.Z); }
        public override string ToString() { return "(" + X + "," + Y + "," + Z + ")"; }
    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Origin = origin;
            Xaxis = xAxis;
            Yaxis = yAxis;
        }

        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis { get { return Xaxis.CrossProduct(Yaxis); } }
    }

    public class Plane
    {
        /// <summary>
        /// The origin is not kept in this stub, and the plane holds only its normal and X axis.
        /// </summary>
        public Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            XAxis = xAxis.GetNormal();
            Normal = xAxis.CrossProduct(yAxis).GetNormal();
        }

        // The X axis of a plane given by its normal follows the arbitrary axis rule.
        public Plane(Point3d origin, Vector3d normal)
        {
            Normal = normal.GetNormal();
            Vector3d ax = Math.Abs(Normal.X) < 1.0 / 64 && Math.Abs(Normal.Y) < 1.0 / 64
                ? Vector3d.YAxis.CrossProduct(Normal) : Vector3d.ZAxis.CrossProduct(Normal);
            XAxis = ax.GetNormal();
        }

        internal Vector3d Normal { get; }
        internal Vector3d XAxis { get; }
    }

    // A 4x4 affine matrix, row major, acting on column vectors.
    public struct Matrix3d
    {
        private readonly double[] m;

        private Matrix3d(double[] values)
        {
            m = values;
        }

        private double this[int row, int col]
        {
            get { return m == null ? (row == col ? 1.0 : 0.0) : m[row * 4 + col]; }
        }

        public static Matrix3d Identity
        {
            get { return new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); }
        }

        public static Matrix3d Displacement(Vector3d v)
        {
            return new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });
        }

        // The matrix taking the first coordinate system onto the second.
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
            Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            Matrix3d from = FromAxes(fromOrigin, fromXAxis, fromYAxis, fromZAxis);
            Matrix3d to = FromAxes(toOrigin, toXAxis, toYAxis, toZAxis);
            return to * from.Inverse();
        }

        public static Matrix3d Scaling(double factor, Point3d center)
        {
            Vector3d o = center - Point3d.Origin;
            Matrix3d s = new Matrix3d(new double[] { factor, 0, 0, 0, 0, factor, 0, 0, 0, 0, factor, 0, 0, 0, 0, 1 });
            return Displacement(o) * s * Displacement(-1 * o);
        }

        public CoordinateSystem3d CoordinateSystem3d
        {
            get
            {
                return new CoordinateSystem3d(new Point3d(this[0, 3], this[1, 3], this[2, 3]),
                    new Vector3d(this[0, 0], this[1, 0], this[2, 0]), new Vector3d(this[0, 1], this[1, 1], this[2, 1]));
            }
        }

        public double Determinant
        {
            get
            {
                return this[0, 0] * (this[1, 1] * this[2, 2] - this[1, 2] * this[2, 1])
                     - this[0, 1] * (this[1, 0] * this[2, 2] - this[1, 2] * this[2, 0])
                     + this[0, 2] * (this[1, 0] * this[2, 1] - this[1, 1] * this[2, 0]);
            }
        }

        public Matrix3d Inverse()
        {
            double d = Determinant;
            double[] r = new double[16];
            r[0] = (this[1, 1] * this[2, 2] - this[1, 2] * this[2, 1]) / d;
            r[1] = (this[0, 2] * this[2, 1] - this[0, 1] * this[2, 2]) / d;
            r[2] = (this[0, 1] * this[1, 2] - this[0, 2] * this[1, 1]) / d;
            r[4] = (this[1, 2] * this[2, 0] - this[1, 0] * this[2, 2]) / d;
            r[5] = (this[0, 0] * this[2, 2] - this[0, 2] * this[2, 0]) / d;
            r[6] = (this[0, 2] * this[1, 0] - this[0, 0] * this[1, 2]) / d;
            r[8] = (this[1, 0] * this[2, 1] - this[1, 1] * this[2, 0]) / d;
            r[9] = (this[0, 1] * this[2, 0] - this[0, 0] * this[2, 1]) / d;
            r[10] = (this[0, 0] * this[1, 1] - this[0, 1] * this[1, 0]) / d;
            for (int i = 0; i < 3; i++)
            {
                r[i * 4 + 3] = -(r[i * 4] * this[0, 3] + r[i * 4 + 1] * this[1, 3] + r[i * 4 + 2] * this[2, 3]);
            }
            r[15] = 1;
            return new Matrix3d(r);
        }

        internal Point3d Apply(Point3d p, double w)
        {
            return new Point3d(this[0, 0] * p.X + this[0, 1] * p.Y + this[0, 2] * p.Z + this[0, 3] * w,
                               this[1, 0] * p.X + this[1, 1] * p.Y + this[1, 2] * p.Z + this[1, 3] * w,
                               this[2, 0] * p.X + this[2, 1] * p.Y + this[2, 2] * p.Z + this[2, 3] * w);
        }

        private static Matrix3d FromAxes(Point3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        s += a[i, k] * b[k, j];
                    }
                    r[i * 4 + j] = s;
                }
            }
            return new Matrix3d(r);
        }
    }

    public struct Scale3d
    {
        public Scale3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class Point2dCollection : List<Point2d>
    {
    }
}
