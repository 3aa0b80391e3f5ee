// C3DAlignment.cs using C3D .NET API Version 2014
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil;
using Autodesk.Civil.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;

namespace VellaVo.C3DTools
{
    public class C3DAlignment
    {
        /// <summary>
        /// Site name held by an instance; AlgnLstName works on its own parameter of the same name,
        /// so it does not write this field.
        /// </summary>
        protected string siteName = "";                                             // Site name
        /// <summary>
        /// Static, so every instance and every static method in the class share one current
        /// alignment name; AlgnLstName overwrites it with a validated name or with "" when the
        /// chosen site has no alignments.
        /// </summary>
        protected static string algnName = "";                                      // Alignment name
        /// <summary>
        /// Evaluated when an instance is constructed. It reads the active document's Editor at that
        /// moment, so constructing an instance with no active document throws a
        /// NullReferenceException before the constructor body runs.
        /// </summary>
        private Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;   // Editor used to select C3D objects

        //  Alignment Station Information Class
        public class SMAlgnStaData
        {
            public double station;            // Alignment station
            public double stationEquation;     // Alignment with station equations
            public double radius;             // If type = 2 the radius else 0
            public int type;                  // 1 = Line; 2 = Arc clockwise; -2 = Arc counterclockwise; 3 = spiral

            public long id;                   // Alignment entity object id

            /// <summary>
            /// Defaults describe a line entity starting at station 0 with no radius. SMGetAlgnSta
            /// overwrites every field for real entities.
            /// </summary>
            public SMAlgnStaData()
            {
                station = 0;
                stationEquation = 0;
                radius = 0;
                type = 1;
                id = 0;
            }
        }

        /// <summary>
        /// Holds a copy of one station equation as SMGetAlgnSta reads it from
        /// Alignment.StationEquations: the back and ahead station values, the raw back station, and
        /// whether stationing increases or decreases after the equation.
        /// </summary>
        public class SMAlgnStaEquData
        {
            public double stationBack;
            public double stationAhead;
            public double stationBackRaw;
            public StationEquationType stationingDirection;

            /// <summary>
            /// The default direction stays Decreasing only until SMGetAlgnSta copies the real
            /// EquationType over it.
            /// </summary>
            public SMAlgnStaEquData()
            {
                stationBack = 0;
                stationAhead = 0;
                stationBackRaw = 0;
                stationingDirection = StationEquationType.Decreasing;
            }
        }

        //  Profile StationElevation Class
        public class StaElv
        {
            public double station;            // Profile station
            public double elevation;          // Profile elevation
            public double vc;                 // VC Length of vertical curve 

            public StaElv()
            {
                station = 0;
                elevation = 0;
                vc = 0;
            }
        }

        /// <summary>
        /// Reads the stored "SiteName" value through SMTools.GetDwg, with the siteless site name as
        /// the fallback argument, and hands it to AlgnLstName. That call resolves the site and sets
        /// the shared static algnName.
        /// </summary>
        public C3DAlignment()
        {
            AlgnLstName(SMTools.GetDwg("SiteName", CivilApplicationManager.m_sSitelessName));

        }

        /// <summary>
        /// Picks the current alignment for a site in two passes. First the site name is corrected:
        /// an unknown site becomes the siteless name, and a site that exists but is missing from
        /// the site list becomes the first listed site. Then the remembered alignment for that site
        /// is checked against the site's sorted alignment list. Example: site "North" with
        /// alignments A and B and a stored name C gives algnName = "A". A site with no alignments
        /// gives "".
        /// </summary>
        public static void AlgnLstName(string siteName)
        {
            List<string> siteList = C3DSite.GetSiteLst();

            if (!C3DSite.Exists(siteName))
            {
                siteName = CivilApplicationManager.m_sSitelessName;
            }
            else if (!siteList.Contains(siteName))
            {
                siteName = siteList[0];
            }

            // The key includes the site name, so each site keeps its own remembered current
            // alignment. An empty fallback means no alignment was stored for that site.
            algnName = SMTools.GetDwg("CurrentAlignmentFor" + siteName, "");

            List<string> algnList = SMGetAlgnLst(siteName);

            if (algnList.Count < 1)
            {
                algnName = "";                            // no alignment exist
            }
            else if (!algnList.Contains(algnName))
            {
                // The list comes back sorted, so the fallback is the alphabetically first
                // alignment of the site.
                algnName = algnList[0];
            }
        }

        /// <summary>
        /// Collects the name of every alignment the civil document reports, in one read-only
        /// transaction. The list is then sorted with the default string comparer. Names are not
        /// de-duplicated, so same-named alignments in different sites appear once each.
        /// </summary>
        public static List<string> SMGetAlgnLst()
        {
            // Returns a list of the name of alignments in C3D.

            List<string> algnLst = new List<string>();                              // Create a list instance to alignment

            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId algnId in algnIds)
                {
                    // The try wraps each id separately. An id that fails to open, or opens as a
                    // non-Alignment (the as-cast yields null and .Name throws), is skipped without
                    // stopping the loop.
                    try
                    {
                        Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                        algnLst.Add(alnm.Name);
                    }
                    catch { }
                }
                // Commit ends the read-only transaction normally; disposing it without a commit
                // would abort it instead.
                trans.Commit();
            }
            algnLst.Sort();

            return algnLst;
        }

        /// <summary>
        /// Site-filtered variant. The siteless name selects the document's siteless alignment ids.
        /// Any other existing site selects alignments from the general id list whose SiteName
        /// equals the argument exactly. A site that neither matches the siteless name nor exists
        /// yields an empty list. ExistAlignment, and through it most lookups in this class, depend
        /// on this method.
        /// </summary>
        public static List<string> SMGetAlgnLst(string siteName)
        {
            // Returns a list of the name of alignments in C3D.

            List<string> algnLst = new List<string>();                              // Create a list instance to alignment

            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection slAlgnIds = civilDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // The siteless case is tested first, so the siteless name is never passed to
                // C3DSite.Exists here.
                if (siteName.Equals(CivilApplicationManager.m_sSitelessName))
                {
                    foreach (ObjectId slAlgnId in slAlgnIds)
                    {
                        try
                        {
                            Alignment salnm = trans.GetObject(slAlgnId, OpenMode.ForRead) as Alignment;
                            algnLst.Add(salnm.Name);
                        }
                        catch { }
                    }
                }
                else if (C3DSite.Exists(siteName))
                {
                    foreach (ObjectId algnId in algnIds)
                    {
                        try
                        {
                            Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                            string algnSite = alnm.SiteName;
                            if (algnSite == siteName)
                            {
                                algnLst.Add(alnm.Name);
                            }
                        }
                        catch { }
                    }
                }
                trans.Commit();
            }
            algnLst.Sort();

            return algnLst;
        }

        /// <summary>
        /// Scans every alignment and returns the site of the one named algnName. The loop has no
        /// break, so when several alignments share the name, the last one in id order decides. An
        /// empty SiteName is reported as the siteless name. An unmatched name returns "".
        /// </summary>
        public static string SMGetAlgnSite(string algnName)
        {
            // Returns the site name of an alignment in C3D.

            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();

            string siteName = "";

            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId algnId in algnIds)
                {
                    try
                    {
                        Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                        if (alnm.Name == algnName)
                        {
                            string sName = alnm.SiteName;
                            if (sName == "")
                            {
                                siteName = CivilApplicationManager.m_sSitelessName;
                            }
                            else
                            {
                                siteName = sName;
                            }
                        }
                    }
                    catch { }
                }
                trans.Commit();
            }
            return siteName;
        }

        /// <summary>
        /// Rebuilds the full site-filtered list on each call, opening every alignment in one
        /// transaction. Callers that test existence before a lookup therefore scan the drawing
        /// twice.
        /// </summary>
        public static bool ExistAlignment(string algnName, string siteName)
        {
            //  Returns true if the alignmment name exist
            List<string> algnLst = SMGetAlgnLst(siteName);

            if (algnLst.Contains(algnName))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Site-agnostic check: true when any alignment anywhere has this name.
        /// </summary>
        public static bool ExistAlignment(string algnName)
        {
            //  Returns true if the alignmment name exist
            List<string> algnLst = SMGetAlgnLst();

            if (algnLst.Contains(algnName))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Returns the id of the alignment with this name in this site, or ObjectId.Null.
        /// ExistAlignment runs first, so a miss never opens a second transaction. On a hit the
        /// second scan returns the first alignment whose name matches (and, for a real site, whose
        /// SiteName matches) in id order.
        /// </summary>
        public static ObjectId GetAlignmentId(string algnName, string siteName)
        {
            ObjectId alignmentId = ObjectId.Null;

            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();
            ObjectIdCollection slAlgnIds = civilDoc.GetSitelessAlignmentIds();

            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    if (siteName.Equals(CivilApplicationManager.m_sSitelessName))
                    {
                        foreach (ObjectId algnId in slAlgnIds)
                        {
                            try
                            {
                                Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                                if (alnm.Name == algnName)
                                {
                                    // Committing before the early return; the using block then
                                    // disposes an already committed transaction rather than
                                    // aborting it.
                                    trans.Commit();
                                    return algnId;
                                }
                            }
                            catch { }
                        }
                    }
                    else if (C3DSite.Exists(siteName))
                    {
                        foreach (ObjectId algnId in algnIds)
                        {
                            try
                            {
                                Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                                if (alnm.Name == algnName && alnm.SiteName == siteName )
                                {
                                    trans.Commit();
                                    return algnId;
                                }
                            }
                            catch { }
                        }
                    }
                    trans.Commit();
                }
            }
            else
            {
                return alignmentId;
            }
            return alignmentId;
        }

        /// <summary>
        /// Site-agnostic lookup. It returns the first alignment in GetAlignmentIds order whose name
        /// matches, or ObjectId.Null when none does.
        /// </summary>
        public static ObjectId GetAlignmentId(string algnName)
        {
            ObjectId alignmentId = ObjectId.Null;

            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();

            if (ExistAlignment(algnName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId algnId in algnIds)
                    {
                        try
                        {
                            Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                            if (alnm.Name == algnName)
                            {
                                alignmentId = algnId;
                                break;
                            }
                        }
                        catch { }
                    }
                    trans.Commit();
                }
            }
            else
            {
                return alignmentId;
            }
            return alignmentId;
        }

        /// <summary>
        /// Returns the alignment's StartingStation, optionally converted through
        /// SMGetStationEquation. The match is made by name over the full alignment id list after
        /// the site-aware existence check. The value -10000000.0 is returned when the alignment is
        /// missing or could not be opened, so callers must test for it.
        /// </summary>
        public static double GetAlignmentStartStation(string algnName, string siteName, bool stationEqu)
        {

            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();
            double staStart = -10000000.0;

            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId algnId in algnIds)
                    {
                        try
                        {
                            Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                            if (alnm.Name == algnName)
                            {
                                staStart = alnm.StartingStation;
                                if (stationEqu)
                                {
                                    // SMGetStationEquation opens its own transaction on the same
                                    // id. This nests inside the one already open here.
                                    staStart = SMGetStationEquation(algnId, staStart);
                                }
                                trans.Commit();
                                return staStart;
                            }
                        }
                        catch { }
                    }
                    trans.Commit();
                }
            }
            return staStart;
        }

        /// <summary>
        /// Mirror of GetAlignmentStartStation using EndingStation. It uses the same -10000000
        /// sentinel on failure and the same optional station-equation conversion.
        /// </summary>
        public static double GetAlignmentEndStation(string algnName, string siteName, bool stationEqu)
        {

            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();
            double staEnd = -10000000;

            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId algnId in algnIds)
                    {
                        try
                        {
                            Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                            if (alnm.Name == algnName)
                            {
                                staEnd = alnm.EndingStation;
                                if (stationEqu)
                                {
                                    staEnd = SMGetStationEquation(algnId, staEnd);
                                }
                                trans.Commit();
                                return staEnd;
                            }
                        }
                        catch { }
                    }
                    trans.Commit();
                }
            }
            return staEnd;
        }

        /// <summary>
        /// Fills rtnVal with four values for a point: [0] raw station, [1] offset, [2] direction,
        /// [3] station with equations. rtnVal is allocated and zeroed before anything else, so the
        /// out array is always valid. It is only overwritten after every step succeeds, so a
        /// failure leaves all four at zero and returns false.
        /// </summary>
        public static bool SMGetAlgnSOD(string algnName, string siteName, Point3d point, string prompt, out double[] rtnVal)
        {
            // Get Station with equations, Station, Offset, Direction of a point relative to alignment
            double station = 0.0;
            double offset = 0.0;
            double direction = 0.0;
            double stationEqu = 0.0;

            rtnVal = new double[4];
            rtnVal[0] = station;
            rtnVal[1] = offset;
            rtnVal[2] = direction;
            rtnVal[3] = stationEqu;

            bool OK = true;

            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // GetAlignmentId starts its own transaction, which nests inside the one
                        // opened above.
                        ObjectId algnId = GetAlignmentId(algnName, siteName);
                        Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                        // StationOffset projects the point's X and Y onto the alignment; Z is not
                        // used. If it throws, the outer catch reports the prompt and returns
                        // false.
                        alnm.StationOffset(point.X, point.Y, ref station, ref offset);
                        stationEqu = SMGetStationEquation(algnId, station);
                        Point3d point3D = new Point3d(0.0, 0.0, 0.0);
                        // The point on the alignment nearest the input, with extension off,
                        // supplies the curve parameter used for the tangent direction.
                        Point3d onPoint = alnm.GetClosestPointTo(point, false);
                        try
                        {
                            double param = alnm.GetParameterAtPoint(onPoint);
                            // The first derivative at the parameter is the alignment's tangent
                            // vector at the projected point.
                            Vector3d dir = alnm.GetFirstDerivative(param);
                            // A plane through the origin with a +Z normal makes AngleOnPlane
                            // return the tangent's angle within the XY plane. The result is then
                            // passed through SMMath.LATR.
                            Plane bPlane = new Plane(point3D, new Vector3d(0, 0, 1));
                            direction = SMMath.LATR(dir.AngleOnPlane(bPlane));
                        }
                        catch
                        {
                            // Fallback when the parameter or derivative calls throw: the direction
                            // is taken as SMMath.smAngle from the projected point to the input
                            // point, then passed through SMMath.LATR.
                            direction = SMMath.smAngle(onPoint, point);
                            direction = SMMath.LATR(direction);
                        }
                        rtnVal[0] = station;
                        rtnVal[1] = offset;
                        rtnVal[2] = direction;
                        rtnVal[3] = stationEqu;
                    }
                    catch (Exception e)
                    {
                        string message = e.Message;
                        // The caller's prompt is echoed only when non-empty, so an empty prompt
                        // makes the failure silent apart from the false return.
                        if (prompt != "")
                        {
                            EditorUtils.Write("\n" + prompt + ". ");
                        }
                        OK = false;
                    }
                    trans.Commit();
                }
            }
            else
            {
                // When the alignment is missing, the message tells apart an existing site lacking
                // the alignment from a site that is not in the drawing. These messages are printed
                // whatever the prompt is.
                if (C3DSite.Exists(siteName))
                {
                    EditorUtils.Write("\nWarning: Alignment: " + algnName + " not found in Site: " + siteName);
                }
                else
                {
                    EditorUtils.Write("\nSite: " + siteName + " not found in drawing. ");
                }
                OK = false;
            }

            return OK;
        }

        /// <summary>
        /// Converts a raw station to its value with station equations applied. It gets a station
        /// string from the alignment and parses it back to a double. If opening, formatting or
        /// parsing throws, the input station is returned unchanged. The drawing's alignment station
        /// settings are changed around the call and restored afterwards.
        /// </summary>
        public static double SMGetStationEquation(ObjectId objId, double station)
        {

            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            SettingsAlignment settingsAlignment = civilDoc.Settings.GetSettings<SettingsAlignment>();
            var settingsStation = settingsAlignment.Station;

            // The original format, precision and their lock flags are captured before anything is
            // changed, so the exact prior state can be written back.
            StationFormatType orgStationType = settingsStation.Format.Value;
            bool lockFormat = settingsStation.Format.Locked;
            int orgPrecision = settingsStation.Precision.Value;

            bool lockPrecision = settingsStation.Precision.Locked;

            // Each setting is unlocked before its value is assigned, so the new value is written
            // while the lock is off.
            settingsStation.Format.Locked = false;
            settingsStation.Format.Value = StationFormatType.Station;
            settingsStation.Precision.Locked = false;
            // A precision of 8 decimal places keeps the formatted string, and so the parsed
            // double, close to the underlying station value.
            settingsStation.Precision.Value = 8;

            double station2 = station;
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    Alignment alnm = trans.GetObject(objId, OpenMode.ForRead) as Alignment;
                    string stationString = alnm.GetStationStringWithEquations(station);
                    station2 = Convert.ToDouble(stationString);
                }
                catch{}
                trans.Commit();
            }
            // Values are restored before the lock flags, so a setting that was locked is re-locked
            // only after its original value is back.
            settingsStation.Format.Value = orgStationType;
            settingsStation.Format.Locked = lockFormat;
            settingsStation.Precision.Value = orgPrecision;
            settingsStation.Precision.Locked = lockPrecision;

            return station2;
        }

        /// <summary>
        /// Same conversion for an Alignment the caller has already opened. No transaction is
        /// started here, so the object must still be usable in the caller's transaction. Failure
        /// again returns the input station.
        /// </summary>
        public static double SMGetStationEquation(Alignment algn, double station)
        {

            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            SettingsAlignment settingsAlignment = civilDoc.Settings.GetSettings<SettingsAlignment>();
            var settingsStation = settingsAlignment.Station;

            StationFormatType orgStationType = settingsStation.Format.Value;
            bool lockFormat = settingsStation.Format.Locked;
            int orgPrecision = settingsStation.Precision.Value;

            bool lockPrecision = settingsStation.Precision.Locked;

            settingsStation.Format.Locked = false;
            settingsStation.Format.Value = StationFormatType.Station;
            settingsStation.Precision.Locked = false;
            settingsStation.Precision.Value = 8;

            double station2 = station;
            try
            {
                string stationString = algn.GetStationStringWithEquations(station);
                station2 = Convert.ToDouble(stationString);
            }
            catch{}

            settingsStation.Format.Value = orgStationType;
            settingsStation.Format.Locked = lockFormat;
            settingsStation.Precision.Value = orgPrecision;
            settingsStation.Precision.Locked = lockPrecision;

            return station2;
        }

        public static bool SMGetAlgnSta(string algnName, string siteName,
        out List<SMAlgnStaData> algnStaLst, out List<SMAlgnStaEquData> algnStaEquLst, out List<double> startEndSta)
        {
            // Get Station, Station with Equation, Radius and Type of Alignment entities

            algnStaLst = new List<SMAlgnStaData>();
            algnStaEquLst = new List<SMAlgnStaEquData>();
            startEndSta = new List<double>();

            bool ok = false;

            if (ExistAlignment(algnName, siteName))
            {
                ObjectId algnId = GetAlignmentId(algnName, siteName);

                // A throw inside this block returns false, but the out lists keep whatever was
                // added before the failure.
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                        AlignmentEntityCollection algnEnts = alnm.Entities;
                        StationEquationCollection stationEquations = alnm.StationEquations;

                        double staSta = 0.0;
                        double staEqu = 0.0;

                        staSta = alnm.StartingStation;
                        staEqu = SMGetStationEquation(algnId, staSta);
                        startEndSta.Add(SMMath.Fix(staEqu, 8));

                        staSta = alnm.EndingStation;
                        staEqu = SMGetStationEquation(algnId, staSta);
                        startEndSta.Add(SMMath.Fix(staEqu, 8));
                        foreach (AlignmentEntity align in algnEnts)
                        {
                            SMAlgnStaData sta = new SMAlgnStaData();
                            // Only Line, Arc and Spiral entity types are recorded; any other
                            // AlignmentEntityType is skipped and produces no record.
                            if (align.EntityType == AlignmentEntityType.Line)
                            {
                                AlignmentLine algline = (AlignmentLine)align;
                                sta.station = algline.StartStation;
                                staEqu = SMGetStationEquation(algnId, sta.station);
                                sta.stationEquation = staEqu;
                                sta.radius = 0.0;
                                sta.type = 1;
                                sta.id = algline.EntityId;

                                algnStaLst.Add(sta);
                            }
                            else if (align.EntityType == AlignmentEntityType.Arc)
                            {
                                AlignmentArc algarc = (AlignmentArc)align;

                                sta.station = algarc.StartStation;
                                staEqu = SMGetStationEquation(algnId, sta.station);
                                sta.stationEquation = staEqu;
                                sta.radius = algarc.Radius;

                                // The sign carries the turning direction: 2 for a clockwise arc,
                                // -2 for counterclockwise, matching the type codes documented on
                                // SMAlgnStaData.
                                if (algarc.Clockwise)
                                {
                                    sta.type = 2;
                                }
                                else
                                {
                                    sta.type = -2;
                                }
                                sta.id = algarc.EntityId;

                                algnStaLst.Add(sta);
                            }
                            else if (align.EntityType == AlignmentEntityType.Spiral)
                            {
                                AlignmentSpiral algspi = (AlignmentSpiral)align;
                                sta.station = algspi.StartStation;
                                staEqu = SMGetStationEquation(algnId, sta.station);
                                sta.stationEquation = staEqu;
                                sta.radius = 0.0;
                                sta.type = 3;
                                sta.id = algspi.EntityId;

                                algnStaLst.Add(sta);
                            }
                        }
                        // Sorting uses the raw station, which grows along the alignment. The
                        // equation-applied value can jump at a station equation, so it could
                        // misorder entities.
                        algnStaLst.Sort((SMAlgnStaData x, SMAlgnStaData y) => x.station.CompareTo(y.station));
                        staSta = alnm.EndingStation;
                        SMAlgnStaData sta1 = new SMAlgnStaData();
                        sta1.station = staSta;
                        staEqu = SMGetStationEquation(algnId, staSta);
                        sta1.stationEquation = staEqu;
                        sta1.radius = 0.0;
                        sta1.type = 1;
                        sta1.id = 0;
                        // The closing record is appended after the sort, so it always stays last.
                        // Its id 0 sets it apart from real entities.
                        algnStaLst.Add(sta1);

                        // Equations are copied in the collection's own order; this method neither
                        // sorts nor validates them.
                        foreach (StationEquation stEq in stationEquations)
                        {
                            SMAlgnStaEquData stEqu = new SMAlgnStaEquData();
                            stEqu.stationBack = stEq.StationBack;
                            stEqu.stationAhead = stEq.StationAhead;
                            stEqu.stationBackRaw = stEq.RawStationBack;
                            stEqu.stationingDirection = stEq.EquationType;
                            algnStaEquLst.Add(stEqu);
                        }
                        ok = true;
                    }
                    catch
                    {
                        ok = false;
                    }
                    trans.Commit();
                }
            }
            else
            {
                ok = false;
            }
            return ok;
        }
        /// <summary>
        /// Converts a station and offset on the named alignment to easting and northing through
        /// PointLocation. Both outputs start at -9999. The call counts as failed when it throws, or
        /// when both outputs are still exactly -9999 afterwards.
        /// </summary>
        public static bool SMGetAlgnPnt(string algnName, string siteName, double station, double offset, out double easting, out double northing)
        {


            easting = -9999;
            northing = -9999;

            bool ok = false;

            if (ExistAlignment(algnName, siteName))
            {
                ObjectId algnId = GetAlignmentId(algnName, siteName);

                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                        alnm.PointLocation(station, offset, ref easting, ref northing);
                        if (easting == -9999 && northing == -9999)
                        {
                            ok = false;
                        }
                        else
                        {
                            ok = true;
                        }

                    }
                    catch
                    {
                        ok = false;
                    }
                    trans.Commit();
                }
            }
            else
            {
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Lists the sites holding at least one alignment with a profile. The siteless name is
        /// added once, as soon as any siteless alignment has a profile (the break stops that scan).
        /// Each site from the general alignment list is then added once, with a Contains check
        /// preventing duplicates. The result is sorted.
        /// </summary>
        public static List<string> GetSiteProfLst()
        {
            // Returns a list of the sites in C3D that hold an alignment with profiles.

            List<string> profLst = new List<string>();

            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection slAlgnIds = civilDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();


            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {

                foreach (ObjectId algnId in slAlgnIds)
                {
                    try
                    {
                        Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                        ObjectIdCollection profIds = alnm.GetProfileIds();
                        if (0 < profIds.Count)
                        {
                            profLst.Add(CivilApplicationManager.m_sSitelessName);
                            break;
                        }
                    }
                    catch { }
                }

                foreach (ObjectId algnId in algnIds)
                {
                    try
                    {
                        Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                        ObjectIdCollection profIds = alnm.GetProfileIds();
                        if (0 < profIds.Count)
                        {
                            string sName = alnm.SiteName;
                            // The Contains test keeps a site with several profiled alignments to a
                            // single entry.
                            if (!profLst.Contains(sName))
                            {
                                profLst.Add(alnm.SiteName);
                            }
                        }
                    }
                    catch { }
                }
                trans.Commit();
            }
            profLst.Sort();

            return profLst;
        }

        /// <summary>
        /// Lists profile names of the alignment with this name, using the siteless id list for the
        /// siteless name or the general id list for an existing site. In the site branch,
        /// alignments are matched by name only. A site that is neither siteless nor existing gives
        /// an empty list. Each profile is opened in its own try, so one bad id drops only that
        /// name.
        /// </summary>
        public static List<string> GetProfLst(string algnName, string siteName)
        {
            // Returns a list of profile in C3D where an alignment exist.

            List<string> profLst = new List<string>();

            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection slAlgnIds = civilDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();

            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                if (siteName.Equals(CivilApplicationManager.m_sSitelessName))
                {
                    foreach (ObjectId algnId in slAlgnIds)
                    {
                        try
                        {
                            Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                            if (alnm.Name == algnName)
                            {
                                ObjectIdCollection profIds = alnm.GetProfileIds();
                                foreach (ObjectId profId in profIds)
                                {
                                    try
                                    {
                                        Profile prof = trans.GetObject(profId, OpenMode.ForRead) as Profile;
                                        profLst.Add(prof.Name);
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { }
                    }
                }
                else if (C3DSite.Exists(siteName))
                {
                    foreach (ObjectId algnId in algnIds)
                    {
                        try
                        {
                            Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                            if (alnm.Name == algnName)
                            {
                                ObjectIdCollection profIds = alnm.GetProfileIds();
                                foreach (ObjectId profId in profIds)
                                {
                                    try
                                    {
                                        Profile prof = trans.GetObject(profId, OpenMode.ForRead) as Profile;
                                        profLst.Add(prof.Name);
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { }
                    }
                }
                trans.Commit();
            }
            profLst.Sort();

            return profLst;
        }

        /// <summary>
        /// Site-agnostic variant that gathers the profiles of every alignment carrying this name
        /// into one sorted list.
        /// </summary>
        public static List<string> GetProfLst(string algnName)
        {
            // Returns a list of profile in C3D where an alignment exist.

            List<string> profLst = new List<string>();

            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();

            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId algnId in algnIds)
                {
                    try
                    {
                        Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                        if (alnm.Name == algnName)
                        {
                            ObjectIdCollection profIds = alnm.GetProfileIds();
                            foreach (ObjectId profId in profIds)
                            {
                                try
                                {
                                    Profile prof = trans.GetObject(profId, OpenMode.ForRead) as Profile;
                                    profLst.Add(prof.Name);
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }
                }
                trans.Commit();
            }
            profLst.Sort();

            return profLst;
        }

        /// <summary>
        /// Returns the profile's PVIs as Civil3DData.StaElv station/elevation pairs in PVI
        /// collection order. A missing alignment or profile gives an empty list. Each PVI is
        /// wrapped in its own try, so a failing PVI is dropped rather than ending the read.
        /// ExistAlignment, ExistProfile and GetProfileId each rescan the drawing before the profile
        /// is opened.
        /// </summary>
        public static List<Civil3DData.StaElv> getProfData(string algnName, string profileName)
        {
            List<Civil3DData.StaElv> staElvLst = new List<Civil3DData.StaElv>();

            if (ExistAlignment(algnName))
            {
                if (ExistProfile(profileName, algnName))
                {
                    ObjectId prfId = GetProfileId(profileName, algnName);
                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        Profile pros = (Profile)trans.GetObject(prfId, OpenMode.ForRead);
                        ProfilePVICollection pvis = pros.PVIs;
                        foreach (ProfilePVI pvi in pvis)
                        {
                            try
                            {
                                staElvLst.Add(new Civil3DData.StaElv(pvi.Station, pvi.Elevation));
                            }
                            catch (Exception e)
                            {
                                string message = e.Message;
                            }
                        }
                        trans.Commit();
                    }
                }
            }
            return staElvLst;
        }

        /// <summary>
        /// Same PVI read as the two-argument overload, with a counter that calls
        /// SMTools.LoadCycleError on every tenth PVI when a prompt is given.
        /// </summary>
        public static List<Civil3DData.StaElv> getProfData(string algnName, string profileName, string prompt)
        {
            List<Civil3DData.StaElv> staElvLst = new List<Civil3DData.StaElv>();

            if (ExistAlignment(algnName))
            {
                if (ExistProfile(profileName, algnName))
                {
                    ObjectId prfId = GetProfileId(profileName, algnName);
                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        int cnt = 0;
                        int dec = 0;
                        Profile prfl = (Profile)trans.GetObject(prfId, OpenMode.ForRead);
                        ProfilePVICollection pvis = prfl.PVIs;
                        foreach (ProfilePVI pvi in pvis)
                        {
                            try
                            {
                                staElvLst.Add(new Civil3DData.StaElv(pvi.Station, pvi.Elevation));
                                // DivRem gives the remainder of cnt by 10 in dec. For example, cnt
                                // 23 gives dec 3 and cnt 30 gives dec 0, so the call happens at
                                // PVIs 0, 10, 20 and so on.
                                int mod = Math.DivRem(cnt, 10, out dec);
                                if (dec == 0 && prompt != "")
                                {
                                    string message = SMTools.LoadCycleError(prompt);
                                }

                            }
                            catch(Exception e)
                            {
                                string message = e.Message;
                            }
                            // The counter advances even when adding the PVI threw, so the
                            // every-tenth rhythm follows PVI position, not successful adds.
                            cnt++;
                        }
                        trans.Commit();
                    }
                }
            }
            return staElvLst;
        }
        /// <summary>
        /// False when the alignment is not found in the site; otherwise true only if the profile
        /// name is in GetProfLst for that alignment and site.
        /// </summary>
        public static bool ExistProfile(string profName, string algnName, string siteName)
        {
            //  Returns true if the profile and the alignmment name exist
            if (ExistAlignment(algnName, siteName))
            {
                List<string> profLst = GetProfLst(algnName, siteName);

                if (profLst.Contains(profName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Site-agnostic check against the profiles of every alignment with this name.
        /// </summary>
        public static bool ExistProfile(string profName, string algnName)
        {
            //  Returns true if the profile and the alignmment name exist
            if (ExistAlignment(algnName))
            {
                List<string> profLst = GetProfLst(algnName);

                if (profLst.Contains(profName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the id of the profile with this name under the named alignment in the given
        /// site, or ObjectId.Null. ExistProfile is checked first, so a miss costs no extra
        /// transaction. Neither loop breaks on a match, so if several profiles or alignments share
        /// the names, the last match in id order wins.
        /// </summary>
        public static ObjectId GetProfileId(string profName, string algnName, string siteName)
        {
            ObjectId profileId = ObjectId.Null;

            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection slAlgnIds = civilDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();

            if (ExistProfile(profName, algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    if (siteName.Equals(CivilApplicationManager.m_sSitelessName))
                    {
                        foreach (ObjectId algnId in slAlgnIds)
                        {
                            try
                            {
                                Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                                if (alnm.Name == algnName)
                                {
                                    ObjectIdCollection profIds = alnm.GetProfileIds();
                                    foreach (ObjectId profId in profIds)
                                    {
                                        try
                                        {
                                            Profile prof = trans.GetObject(profId, OpenMode.ForRead) as Profile;
                                            if (prof.Name == profName)
                                            {
                                                profileId = prof.ObjectId;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    else if (C3DSite.Exists(siteName))
                    {
                        foreach (ObjectId algnId in algnIds)
                        {
                            try
                            {
                                Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                                if (alnm.Name == algnName)
                                {
                                    ObjectIdCollection profIds = alnm.GetProfileIds();
                                    foreach (ObjectId profId in profIds)
                                    {
                                        try
                                        {
                                            Profile prof = trans.GetObject(profId, OpenMode.ForRead) as Profile;
                                            if (prof.Name == profName)
                                            {
                                                profileId=prof.ObjectId;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    trans.Commit();
                }
            }
            else
            {
                return profileId;
            }
            return profileId;
        }

        /// <summary>
        /// Site-agnostic profile lookup over every alignment with this name. The last matching
        /// profile id wins, and ObjectId.Null is returned when ExistProfile fails.
        /// </summary>
        public static ObjectId GetProfileId(string profName, string algnName)
        {
            ObjectId profileId = ObjectId.Null;

            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();

            if (ExistProfile(profName, algnName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId algnId in algnIds)
                    {
                        try
                        {
                            Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                            if (alnm.Name == algnName)
                            {
                                ObjectIdCollection profIds = alnm.GetProfileIds();
                                foreach (ObjectId profId in profIds)
                                {
                                    try
                                    {
                                        Profile prof = trans.GetObject(profId, OpenMode.ForRead) as Profile;
                                        if (prof.Name == profName)
                                        {
                                            profileId = prof.ObjectId;
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { }
                    }
                    trans.Commit();
                }
            }
            else
            {
                return profileId;
            }
            return profileId;
        }

        /// <summary>
        /// Erases the named profile and returns true only when opening it for write and erasing
        /// both succeeded. The erase becomes permanent when the transaction commits. When the
        /// profile is missing, nothing is opened and false is returned.
        /// </summary>
        public static bool SMProfDelete(string profName, string algnName, string siteName)
        {
            bool ok = false;
            if (ExistProfile(profName, algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // GetProfileId runs its own transaction, nested inside this one, before the
                    // profile is opened for write here.
                    ObjectId profId = GetProfileId(profName, algnName, siteName);
                    try
                    {
                        Profile prof = trans.GetObject(profId, OpenMode.ForWrite) as Profile;
                        prof.Erase();

                        ok = true;
                    }
                    catch { }
                    trans.Commit();
                }
            }
            else
            {
                return ok;
            }
            return ok;
        }

        /// <summary>
        /// Get-or-create variant. If the profile exists, removeExist false returns its id, while
        /// true erases it and creates an empty layout profile of the same name with the given
        /// layer, style and label set. If only the alignment exists, a new layout profile is
        /// created. If neither exists, or creation throws, ObjectId.Null is returned.
        /// </summary>
        public static ObjectId GetProfileId(string profName, string algnName, string siteName,
        bool removeExist, string layerName, string profStyle, string labelSet)
        {
            ObjectId profileId = ObjectId.Null;
            CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();


            if (ExistProfile(profName, algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId algnId in algnIds)
                    {
                        try
                        {
                            // get the profiles from the alignment.
                            Alignment alnm = trans.GetObject(algnId, OpenMode.ForWrite) as Alignment;
                            if (alnm.Name == algnName)
                            {
                                ObjectIdCollection profIds = alnm.GetProfileIds();
                                foreach (ObjectId profId in profIds)
                                {
                                    try
                                    {
                                        Profile prof = trans.GetObject(profId, OpenMode.ForWrite) as Profile;
                                        if (prof.Name == profName)
                                        {
                                            // With removeExist false, the existing profile is
                                            // returned untouched, so the layer, style and label
                                            // set arguments are ignored.
                                            if (!removeExist)
                                            {
                                                profileId = prof.ObjectId;
                                            }
                                            else
                                            {
                                                // The old profile is erased before CreateByLayout is
                                                // called with the same name, so the new profile does
                                                // not sit alongside the old one.
                                                prof.Erase();
                                                profileId = Profile.CreateByLayout(profName, civilDoc, algnName,
                                                layerName, profStyle, labelSet);
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { }
                    }
                    trans.Commit();
                }
            }
            else if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId algnId in algnIds)
                    {
                        try
                        {
                            Alignment alnm = trans.GetObject(algnId, OpenMode.ForWrite) as Alignment;
                            if (alnm.Name == algnName)
                            {
                                try
                                {
                                    // Creation failures are caught here, so profileId stays
                                    // ObjectId.Null; callers see the null id, not an exception.
                                    profileId = Profile.CreateByLayout(profName, civilDoc, algnName,
                                    layerName, profStyle, labelSet);
                                }
                                catch (Exception e)
                                {
                                    string message = e.Message;
                                }
                            }
                        }
                        catch { }
                    }
                    trans.Commit();
                }
            }
            return profileId;
        }


        /// <summary>
        /// Ensures a surface profile exists at the requested offset and returns its id, or
        /// ObjectId.Null. A same-named profile whose Offset equals the requested value exactly is
        /// kept and moved to the given layer. A profile at any other offset is erased and rebuilt
        /// from the surface. Example: existing offset 0 with requested 5 leads to erase, then
        /// CreateFromSurface at offset 5.
        /// </summary>
        public static ObjectId SMPrfAddFromSurface(string algnName, string siteName, string prfName, string prfStyle, string layer, string labelSet,
        string surfName, double offset)
        {
            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            ObjectId profileID = ObjectId.Null;
            if (ExistAlignment(algnName, siteName))
            {
                ObjectId algnId;
                bool nProfile = false;
                EditorUtils.Write("\nCreating profile: " + prfName);
                // The transaction is created first and then handed to using, so it is still
                // disposed when the block exits.
                Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
                using (trans)
                {
                    if (ExistProfile(prfName, algnName, siteName))
                    {
                        try
                        {
                            algnId = GetAlignmentId(algnName, siteName);
                            ObjectId prfId = GetProfileId(prfName, algnName, siteName);
                            Alignment alignment = trans.GetObject(algnId, OpenMode.ForWrite) as Alignment;
                            Profile profile = trans.GetObject(prfId, OpenMode.ForWrite) as Profile;

                            // The offsets are compared for exact equality, so any difference at
                            // all makes the profile be rebuilt.
                            if (profile.Offset != offset)
                            {
                                profile.Erase();
                                nProfile = false;

                            }
                            else
                            {
                                profile.Layer = layer;
                                profileID = profile.ObjectId;
                                nProfile = true;
                            }
                        }
                        catch { }
                    }
                    // nProfile stays false when the profile was absent, had a different offset, or
                    // when the reuse branch threw. All three cases fall through to creation.
                    if (!nProfile)
                    {
                        try
                        {
                            // create the profile from the surface
                            EditorUtils.Write("\nCreating profile: " + prfName);
                            algnId = GetAlignmentId(algnName, siteName);
                            Alignment alignment = trans.GetObject(algnId, OpenMode.ForWrite) as Alignment;

                            double staStart = alignment.StartingStation;
                            double staEnd = alignment.EndingStation;

                            // The new profile spans the alignment's full raw StartingStation to
                            // EndingStation range and samples the named surface at the requested
                            // offset.
                            profileID = Profile.CreateFromSurface(prfName,
                                civilDoc, algnName, surfName, layer, prfStyle, labelSet, offset, staStart, staEnd);

                            Profile profile = trans.GetObject(profileID, OpenMode.ForWrite) as Profile;
                        }
                        catch
                        {
                            EditorUtils.Write("\nWarning! Could not create profile: " + prfName);
                        }
                    }
                    trans.Commit();
                }
            }
            return profileID;
        }

        /// <summary>
        /// Replaces the PVIs of a layout profile with staElvLst. An empty list does nothing. The
        /// profile is fetched or created through GetProfileId with removeExist false. The existing
        /// profile is cut down to its first and last PVI, and each new pair is added. The two old
        /// end PVIs are then removed unless a new point reused them, and also when they lie outside
        /// the alignment's station range. Any failure aborts every change and prints a warning.
        /// </summary>
        public static void SMPrfAddPVI(string algnName, string siteName, string prfName, string prfStyle, string layer, string labelSet,
        List<Civil3DData.StaElv> staElvLst)
        {


            // obtain a reference to the active AutoCAD document
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // lock the document as we are going to begin modifying the drawing
            DocumentLock docLock = doc.LockDocument();
            // The document lock is held for the whole edit and released when the using block
            // disposes it.
            using (docLock)
            {
                if (0 < staElvLst.Count)
                {
                    ObjectId algnId;
                    ObjectId prfId;
                    double algnST;
                    double algnEN;

                    double priorSTA = 0;
                    double priorELV = 0;
                    bool priorZero = false;

                    double lastSTA = 0;
                    double lastELV = 0;
                    bool lastOne = false;

                    bool duplicate = false;
                    try
                    {
                        EditorUtils.Write("\nCreating profile: " + prfName);

                        algnId = GetAlignmentId(algnName, siteName);
                        // With removeExist false, an existing profile is reused; GetProfileId only
                        // creates a new layout profile when none has this name.
                        prfId = GetProfileId(prfName, algnName, siteName, false, layer, prfStyle, labelSet);


                        using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                Alignment alignment = trans.GetObject(algnId, OpenMode.ForWrite) as Alignment;
                                algnST = alignment.StartingStation;
                                algnEN = alignment.EndingStation;

                                Profile profile = trans.GetObject(prfId, OpenMode.ForWrite) as Profile;

                                int orgCount = profile.PVIs.Count;
                                ProfilePVI pvl;
                                if (orgCount != 0)
                                {
                                    // Removing index 1 until two PVIs remain keeps only the first
                                    // and last. Example: PVIs at 0, 100, 200, 300 and 400 leave 0
                                    // and 400.
                                    while (2 < profile.PVIs.Count)
                                    {
                                        pvl = profile.PVIs[1];
                                        profile.PVIs.Remove(pvl);
                                    }
                                    // The surviving end PVIs are remembered as priorSTA/priorELV
                                    // and lastSTA/lastELV. This lets later steps reuse them for
                                    // coincident new points or remove them afterwards. lastOne
                                    // marks that they exist.
                                    pvl = profile.PVIs[0];
                                    priorSTA = pvl.Station;
                                    priorELV = pvl.Elevation;
                                    pvl = profile.PVIs[1];
                                    lastSTA = pvl.Station;
                                    lastELV = pvl.Elevation;
                                    lastOne = true;
                                }


                                int seq = 0;
                                double sta = 0.0;

                                foreach (Civil3DData.StaElv ele in staElvLst)
                                {
                                    seq++;
                                    try
                                    {
                                        // The station is recorded only when AddPVI succeeds. When
                                        // AddPVI throws, the catch below tries to treat the point
                                        // as a match for one of the kept end PVIs.
                                        profile.PVIs.AddPVI(ele.station, ele.elevation);
                                        sta = ele.station;
                                    }
                                    catch
                                    {
                                        double staL = ele.station;
                                        // The tolerance is 0.01% of the kept last station. For
                                        // example, lastSTA 400 gives 0.04, so a new point at
                                        // 400.03 overwrites the last PVI's elevation. When lastSTA
                                        // is 0, only an exact match qualifies.
                                        double tolerance = lastSTA * 0.0001;
                                        if (lastOne)
                                        {
                                            // The first PVI is matched by exact station equality.
                                            // Its elevation is updated in place, and priorZero
                                            // stops it from being removed later.
                                            if (ele.station == priorSTA)
                                            {
                                                pvl = profile.PVIs[0];
                                                pvl.Elevation = ele.elevation;
                                                priorZero = true;
                                            }
                                            else if (Math.Abs(lastSTA - staL) <= tolerance)
                                            {
                                                // The last PVI in the collection takes the new
                                                // elevation, and duplicate stops the old end PVI
                                                // from being removed later.
                                                pvl = profile.PVIs[profile.PVIs.Count - 1];
                                                pvl.Elevation = ele.elevation;
                                                duplicate = true;
                                            }
                                        }
                                    }
                                }
                                orgCount = profile.PVIs.Count;
                                if (lastOne)
                                {
                                    // Kept end PVIs not reused by a new point are removed by
                                    // station and elevation. Each removal has its own try, so a
                                    // PVI already gone does not stop the rest.
                                    if (!priorZero)
                                    {
                                        try
                                        {
                                            profile.PVIs.RemoveAt(priorSTA, priorELV);
                                        }
                                        catch { }
                                    }
                                    if (!duplicate)
                                    {
                                        try
                                        {
                                            profile.PVIs.RemoveAt(lastSTA, lastELV);
                                        }
                                        catch { }
                                    }
                                }
                                // An old first PVI before the alignment's start station is removed
                                // even when lastOne is false. A PVI that is not there is ignored
                                // by the catch.
                                if (priorSTA < algnST)
                                {
                                    try
                                    {
                                        profile.PVIs.RemoveAt(priorSTA, priorELV);
                                    }
                                    catch { }
                                }
                                // Likewise for an old last PVI beyond the alignment's ending
                                // station.
                                if (algnEN < lastSTA)
                                {
                                    try
                                    {
                                        profile.PVIs.RemoveAt(lastSTA, lastELV);
                                    }
                                    catch { }
                                }
                            }
                            catch (Exception e)
                            {
                                string message = e.Message;
                                // Rethrowing skips trans.Commit, so disposing the transaction
                                // aborts it and none of the PVI edits survive. The outer catch
                                // then reports the failure.
                                throw;
                            }
                            trans.Commit();
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception e)
                    {
                        // The AutoCAD runtime exception derives from System.Exception, so its
                        // catch must come first. Both print the same warning with the exception
                        // message.
                        EditorUtils.Write("\nWarning! Could not create profile: " + prfName + " : " + e.Message);
                    }
                    catch (Exception e)
                    {
                        EditorUtils.Write("\nWarning! Could not create profile: " + prfName + " : " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the sorted names of the sample line groups attached to the named alignment.
        /// Siteless or site-filtered ids are chosen as in GetProfLst. An alignment missing from the
        /// site gives an empty list. Each group opens in its own try, so a bad group drops only its
        /// name.
        /// </summary>
        public static List<string> GetSampleLineGroups(string algnName, string siteName)
        {
            // Returns a list of sample line groups in C3D with a specified alignment.

            List<string> groupLst = new List<string>();

            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection slAlgnIds = civilDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();

            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    if (siteName.Equals(CivilApplicationManager.m_sSitelessName))
                    {
                        foreach (ObjectId algnId in slAlgnIds)
                        {
                            try
                            {
                                Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                                if (alnm.Name == algnName)
                                {
                                    ObjectIdCollection groupIds;
                                    groupIds = alnm.GetSampleLineGroupIds();
                                    foreach (ObjectId groupId in groupIds)
                                    {
                                        try
                                        {
                                            SampleLineGroup group = trans.GetObject(groupId, OpenMode.ForRead) as SampleLineGroup;
                                            groupLst.Add(group.Name);
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    else if (C3DSite.Exists(siteName))
                    {
                        foreach (ObjectId algnId in algnIds)
                        {
                            try
                            {
                                Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                                if (alnm.Name == algnName)
                                {
                                    ObjectIdCollection groupIds;
                                    groupIds = alnm.GetSampleLineGroupIds();
                                    foreach (ObjectId groupId in groupIds)
                                    {
                                        try
                                        {
                                            SampleLineGroup group = trans.GetObject(groupId, OpenMode.ForRead) as SampleLineGroup;
                                            groupLst.Add(group.Name);
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    trans.Commit();
                }
            }
            groupLst.Sort();

            return groupLst;
        }

        /// <summary>
        /// Returns the id of the sample line group with this name under the named alignment, or
        /// ObjectId.Null. The break leaves only the inner group loop. If several alignments share
        /// the name, a later one with a matching group replaces an earlier result.
        /// </summary>
        public static ObjectId GetSampleLineGroupId(string algnName, string siteName, string groupName)
        {
            // Returns the id of a named sample line group of a specified alignment.

            ObjectId groupId = ObjectId.Null;

            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection slAlgnIds = civilDoc.GetSitelessAlignmentIds();
            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();

            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    if (siteName.Equals(CivilApplicationManager.m_sSitelessName))
                    {
                        foreach (ObjectId algnId in slAlgnIds)
                        {
                            try
                            {
                                Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                                if (alnm.Name == algnName)
                                {
                                    ObjectIdCollection groupIds;
                                    groupIds = alnm.GetSampleLineGroupIds();
                                    foreach (ObjectId grId in groupIds)
                                    {
                                        try
                                        {
                                            SampleLineGroup group = trans.GetObject(grId, OpenMode.ForRead) as SampleLineGroup;
                                            if (groupName == group.Name)
                                            {
                                                groupId = group.ObjectId;
                                                break;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    else if (C3DSite.Exists(siteName))
                    {
                        foreach (ObjectId algnId in algnIds)
                        {
                            try
                            {
                                Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                                if (alnm.Name == algnName)
                                {
                                    ObjectIdCollection groupIds;
                                    groupIds = alnm.GetSampleLineGroupIds();
                                    foreach (ObjectId grId in groupIds)
                                    {
                                        try
                                        {
                                            SampleLineGroup group = trans.GetObject(grId, OpenMode.ForRead) as SampleLineGroup;
                                            if (groupName == group.Name)
                                            {
                                                groupId = group.ObjectId;
                                                break;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    trans.Commit();
                }
            }
            return groupId;
        }

        /// <summary>
        /// Adds a sample line named sectionName, built from the points in point2DLst, to every
        /// group called groupName under every alignment with this name, and returns the id of the
        /// last one created. If the alignment is not in the site, or no group matches,
        /// ObjectId.Null is returned.
        /// </summary>
        public static ObjectId CreateSampleLine(string algnName, string siteName, string groupName, Point2dCollection point2DLst, string sectionName)
        {
            // Creates a sample line in the named sample line group of a specified alignment.
            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            ObjectIdCollection algnIds = civilDoc.GetAlignmentIds();
            ObjectId sampleId = ObjectId.Null;

            if (ExistAlignment(algnName, siteName))
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId algnId in algnIds)
                    {
                        try
                        {
                            Alignment alnm = trans.GetObject(algnId, OpenMode.ForRead) as Alignment;
                            if (alnm.Name == algnName)
                            {
                                ObjectIdCollection groupIds;
                                groupIds = alnm.GetSampleLineGroupIds();
                                foreach (ObjectId groupId in groupIds)
                                {
                                    // Groups are opened without their own try. A failure here ends
                                    // the scan of this alignment's groups, and the per-alignment
                                    // catch below swallows it before the next alignment.
                                    SampleLineGroup group = trans.GetObject(groupId, OpenMode.ForRead) as SampleLineGroup;

                                    string s = group.Name;
                                    if (s == groupName)
                                    {
                                        // SampleLine.Create runs for each matching group. If
                                        // groups repeat the name, each gets a sample line and
                                        // sampleId keeps only the last id.
                                        sampleId = SampleLine.Create(sectionName, groupId, point2DLst);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            string message = e.Message;
                        }
                    }
                    trans.Commit();
                }

            }
            return sampleId;
        }
    }
}
