/*
 * Static 2D and 3D point helpers: object snapping through the editor, polar offsets, direction
 * angles, Z handling, infinite-line intersection and placing a point on a profile grid. Angles are
 * in radians measured counterclockwise from the X axis. OSnap needs an active document, and
 * profilePoint reads the VIEWTWIST system variable; the other methods use only their arguments.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace VellaVo.C3DTools
{
    public class SMPoints
    {
        /// <summary>
        /// type is the object snap mode string passed to Editor.Snap; any exception returns the
        /// input point unchanged.
        /// </summary>
        public static Point3d OSnap(Point3d pnt, string type)
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            Editor editor = document.Editor;  // Get the Editor object

            try
            {
                return editor.Snap(type, pnt);
            }
            catch
            {
                return pnt;
            }
        }

        ///<summary>
        ///Meneruskan pntX dari titik awal
        ///sampai jarak tertentu dengan sudut tertentu
        ///</summary>
        public static Point3d Polar(Point3d point, double angle, double distance)
        {
            // Keeps the Z value; (0,0,3) with angle π/2 and distance 5 gives about (0,5,3).
            return new Point3d(point.X + distance * Math.Cos(angle),
                               point.Y + distance * Math.Sin(angle),
                               point.Z);
        }

        public static Point2d Polar(Point2d point, double angle, double distance)
        {
            return new Point2d(point.X + distance * Math.Cos(angle),
                               point.Y + distance * Math.Sin(angle));
        }

        ///<summary>
        ///Menghitung sudut yang melewati 2 titik
        ///</summary>
        public static double Angle(Point3d spoint, Point3d epoint)
        {
            double x = epoint.X - spoint.X;
            double y = epoint.Y - spoint.Y;
            // Atan gives only (-π/2, π/2), so the branches map the result to [0, 2π): dx -1, dy 1
            // gives -π/4 + π = 3π/4; dx 1, dy -1 gives 7π/4. With dx 0, y/x is infinite and gives
            // π/2 or 3π/2; coincident points give NaN.
            double angle = Math.Atan(y / x);
            if (x < 0 && y < 0)
            {
                return Math.PI + angle;
            }
            else if (x < 0)
            {
                return Math.PI + angle;
            }
            else if (y < 0)
            {
                return 2 * Math.PI + angle;
            }

            return angle;
        }

        public static double Angle(Point2d spoint, Point2d epoint)
        {
            double x = epoint.X - spoint.X;
            double y = epoint.Y - spoint.Y;
            // Same quadrant handling as the Point3d overload.
            double angle = Math.Atan(y / x);
            if (x < 0 && y < 0)
            {
                return Math.PI + angle;
            }
            else if (x < 0)
            {
                return Math.PI + angle;
            }
            else if (y < 0)
            {
                return 2 * Math.PI + angle;
            }

            return angle;
        }

        ///<summary>
        ///Copy koordinat X dan Y dan di set menjadi 
        ///koordinat 3 dimensi dengan Z = 0
        ///</summary>
        ///<params>pointin</params>
        public static Point3d XYZ2XY(Point3d point)
        {
            // Z is set to 0.
            return new Point3d(point.X, point.Y, 0);
        }

        public static Point3d XY2XYZ(Point3d point, double Z)
        {
            return new Point3d(point.X, point.Y, Z);
        }

        ///<summary>
        /// Menentukan koordinat titik potong pada dua 
        /// garis yang diketahui.
        ///<params> Empat koordinat titik.</params>
        ///</summary>
        public static bool Inters(Point3d pnt1, Point3d pnt2, Point3d pnt3, Point3d pnt4, out Point3d pntInt)
        {
            double x1 = pnt1.X;
            double y1 = pnt1.Y;
            double x2 = pnt2.X;
            double y2 = pnt2.Y;
            double x3 = pnt3.X;
            double y3 = pnt3.Y;
            double x4 = pnt4.X;
            double y4 = pnt4.Y;

            // a is the cross product of the two direction vectors; zero means parallel or
            // coincident lines, or a zero-length input.
            double a = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
            if (a == 0)
            {
                pntInt = new Point3d();
                return false;
            }

            // Lines are treated as infinite, so the point may lie outside both segments, and Z is
            // dropped: (0,0)-(2,2) and (0,2)-(2,0) give a = -8 and the point (1,1,0).
            double x = ((x3 - x4) * (x1 * y2 - y1 * x2) - (x1 - x2) * (x3 * y4 - y3 * x4)) / a;
            double y = ((y3 - y4) * (x1 * y2 - y1 * x2) - (y1 - y2) * (x3 * y4 - y3 * x4)) / a;

            pntInt = new Point3d(x, y, 0);
            return true;
        }

        public static bool Inters(Point2d pnt1, Point2d pnt2, Point2d pnt3, Point2d pnt4, out Point2d pntInt)
        {
            double x1 = pnt1.X;
            double y1 = pnt1.Y;
            double x2 = pnt2.X;
            double y2 = pnt2.Y;
            double x3 = pnt3.X;
            double y3 = pnt3.Y;
            double x4 = pnt4.X;
            double y4 = pnt4.Y;

            double a = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
            if (a == 0)
            {
                pntInt = new Point2d();
                return false;
            }

            double x = ((x3 - x4) * (x1 * y2 - y1 * x2) - (x1 - x2) * (x3 * y4 - y3 * x4)) / a;
            double y = ((y3 - y4) * (x1 * y2 - y1 * x2) - (y1 - y2) * (x3 * y4 - y3 * x4)) / a;

            pntInt = new Point2d(x, y);
            return true;
        }

        /// <summary>
        /// Moves basePt along ang by the unscaled station difference, then up the screen by the
        /// elevation difference times verticalEx.
        /// </summary>
        public static Point3d profilePoint(Point3d basePt, double verticalEx, double fromStation, double toStation,
            double fromElevation, double toElevation, double ang)
        {
            Point3d pointLast = new Point3d();

            // read view twist and calculate the rotation angle accordingly
            double viewTwist = System.Convert.ToDouble(Application.GetSystemVariable("VIEWTWIST"));
            // Subtracting the twist keeps the vertical offset pointing up on screen in a twisted
            // view.
            double angle2 = SMMath.NormR(Math.PI / 2 - viewTwist);

            pointLast = SMPoints.Polar(basePt, ang, toStation - fromStation);
            // With no twist and ang 0, base (100,50), stations 0 to 20, elevations 10 to 12 and
            // exaggeration 10 give (120,70).
            pointLast = SMPoints.Polar(pointLast, angle2, (toElevation - fromElevation) * verticalEx);

            return pointLast;
        }
    }
}
