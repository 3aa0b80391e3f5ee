/*
 * Civil 3D helpers that find profile views, section views and sites by name or handle in the
 * working database. Profile view lookups resolve the alignment through C3DAlignment, open it in a
 * transaction, walk its profile view ids and compare names exactly. Exceptions inside these scans
 * are caught and only kept in a local message, so callers get an empty list, ObjectId.Null or nil
 * instead of an error. Two AutoLISP functions are exposed: one returns a profile view's split
 * lines as station/elevation pairs, and one sets a section view's manual elevation range from a
 * hexadecimal handle. Site lookup lists named sites plus a siteless entry, and GetSiteId creates a
 * site when the name is not listed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq; using System.Text;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace VellaVo.C3DTools
{
    public class C3DProfileViews
    {
        /// <summary>
        /// Plain holder for a profile view's station and elevation extents, base and top points,
        /// vertical scale, drawing direction and identity as both ObjectId and handle string.
        /// </summary>
        public class ProfileViewData
        {
            public string name;

            public double startStation;
            public double endStation;
            public double startElevation;
            public double endElevation;

            public Point3d basePt;
            public Point3d topPt;

            public double verticalScale;

            public bool leftToRight;

            public ObjectId objId;

            public string hndId;

            /// <summary>
            /// Defaults are a vertical scale of 4.0, left-to-right direction, zeroed extents and
            /// points, empty name and handle, and ObjectId.Null.
            /// </summary>
            public ProfileViewData()
            {
                name = "";
                startStation = 0.0;
                endStation = 0.0;
                startElevation = 0.0;
                endElevation = 0.0;
                basePt = new Point3d();
                topPt = new Point3d();
                verticalScale = 4.0;
                leftToRight = true;
                objId = ObjectId.Null;
                hndId = "";
            }

            /// <summary>
            /// Copies each argument into the matching field as given, with no check that start is
            /// below end or that the id and handle refer to the same object.
            /// </summary>
            public ProfileViewData(string nm, double start, double end, double sElv, double eElv, Point3d bPt, Point3d tPt, double scl, bool ltr, ObjectId oId, string Id)
            {
                name = nm;
                startStation = start;
                endStation = end;
                startElevation = sElv;
                endElevation = eElv;
                basePt = bPt;
                topPt = tPt;
                verticalScale = scl;
                leftToRight = ltr;
                objId = oId;
                hndId = Id;
            }
        }

        /// <summary>
        /// return list of profile view
        /// </summary>
        /// <param name="algnName">Name of alignments.</param>
        public static List<string> GetProfileViewLst(string algnName)
        {
            // An unknown alignment returns this empty list rather than null, so callers can
            // iterate without a null check.
            List<string> names = new List<string>();

            // Check for Alignment
            if (!C3DAlignment.ExistAlignment(algnName))
                return names;
            ObjectId algnId = C3DAlignment.GetAlignmentId(algnName);

            // Make sure to start a transaction to make any Database changes
            using (Transaction tr =
                HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    Alignment algn = (Alignment)tr.GetObject(algnId, OpenMode.ForRead, false);

                    // Objects are only opened ForRead here, so the later Commit changes nothing in
                    // the drawing; it just ends the transaction.
                    ObjectIdCollection pViewIdColl = algn.GetProfileViewIds();
                    if (0 < pViewIdColl.Count)
                    {
                        foreach (ObjectId pViewId in pViewIdColl)
                        {
                            // The per-view try lets one view that fails to open or cast be skipped
                            // while the rest are still listed.
                            try
                            {
                                ProfileView pView = (ProfileView)tr.GetObject(pViewId, OpenMode.ForRead, false);
                                names.Add(pView.Name);
                            }
                            catch (System.Exception ex)
                            {
                                string message = ex.Message;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // A failure while reading the alignment itself keeps whatever names were
                    // collected before it.
                    string message = ex.Message;
                }

                tr.Commit();
            }

            // Sorted with the default string comparison, so the order is by name, not the
            // alignment's collection order.
            names.Sort();
            return names;
        }

        /// <summary>
        /// True only when a view with exactly this name hangs off this alignment; a missing
        /// alignment also gives false.
        /// </summary>
        public static bool Exists(string alignName, string viewName)
        {
            ObjectId pViewId = GetProfileViewId(alignName, viewName);
            return pViewId != ObjectId.Null;
        }

        /// <summary>
        /// Returns the id of the first view whose Name equals viewName with case-sensitive ==, or
        /// ObjectId.Null when the alignment is missing, nothing matches or an exception occurs.
        /// </summary>
        public static ObjectId GetProfileViewId(string algnName, string viewName)
        {
            ObjectId pViewId = ObjectId.Null;

            // Check for Alignment
            if (!C3DAlignment.ExistAlignment(algnName))
                return pViewId;
            ObjectId algnId = C3DAlignment.GetAlignmentId(algnName);

            // Make sure to start a transaction to make any Database changes
            using (Transaction tr =
                HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    Alignment algn = (Alignment)tr.GetObject(algnId, OpenMode.ForRead, false);

                    ObjectIdCollection pViewIdColl = algn.GetProfileViewIds();
                    if (0 < pViewIdColl.Count)
                    {
                        foreach (ObjectId id in pViewIdColl)
                        {
                            // There is no per-view try here, so one view that fails to open ends
                            // the whole scan through the outer catch and the result stays Null.
                            ProfileView oView = (ProfileView)tr.GetObject(id, OpenMode.ForRead, false);
                            if (oView.Name == viewName)
                            {
                                pViewId = id;
                                break;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    string message = ex.Message;
                }

                tr.Commit();
            }

            return pViewId;
        }

        /// <summary>
        /// Called from LISP as (smGetProfileViewSpilt "alignment" "view"); returns a list of
        /// (station elevation) lists, one per split line of the view, or nil.
        /// </summary>
        [LispFunction("smGetProfileViewSpilt")]
        public ResultBuffer smGetProfileViewSpilt(ResultBuffer resBuf)
        {
            Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor editor = document.Editor;  // Get the Editor object

            ResultBuffer resPoints = new ResultBuffer();

            // too few arguments
            if (resBuf == null)
            {
                editor.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            // arr and args are both copies of the same buffer; exactly two arguments are accepted.
            Array arr = resBuf.AsArray();
            if (arr.Length < 2)
            {
                editor.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            // too many arguments
            if (arr.Length > 2)
            {
                editor.WriteMessage("\n; error: too many arguments ");
                return null;
            }

            // bad argument type
            TypedValue[] args = resBuf.AsArray();

            // Type errors print an AutoCAD-style message naming the bad value and return nil, like
            // built-in LISP functions.
            if (args[0].TypeCode != (int)LispDataType.Text)
            {
                string name = System.Convert.ToString(((TypedValue)arr.GetValue(0)).Value);
                editor.WriteMessage("\n; error: bad argument type: stringp " + name + " ");
                return null;
            }
            if (args[1].TypeCode != (int)LispDataType.Text)
            {
                string name = System.Convert.ToString(((TypedValue)arr.GetValue(1)).Value);
                editor.WriteMessage("\n; error: bad argument type: stringp " + name + " ");
                return null;
            }


            string algnName = System.Convert.ToString(((TypedValue)arr.GetValue(0)).Value);
            string viewName = System.Convert.ToString(((TypedValue)arr.GetValue(1)).Value);

            // Check for Alignment
            if (!C3DAlignment.ExistAlignment(algnName))
                return null;
            // Reached only for an existing alignment; an unknown alignment name has already
            // returned nil without any message.
            ObjectId algnId = C3DAlignment.GetAlignmentId(algnName);

            // Make sure to start a transaction to make any Database changes
            using (Transaction tr =
                HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    Alignment algn = (Alignment)tr.GetObject(algnId, OpenMode.ForRead, false);

                    ObjectIdCollection pViewIdColl = algn.GetProfileViewIds();
                    if (0 < pViewIdColl.Count)
                    {
                        foreach (ObjectId id in pViewIdColl)
                        {
                            ProfileView oView = (ProfileView)tr.GetObject(id, OpenMode.ForRead, false);
                            if (oView.Name == viewName)
                            {
                                ProfileViewSplitDataCollection spObjs = oView.SplitDataLines;
                                int nDataLines = spObjs.Count;
                                // Only a view split into more than one part yields output; with
                                // zero or one split line the function returns nil at once.
                                if (1 < nDataLines)
                                {
                                    foreach (ProfileViewSplitData spObj in spObjs)
                                    {
                                        double sta = spObj.SplitStation;
                                        // AdjustedDatum is the value returned as elevation for
                                        // each split.
                                        double elv = spObj.AdjustedDatum;

                                        // Each split becomes its own sublist, so a split at
                                        // station 120.0 with datum 95.5 adds (120.0 95.5) to the
                                        // outer list.
                                        resPoints.Add(new TypedValue((int)LispDataType.ListBegin));
                                        resPoints.Add(new TypedValue((int)LispDataType.Double, sta));
                                        resPoints.Add(new TypedValue((int)LispDataType.Double, elv));
                                        resPoints.Add(new TypedValue((int)LispDataType.ListEnd));
                                    }
                                }
                                else
                                {
                                    return null;
                                }
                                // Only the first view with a matching name is used; later views
                                // with the same name are ignored.
                                break;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    string message = ex.Message;
                    editor.WriteMessage("\n; error: " + message);
                    // On error the partial result is discarded, so the caller gets nil after the
                    // printed message rather than an incomplete list.
                    resPoints = new ResultBuffer();
                }
                tr.Commit();
            }

            // An empty buffer, e.g. no view with that name, is turned into null so LISP receives
            // nil.
            if (resPoints.AsArray().Length == 0)
                resPoints = null;
            return resPoints;
        }
    }

    public class C3DSectionViews
    {
        #region SECTION VIEW
        /// <summary>
        /// Called from LISP as (smSetSectionViewElevations "handle" min max); sets a manual
        /// elevation range and returns true only when min &lt; max and both writes finished.
        /// </summary>
        [LispFunction("smSetSectionViewElevations")]
        public bool smSetSectionViewElevations(ResultBuffer resBuf)
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            Editor editor = document.Editor;  // Get the Editor object
            bool bRes = false;

            // too few arguments
            if (resBuf == null)
            {
                editor.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            Array arr = resBuf.AsArray();
            if (arr.Length < 3)
            {
                editor.WriteMessage("\n; error: too few arguments ");
                return false;
            }

            // too many arguments
            if (arr.Length > 3)
            {
                editor.WriteMessage("\n; error: too many arguments ");
                return false;
            }

            // bad argument type
            TypedValue[] args = resBuf.AsArray();

            if (args[0].TypeCode != (int)LispDataType.Text)
            {
                string name = System.Convert.ToString(((TypedValue)arr.GetValue(0)).Value);
                editor.WriteMessage("\n; error: bad argument type: stringp " + name + " ");
                return false;
            }
            // Integers of either size and reals are accepted; all are converted to double below.
            if (args[1].TypeCode != (int)LispDataType.Int16 && args[1].TypeCode != (int)LispDataType.Int32 && 
                args[1].TypeCode != (int)LispDataType.Double)
            {
                string name = System.Convert.ToString(((TypedValue)arr.GetValue(1)).Value);
                editor.WriteMessage("\n; error: bad argument type: numberp " + name + " ");
                return false;
            }
            if (args[2].TypeCode != (int)LispDataType.Int16 && args[2].TypeCode != (int)LispDataType.Int32 &&
                args[2].TypeCode != (int)LispDataType.Double)
            {
                string name = System.Convert.ToString(((TypedValue)arr.GetValue(2)).Value);
                editor.WriteMessage("\n; error: bad argument type: numberp " + name + " ");
                return false;
            }

            Database workingDb = document.Database;     //Current database

            string handStrID = System.Convert.ToString(((TypedValue)arr.GetValue(0)).Value);
            double sectionViewElvMin = System.Convert.ToDouble(((TypedValue)arr.GetValue(1)).Value);
            double sectionViewElvMax = System.Convert.ToDouble(((TypedValue)arr.GetValue(2)).Value);

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    // The handle is read as hexadecimal, so "2A3F" becomes 10815; a non-hex string
                    // throws, is caught, and the result stays false.
                    Int64 hndNr = Convert.ToInt64(handStrID, 16);
                    Handle hand = new Handle(hndNr);
                    // If the handle refers to an object that is not a section view, the cast below
                    // throws and is caught the same way.
                    ObjectId objId = workingDb.GetObjectId(false, hand, 0);

                    // Get the Civil 3D section view object
                    SectionView sView = (SectionView)tr.GetObject(objId, OpenMode.ForWrite);
                    // With min >= max nothing is changed and false is returned.
                    if (sectionViewElvMin < sectionViewElvMax)
                    {
                        // The automatic range is switched off first so the manual minimum and
                        // maximum below take effect.
                        if (sView.IsElevationRangeAutomatic)
                        {
                            sView.IsElevationRangeAutomatic = false;
                        }

                        // Raises the maximum first so the minimum is never set above it; current
                        // 10–20 with new 50–60 goes to max 51, min 50, then max 60.
                        if (sView.ElevationMax < sectionViewElvMin)
                        {
                            sView.ElevationMax = sectionViewElvMin + 1;
                        }

                        sView.ElevationMin = sectionViewElvMin;
                        sView.ElevationMax = sectionViewElvMax;
                        
                        bRes = true;
                    }

                }
                catch (System.Exception ex)
                {
                    // Commit still runs after a caught exception, so any write made before the
                    // failure is kept.
                    string message = ex.Message;
                }
                tr.Commit();
            }

            return bRes;

        }
        #endregion
    }


    /// <summary>
    /// Site lookup by name over the active Civil document, with creation of a missing site.
    /// </summary>
    public class C3DSite
    {
        /// <summary>
        /// Builds the full site list and checks membership, so the siteless name counts as existing
        /// whenever any alignment has no site.
        /// </summary>
        public static bool Exists(string siteName)
        {
            List<string> sites = GetSiteLst();
            if (sites.Contains(siteName)) return true;
            return false;
        }

        public static List<string> GetSiteLst()
        {
            List<string> sites = new List<string>();

            CivilDocument civDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection sitelessAlgnIds = civDoc.GetSitelessAlignmentIds();
            ObjectIdCollection siteIds = civDoc.GetSiteIds();

            // Make sure to start a transaction to make any Database changes
            using (Transaction tr =
            HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // The siteless entry is added only when at least one alignment has no site.
                if (0 < sitelessAlgnIds.Count)
                {
                    sites.Add(CivilApplicationManager.m_sSitelessName);
                }

                // Sites that fail to open are skipped silently by the empty catch.
                foreach (ObjectId siteId in siteIds)
                {
                    try
                    {
                        Site site = (Site)tr.GetObject(siteId, OpenMode.ForRead, false);
                        sites.Add(site.Name);
                    }
                    catch
                    {
                    }
                }
                tr.Commit();
            }

            sites.Sort();
            return sites;
        }

        /// <summary>
        /// Returns the id of the site with exactly this name, or creates a new site with it when
        /// the name is not listed; Null if creation throws.
        /// </summary>
        public static ObjectId GetSiteId(string siteName)
        {
            ObjectId siteId = ObjectId.Null;

            CivilDocument civDoc = CivilApplication.ActiveDocument;

            // If siteName is the siteless name and siteless alignments exist, Exists is true but
            // no Site object matches, so Null is returned.
            if (Exists(siteName))
            {
                ObjectIdCollection siteIds = civDoc.GetSiteIds();
                // Make sure to start a transaction to make any Database changes
                using (Transaction tr =
                    HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in siteIds)
                    {
                        try
                        {
                            Site stObj = (Site)tr.GetObject(id, OpenMode.ForRead, false);
                            if (stObj.Name == siteName)
                            {
                                siteId = id;
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                    tr.Commit();
                }
            }
            else
            {
                ObjectId siteTmpId = ObjectId.Null;
                try
                {
                    // Unlike the other lookups, this branch adds a site to the drawing.
                    siteTmpId = Site.Create(civDoc, siteName);
                    if (!siteTmpId.IsNull)
                    {
                        siteId = siteTmpId;
                    }
                }
                catch { }
            }

            return siteId;
        }
    }
}
