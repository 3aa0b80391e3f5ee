/*
 * Exposes two AutoLISP functions that set or read the label position of a Civil 3D COGO point,
 * looked up by its point number. Each one checks the LISP argument list by hand, writes an
 * AutoLISP-style error to the command line and returns early on bad input. It then converts the
 * number to an unsigned integer, finds the point in the active document's COGO point collection
 * and opens it inside a transaction on the working database. The setter writes an X,Y label
 * location at zero elevation, and the getter returns the label location as three doubles.
 * Exceptions during the lookup are printed, not rethrown to LISP.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

namespace VellaVo.C3DTools
{
    class C3DCOGOPoints
    {
        #region .:: COGO Point Functions ::.

        /// <summary>   Smart set point location. </summary>
        /// <param name="resBuf">   Buffer holding the LISP arguments. </param>
        [LispFunction("smSetPointLocation")]
        public bool smSetPointLocation(ResultBuffer resBuf)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // Stays false unless the point is found and its label moved, so the caller gets false
            // for every failure path after the argument checks.
            bool found = false;

            // A null buffer means the function was called with no arguments at all.
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            else
            {
                System.Array array = resBuf.AsArray();
                // Exactly three arguments are required: point number, X and Y.
                if (array.Length < 3)
                {
                    ed.WriteMessage("\n; error: too few arguments ");
                    return false;
                }
                else if (array.Length > 3)
                {
                    ed.WriteMessage("\n; error: too many argumentse ");
                    return false;
                }
                else
                {
                    //incoming parameters   
                    TypedValue[] newRBdata = resBuf.AsArray();
                    // Held as object so a short, int or double can all reach the single
                    // Convert.ToUInt32 call inside the transaction.
                    object pointNumber = null;

                    // LISP integers can arrive as Int16 or Int32, and a real is also accepted.
                    // Convert.ToUInt32 rounds it to the nearest integer, with halves going to the
                    // even one, so 12.5 becomes 12 and 13.5 becomes 14.
                    if (newRBdata[0].TypeCode == (short)LispDataType.Int16)
                    {
                        pointNumber = (short)newRBdata[0].Value;
                    }
                    else if (newRBdata[0].TypeCode == (short)LispDataType.Int32)
                    {
                        pointNumber = (int)newRBdata[0].Value;
                    }
                    else if (newRBdata[0].TypeCode == (short)LispDataType.Double)
                    {
                        pointNumber = (double)newRBdata[0].Value;
                    }
                    else
                    {
                        // The message copies the wording of AutoLISP's own fixnump error for a
                        // non-numeric point number.
                        string s = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
                        ed.WriteMessage("\n; error: bad argument type: fixnump \"" + s + "\" ");
                        return false;
                    }

                    // Coordinates must be typed as reals, so a caller passing 100 instead of 100.0
                    // is rejected here.
                    if (newRBdata[1].TypeCode != (short)LispDataType.Double)
                    {
                        string s = Convert.ToString(((TypedValue)array.GetValue(1)).Value);
                        ed.WriteMessage("\n; error: bad argument type: numberp \"" + s + "\" ");
                        return false;
                    }
                    if (newRBdata[2].TypeCode != (short)LispDataType.Double)
                    {
                        string s = Convert.ToString(((TypedValue)array.GetValue(2)).Value);
                        ed.WriteMessage("\n; error: bad argument type: numberp \"" + s + "\" ");
                        return false;
                    }

                    double x = (double)((TypedValue)array.GetValue(1)).Value;
                    double y = (double)((TypedValue)array.GetValue(2)).Value;
                    // The Z value is always 0 and is not taken from the caller.
                    Point3d ptPosn = new Point3d(x, y, 0);

                    try
                    {
                        using (Transaction myT
                            = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                        {
                            // A negative or too-large number, such as -1, makes this throw an
                            // OverflowException. The catch below prints it and found stays false.
                            uint pn = Convert.ToUInt32(pointNumber);
                            CogoPointCollection acCogoPtColl = CivilApplication.ActiveDocument.CogoPoints;
                            // Checking Contains first turns a missing point number into a plain
                            // message instead of an exception from GetPointByPointNumber.
                            if (acCogoPtColl.Contains(pn))
                            {
                                ObjectId objID = acCogoPtColl.GetPointByPointNumber(pn);
                                CogoPoint cogoPt = (CogoPoint)myT.GetObject(objID, OpenMode.ForWrite);
                                // The label is reset to its default position before the new
                                // location is assigned.
                                cogoPt.ResetLabelLocation();
                                cogoPt.LabelLocation = ptPosn;
                                found = true;
                            }
                            else
                            {
                                ed.WriteMessage("\nError: Point number " + pn.ToString() + " not found. ");
                            }
                            // Commit runs whether or not the point was found. In the not-found
                            // case nothing was opened for write.
                            myT.Commit();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Any failure is only reported. Execution still reaches the return, so the
                        // caller sees false.
                        ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                    }
                    return found;
                }
            }
        }

        /// <summary>   Smart get point location. </summary>
        /// <param name="resBuf">   Buffer holding the LISP arguments. </param>
        /// <returns>   A ResultBuffer. </returns>
        [LispFunction("smGetPointLocation")]
        public ResultBuffer smGetPointLocation(ResultBuffer resBuf)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // Created before validation, so an empty buffer is returned when the point is missing
            // or an exception is caught.
            ResultBuffer dataList = new ResultBuffer();

            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else
            {
                System.Array array = resBuf.AsArray();
                // Only the upper bound needs checking, because the null test above already covers
                // a call with no arguments.
                if (array.Length > 1)
                {
                    ed.WriteMessage("\n; error: too many arguments ");
                    return null;
                }
                else
                {
                    //incoming parameters    
                    TypedValue[] newRBdata = resBuf.AsArray();
                    object pointNumber = null;

                    // The point number follows the same rules as in smSetPointLocation: an Int16,
                    // Int32 or real is accepted and any other type is rejected.
                    if (newRBdata[0].TypeCode == (short)LispDataType.Int16)
                    {
                        pointNumber = (short)newRBdata[0].Value;
                    }
                    else if (newRBdata[0].TypeCode == (short)LispDataType.Int32)
                    {
                        pointNumber = (int)newRBdata[0].Value;
                    }
                    else if (newRBdata[0].TypeCode == (short)LispDataType.Double)
                    {
                        pointNumber = (double)newRBdata[0].Value;
                    }
                    else
                    {
                        string s = Convert.ToString(((TypedValue)array.GetValue(0)).Value);
                        ed.WriteMessage("\n; error: bad argument type: fixnump \"" + s + "\" ");
                        return null;
                    }

                    try
                    {
                        using (Transaction myT
                            = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                        {
                            // A negative or oversized number throws OverflowException here. The
                            // catch below reports it and the empty dataList is returned.
                            uint pn = Convert.ToUInt32(pointNumber);
                            CogoPointCollection acCogoPtColl = CivilApplication.ActiveDocument.CogoPoints;
                            if (acCogoPtColl.Contains(pn))
                            {
                                ObjectId objPtID = acCogoPtColl.GetPointByPointNumber(pn);
                                // Opened ForRead because the label location is only read.
                                CogoPoint cogoPt = (CogoPoint)myT.GetObject(objPtID, OpenMode.ForRead);
                                Point3d PtLabLocation = cogoPt.LabelLocation;
                                double x = PtLabLocation.X;
                                double y = PtLabLocation.Y;
                                // Values are added in X, Y, Z order, and Z is always 0.0. For
                                // example, a label at 512.3,208.7 gives (512.3 208.7 0.0) on the
                                // LISP side.
                                dataList.Add(new TypedValue((int)LispDataType.Double, x));
                                dataList.Add(new TypedValue((int)LispDataType.Double, y));
                                dataList.Add(new TypedValue((int)LispDataType.Double, 0.0));
                            }
                            else
                            {
                                // Nothing is added to dataList in this case.
                                ed.WriteMessage("\nError: Point number " + pn.ToString() + " not found. ");
                            }
                            // The transaction is committed even though nothing was modified.
                            myT.Commit();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                    }
                    // When the lookup did not succeed, this buffer holds no values.
                    return dataList;
                }
            }
        }
        #endregion
    }
}
