/*
 * Exposes Civil 3D pipe-network reads and edits to AutoLISP through LispFunction entry points,
 * plus planar helpers for arc geometry. Each entry point checks its argument count and types and
 * writes an error to the active editor on bad input, returning null or false. Entry points that
 * take an entity parse their first argument as a hexadecimal handle, resolve it in the active
 * drawing's database and do their work inside one transaction. For curved pipes, smArc3Pnts uses
 * smAngle, smPolar, smInters and smAATR to recover the arc center and a counterclockwise start and
 * end order. Exceptions raised inside each entry point's try block are written to the editor
 * rather than passed back to Lisp.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace VellaVo.C3DTools
{
    //----------------------------------------------------------------//
    class C3DPipeNetworks
    {
        //----------------------------------------------------------------//
        public  class Arc3Pnts
        {
            /// <summary>
            /// Arc start in the XY plane. After smArc3Pnts this is the end from which the arc runs
            /// counterclockwise, which may be the caller's end point.
            /// </summary>
            public Point3d stPnt;  // to set
            /// <summary>
            /// Circle center found from the two chord bisectors, always at Z 0.
            /// </summary>
            public Point3d radPnt; // to compute
            /// <summary>
            /// Arc end, reached by sweeping counterclockwise from stPnt.
            /// </summary>
            public Point3d edPnt;  // to set

            /// <summary>
            /// All three points start at the origin. smArc3Pnts returns them unchanged when no
            /// center exists, so callers see (0,0,0) for collinear input.
            /// </summary>
            public Arc3Pnts()
            {
                stPnt = new Point3d();
                radPnt = new Point3d();
                edPnt = new Point3d();
            }
        }
        //----------------------------------------------------------------//
        public static Arc3Pnts smArc3Pnts( Point3d stPnt, Point3d midPnt, Point3d edPnt )
        {
            // The result object is created first so that, when the bisectors do not meet, it is
            // returned still holding its origin defaults.
            Arc3Pnts pnts = new Arc3Pnts();

            // Z is dropped from all three points so the bisector and angle work is purely planar
            // and the center comes back at Z 0.
            stPnt = new Point3d( stPnt.X, stPnt.Y, 0 );
            midPnt = new Point3d( midPnt.X, midPnt.Y, 0 );
            edPnt = new Point3d( edPnt.X, edPnt.Y, 0 );

            // ang1 and ang2 are the directions of the chords start-to-mid and mid-to-end, each in
            // [0, 2π).
            double ang1 = smAngle( stPnt, midPnt );

            double ang2 = smAngle( midPnt, edPnt );
            double ang4 = 0;

            // Mpnt1 is the first chord's midpoint and Mpnt2 lies 100 units along its
            // perpendicular, so the pair defines the perpendicular bisector. The length 100 only
            // supplies a second point, because smInters treats the pair as an infinite line.
            Point3d Mpnt1 = smPolar( stPnt, ang1, stPnt.DistanceTo( midPnt ) / 2 );

            Point3d Mpnt2 = smPolar( Mpnt1, ang1 + Math.PI / 2, 100.0 );

            // Same construction for the mid-to-end chord: its midpoint Mpnt3 and a point Mpnt4 on
            // its perpendicular bisector.
            Point3d Mpnt3 = smPolar( midPnt, ang2, midPnt.DistanceTo( edPnt ) / 2 );

            Point3d Mpnt4 = smPolar( Mpnt3, ang2 + Math.PI / 2, 100.0 );

            Point3d outPnt = new Point3d();
            // Both bisectors pass through the circle center. When the chords are parallel, as with
            // collinear points, smInters returns false and the default points are kept.
            bool blnInters = smInters( Mpnt1, Mpnt2, Mpnt3, Mpnt4, out outPnt );
            if ( blnInters == true )
            {
                // Directions from the center to each of the three points, used to test which way
                // the arc turns.
                ang1 = smAngle( outPnt, stPnt );
                ang2 = smAngle( outPnt, midPnt );
                ang4 = smAngle( outPnt, edPnt );

                // A is the counterclockwise sweep start-to-mid, B is mid-to-end and C is
                // start-to-end. If the mid point lies on the counterclockwise path from start to
                // end, A+B equals C. For example, start (1,0), mid (0,1) and end (-1,0) about
                // center (0,0) give A=B=π/2 and C=π, so the order is kept.
                double A = smAATR( ang1, ang2 );
                double B = smAATR( ang2, ang4 );
                double C = smAATR( ang1, ang4 );

                if ( smEqual( A + B, C, 0.0001 ) )
                {
                    pnts.stPnt = stPnt;
                    pnts.edPnt = edPnt;
                    pnts.radPnt = outPnt;
                }
                else
                {
                    // Otherwise the arc runs clockwise from start to end, so the ends are swapped.
                    // For example, start (-1,0), mid (0,1) and end (1,0) give A=B=3π/2 and C=π, so
                    // (1,0) becomes the stored start. smGetPipeElevAt relies on this order because
                    // an AutoCAD Arc sweeps counterclockwise from its start angle.
                    pnts.stPnt = edPnt;
                    pnts.edPnt = stPnt;
                    pnts.radPnt = outPnt;
                }
            }
            return pnts;
        }
        //----------------------------------------------------------------//
        public static double smAngle( Point3d spoint, Point3d epoint )
        {
            // Returns the planar direction from spoint to epoint in radians, in [0, 2π), by
            // correcting the single-argument arctangent per quadrant; Z is ignored.
            double dx = epoint.X - spoint.X;
            double dy = epoint.Y - spoint.Y;
            // Atan alone covers only (-π/2, π/2). A vertical direction makes dy/dx ±infinity and
            // thus ±π/2. Two points with equal X and Y give 0/0, and the resulting NaN falls
            // through every branch and is returned.
            double ang = Math.Atan( dy / dx );

            // Any negative dx adds π, whether or not dy is negative. For example, dx=-1, dy=-1
            // gives atan(1)=π/4, plus π is 5π/4, and dx=-1, dy=0 gives π.
            if ( ( dx < 0 ) && ( dy < 0 ) )
            {
                return Math.PI + ang;
            }
            else
            {
                if ( dx < 0 )
                {
                    return Math.PI + ang;
                }
                else
                {
                    // Fourth quadrant: atan is negative here, so adding 2π lifts it into range.
                    // For example, dx=1, dy=-1 gives -π/4 + 2π = 7π/4. dx=0 with dy<0 also lands
                    // here and yields 3π/2.
                    if ( dy < 0 )
                    {
                        return 2 * Math.PI + ang;
                    }
                    else
                    {
                        return ang;
                    }
                }
            }
        }
        //----------------------------------------------------------------//
        public static Point3d smPolar( Point3d point, double angle, double distance )
        {
            // Moves a point by distance along a planar direction and keeps its Z. For example,
            // (0,0,5) with angle π/2 and distance 3 gives (0,3,5), up to rounding.
            return new Point3d( point.X + distance * Math.Cos( angle ), point.Y + distance * Math.Sin( angle ), point.Z );
        }
        //----------------------------------------------------------------//
        // smart ATR
        public static double smAATR( double sangle, double eangle )
        {
            // Counterclockwise sweep from sangle to eangle. For inputs in [0, 2π) the result is
            // also in [0, 2π), and equal angles give 0.
            if ( sangle < eangle )
            {
                return eangle - sangle;
            }
            else
            {
                if ( eangle < sangle )
                {
                    // Wraps past zero. For example, sangle 350° (6.109 rad) to eangle 10° (0.175
                    // rad) gives 2π + 0.175 − 6.109 ≈ 0.349 rad, a 20° sweep.
                    return ( 2 * Math.PI + eangle ) - sangle;
                }
                else
                {
                    return 0;
                }
            }
        }
        //----------------------------------------------------------------//
        // equal
        public static bool smEqual( double dbl1, double dbl2, double fuzz )
        {
            // True when the two values differ by no more than fuzz, boundary included. smArc3Pnts
            // calls it with a fuzz of 0.0001 radians.
            double df = Math.Abs( dbl1 - dbl2 );
            return df <= fuzz ? true : false;
        }
        //----------------------------------------------------------------//
        // intersection
        public static bool smInters( Point3d pnt1, Point3d pnt2, Point3d pnt3, Point3d pnt4, out Point3d pntInt )
        {
            // Intersects the infinite lines through pnt1-pnt2 and pnt3-pnt4 using only X and Y.
            double x1, y1, x2, y2, x3, y3, x4, y4;

            x1 = pnt1.X;
            y1 = pnt1.Y;

            x2 = pnt2.X;
            y2 = pnt2.Y;

            x3 = pnt3.X;
            y3 = pnt3.Y;

            x4 = pnt4.X;
            y4 = pnt4.Y;

            // temp is the determinant of the two direction vectors. It is exactly zero only for
            // parallel or coincident lines; a nearly parallel pair still passes and yields a very
            // distant point.
            double temp = ( x1 - x2 ) * ( y3 - y4 ) - ( y1 - y2 ) * ( x3 - x4 );
            if ( temp == 0 )
            {
                // The out parameter must be assigned on every path, so the origin is handed back
                // together with false.
                pntInt = new Point3d();
                return false;
            }

            // Determinant form of the intersection point. For example, lines (0,0)-(1,1) and
            // (0,1)-(1,0) give temp=-2 and the point (0.5, 0.5). The result always has Z 0.
            double x = ( ( x3 - x4 ) * ( x1 * y2 - y1 * x2 ) - ( x1 - x2 ) * ( x3 * y4 - y3 * x4 ) ) / temp;
            double y = ( ( y3 - y4 ) * ( x1 * y2 - y1 * x2 ) - ( y1 - y2 ) * ( x3 * y4 - y3 * x4 ) ) / temp;
            pntInt = new Point3d( x, y, 0 );

            return true;
        }
        //----------------------------------------------------------------//
        [LispFunction( "smGetPipeData" )]
        public ResultBuffer smGetPipeData( ResultBuffer resBuf )
        {
            // Lisp call (smGetPipeData handle) with one hex handle string. It returns one flat
            // list of pipe properties, or null on bad arguments. The editor is fetched first so
            // that every validation failure can be reported.
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ResultBuffer rBuf = new ResultBuffer();
            //--------------------------------//
            if ( resBuf == null )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }
            //--------------------------------//
            Array resArray = resBuf.AsArray();
            // The element count alone decides between the too-few and too-many messages.
            int numOfArgs = resArray.Length;

            if ( numOfArgs < 1 )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }

            if ( 1 < numOfArgs )
            {
                ed.WriteMessage( "\n; error: too many arguments " );
                return null;
            }

            TypedValue[] tVal = resBuf.AsArray();
            // Only a Lisp string is accepted. An integer or an entity name fails here with a
            // stringp message.
            if ( tVal[0].TypeCode != (int)LispDataType.Text )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: stringp " + fStrObj + " " );
                return null;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            String pOID = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );

            try
            {
                // Every object below, including the end structures opened by id, is read inside
                // this one transaction. It is committed after the list is built.
                using ( Autodesk.AutoCAD.DatabaseServices.Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    // The handle string is read as hexadecimal; for example, "2F0" parses to 752.
                    // A non-hex string, or an object that is not a Pipe, throws. The outer catch
                    // reports it, and the buffer is returned with nothing added.
                    Int64 i64 = Convert.ToInt64( pOID, 16 );
                    Handle han = new Handle( i64 );

                    ObjectId opId = db.GetObjectId( false, han, 0 );
                    Pipe opPipe = (Pipe)trans.GetObject( opId, OpenMode.ForRead );

                    string pname = opPipe.Name;
                    string Desc = opPipe.Description;
                    string netName = opPipe.NetworkName;
                    string PartName = opPipe.PartSizeName;
                    string Material = opPipe.Material;

                    double innerHeight = opPipe.InnerHeight;
                    double innerWidth = opPipe.InnerDiameterOrWidth;

                    double outerWidth = opPipe.OuterDiameterOrWidth;

                    // -99999 marks an invert or offset the pipe could not supply. The try blocks
                    // below leave this value in place when a property read throws.
                    double pSInvert = -99999;
                    double pEInvert = -99999;
                    double pSOffSet = -99999;
                    double pEOffSet = -99999;
                    try
                    {
                        // The invert is the centerline end Z minus half the inner height. For
                        // example, Z 101.2 with inner height 0.6 gives 100.9.
                        pSInvert = opPipe.StartPoint.Z - innerHeight / 2;
                        pEInvert = opPipe.EndPoint.Z - innerHeight / 2;
                    }
                    catch
                    {
                    }

                    try
                    {
                        pSOffSet = opPipe.StartOffset;
                        pEOffSet = opPipe.EndOffset;
                    }
                    catch
                    {
                    }

                    double slope = opPipe.Slope;

                    double Length2DC2C = opPipe.Length2DCenterToCenter;
                    double Length2DIn = opPipe.Length2DToInsideEdge;

                    double Length3DC2C = opPipe.Length3DCenterToCenter;
                    double Length3DIn = opPipe.Length3DToInsideEdge;

                    // An unattached end has a null structure id. Opening it throws, the empty
                    // catch absorbs that, and the name and handle stay empty strings.
                    ObjectId steOpId = opPipe.StartStructureId;
                    string stname = "";
                    string stHanStr = "";
                    try
                    {
                        Structure ste = (Structure)trans.GetObject( steOpId, OpenMode.ForRead );
                        stname = ste.Name;
                        stHanStr = ste.Handle.ToString();
                    }
                    catch
                    {
                    }

                    ObjectId endOpId = opPipe.EndStructureId;
                    string enname = "";
                    string enHanStr = "";
                    try
                    {
                        Structure end = (Structure)trans.GetObject( endOpId, OpenMode.ForRead );
                        enname = end.Name;
                        enHanStr = end.Handle.ToString();
                    }
                    catch
                    {
                    }

                    double wallThick = opPipe.WallThickness;

                    double radius = 0;
                    double angle = 0;
                    double endAngl = 0;
                    Point2d Cent2d;
                    // Curved pipes are detected by the text of SubEntityType. For them the center
                    // and counterclockwise start and end angles are derived. For other pipes the
                    // bearing becomes the angle, the end angle stays 0 and the center is reported
                    // as (0,0).
                    if ( "Curved" == opPipe.SubEntityType.ToString() )
                    {
                        radius = opPipe.Radius;

                        double Param0 = opPipe.StartParam;
                        double Param1 = opPipe.EndParam;
                        // The parameter halfway between start and end gives a third point on the
                        // arc, which together with the two ends fixes the circle.
                        double P = ( Param0 + Param1 ) / 2;
                        Point3d midPnt = opPipe.GetPointAtParam( P );

                        Arc3Pnts arcPnts = smArc3Pnts( opPipe.StartPoint, midPnt, opPipe.EndPoint );
                        Point3d stPnt = arcPnts.stPnt;
                        Point3d edPnt = arcPnts.edPnt;
                        Point3d radPnt = arcPnts.radPnt;

                        Cent2d = new Point2d( radPnt.X, radPnt.Y );

                        // Angles are taken from the center to the reordered ends, so angle to
                        // endAngl is always a counterclockwise sweep. For a pipe that turns
                        // clockwise, angle belongs to the pipe's end point and endAngl to its
                        // start point.
                        angle = smAngle( radPnt, stPnt );
                        endAngl = smAngle( radPnt, edPnt );
                    }
                    else
                    {
                        Cent2d = new Point2d( 0.0, 0.0 );
                        radius = 0;
                        angle = opPipe.Bearing;
                    }

                    Point3d spPnt3 = opPipe.StartPoint;

                    Point3d epPnt3 = opPipe.EndPoint;

                    // st is reused as a signed half-size: first minus half the inner width for the
                    // inside bottom, then plus half the outer width for the outside top. Both are
                    // applied to the centerline Z at each end. For example, Z 101.2 with inner
                    // width 0.6 and outer width 0.7 gives 100.9 and 101.55.
                    double st = -( innerWidth / 2 );
                    double sInBot = spPnt3.Z + st;
                    double eInBot = epPnt3.Z + st;

                    st = outerWidth / 2;
                    double sOutTop = spPnt3.Z + st;
                    double eOutTop = epPnt3.Z + st;

                    // The output list has 32 items in fixed positions that Lisp callers index. It
                    // opens with five strings: name, description, network, part size and material.
                    rBuf.Add( new TypedValue( (int)LispDataType.ListBegin ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, pname ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, Desc ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, netName ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, PartName ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, Material ) );

                    // Next come inner width, start invert, end invert, end offset, start offset
                    // and wall thickness. The end offset comes before the start offset.
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, innerWidth ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, pSInvert ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, pEInvert ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, pEOffSet ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, pSOffSet ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, wallThick ) );

                    // The lengths follow (2D and 3D center-to-center, then 2D and 3D inside-edge),
                    // then the slope.
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, Length2DC2C ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, Length3DC2C ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, Length2DIn ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, Length3DIn ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, slope ) );

                    // Planar start, end and arc center come next. They are followed by the outside
                    // top, centerline and inside bottom elevations, first for the start and then
                    // for the end.
                    rBuf.Add( new TypedValue( (int)LispDataType.Point2d, new Point2d( spPnt3.X, spPnt3.Y ) ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Point2d, new Point2d( epPnt3.X, epPnt3.Y ) ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Point2d, Cent2d ) );

                    rBuf.Add( new TypedValue( (int)LispDataType.Double, sOutTop ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, spPnt3.Z ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, sInBot ) );

                    rBuf.Add( new TypedValue( (int)LispDataType.Double, eOutTop ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, epPnt3.Z ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, eInBot ) );

                    // Radius, start angle and end angle from the branch above come next. The list
                    // closes with the start structure's name and handle, then the end structure's
                    // name and handle.
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, radius ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, angle ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, endAngl ) );

                    rBuf.Add( new TypedValue( (int)LispDataType.Text, stname ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, stHanStr ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, enname ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, enHanStr ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.ListEnd ) );

                    // The transaction only read objects, so commit changes nothing in the drawing.
                    trans.Commit();
                }
            }
            catch ( System.Exception ex )
            {
                ed.WriteMessage( "\nException Message is  : " + ex.Message.ToString() );
            }

            // When an exception was reported, the buffer built so far is still returned rather
            // than null.
            return rBuf;
        }
        //----------------------------------------------------------------//
        [LispFunction( "smPipeStructureUpdate" )]
        public bool smPipeStructureUpdate( ResultBuffer resBuf )
        {
            // Lisp call (smPipeStructureUpdate handle). It resizes the structures at both ends of
            // a pipe from their connected pipe depths. It returns true only when the transaction
            // reaches commit; argument errors and exceptions give false.
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            bool result = false;
            //--------------------------------//
            if ( resBuf == null )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return result;
            }
            //--------------------------------//
            Array resArray = resBuf.AsArray();
            int numOfArgs = resArray.Length;

            if ( numOfArgs < 1 )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return result;
            }

            if ( 1 < numOfArgs )
            {
                ed.WriteMessage( "\n; error: too many arguments " );
                return result;
            }

            TypedValue[] tVal = resBuf.AsArray();
            if ( tVal[0].TypeCode != (int)LispDataType.Text )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: stringp " + fStrObj + " " );
                return result;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            String pOID = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );

            try
            {
                using ( Autodesk.AutoCAD.DatabaseServices.Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    Int64 i64 = Convert.ToInt64( pOID, 16 );
                    Handle han = new Handle( i64 );

                    ObjectId opId = db.GetObjectId( false, han, 0 );
                    // The pipe itself is only read; the structures at its ends are opened for
                    // write below.
                    Pipe opPipe = (Pipe)trans.GetObject( opId, OpenMode.ForRead );

                    // Either end may be unattached. Its id is then null and that end is skipped.
                    ObjectId sumpOpId = opPipe.StartStructureId;
                    ObjectId riseOpId = opPipe.EndStructureId;

                    if (!sumpOpId.IsNull)
                    {
                        Structure strcSump = (Structure)trans.GetObject( sumpOpId, OpenMode.ForWrite );
                        // The current sump control mode is saved and switched to by-depth for the
                        // resize, then restored, so the structure keeps its original mode
                        // afterwards.
                        StructureControlSumpType strcSumpType = strcSump.ControlSumpBy;
						strcSump.ControlSumpBy = StructureControlSumpType.ByDepth;
						strcSump.ResizeByPipeDepths();
						strcSump.ControlSumpBy = strcSumpType;
                    }

                    if (!riseOpId.IsNull)
                    {
                        Structure strcRise = (Structure)trans.GetObject( riseOpId, OpenMode.ForWrite );
                        // Same save, switch, resize and restore sequence for the structure at the
                        // pipe's end.
                        StructureControlSumpType strcRiseType = strcRise.ControlSumpBy;
                        strcRise.ControlSumpBy = StructureControlSumpType.ByDepth;
						strcRise.ResizeByPipeDepths();
						strcRise.ControlSumpBy = strcRiseType;
                    }

                    // result is set just before commit. If anything above throws, the catch leaves
                    // it false.
                    result = true;
					trans.Commit();

                }
            }
            catch ( System.Exception ex )
            {
                ed.WriteMessage( "\nException Message is  : " + ex.Message.ToString() );
            }

            return result;
        }
        //----------------------------------------------------------------//
        [LispFunction( "smGetPipeElevAt" )]
        public ResultBuffer smGetPipeElevAt( ResultBuffer resBuf )
        {
            // Lisp call (smGetPipeElevAt handle x y). It finds the centerline point nearest to (x,
            // y) in plan and returns five elevations there. x and y must be Lisp reals, because
            // integers fail the Double type check.
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ResultBuffer rBuf = new ResultBuffer();
            //--------------------------------//
            if ( resBuf == null )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }
            //--------------------------------//
            Array resArray = resBuf.AsArray();
            int numOfArgs = resArray.Length;

            if ( numOfArgs < 3 )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }

            if ( 3 < numOfArgs )
            {
                ed.WriteMessage( "\n; error: too many arguments " );
                return null;
            }


            TypedValue[] tVal = resBuf.AsArray();

            if ( tVal[0].TypeCode != (int)LispDataType.Text )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: stringp " + fStrObj + " " );
                return null;
            }

            if ( tVal[1].TypeCode != (int)LispDataType.Double )
            {
                String fStrObj1 = Convert.ToString( ( (TypedValue)resArray.GetValue( 1 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: numberp: \n" + fStrObj1 + "\" " );
                return null;
            }

            if ( tVal[2].TypeCode != (int)LispDataType.Double )
            {
                String fStrObj2 = Convert.ToString( ( (TypedValue)resArray.GetValue( 2 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: numberp: \n" + fStrObj2 + "\" " );
                return null;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            String pOID = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );
            // The Double checks above guarantee that these unboxing casts succeed.
            double X = (double)( (TypedValue)resArray.GetValue( 1 ) ).Value;
            double Y = (double)( (TypedValue)resArray.GetValue( 2 ) ).Value;

            // The query point is placed at Z 0. Only its plan position matters, because both
            // closest-point searches below project along Z.
            Point3d inPnt = new Point3d(X, Y, 0.0);

            double inBotElev = 0;
            double elev = 0;

            double outTopElev = 0;
            double inTopElev = 0;
            double outBotElev = 0;

            try
            {
                using ( Autodesk.AutoCAD.DatabaseServices.Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    Int64 i64 = Convert.ToInt64( pOID, 16 );
                    Handle han = new Handle( i64 );

                    ObjectId opId = db.GetObjectId( false, han, 0 );
                    Pipe opPipe = (Pipe)trans.GetObject( opId, OpenMode.ForRead );

                    double InHei = opPipe.InnerHeight;
                    double OutHei = opPipe.OuterHeight;

                    // The 3D center-to-center length is used later, with the end Z difference, to
                    // get the pipe's inclination.
                    double lenC2C = opPipe.Length3DCenterToCenter;

                    Point3d pstaPnt = opPipe.StartPoint;
                    Point3d peEntPnt = opPipe.EndPoint;

                    Point3d cntpnt = new Point3d();
                    Point3d stAPnt = new Point3d();
                    Point3d ctAPnt = new Point3d();
                    Point3d enAPnt = new Point3d();

                    // Projecting along the Z axis makes the search find the point whose plan
                    // position is nearest the query, whatever the heights.
                    Vector3d vec = new Vector3d( 0, 0, 1 );

                    // A radius of exactly 0 marks a straight pipe.
                    if ( 0 == opPipe.Radius )
                    {
                        // A temporary Line, never added to the database, joins the two 3D
                        // centerline ends. With extend set to false the result is clamped to the
                        // segment, and its Z is the centerline height at that point.
                        Line line = new Line( pstaPnt, peEntPnt );
                        cntpnt = line.GetClosestPointTo( inPnt, vec, false );
                        line.Dispose();
                    }
                    else
                    {
                        double Param0 = opPipe.StartParam;
                        double Param1 = opPipe.EndParam;
                        double ParamM = ( Param0 + Param1 ) / 2;
                        Point3d midPnt = opPipe.GetPointAtParam( ParamM );

                        // The slope's sign is forced to match the end heights: positive when the
                        // end is higher than the start, negative when it is lower, and unchanged
                        // when the ends are level.
                        double slope = opPipe.Slope;

                        double Z0 = pstaPnt.Z;
                        double Z1 = peEntPnt.Z;
                        if ( Z0 < Z1 )
                        {
                            if ( slope < 0 ) slope = -slope;
                        }
                        else
                        {
                            if ( Z1 < Z0 )
                            {
                                if ( 0 < slope ) slope = -slope;
                            };
                        }

                        // The arc points are flattened to Z 0 and ordered counterclockwise, so the
                        // temporary Arc below starts at stAPnt, which may be the pipe's start or
                        // its end.
                        Arc3Pnts arcPnts = smArc3Pnts( pstaPnt, midPnt, peEntPnt );
                        stAPnt = arcPnts.stPnt;
                        enAPnt = arcPnts.edPnt;
                        ctAPnt = arcPnts.radPnt;

                        double radi = opPipe.Radius;

                        double ang01 = smAngle( ctAPnt, stAPnt );
                        double ang02 = smAngle( ctAPnt, enAPnt );

                        // A temporary Arc in the XY plane, built from the center, the pipe radius
                        // and the counterclockwise angles. It is not added to the database.
                        Arc arc = new Arc( ctAPnt, radi, ang01, ang02 );
                        cntpnt = arc.GetClosestPointTo( inPnt, vec, false );

                        cntpnt = arc.GetClosestPointTo( inPnt, false );

                        // Distance along the arc from its counterclockwise start to the nearest
                        // point.
                        double distInvert = arc.GetDistAtPoint( cntpnt );
                        arc.Dispose();
                        double L2 = opPipe.Length2DCenterToCenter;

                        // If the counterclockwise start is the pipe's start in plan, the arc
                        // distance is already measured from the pipe start. Exact equality works
                        // because smArc3Pnts stores copies of the flattened input points.
                        if ( ( pstaPnt.X == stAPnt.X ) && ( pstaPnt.Y == stAPnt.Y ) )
                        {
                            double pntZ = pstaPnt.Z + ( slope * distInvert );
                            cntpnt = new Point3d( cntpnt.X, cntpnt.Y, pntZ );
                        }
                        else
                        {
                            // Otherwise the distance runs from the pipe end, and L2 − distInvert
                            // converts it. For example, L2 40 and distInvert 10 give 30 from the
                            // start, and start Z 100 with slope −0.01 then gives 99.7.
                            double pntZ1 = pstaPnt.Z + ( slope * ( L2 - distInvert ) );
                            cntpnt = new Point3d( cntpnt.X, cntpnt.Y, pntZ1 );
                        }
                    }

                    double z;
                    double zHeig;

                    // zHeig starts as minus half the inner height and is scaled by the cosine of
                    // the pipe's inclination slo, taken from the end height difference over the 3D
                    // length.
                    zHeig = -( InHei / 2 );
                    double slo = Math.Asin( ( peEntPnt.Z - pstaPnt.Z ) / lenC2C );

                    // For example, ends 3 apart in height over a 3D length of 5 give sin 0.6 and
                    // cos 0.8. An inner height of 1.0 then gives zHeig −0.4, so the inside bottom
                    // is 0.4 below the center and the inside top 0.4 above. A zero 3D length makes
                    // slo NaN.
                    zHeig = zHeig * Math.Cos( slo );

                    inBotElev = zHeig + cntpnt.Z;
                    inTopElev = -zHeig + cntpnt.Z;
                    elev = cntpnt.Z;

                    // The outside top and bottom use half the outer height with the same cosine
                    // factor.
                    z = OutHei / 2;
                    z = z * Math.Cos( slo );
                    outTopElev = cntpnt.Z + z;
                    outBotElev = cntpnt.Z - z;

                    // Returns (outerTop innerTop center innerBottom outerBottom), highest first.
                    rBuf.Add( new TypedValue( (int)LispDataType.ListBegin) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, outTopElev ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, inTopElev ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, elev ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, inBotElev ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, outBotElev ) );

                    rBuf.Add( new TypedValue( (int)LispDataType.ListEnd ) );

                    trans.Commit();
                }
            }
            catch ( System.Exception ex )
            {
                ed.WriteMessage( "\nException Message is  : " + ex.Message.ToString() );
            }
            // When an exception was reported, the buffer is returned empty rather than null.
            return rBuf;
        }
                //----------------------------------------------------------------//
        [LispFunction( "smGetPipeNear" )]
        public string smGetPipeEnd( ResultBuffer resBuf )
        {
            // Lisp call (smGetPipeNear handle point). It returns "start" or "end" for whichever
            // pipe end lies nearer a picked point. The handle may name a pipe in plan or a part
            // shown in a profile view. Any other object, or a pick outside every profile view that
            // shows the part, returns null.
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            string rVal = null;

            //--------------------------------//
            if ( resBuf == null )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }
            //--------------------------------//
            Array resArray = resBuf.AsArray();
            int numOfArgs = resArray.Length;

            if ( numOfArgs < 2 )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }

            if ( 2 < numOfArgs )
            {
                ed.WriteMessage( "\n; error: too many arguments " );
                return null;
            }

            TypedValue[] tVal = resBuf.AsArray();

            if ( tVal[0].TypeCode != (int)LispDataType.Text )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: stringp " + fStrObj + " " );
                return null;
            }

            // The point may be 2D or 3D; a 2D point gets Z 0.
            if ( ( tVal[1].TypeCode != (int)LispDataType.Point3d )
                 && ( tVal[1].TypeCode != (int)LispDataType.Point2d ) )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 1 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: listp \"" + fStrObj + "\" " );
                return null;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            String pOID = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );

            Point3d inPnt = new Point3d();
            if ( tVal[1].TypeCode == (int)LispDataType.Point3d )
            {
                inPnt = (Point3d)tVal[1].Value;
            }
            else
            {
                if ( tVal[1].TypeCode == (int)LispDataType.Point2d )
                {
                    Point2d inPnt2 = (Point2d)tVal[1].Value;
                    inPnt = new Point3d( inPnt2.X, inPnt2.Y, 0.0 );
                }
            }

            try
            {
                using ( Autodesk.AutoCAD.DatabaseServices.Transaction trans =
                    HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    Int64 i64 = Convert.ToInt64( pOID, 16 );
                    Handle han = new Handle( i64 );

                    ObjectId opId = db.GetObjectId( false, han, 0 );

                    Autodesk.AutoCAD.DatabaseServices.DBObject dbO = trans.GetObject( opId, OpenMode.ForRead );

                    Point3d spPnt;
                    Point3d epPnt;
                    double distC2C = 0.0;
                    double distC2C1 = 0.0;

                    // Z is zeroed so that all distances below compare in plan only.
                    inPnt = new Point3d( inPnt.X, inPnt.Y, 0.0 );

                    Pipe opPipe = dbO as Pipe;
                    if ( opPipe != null )
                    {
                        spPnt = opPipe.StartPoint;
                        epPnt = opPipe.EndPoint;

                        spPnt = new Point3d( spPnt.X, spPnt.Y, 0.0 );
                        epPnt = new Point3d( epPnt.X, epPnt.Y, 0.0 );

                        // Ties go to "start" because the comparison uses <=.
                        distC2C = inPnt.DistanceTo( spPnt );
                        distC2C1 = inPnt.DistanceTo( epPnt );
                        if ( distC2C <= distC2C1 )
                        {
                            rVal = "start";
                        }
                        else
                        {
                            rVal = "end";
                        }
                    }

                    // For a profile-view part, the pick is tested against each profile view that
                    // displays its model part. Every view whose station and elevation range
                    // contains the pick recomputes the answer, so the last matching view wins.
                    ProfileViewPart pfPipe = dbO as ProfileViewPart;
                    if ( pfPipe != null )
                    {
                        Part opPipeModel = (Part)trans.GetObject( pfPipe.ModelPartId, OpenMode.ForRead, false );
                        ObjectIdCollection pvIds = opPipeModel.GetProfileViewsDisplayingMe();

                        foreach ( ObjectId opIdPV in pvIds )
                        {
                            Extents3d extnts = pfPipe.GeometricExtents;
                            double cVwX = ( ( extnts.MaxPoint.X - extnts.MinPoint.X ) / 2 ) + extnts.MinPoint.X;
                            double cVwY = ( ( extnts.MaxPoint.Y - extnts.MinPoint.Y ) / 2 ) + extnts.MinPoint.Y;

                            ProfileView pv = (ProfileView)trans.GetObject( opIdPV, OpenMode.ForRead, false );
                            double StarSta = 0;
                            double StarElev = 0;
                            // Converts the pick from drawing XY into this view's station and
                            // elevation.
                            pv.FindStationAndElevationAtXY( inPnt.X, inPnt.Y, ref StarSta, ref StarElev );

                            double viewEndSta = pv.StationEnd;
                            double viewStartSta = pv.StationStart;
                            double viewMaxElev = pv.ElevationMax;
                            double viewMinElev = pv.ElevationMin;
                            double Align_Offset = 0;

                            if ( StarElev >= viewMinElev
                                && StarElev <= viewMaxElev
                                && StarSta >= viewStartSta
                                && StarSta <= viewEndSta )
                            {
                                double X_Pnt = 0.0;
                                double Y_Pnt = 0.0;

                                // Only pipes are measured; for a structure shown in a profile
                                // view, rVal is left null.
                                Pipe opPipeM = opPipeModel as Pipe;
                                if ( opPipeM != null )
                                {
                                    ObjectId alignID = pv.AlignmentId;
                                    Alignment align = (Alignment)trans.GetObject( alignID, OpenMode.ForRead, false );

                                    spPnt = opPipeM.StartPoint;
                                    StarElev = spPnt.Z;
                                    // Each pipe end is converted to a station on the view's
                                    // alignment, paired with that end's centerline Z, and mapped
                                    // back to drawing XY inside the view. The pick is then
                                    // compared with those two profile positions.
                                    align.StationOffset( spPnt.X, spPnt.Y, ref StarSta, ref Align_Offset );
                                    pv.FindXYAtStationAndElevation( StarSta, StarElev, ref X_Pnt, ref Y_Pnt );
                                    spPnt = new Point3d( X_Pnt, Y_Pnt, 0.0 );

                                    epPnt = opPipeM.EndPoint;
                                    StarElev = epPnt.Z;
                                    align.StationOffset( epPnt.X, epPnt.Y, ref StarSta, ref Align_Offset );
                                    pv.FindXYAtStationAndElevation( StarSta, StarElev, ref X_Pnt, ref Y_Pnt );
                                    epPnt = new Point3d( X_Pnt, Y_Pnt, 0.0 );

                                    distC2C = inPnt.DistanceTo( spPnt );
                                    distC2C1 = inPnt.DistanceTo( epPnt );
                                    if ( distC2C <= distC2C1 )
                                    {
                                        rVal = "start";
                                    }
                                    else
                                    {
                                        rVal = "end";
                                    }
                                }
                            }
                        }
                    }
                    dbO.Dispose();
                    trans.Commit();
                }
            }
            catch ( System.Exception ex )
            {
                ed.WriteMessage( "\nException Message is  : " + ex.Message.ToString() );
            }
            // Null comes back when no branch matched or when an exception was reported.
            return rVal;
        }
        //----------------------------------------------------------------//
        [LispFunction( "smGetPartProfielViewName" )]
        public string smGetProfielViewName( ResultBuffer resBuf )
        {
            // Lisp call (smGetPartProfielViewName handle point). It returns the name of a profile
            // view that displays the given profile-view part and contains the pick within its
            // station and elevation range. When several views match, the last one in the
            // collection wins. Any other object, or no match, returns null.
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            string rVal = null;

            //--------------------------------//
            if ( resBuf == null )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }
            //--------------------------------//
            Array resArray = resBuf.AsArray();
            int numOfArgs = resArray.Length;

            if ( numOfArgs < 2 )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }

            if ( 2 < numOfArgs )
            {
                ed.WriteMessage( "\n; error: too many arguments " );
                return null;
            }

            TypedValue[] tVal = resBuf.AsArray();

            if ( tVal[0].TypeCode != (int)LispDataType.Text )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: stringp " + fStrObj + " " );
                return null;
            }

            if ( ( tVal[1].TypeCode != (int)LispDataType.Point3d )
                 && ( tVal[1].TypeCode != (int)LispDataType.Point2d ) )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 1 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: listp \"" + fStrObj + "\" " );
                return null;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            String pOID = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );

            Point3d inPnt = new Point3d();
            if ( tVal[1].TypeCode == (int)LispDataType.Point3d )
            {
                inPnt = (Point3d)tVal[1].Value;
            }
            else
            {
                if ( tVal[1].TypeCode == (int)LispDataType.Point2d )
                {
                    Point2d inPnt2 = (Point2d)tVal[1].Value;
                    inPnt = new Point3d( inPnt2.X, inPnt2.Y, 0.0 );
                }
            }

            try
            {
                using ( Autodesk.AutoCAD.DatabaseServices.Transaction trans =
                    HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    Int64 i64 = Convert.ToInt64( pOID, 16 );
                    Handle han = new Handle( i64 );

                    ObjectId opId = db.GetObjectId( false, han, 0 );

                    Autodesk.AutoCAD.DatabaseServices.DBObject dbO = trans.GetObject( opId, OpenMode.ForRead );

                    ProfileViewPart pfPipe = dbO as ProfileViewPart;
                    if ( pfPipe != null )
                    {
                        Part opPipeModel = (Part)trans.GetObject( pfPipe.ModelPartId, OpenMode.ForRead, false );
                        ObjectIdCollection pvIds = opPipeModel.GetProfileViewsDisplayingMe();

                        foreach ( ObjectId opIdPV in pvIds )
                        {
                            ProfileView pv = (ProfileView)trans.GetObject( opIdPV, OpenMode.ForRead, false );
                            double StarSta = 0;
                            double StarElev = 0;
                            // The pick is converted to this view's station and elevation and
                            // compared with the view's limits, edges included.
                            pv.FindStationAndElevationAtXY( inPnt.X, inPnt.Y, ref StarSta, ref StarElev );

                            double viewEndSta = pv.StationEnd;
                            double viewStartSta = pv.StationStart;
                            double viewMaxElev = pv.ElevationMax;
                            double viewMinElev = pv.ElevationMin;

                            if ( StarElev >= viewMinElev
                                && StarElev <= viewMaxElev
                                && StarSta >= viewStartSta
                                && StarSta <= viewEndSta )
                            {
                                rVal = pv.Name;
                            }
                        }
                    }
                    dbO.Dispose();
                    trans.Commit();
                }
            }
            catch ( System.Exception ex )
            {
                ed.WriteMessage( "\nException Message is  : " + ex.Message.ToString() );
            }
            return rVal;
        }
        //----------------------------------------------------------------//
        [LispFunction( "smSetPipeElev" )]
        public bool smSetPipeElev( ResultBuffer resBuf )
        {
            // Lisp call (smSetPipeElev handle startZ endZ). It moves the two centerline ends of a
            // pipe to new heights and keeps their plan positions. Both heights must be Lisp reals.
            // It returns true only when the change is committed.
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            bool result = false;
            //--------------------------------//
            if ( resBuf == null )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return false;
            }
            //--------------------------------//
            Array resArray = resBuf.AsArray();
            int numOfArgs = resArray.Length;

            if ( numOfArgs < 3 )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return false;
            }

            if ( 3 < numOfArgs )
            {
                ed.WriteMessage( "\n; error: too many arguments " );
                return false;
            }

            TypedValue[] tVal = resBuf.AsArray();

            if ( tVal[0].TypeCode != (int)LispDataType.Text )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: stringp " + fStrObj + " " );
                return false;
            }

            if ( tVal[1].TypeCode != (int)LispDataType.Double )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 1 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: numberp \"" + fStrObj + "\" " );
                return false;
            }

            if ( tVal[2].TypeCode != (int)LispDataType.Double )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 2 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: numberp \"" + fStrObj + "\" " );
                return false;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            String pOID = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );
            double spvert = (double)( (TypedValue)resArray.GetValue( 1 ) ).Value;
            double epvert = (double)( (TypedValue)resArray.GetValue( 2 ) ).Value;

            try
            {
                using ( Autodesk.AutoCAD.DatabaseServices.Transaction trans =
                    HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    Int64 i64 = Convert.ToInt64( pOID, 16 );
                    Handle han = new Handle( i64 );

                    ObjectId opId = db.GetObjectId( false, han, 0 );
                    // Opened for write because StartPoint and EndPoint are assigned below. A
                    // handle to a non-pipe fails the cast, which is reported, and result stays
                    // false.
                    Pipe opPipe = (Pipe)trans.GetObject( opId, OpenMode.ForWrite );

                    Point3d pstaPnt = opPipe.StartPoint;
                    Point3d peEntPnt = opPipe.EndPoint;

                    // Only Z changes. For example, start (10,20,101) with startZ 100.5 becomes
                    // (10,20,100.5). The value sets the centerline height, not the invert.
                    pstaPnt = new Point3d( pstaPnt.X, pstaPnt.Y, spvert );
                    peEntPnt = new Point3d( peEntPnt.X, peEntPnt.Y, epvert );

                    opPipe.StartPoint = pstaPnt;
                    opPipe.EndPoint = peEntPnt;

                    result = true;

                    trans.Commit();
                }
            }
            catch ( System.Exception ex )
            {
                ed.WriteMessage( "\nException Message is  : " + ex.Message.ToString() );
            }
            return result;
        }
        //----------------------------------------------------------------//
        [LispFunction( "smSetPipePoint" )]
        public bool smSetPipePoint( ResultBuffer resBuf )
        {
            // Lisp call (smSetPipePoint handle startPt endPt). It moves both ends of a pipe. A 3D
            // point sets that end fully; a 2D point sets the plan position and keeps the end's
            // current height. It returns true only when committed.
            Autodesk.AutoCAD.EditorInput.Editor ed =
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            bool result = false;
            //--------------------------------//
            if ( resBuf == null )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return false;
            }
            //--------------------------------//
            Array resArray = resBuf.AsArray();
            int numOfArgs = resArray.Length;

            if ( numOfArgs < 3 )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return false;
            }

            if ( 3 < numOfArgs )
            {
                ed.WriteMessage( "\n; error: too many arguments " );
                return false;
            }

            TypedValue[] tVal = resBuf.AsArray();

            if ( tVal[0].TypeCode != (int)LispDataType.Text )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: stringp " + fStrObj + " " );
                return false;
            }

            if ( ( tVal[1].TypeCode != (int)LispDataType.Point3d ) &&
                ( tVal[1].TypeCode != (int)LispDataType.Point2d ) )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 1 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: 2D/3D point: " + fStrObj + " " );
                return false;
            }

            if ( ( tVal[2].TypeCode != (int)LispDataType.Point3d ) &&
                ( tVal[2].TypeCode != (int)LispDataType.Point2d ) )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 2 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: 2D/3D point: " + fStrObj + " " );
                return false;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            String pOID = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );

            // Both points start at the origin; the type checks above ensure each is overwritten by
            // one of the branches below.
            Point3d spoint = new Point3d();
            Point3d epoint = new Point3d();

            if ( tVal[1].TypeCode == (int)LispDataType.Point3d )
            {
                spoint = (Point3d)tVal[1].Value;
            }
            else
            {
                if ( tVal[1].TypeCode == (int)LispDataType.Point2d )
                {
                    Point2d spoint1 = (Point2d)tVal[1].Value;
                    spoint = new Point3d( spoint1.X, spoint1.Y, 0.0 );
                }
            }

            if ( tVal[2].TypeCode == (int)LispDataType.Point3d )
            {
                epoint = (Point3d)tVal[2].Value;
            }
            else
            {
                if ( tVal[2].TypeCode == (int)LispDataType.Point2d )
                {
                    Point2d epoint1 = (Point2d)tVal[2].Value;
                    epoint = new Point3d( epoint1.X, epoint1.Y, 0.0 );
                }
            }


            // The coordinates are split out so that a 2D end's Z, provisionally 0, can be replaced
            // once the pipe is open.
            double spX = spoint.X;
            double spY = spoint.Y;
            double spZ = spoint.Z;
            double epX = epoint.X;
            double epY = epoint.Y;
            double epZ = epoint.Z;

            try
            {
                using ( Autodesk.AutoCAD.DatabaseServices.Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    Int64 i64 = Convert.ToInt64( pOID, 16 );
                    Handle han = new Handle( i64 );

                    ObjectId opId = db.GetObjectId( false, han, 0 );
                    Pipe opPipe = (Pipe)trans.GetObject( opId, OpenMode.ForWrite );

                    // Existing heights are read before either end moves. For example, a 2D start
                    // (10 20) on a pipe whose start is at Z 105 becomes (10,20,105).
                    if ( tVal[1].TypeCode == (int)LispDataType.Point2d )
                    {
                        spZ = opPipe.StartPoint.Z;
                    }
                    if ( tVal[2].TypeCode == (int)LispDataType.Point2d )
                    {
                        epZ = opPipe.EndPoint.Z;
                    }

                    spoint = new Point3d( spX, spY, spZ );
                    epoint = new Point3d( epX, epY, epZ );

                    // Start is assigned before end, each from a fully built point.
                    opPipe.StartPoint = spoint;
                    opPipe.EndPoint = epoint;

                    result = true;

                    trans.Commit();
                }
            }
            catch ( System.Exception ex )
            {
                ed.WriteMessage( "\nException Message is  : " + ex.Message.ToString() );
            }
            return result;
        }
        //----------------------------------------------------------------//
        [LispFunction( "smGetStructureData" )]
        public ResultBuffer smGetStructureData( ResultBuffer resBuf )
        {
            // Lisp call (smGetStructureData handle). It returns a nested list describing a
            // structure and every pipe connected to it. Properties the structure cannot supply are
            // replaced by fallbacks: empty text, 0 or −99999.
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ResultBuffer rBuf = new ResultBuffer();
            //--------------------------------//
            if ( resBuf == null )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }
            //--------------------------------//
            Array resArray = resBuf.AsArray();
            int numOfArgs = resArray.Length;

            if ( numOfArgs < 1 )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }

            if ( 1 < numOfArgs )
            {
                ed.WriteMessage( "\n; error: too many arguments " );
                return null;
            }

            TypedValue[] tVal = resBuf.AsArray();
            if ( tVal[0].TypeCode != (int)LispDataType.Text )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: stringp " + fStrObj + " " );
                return null;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            String pOID = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );

            try
            {
                using ( Autodesk.AutoCAD.DatabaseServices.Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    Int64 i64 = Convert.ToInt64( pOID, 16 );
                    Handle han = new Handle( i64 );

                    ObjectId opId = db.GetObjectId( false, han, 0 );
                    Structure opStruc = (Structure)trans.GetObject( opId, OpenMode.ForRead );

                    string pname = opStruc.Name;
                    string Desc = opStruc.Description;
                    string netName = opStruc.NetworkName;
                    string PartName = string.Empty;
                    bool sizeNotExist = false;
                    // A part size name read that throws marks the structure as having no size,
                    // which later lowers the reported sump.
                    try
                    {
                        PartName = opStruc.PartSizeName;
                    }
                    catch
                    {
                        PartName = string.Empty;
                        sizeNotExist = true;
                    }
                    string Material = opStruc.Material;

                    double pdia = opStruc.InnerDiameterOrWidth;
                    // An inner diameter of 0 falls back to the overall diameter or width, or to 0
                    // if that read throws.
                    if ( 0 == pdia )
                    {
                        try
                        {
                            pdia = opStruc.DiameterOrWidth;
                        }
                        catch
                        {
                            pdia = 0;
                        }
                    }
                    // pldh defaults to the diameter and is replaced by the inner length when that
                    // read succeeds. It appears near the end of the list and drives the sump
                    // adjustment.
                    double pldh = pdia;
                    try
                    {
                        pldh = opStruc.InnerLength;
                    }
                    catch
                    {
                        pldh = pdia;
                    }

                    double orien = opStruc.Rotation;
                    BoundingShapeType bckType = opStruc.BoundingShape;
                    string bcktype = bckType.ToString();

                    // −99999 marks a station or offset whose read throws.
                    double X = -99999;
                    try
                    {
                        X = opStruc.Station;
                    }
                    catch
                    {
                        X = -99999;
                    }

                    double Y = -99999;
                    try
                    {
                        Y = opStruc.Offset;
                    }
                    catch
                    {
                        Y = -99999;
                    }


                    double rimElev = opStruc.RimElevation;
                    double sumpElev = opStruc.SumpElevation;
                    // When no part size was found, the sump is lowered by pldh. For example, sump
                    // 95.0 with pldh 1.2 reports 93.8.
                    if (sizeNotExist)
                    {
                        sumpElev -=  pldh;
                    }
                    double floorThick = 0.0;
                    try
                    {
                        floorThick = opStruc.FloorThickness;
                    }
                    catch
                    {
                        floorThick = 0.0;
                    }
                    double wallThick = 0.0;
                    try
                    {
                        wallThick = opStruc.WallThickness;
                    }
                    catch
                    {
                        wallThick = 0.0;
                    }
                    // The plan location is used below to decide which end of each connected pipe
                    // touches this structure.
                    Point2d loc = new Point2d(  opStruc.Location.X, opStruc.Location.Y );

                    int num = opStruc.ConnectedPipesCount;
                    List<String> handles = new List<string>();
                    List<string> efName = new List<string>();
                    List<double> invert = new List<double>();
                    List<double> wt = new List<double>();
                    List<Point2d> ptLoc = new List<Point2d>();

                    // For each connection index, the pipe is read together with the structure's
                    // invert depth for that same index. The five lists stay parallel by index.
                    for ( int i = 0; i < num; i++ )
                    {
                        ObjectId pipOpId = opStruc.get_ConnectedPipe( i );
                        Pipe pip = (Pipe)trans.GetObject( pipOpId, OpenMode.ForRead );
                        Handle handl = pip.Handle;
                        string handStr = handl.ToString();
                        string efname = pip.Name;
                        Point3d sPnt3 = pip.StartPoint;
                        Point3d ePnt3 = pip.EndPoint;
                        double thick = pip.WallThickness;

                        Point2d spPnt3 = new Point2d( sPnt3.X, sPnt3.Y );
                        Point2d epPnt3 = new Point2d( ePnt3.X, ePnt3.Y );

                        double inVert = opStruc.get_PipeInvertDepth( i );
                        // The invert depth is measured down from the rim. For example, rim 100.0
                        // and depth 2.5 give an invert elevation of 97.5.
                        double endElev = rimElev - inVert;
                        handles.Add( handStr );
                        efName.Add( efname );
                        invert.Add( endElev );
                        wt.Add( thick );

                        // The pipe end nearer the structure location in plan is kept. Equal
                        // distances pick the pipe's end point because the comparison is strict.
                        if ( loc.GetDistanceTo( spPnt3 ) < loc.GetDistanceTo( epPnt3 ) )
                        {
                            ptLoc.Add( spPnt3 );
                        }
                        else
                        {
                            ptLoc.Add( epPnt3 );
                        }
                    }

                    // The list holds name, description, network, part size, material, diameter,
                    // station, offset, rim, sump, floor thickness, wall thickness and location.
                    // These are followed by the pipe sublist, then inner length, rotation and
                    // bounding shape text.
                    rBuf.Add( new TypedValue( (int)LispDataType.ListBegin ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, pname ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, Desc ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, netName ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, PartName ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, Material ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, pdia ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, X ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, Y ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, rimElev ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, sumpElev ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, floorThick ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, wallThick ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Point2d, loc ) );

                    rBuf.Add( new TypedValue( (int)LispDataType.ListBegin ) );
                    // One (name handle invert wallThickness nearEnd) entry per connected pipe.
                    // With no pipes the sublist is empty but still present, so later positions do
                    // not shift.
                    for ( int i = 0; i < num; i++ )
                    {
                        rBuf.Add( new TypedValue( (int)LispDataType.ListBegin ) );
                        rBuf.Add( new TypedValue( (int)LispDataType.Text, efName[i] ) );
                        rBuf.Add( new TypedValue( (int)LispDataType.Text, handles[i] ) );
                        rBuf.Add( new TypedValue( (int)LispDataType.Double, invert[i] ) );
                        rBuf.Add( new TypedValue( (int)LispDataType.Double, wt[i] ) );
                        rBuf.Add( new TypedValue( (int)LispDataType.Point2d, ptLoc[i] ) );
                        rBuf.Add( new TypedValue( (int)LispDataType.ListEnd ) );
                    }
                    rBuf.Add( new TypedValue( (int)LispDataType.ListEnd ) );

                    rBuf.Add( new TypedValue( (int)LispDataType.Double, pldh ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Double, orien ) );
                    rBuf.Add( new TypedValue( (int)LispDataType.Text, bcktype ) );

                    rBuf.Add( new TypedValue( (int)LispDataType.ListEnd ) );

                    trans.Commit();
                }
            }
            catch ( System.Exception ex )
            {
                ed.WriteMessage( "\nException Message is  : " + ex.Message.ToString() );
            }

            return rBuf;
        }
        //----------------------------------------------------------------//
        [LispFunction( "smGetNetworkName" )]
        public string smGetNetworkName( ResultBuffer resBuf )
        {
            // Lisp call (smGetNetworkName handle). It returns the network name of a structure,
            // pipe or profile-view part. Any other object, or an exception, yields an empty
            // string.
            Autodesk.AutoCAD.EditorInput.Editor ed =Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            //--------------------------------//
            if ( resBuf == null )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }
            //--------------------------------//
            Array resArray = resBuf.AsArray();
            int numOfArgs = resArray.Length;

            if ( numOfArgs < 1 )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return null;
            }

            if ( 1 < numOfArgs )
            {
                ed.WriteMessage( "\n; error: too many arguments " );
                return null;
            }

            TypedValue[] tVal = resBuf.AsArray();
            if ( tVal[0].TypeCode != (int)LispDataType.Text )
            {
                String fStrObj = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );
                ed.WriteMessage( "\n; error: bad argument type: stringp " + fStrObj + " " );
                return null;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            String pOID = Convert.ToString( ( (TypedValue)resArray.GetValue( 0 ) ).Value );

            String networkName = "";

            try
            {
                using ( Autodesk.AutoCAD.DatabaseServices.Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    Int64 i64 = Convert.ToInt64( pOID, 16 );
                    Handle han = new Handle( i64 );

                    ObjectId opId = db.GetObjectId( false, han, 0 );

                    Autodesk.AutoCAD.DatabaseServices.DBObject dbO = trans.GetObject( opId, OpenMode.ForRead );

                    Structure opStruc = dbO as Structure;
                    if ( opStruc != null )
                    {
                        networkName = opStruc.NetworkName;
                    }

                    Pipe opPipe = dbO as Pipe;
                    if ( opPipe != null )
                    {
                        networkName = opPipe.NetworkName;
                    }

                    // A profile-view part reports the network of the model part it displays.
                    ProfileViewPart pvEnt = dbO as ProfileViewPart;
                    if ( pvEnt != null )
                    {
                        ObjectId pid = pvEnt.ModelPartId;
                        Part pvPart = trans.GetObject( pid, OpenMode.ForRead ) as Part;
                        if ( pvPart != null )
                        {
                            networkName = pvPart.NetworkName;
                        }
                    }

                    trans.Commit();
                }
            }
            catch ( System.Exception ex )
            {
                ed.WriteMessage( "\nException Message is  : " + ex.Message.ToString() );
            }

            return networkName;
        }
        //----------------------------------------------------------------//
        [LispFunction( "smSetPointGroups" )]
        public bool smSetPointGroups( ResultBuffer resBuf )
        {
            // Lisp call (smSetPointGroups ...). It moves named point groups to the front of the
            // drawing's point group draw order, in the order given, and keeps all other groups
            // after them in their current order. It returns true after commit and false on bad
            // arguments or an exception.
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            List<String> groupNamList = new List<string>();
            //--------------------------------//
            if ( resBuf == null )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return false;
            }
            //--------------------------------//
            Array resArray = resBuf.AsArray();
            int numOfArgs = resArray.Length;

            // At least three elements are required, which leaves room for one name between the
            // first and last elements.
            if ( numOfArgs < 3 )
            {
                ed.WriteMessage( "\n; error: too few arguments " );
                return false;
            }

            TypedValue[] tVal = resBuf.AsArray();
            // Names are read from positions 1 to count−2, so the first and last elements are
            // skipped. A quoted Lisp list of names arrives with its begin and end markers in
            // exactly those slots; for example, '("A" "B") gives four elements and two names.
            int cnt = numOfArgs - 2;
            for ( int i = 1; i <= cnt; i++ )
            {
                if ( ( tVal[i].TypeCode != (int)LispDataType.Text )
                    )
                {
                    String fStrObj2 = Convert.ToString( ( (TypedValue)resArray.GetValue( i ) ).Value );
                    ed.WriteMessage( "\n; error: bad argument type: stringp " + fStrObj2 + " " );
                    return false;
                }
                groupNamList.Add( Convert.ToString( ( (TypedValue)resArray.GetValue( i ) ).Value ) );
            }

            try
            {
                using ( Autodesk.AutoCAD.DatabaseServices.Transaction trans =
                    HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    CivilDocument cDoc = CivilApplication.ActiveDocument;
                    PointGroupCollection pGroups = cDoc.PointGroups;
                    // DrawOrder is read once. The new order is built as a separate collection and
                    // assigned back whole.
                    ObjectIdCollection persentPointG = pGroups.DrawOrder;
                    ObjectIdCollection newOpIdCol = new ObjectIdCollection();
                    foreach ( String groupName in groupNamList )
                    {
                        // Unknown names are reported and skipped without failing the call.
                        if ( pGroups.Contains( groupName ) )
                        {
                            // The group's id is found by matching names against the current draw
                            // order.
                            foreach ( ObjectId opId in persentPointG )
                            {
                                PointGroup pGr = (PointGroup)trans.GetObject( opId, OpenMode.ForRead );
                                if ( groupName == pGr.Name )
                                {
                                    newOpIdCol.Add( opId );
                                }
                            }
                        }
                        else
                        {
                            ed.WriteMessage( "\nPoint Group <"+ groupName +"> not found. ");
                        }
                    }

                    // Each existing group not already placed is appended in its current order. For
                    // example, current A, B, C with names C and A gives C, A, B.
                    foreach ( ObjectId opId in persentPointG )
                    {
                        if ( !newOpIdCol.Contains( opId ) )
                        {
                            newOpIdCol.Add( opId );
                        }

                        PointGroup pGr = (PointGroup)trans.GetObject( opId, OpenMode.ForRead );
                    }

                    // Assigning the rebuilt collection applies the new order within the
                    // transaction.
                    pGroups.DrawOrder = newOpIdCol;
                    trans.Commit();
                }
                // true is returned only after the using block has committed and disposed the
                // transaction.
                return true;
            }
            catch ( System.Exception ex )
            {
                ed.WriteMessage( "\nException Message is  : " + ex.Message.ToString() );
                return false;
            }
        }
        //----------------------------------------------------------------//
        [LispFunction( "smGetPointGroups" )]
        public ResultBuffer smGetPointGroups( ResultBuffer resBuf )
        {
            // Lisp call (smGetPointGroups) with no arguments. It returns the point group names in
            // the current draw order.
            Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ResultBuffer rBuf = new ResultBuffer();
            int count = 0;
            //--------------------------------//
            if ( resBuf != null )
            {
                // A non-null buffer means at least one argument was passed.
                ed.WriteMessage( "\n; error: too many arguments " );
                return null;
            }
            //--------------------------------//
            try
            {
                using ( Autodesk.AutoCAD.DatabaseServices.Transaction trans =
                    HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction() )
                {
                    CivilDocument cDoc = CivilApplication.ActiveDocument;
                    PointGroupCollection pGroups = cDoc.PointGroups;
                    ObjectIdCollection persentPointG = pGroups.DrawOrder;

                    List<String> persentPointGName = new List<string>();

                    // Each id in the draw order is opened to read its name, which keeps the names
                    // in display order.
                    foreach ( ObjectId opId in persentPointG )
                    {
                        PointGroup pGr = (PointGroup)trans.GetObject( opId, OpenMode.ForRead );
                        String namg = pGr.Name;
                        persentPointGName.Add( namg );
                    }

                    rBuf.Add( new TypedValue( (int)LispDataType.ListBegin ) );
                    foreach ( String nam in persentPointGName )
                    {
                        rBuf.Add( new TypedValue( (int)LispDataType.Text, nam ) );
                    }
                    rBuf.Add( new TypedValue( (int)LispDataType.ListEnd ) );
                    count = persentPointGName.Count;

                    trans.Commit();
                }
            }
            catch ( System.Exception ex )
            {
                ed.WriteMessage( "\nException Message is  : " + ex.Message.ToString() );
            }
            // An empty draw order or a reported exception leaves count at 0, and null is then
            // returned instead of an empty list.
            if ( count == 0 )
            {
                return null;
            }

            return rBuf;

        }
        //----------------------------------------------------------------//
    }
}
