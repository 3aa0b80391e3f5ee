/*
 * Exposes Civil 3D pressure pipes to AutoLISP through four LISP-callable functions, plus 2D
 * geometry helpers for angles, polar points, line intersection and three-point arcs. Each LISP
 * function checks the argument count and type codes, and on a mismatch prints a LISP-style error
 * and returns null or false. It then parses the first argument as a hexadecimal handle, resolves
 * it to an ObjectId and does its work inside one transaction. The data and elevation readers
 * explode the pipe with PipeExplode into Arc or Polyline pieces and take lengths, angles and
 * along-pipe distances from those pieces, disposing each one afterwards. Exceptions inside the
 * transaction are caught and printed, so the caller gets an empty buffer or false instead.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic; 
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace VellaVo.C3DTools
{
    /// <summary>
    /// Holds no instance state; every LISP function fetches the active document and editor afresh
    /// on each call.
    /// </summary>
    class C3DPressurePipes
    {
       
        /// <summary>
        /// Result holder for smArc3Pnts: stPnt and edPnt are the arc ends ordered counterclockwise,
        /// and radPnt is the computed center.
        /// </summary>
        public class Arc3Pnts
        {
            public Point3d stPnt ;
            public Point3d radPnt ;
            public Point3d edPnt ;
            
            /// <summary>
            /// All three points start at the origin, and smArc3Pnts returns them unchanged when it
            /// cannot find a center.
            /// </summary>
            public Arc3Pnts()
            {
                this.stPnt = new Point3d();
                this.radPnt = new Point3d();
                this.edPnt = new Point3d();
            }
        }
        /// <summary>
        /// construct a circular arc given start,mid and end point
        /// </summary>
        /// <param name="stPnt">start pnt</param>
        /// <param name="midPnt">mid pnt</param>
        /// <param name="edPnt">end pnt</param>
        /// <returns>start, center and end points of the arc</returns>
        public static Arc3Pnts smArc3Pnts(Point3d stPnt, Point3d midPnt, Point3d edPnt)
        {
           
            Arc3Pnts result = new Arc3Pnts();
           
            // The Z of all three points is dropped so that the center construction and the angle
            // tests work purely in the XY plane; the returned points therefore carry Z = 0.
            stPnt = new Point3d(stPnt.X, stPnt.Y, 0.0);
            midPnt = new Point3d(midPnt.X, midPnt.Y, 0.0);
            edPnt = new Point3d(edPnt.X, edPnt.Y, 0.0);

            double ang1 = smAngle(stPnt, midPnt);
            double ang2 = smAngle(midPnt, edPnt);
            double ang3 = 0;

            // The center is found by intersecting two perpendicular bisectors. pnt1 is the
            // midpoint of chord start–mid, and pnt2 lies 100 units from it at a right angle, so
            // pnt1–pnt2 is that chord's bisector; pnt3–pnt4 does the same for chord mid–end. The
            // 100 only supplies a second point on each line, and smInters treats the lines as
            // infinite, so any nonzero length gives the same center.
            Point3d pnt1 = C3DPressurePipes.smPolar(stPnt, ang1, stPnt.DistanceTo(midPnt) / 2);
            Point3d pnt2 = C3DPressurePipes.smPolar(pnt1, ang1 + Math.PI / 2, 100);

            Point3d pnt3 = C3DPressurePipes.smPolar(midPnt, ang2, midPnt.DistanceTo(edPnt) / 2);
            Point3d pnt4 = C3DPressurePipes.smPolar(pnt3, ang2 + Math.PI / 2, 100);

            Point3d radPnt = new Point3d();
            // For collinear points the bisectors are parallel, smInters returns false, and result
            // keeps its origin points.
            bool status = smInters(pnt1, pnt2, pnt3, pnt4, out radPnt);

            if (status == true)
            {
                ang1 = smAngle(radPnt, stPnt);
                ang2 = smAngle(radPnt, midPnt);
                ang3 = smAngle(radPnt, edPnt);

                // Direction test: if the counterclockwise sweep from start to mid plus mid to end
                // equals the sweep from start to end, the points already run counterclockwise.
                // Example: (1,0),(0,1),(-1,0) about (0,0) give angles 0, PI/2 and PI, and PI/2 +
                // PI/2 equals PI, so the order is kept. Reversed input gives PI, PI/2 and 0, with
                // sweeps 3PI/2 + 3PI/2 against PI, so start and end are swapped.
                double lastang = C3DPressurePipes.smAATR(ang1, ang2);
                double lastang1 = C3DPressurePipes.smAATR(ang2, ang3);
                double stend = C3DPressurePipes.smAATR(ang1, ang3);

                // The 0.0001 radian tolerance absorbs rounding in the computed center.
                if (C3DPressurePipes.smEqual(lastang + lastang1, stend, 0.0001))
                {
                    result.stPnt = stPnt;
                    result.edPnt = edPnt;
                    result.radPnt = radPnt ;
                }
                else
                {
                    result.stPnt = edPnt;
                    result.edPnt = stPnt;
                    result.radPnt = radPnt;
                }
            }
            return result;
        }

        /// <summary>
        /// Measures the angle between two input points
        /// </summary>
        /// <param name="spoint">point1</param>
        /// <param name="epoint">point2</param>
        /// <returns>angle in radians</returns>
        public static double smAngle(Point3d spoint, Point3d epoint)
        {
            // Returns the direction from spoint to epoint as a counterclockwise angle from +X in
            // the range [0, 2PI). Atan alone covers only -PI/2..PI/2, so the quadrant is restored
            // from the signs. From (0,0) to (-1,-1), Atan gives PI/4 and adding PI yields 5PI/4.
            // From (0,0) to (1,-1), Atan gives -PI/4 and adding 2PI yields 7PI/4.
            double xval = epoint.X - spoint.X;
            double yval = epoint.Y - spoint.Y;
            // When xval is zero, the double division gives an infinity and Atan returns PI/2 or
            // -PI/2. A straight-up direction therefore returns PI/2, and straight down becomes
            // 3PI/2 through the yval < 0 branch.
            double val = Math.Atan(yval / xval);

            if (xval < 0 && yval < 0)
                return Math.PI + val;
            // Any negative xval points into the second or third quadrant, where adding PI to the
            // Atan result gives the true direction whatever yval's sign.
            if (xval < 0)
                return Math.PI + val;
            if (yval < 0)
                return Math.PI * 2 + val;

            return val;
        }
        /// <summary>
        /// constructs a point from a given point , angle and distance
        /// </summary>
        /// <param name="point">a 3d pnt </param>
        /// <param name="angle">angle in radians</param>
        /// <param name="distance">length from the pnt</param>
        /// <returns>3d point</returns>
        public static Point3d smPolar(Point3d point, double angle, double distance)
        {
            // Only X and Y are offset, so the result keeps the input point's elevation; angle 0 is
            // +X and grows counterclockwise, matching smAngle.
            return new Point3d(
            point.X + (distance * Math.Cos(angle)),
            point.Y + (distance * Math.Sin(angle)),
            point.Z);
        }
        /// <summary>
        /// Finds the counterclockwise angle from the first directional angle to the second
        /// </summary>
        /// <param name="sangle">first angle(radians) </param>
        /// <param name="eangle">second angle (radians)</param>
        /// <returns>angle in radians</returns>
        public static double smAATR(double sangle, double eangle)
        {
            // For inputs in [0, 2PI), as smAngle produces, the result also stays in [0, 2PI).
            // Example: from 3PI/2 to PI/2 the difference is negative, so 2PI is added, giving PI.
            // Identical angles return 0 rather than a full turn.
            if (sangle < eangle)
                return eangle - sangle;
            if (eangle < sangle)
                return (2 * Math.PI + (eangle - sangle));
            return 0;
        }
        /// <summary>
        /// Check whether the given two floating point numbers are  with in the given limit (eg 0.000001)
        /// </summary>
        /// <param name="dbl1">first number</param>
        /// <param name="dbl2">second number</param>
        /// <param name="fuzz">limit</param>
        /// <returns>true or false</returns>
        public static bool smEqual(double dbl1, double dbl2, double fuzz)
        {
            // Inclusive comparison: a difference exactly equal to fuzz still counts as equal.
            double diff = Math.Abs(dbl1 - dbl2);
            return diff <= fuzz;
        }
        /// <summary>
        /// Computes the intersection point if exists
        /// </summary>
        /// <param name="pnt1">line 1 start point</param>
        /// <param name="pnt2">line 1 end point</param>
        /// <param name="pnt3">lien2 start point</param>
        /// <param name="pnt4">line 2 end point</param>
        /// <param name="pntInt">int pnt if it exists</param>
        /// <returns>true or false if a unique interesection point exists</returns>
        public static bool smInters(Point3d pnt1, Point3d pnt2, Point3d pnt3, Point3d pnt4, out Point3d pntInt)
        {
            // Only X and Y are read; the Z of all four points is ignored, and the result is placed
            // at Z = 0.
            double p1x = pnt1.X;
            double p1y = pnt1.Y;
            double p2x = pnt2.X;
            double p2y = pnt2.Y;
            double p3x = pnt3.X;
            double p3y = pnt3.Y;
            double p4x = pnt4.X;
            double p4y = pnt4.Y;

            // den is the 2D cross product of the two line directions and is zero when the lines
            // are parallel or coincident; only an exact zero takes the false branch.
            double den = (p1x - p2x) * (p3y - p4y) - (p1y - p2y) * (p3x - p4x);
            if (den == 0)
            {
                pntInt = new Point3d();
                return false;
            }
            else
            {
                // Determinant form for the crossing of the infinite lines through each pair, not
                // of segments. Example: (0,0)–(1,1) and (0,1)–(1,0) give den = -2, and ix = iy =
                // (-1)/(-2) = 0.5.
                double ix = ((p3x - p4x) * (p1x * p2y - p1y * p2x) - (p1x - p2x) * (p3x * p4y - p3y * p4x)) / den;
                double iy = ((p3y - p4y) * (p1x * p2y - p1y * p2x) - (p1y - p2y) * (p3x * p4y - p3y * p4x)) / den;

                pntInt = new Point3d(ix, iy, 0);

                return true;
            }
        }

        /// <summary>
        /// Gets PPipe Data for a Pressure Pipe
        /// </summary>
        /// <param name="resBuf">Pressure pipe handle</param>
        /// <returns>LISP list of pipe data</returns>
        [LispFunction("smGetPPipeData")]
        public ResultBuffer smGetPPipeData(ResultBuffer resBuf)
        {
            //variables
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // rb is filled only after every pipe value has been read, so an exception inside the
            // transaction leaves the caller an empty buffer rather than null or a partial list.
            ResultBuffer rb = new ResultBuffer();

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            // Exactly one argument is accepted: the pipe handle as a LISP string.
            Array smArray = resBuf.AsArray();
            if (smArray.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            if (smArray.Length > 1)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] args = resBuf.AsArray();

            // The handle must arrive with the LISP string type code; a number or entity name is
            // rejected here with its printed value.
            if (!(args[0].TypeCode == (int)LispDataType.Text))
            {
                String smStrArg0 = System.Convert.ToString(((TypedValue)smArray.GetValue(0)).Value);

                ed.WriteMessage("\n; error: bad argument type: stringp " + smStrArg0 + " ");
                return null;
            }

            //get the current document database
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            //arguments
            String pipeHandle = System.Convert.ToString(((TypedValue)smArray.GetValue(0)).Value);
            try
            {
                //get the working database
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    //get the object id of the given entity
                    long longHandle = Convert.ToInt64(pipeHandle, 16);
                    // The handle text is parsed as base 16, so "2A3F" becomes 10815. Non-hex text
                    // throws a FormatException, which the outer catch reports.
                    Handle entityHandle = new Handle(longHandle);
                    // If the handle names something other than a PressurePipe, the as-cast below
                    // yields null and the first property read throws; the outer catch prints the
                    // message.
                    ObjectId id = db.GetObjectId(false, entityHandle, 0);

                    //open the pressure pipe object
                    PressurePipe acEnt = tr.GetObject(id, OpenMode.ForRead) as PressurePipe;

                    //Pipe Data
                    string pipeName = acEnt.Name;
                    string pipeDesc = acEnt.Description;
                    string pipeNetwork = acEnt.NetworkName;
                    string pipeMat = acEnt.Material;
                    double innerDia = acEnt.InnerDiameter;
                    double outerDia = acEnt.OuterDiameter;
                    double wallThickNess = acEnt.WallThickness;
                    double sLope = acEnt.Slope;
                    ObjectId startFitID = acEnt.StartFittingId;

                    double startElev = acEnt.StartElevation;
                    double endElev = acEnt.EndElevation;

                    Point3d startPnt = acEnt.StartPoint;
                    Point3d endPnt = acEnt.EndPoint;

                    //get the next pressure part start fit
                    // if error fitting does not exists
                    string SFname = "";
                    string SFhandle = "";
                    // If the fitting id cannot be opened, or opens as something other than a
                    // PressureFitting so that the cast gives null, the exception is swallowed
                    // here. The fitting name and handle then stay empty strings in the result.
                    try
                    {
                        PressureFitting acStartFit = tr.GetObject(startFitID, OpenMode.ForRead) as PressureFitting;
                        SFname = acStartFit.Name;
                        // Handle.ToString gives the hexadecimal form, the same form this function
                        // accepts as input.
                        SFhandle = acStartFit.Handle.ToString();
                    }
                    catch
                    { }

                    ObjectId endFitID = acEnt.EndFittingId;
                    string Efname = "";
                    string Efhandle = "";
                    // if error fitting does not exists
                    try
                    {
                        PressureFitting acEndFit = tr.GetObject(endFitID, OpenMode.ForRead) as PressureFitting;
                        Efname = acEndFit.Name;
                        Efhandle = acEndFit.Handle.ToString();
                    }
                    catch
                    { }

                    //PPipeExplode
                    double length2d = 0;
                    double length3d = 0;
                    double staAng = 0;
                    double endAng = 0;

                    double radius = 0;

                    Point3d cenPnt = new Point3d(0, 0, 0);

                    // The exploded pieces are new objects owned here, and each is disposed at the
                    // end of its loop pass. When more than one Arc or Polyline comes back, the
                    // last one's values are the ones returned.
                    List<DBObject> dbObjects = PipeExplode(acEnt);

                    foreach (DBObject dbo in dbObjects)
                    {
                        // for arc
                        if (dbo.GetType() == typeof(Arc))
                        {
                            Arc arc = dbo as Arc;

                            //left over angle when base=0
                            double zDirection = (arc.Normal).Z;

                            // A downward normal (exactly -1) reverses the sense of the arc's
                            // stored angles, so each is subtracted from PI and start and end are
                            // swapped. Example: StartAngle 0.5 and EndAngle 1.0 give staAng = PI -
                            // 1.0 and endAng = PI - 0.5.
                            if (zDirection == -1)
                            {
                                staAng = Math.PI - arc.EndAngle;
                                endAng = Math.PI - arc.StartAngle;
                            }
                            else
                            {
                                staAng = (arc.StartAngle);
                                endAng = (arc.EndAngle);
                            }
                            radius = arc.Radius;
                            //center pnt
                            cenPnt = arc.Center;

                            //its length
                            length2d = arc.Length;

                            //length including the elevation difference
                            double elevDifference = startElev - endElev;
                            // The horizontal arc length and the elevation change are treated as
                            // legs of a right triangle: an arc length of 30 with a 4-unit drop
                            // gives sqrt(900 + 16) ≈ 30.27.
                            length3d = Math.Sqrt((length2d * length2d) + (elevDifference * elevDifference));
                        }

                            //for pruAlignment and straight
                        else if (dbo.GetType() == typeof(Polyline))
                        {
                            // Straight pieces report radius 0 and the start-to-end direction as
                            // the start angle, while endAng and cenPnt keep their zero defaults.
                            // length2d uses only X and Y, and length3d includes the endpoint Z
                            // values.
                            radius = 0;
                            staAng = C3DPressurePipes.smAngle(startPnt, endPnt);
                            Point2d sPnt = new Point2d(startPnt.X, startPnt.Y);
                            Point2d ePnt = new Point2d(endPnt.X, endPnt.Y);

                            length2d = sPnt.GetDistanceTo(ePnt);
                            length3d = startPnt.DistanceTo(endPnt);
                        }
                        // Disposal happens for every piece, including types matched by neither
                        // branch.
                        dbo.Dispose();


                    }


                    // exclude pipe casing to get the correct inside and outside end elevations
                    double gap = -(innerDia / 2);

                    // Inner bottom is the centerline minus half the inner diameter, and outer top
                    // is the centerline plus half the outer diameter. Example: startElev 100,
                    // innerDia 0.3 and outerDia 0.35 give 99.85 and 100.175.
                    double sInBotPnt = startElev + gap;
                    double eInBotPnt = endElev + gap;

                    gap = (outerDia / 2);
                    double sOutTopPnt = startElev + gap;
                    double eOutTopPnt = endElev + gap;


                    // The list holds 26 items in a fixed order: name, description, network and
                    // material; inner diameter, outer diameter, wall thickness, 2D length, 3D
                    // length and slope; start, end and center as 2D points; outer top, centerline
                    // and inner bottom at the start, then at the end; radius, start angle and end
                    // angle; start fitting name and handle, then end fitting name and handle.
                    // Position is each item's only label.
                    rb.Add(new TypedValue((int)LispDataType.ListBegin));

                    rb.Add(new TypedValue((int)LispDataType.Text, pipeName));
                    rb.Add(new TypedValue((int)LispDataType.Text, pipeDesc));
                    rb.Add(new TypedValue((int)LispDataType.Text, pipeNetwork));
                    rb.Add(new TypedValue((int)LispDataType.Text, pipeMat));

                    rb.Add(new TypedValue((int)LispDataType.Double, innerDia));
                    rb.Add(new TypedValue((int)LispDataType.Double, outerDia));
                    rb.Add(new TypedValue((int)LispDataType.Double, wallThickNess));
                    rb.Add(new TypedValue((int)LispDataType.Double, length2d));
                    rb.Add(new TypedValue((int)LispDataType.Double, length3d));
                    rb.Add(new TypedValue((int)LispDataType.Double, sLope));

                    rb.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(startPnt.X, startPnt.Y)));
                    rb.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(endPnt.X, endPnt.Y)));
                    rb.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(cenPnt.X, cenPnt.Y)));

                    rb.Add(new TypedValue((int)LispDataType.Double, sOutTopPnt));
                    rb.Add(new TypedValue((int)LispDataType.Double, startElev));
                    rb.Add(new TypedValue((int)LispDataType.Double, sInBotPnt));
                    rb.Add(new TypedValue((int)LispDataType.Double, eOutTopPnt));
                    rb.Add(new TypedValue((int)LispDataType.Double, endElev));
                    rb.Add(new TypedValue((int)LispDataType.Double, eInBotPnt));

                    rb.Add(new TypedValue((int)LispDataType.Double, radius));
                    rb.Add(new TypedValue((int)LispDataType.Double, staAng));
                    rb.Add(new TypedValue((int)LispDataType.Double, endAng));

                    rb.Add(new TypedValue((int)LispDataType.Text, SFname));
                    rb.Add(new TypedValue((int)LispDataType.Text, SFhandle));
                    rb.Add(new TypedValue((int)LispDataType.Text, Efname));
                    rb.Add(new TypedValue((int)LispDataType.Text, Efhandle));

                    rb.Add(new TypedValue((int)LispDataType.ListEnd));


                    //Close transaction
                    tr.Commit();
                }

            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
            }
            return rb;

        }

        /// <summary>
        /// Explodes ent one level and recurses into any piece whose exact type is BlockReference,
        /// so the returned list holds only non-block pieces. Intermediate block references are
        /// disposed here. Everything returned belongs to the caller, which must dispose it.
        /// </summary>
        private List<DBObject> PipeExplode(Entity ent)
        {
            List<DBObject> dboList = new List<DBObject>();
            DBObjectCollection dboCollection = new DBObjectCollection();
            ent.Explode(dboCollection);

            foreach (Entity ent1 in dboCollection)
            {
                if (ent1.GetType() == typeof(BlockReference))
                {
                    dboList.AddRange(PipeExplode(ent1));
                    ent1.Dispose();
                }
                else
                {
                    dboList.Add(ent1);
                }
            }

            return dboList;
        }

        //-------------------------------------------------------------------------------
        /// <summary>
        /// Assigns the Pressure Pipe start and end elevations.
        /// </summary>
        /// <param name="resBuf">Pressure pipe handle, Start and end elevation</param>
        /// <returns>true/false</returns>
        [LispFunction("smSetPPipeElev")]
        public bool smSetPPipeElev(ResultBuffer resBuf)
        {
            //variables
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // result becomes true only after both endpoints have been reassigned inside the
            // transaction.
            bool result = false;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            Array smArray = resBuf.AsArray();

            // Exactly three arguments are accepted: handle string, start elevation and end
            // elevation.
            if (smArray.Length < 3)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            if (smArray.Length > 3)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] args = resBuf.AsArray();

            if (!(args[0].TypeCode == (int)LispDataType.Text))
            {
                String smStrArg0 = System.Convert.ToString(((TypedValue)smArray.GetValue(0)).Value);

                ed.WriteMessage("\n; error: bad argument type: stringp " + smStrArg0 + " ");
                return false;
            }
            // Only a LISP real passes this check. A LISP integer such as 100 arrives with a
            // different type code and is rejected, so callers must pass 100.0.
            if (!(args[1].TypeCode == (int)LispDataType.Double))
            {
                String smStrArg0 = System.Convert.ToString(((TypedValue)smArray.GetValue(1)).Value);

                ed.WriteMessage("\n; error: bad argument type: numberp \"" + smStrArg0 + "\" ");
                return false;
            }
            if (!(args[2].TypeCode == (int)LispDataType.Double))
            {
                String smStrArg0 = System.Convert.ToString(((TypedValue)smArray.GetValue(2)).Value);

                ed.WriteMessage("\n; error: bad argument type: numberp \"" + smStrArg0 + "\" ");
                return false;
            }


            //get the current document database
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            //arguments
            String pipeHandle = System.Convert.ToString(((TypedValue)smArray.GetValue(0)).Value);
            double sElev = (double)((TypedValue)smArray.GetValue(1)).Value;
            double eElev = (double)((TypedValue)smArray.GetValue(2)).Value;
            try
            {
                //get the working database
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    //get the object id of the given entity
                    long longHandle = Convert.ToInt64(pipeHandle, 16);
                    Handle entityHandle = new Handle(longHandle);
                    ObjectId id = db.GetObjectId(false, entityHandle, 0);

                    //open the pressure pipe object
                    PressurePipe acEnt = tr.GetObject(id, OpenMode.ForWrite) as PressurePipe;

                    // If the handle is not a PressurePipe, the null cast makes this read throw;
                    // the catch prints the error and false is returned.
                    Point3d sPnt = acEnt.StartPoint;
                    Point3d ePnt = acEnt.EndPoint;

                    // Each end keeps its X and Y, and only Z is replaced with the supplied
                    // elevation, so the pipe's plan position is unchanged.
                    sPnt = new Point3d(sPnt.X, sPnt.Y, sElev);
                    ePnt = new Point3d(ePnt.X, ePnt.Y, eElev);

                    acEnt.StartPoint = sPnt;
                    acEnt.EndPoint = ePnt;



                    result = true;

                    //Close transaction
                    tr.Commit();
                }

            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
            }
            return result;
        }

        //-------------------------------------------------------------------------------
        /// <summary>
        /// Gets the Pressure Pipe elevations at the point nearest to the given X,Y coordinates.
        /// </summary>
        /// <param name="resBuf">Pressure pipe handle, X Y coordinates</param>
        /// <returns>LISP list of elevations</returns>
        [LispFunction("smGetPPipeElevAt")]
        public ResultBuffer smGetPPipeElevAt(ResultBuffer resBuf)
        {
            //variables
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // rb is filled only after the elevation is computed, so on an exception the caller
            // receives an empty buffer.
            ResultBuffer rb = new ResultBuffer();

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            Array smArray = resBuf.AsArray();

            if (smArray.Length < 3)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            if (smArray.Length > 3)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] args = resBuf.AsArray();

            if (!(args[0].TypeCode == (int)LispDataType.Text))
            {
                String smStrArg0 = System.Convert.ToString(((TypedValue)smArray.GetValue(0)).Value);

                ed.WriteMessage("\n; error: bad argument type: stringp " + smStrArg0 + " ");
                return null;
            }
            if (!(args[1].TypeCode == (int)LispDataType.Double))
            {
                String smStrArg0 = System.Convert.ToString(((TypedValue)smArray.GetValue(1)).Value);

                ed.WriteMessage("\n; error: bad argument type: numberp \"" + smStrArg0 + "\" ");
                return null;
            }
            if (!(args[2].TypeCode == (int)LispDataType.Double))
            {
                String smStrArg0 = System.Convert.ToString(((TypedValue)smArray.GetValue(2)).Value);

                ed.WriteMessage("\n; error: bad argument type: numberp \"" + smStrArg0 + "\" ");
                return null;
            }


            //get the current document database
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            //arguments
            String pipeHandle = System.Convert.ToString(((TypedValue)smArray.GetValue(0)).Value);
            double smRealArg1 = (double)((TypedValue)smArray.GetValue(1)).Value;
            double smRealArg2 = (double)((TypedValue)smArray.GetValue(2)).Value;
            // The query point is placed at Z = 0; the closest-point lookups below work in plan,
            // measuring along the pipe.
            Point3d pntAt = new Point3d(smRealArg1, smRealArg2, 0);

            //current values
            double outElev = 0;
            double inTopElev = 0;
            double elev = 0;
            double inBotElev = 0;
            double outBotElev = 0;
            try
            {
                //get the working database
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    //get the object id of the given entity
                    long longHandle = Convert.ToInt64(pipeHandle, 16);
                    Handle entityHandle = new Handle(longHandle);
                    ObjectId id = db.GetObjectId(false, entityHandle, 0);

                    //open the pressure pipe object
                    PressurePipe acEnt = tr.GetObject(id, OpenMode.ForRead) as PressurePipe;

                    //get the pipe parameters
                    double innerDia = acEnt.InnerDiameter;
                    double outerDia = acEnt.OuterDiameter;

                    // topPnt starts as the pipe's start point and is overwritten with the exploded
                    // piece's start. Comparing the two later tells which pipe end distAtPnt is
                    // measured from.
                    Point3d topPnt = acEnt.StartPoint;

                    //get the element near by the given pnt
                    double startPntElev = 0;
                    double endPntElev = 0;
                    double distAtPnt = 0;

                    double slope = acEnt.Slope;

                    Point3d closPnt = new Point3d();
                    //get the entities explodes
                    List<DBObject> dbObjects = PipeExplode(acEnt);

                    foreach (DBObject dbo in dbObjects)
                    {
                        // for arc
                        if (dbo.GetType() == typeof(Arc))
                        {
                            Arc arc = dbo as Arc;

                            //left over angle when base=0
                            double zDirection = (arc.Normal).Z;

                            // A downward-normal arc is replaced by a new arc with the same center
                            // and radius, running from PI - EndAngle to PI - StartAngle with the
                            // default normal, so its start point and GetDistAtPoint are measured
                            // on that rebuilt arc.
                            if (zDirection == -1)
                            {
                                double ang1 = Math.PI - arc.EndAngle;
                                double ang2 = Math.PI - arc.StartAngle;
                                double radius = arc.Radius;
                                Point3d cenPnt = arc.Center;

                                arc = new Arc(cenPnt, radius, ang1, ang2);

                            }

                            // The closest point is taken on the arc itself without extension, and
                            // distAtPnt is the arc length from the arc's start to that point.
                            closPnt = arc.GetClosestPointTo(pntAt, false);
                            distAtPnt = arc.GetDistAtPoint(closPnt);
                            topPnt = arc.StartPoint;
                            // Only the rebuilt arc is disposed here; the exploded original is
                            // disposed after the branch.
                            if (arc != dbo)
                            {
                                arc.Dispose();
                            }
                        }

                            //for pruAlignment and straight
                        else if (dbo.GetType() == typeof(Polyline))
                        {
                            Polyline pl = dbo as Polyline;
                            // Projecting along +Z finds the nearest point as seen in plan,
                            // whatever the polyline's elevation. distAtPnt is the distance from
                            // the polyline's start.
                            closPnt = pl.GetClosestPointTo(pntAt, new Vector3d(0, 0, 1), false);
                            distAtPnt = pl.GetDistAtPoint(closPnt);
                            topPnt = pl.StartPoint;
                        }
                        dbo.Dispose();
                    }


                    // The start points are compared as text rounded to five decimals, so nearly
                    // equal coordinates still match. If the piece starts at the pipe's StartPoint,
                    // distances run from there; otherwise the elevations are swapped so that
                    // startPntElev always belongs to the end where distAtPnt is zero.
                    if (topPnt.X.ToString("0.00000") == ((acEnt.StartPoint).X).ToString("0.00000")
                        && topPnt.Y.ToString("0.00000") == ((acEnt.StartPoint).Y).ToString("0.00000"))
                    {
                        startPntElev = acEnt.StartPoint.Z;
                        endPntElev = acEnt.EndPoint.Z;
                    }
                    else
                    {
                        startPntElev = acEnt.EndPoint.Z;
                        endPntElev = acEnt.StartPoint.Z;
                    }


                    // The slope's sign is forced to match the rise or fall from the measuring end,
                    // and equal elevations keep the stored slope. Example: end elevations 10 and
                    // 12 with a stored slope of 0.02 or -0.02 and distAtPnt 50 give elev = 10 +
                    // 0.02 × 50 = 11.
                    if (startPntElev < endPntElev)
                    {
                        slope = Math.Abs(slope);

                    }
                    else if (endPntElev < startPntElev)
                    {
                        slope = -(Math.Abs(slope));
                    }

                    elev = startPntElev + (slope * distAtPnt);

                    // exclude pipe casing to get the correct inside and outside top points
                    double gap = -(innerDia / 2);
                    // gap is minus half the inner diameter, so subtracting it lifts inTopElev
                    // above the centerline and adding it drops inBotElev below. Example: elev 11,
                    // innerDia 0.3 and outerDia 0.35 give 11.175, 11.15, 11, 10.85 and 10.825.
                    inTopElev = elev - gap;
                    inBotElev = elev + gap;
                    gap = (outerDia / 2);

                    outElev = elev + gap;
                    outBotElev = elev - gap;

                    //Add values to the result buffer
                    rb.Add(new TypedValue((int)LispDataType.ListBegin));
                    // Five reals ordered top to bottom: outer top, inner top, centerline, inner
                    // bottom and outer bottom.
                    rb.Add(new TypedValue((int)LispDataType.Double, outElev));
                    rb.Add(new TypedValue((int)LispDataType.Double, inTopElev));
                    rb.Add(new TypedValue((int)LispDataType.Double, elev));
                    rb.Add(new TypedValue((int)LispDataType.Double, inBotElev));
                    rb.Add(new TypedValue((int)LispDataType.Double, outBotElev));
                    rb.Add(new TypedValue((int)LispDataType.ListEnd));

                    //Close transaction
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
            }
            return rb;
        }

        //---------------------------------------------------------
        /// <summary>
        /// Assigns name and description.
        /// </summary>
        /// <param name="resBuf">Profile view pressure part handle, Name, Description</param>
        /// <returns>true/false</returns>
        [LispFunction("smGetPPipeNameDesc")]
        public bool smGetPPipeNameDesc(ResultBuffer resBuf)
        {
            //variables
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // result becomes true only when the written name and description read back unchanged.
            bool result = false;

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            Array smArray = resBuf.AsArray();

            // Exactly three string arguments are accepted: handle, new name and new description.
            if (smArray.Length < 3)
            {
                ed.WriteMessage("\n; error: too few arguments  ");
                return false;
            }

            if (smArray.Length > 3)
            {
                ed.WriteMessage("\n; error: too many arguments  ");
                return false;
            }

            TypedValue[] args = resBuf.AsArray();

            if (!(args[0].TypeCode == (int)LispDataType.Text))
            {
                String smStrArg0 = System.Convert.ToString(((TypedValue)smArray.GetValue(0)).Value);

                ed.WriteMessage("\n; error: bad argument type: stringp " + smStrArg0 + " ");
                return false;
            }
            if (!(args[1].TypeCode == (int)LispDataType.Text))
            {
                String smStrArg0 = System.Convert.ToString(((TypedValue)smArray.GetValue(0)).Value);

                ed.WriteMessage("\n; error: bad argument type: stringp " + smStrArg0 + " ");
                return false;
            }
            if (!(args[2].TypeCode == (int)LispDataType.Text))
            {
                String smStrArg0 = System.Convert.ToString(((TypedValue)smArray.GetValue(0)).Value);

                ed.WriteMessage("\n; error: bad argument type: stringp " + smStrArg0 + " ");
                return false;
            }


            //get the current document database
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            //arguments
            String pipeHandle = System.Convert.ToString(((TypedValue)smArray.GetValue(0)).Value);
            // Name and description come straight from the already type-checked arguments; empty
            // strings are passed through as given.
            String pipeName = (string)args[1].Value;
            String pipeDesc = (string)args[2].Value;

            try
            {
                //get the working database
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    //get the object id of the given entity
                    long longHandle = Convert.ToInt64(pipeHandle, 16);
                    Handle entityHandle = new Handle(longHandle);
                    ObjectId id = db.GetObjectId(false, entityHandle, 0);

                    //open the pressure pipe object
                    DBObject pPipe = tr.GetObject(id, OpenMode.ForRead);

                    // The handle must name a profile-view pressure part; the edit goes to the
                    // model part it points at through ModelPartId. For any other object the cast
                    // gives null, nothing is written, the empty transaction still commits, and
                    // false is returned.
                    ProfileViewPressurePart acPPipe = pPipe as ProfileViewPressurePart;
                    if (acPPipe != null)
                    {
                        PressurePart modelPart = tr.GetObject(acPPipe.ModelPartId, OpenMode.ForRead) as PressurePart;
                        // The model part is opened for read and then switched to write with
                        // UpgradeOpen before its properties are assigned.
                        modelPart.UpgradeOpen();

                        modelPart.Name = pipeName;
                        modelPart.Description = pipeDesc;



                        // Reading back sets result only when the part now holds exactly the
                        // strings that were passed in.
                        if (modelPart.Name == pipeName && modelPart.Description == pipeDesc)
                        {
                            result = true;
                        }
                    }


                    //Close transaction
                    tr.Commit();
                }

            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
            }
            // Argument errors, exceptions and non-matching objects all end here or earlier with
            // false.
            return result;
        }

        //---------------------------------------------------------

    }
}
