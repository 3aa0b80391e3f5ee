using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;

namespace VellaVo.C3DTools
{
    /// <summary>
    /// Holds the Lisp-callable corridor queries and the private helpers that build
    /// station/offset/elevation points for smSOEatSta.
    /// </summary>
    class C3DCorridors
    {
        private List<double> stationList = new List<double>();
        private List<Point3d> corridorSOEList = new List<Point3d>();

        /// <summary>
        /// A point tagged with the corridor code that selected it; in this class X carries a
        /// station, Y an offset and Z an elevation, not world coordinates.
        /// </summary>
        public class PointWCode
        {
           public double X;
           public double Y;
           public double Z;
           public string code;
        
            public PointWCode()
            {
                X = 0.0;
                Y = 0.0;
                Z = 0.0;
                code = "";
            }
        
            public PointWCode(double ptX, double ptY, double ptZ, string ptCode)
            {
                X = ptX;
                Y = ptY;
                Z = ptZ;
                code = ptCode;
            }
        }
        
        /// <summary>
        /// Takes exactly one string argument, the corridor handle in hex, and returns a Lisp list
        /// of its baseline names in collection order, or nil when the corridor has no baselines or
        /// any step fails.
        /// </summary>
        [LispFunction("smGetCorridorBaselineList")]
        public ResultBuffer smGetCorridorBaselineList(ResultBuffer resBuf)
        {
            // Messages go to the editor of the active document, and the handle is resolved against
            // that document's database.
            var doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            
            ResultBuffer retval = new ResultBuffer();

            //check for arguments
            if (resBuf == null) 
            { 
                ed.WriteMessage("\n; error: too few arguments "); 
                return null; 
            }
            // resParr and resArr hold the same arguments; resParr is read through GetValue for the
            // values and resArr is used for the type codes.
            Array resParr = resBuf.AsArray();
            // Zero arguments arrive as a null buffer and are caught above, so only the upper bound
            // is checked here.
            if (resParr.Length > 1) 
            {
                ed.WriteMessage("\n; error: too many arguments "); 
                return null; 
            }
            TypedValue[] resArr = resBuf.AsArray();
            if (resArr[0].TypeCode != (int)LispDataType.Text) 
            { 
                // The message reports the value of the offending argument, not the name of its
                // type.
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value); 
                ed.WriteMessage("\n; error: bad argument type: stringp " + type + " "); 
                return null; 
            }

            Database acDb = doc.Database;
            
            string handle = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value);
            
            try
            {
                using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Parses the handle as base 16, so "2A3F" becomes 10815; a string that is not
                    // hex throws a FormatException, which the catch below turns into nil.
                    long handleVal = Convert.ToInt64(handle, 16);
                    Autodesk.AutoCAD.DatabaseServices.Handle corridorHand = new Autodesk.AutoCAD.DatabaseServices.Handle(handleVal);
                    // The cast on the next GetObject throws when the handle names an object that
                    // is not a corridor, and that also ends in the catch block and a nil result.
                    Autodesk.AutoCAD.DatabaseServices.ObjectId coridorId = acDb.GetObjectId(false, corridorHand, 0);
                    
                    string noNamePrefix = "No Name ";
                    int noNameCtr = 1;
                    List<string> baseNamLst = new List<string>();
                    
                    Corridor cordrObj = (Corridor)tr.GetObject(coridorId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                    BaselineCollection baseCol = cordrObj.Baselines;
                    
                    foreach (Baseline baseObj in baseCol)
                    {
                        string baseName = baseObj.Name;
                        // Unnamed baselines get numbered labels in the order they appear, so names
                        // "", "Main", "" come back as "No Name 1", "Main", "No Name 2"; the
                        // counter only advances on unnamed ones.
                        if (baseName == "")
                        {
                            string ctrStr = noNameCtr.ToString();
                            baseName = noNamePrefix + ctrStr;
                            baseNamLst.Add(baseName);
                            noNameCtr = 1 + noNameCtr;
                        }
                        else
                        {
                            baseNamLst.Add(baseName);
                        }
                    }
                    // An empty list is returned as null so Lisp receives nil rather than an empty
                    // list.
                    if (0 < baseNamLst.Count)
                    {
                        // Produces the Lisp form ("name1" "name2" ...) by wrapping the Text values
                        // in one ListBegin/ListEnd pair.
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));
                        foreach (string baseNam in baseNamLst)
                        {
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, baseNam));
                        }
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                    }
                    else 
                    { 
                        retval = null; 
                    }
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                retval = null;
            }
            
            return retval;
        }

        /// <summary>
        /// Takes two strings, the corridor handle in hex and a baseline name, and returns
        /// (alignName site alignHandle profName profHandle (stations...) (mainCodes...)
        /// (offsetCodes...)), with nil in place of any empty inner list, or nil when no baseline
        /// matches.
        /// </summary>
        [LispFunction("smGetCorridorBaselineData")]
        public ResultBuffer smGetCorridorBaselineData(ResultBuffer resBuf)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            
            ResultBuffer retval = new ResultBuffer();

            //check for arguments
            if (resBuf == null) 
            { 
                ed.WriteMessage("\n; error: too few arguments "); 
                return null; 
            }
            Array resParr = resBuf.AsArray();
            // Exactly two arguments are required; both must be Text, checked below one index at a
            // time.
            if (resParr.Length < 2)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            if (resParr.Length > 2) 
            {
                ed.WriteMessage("\n; error: too many arguments "); 
                return null; 
            }
            TypedValue[] resArr = resBuf.AsArray();
            if (resArr[0].TypeCode != (int)LispDataType.Text) 
            { 
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value); 
                ed.WriteMessage("\n; error: bad argument type: stringp " + type + " "); 
                return null; 
            }
            if (resArr[1].TypeCode != (int)LispDataType.Text) 
            { 
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(1))).Value); 
                ed.WriteMessage("\n; error: bad argument type: stringp " + type + " "); 
                return null; 
            }

            Database acDb = doc.Database;

            // Argument 0 is the corridor handle and argument 1 is the baseline name to match.
            string handle = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value);
            string baseNam = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(1))).Value);
            
            try
            {
                using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long handleVal = Convert.ToInt64(handle, 16);
                    Autodesk.AutoCAD.DatabaseServices.Handle corridorHand = new Autodesk.AutoCAD.DatabaseServices.Handle(handleVal);
                    Autodesk.AutoCAD.DatabaseServices.ObjectId coridorId = acDb.GetObjectId(false, corridorHand, 0);
                    
                    Corridor cordrObj = (Corridor)tr.GetObject(coridorId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);

                    // These stay null or empty unless a baseline matches; alignName doubles as the
                    // found flag tested after the loop.
                    double[] stations = null;
                    string[] mnCodes = null;
                    string[] ofCodes = null;
                    string hndAlign = "";
                    string hndProf = "";
                    string alignName = "";
                    string profName = "";
                    string site = "";
                    
                    BaselineCollection baseCol = cordrObj.Baselines;
                    
                    foreach (Baseline baseObj in baseCol)
                    {
                        string baseName = baseObj.Name;
                       
                        // The comparison is exact and against the stored Name, so the "No Name N"
                        // labels produced by smGetCorridorBaselineList do not match an unnamed
                        // baseline here; with duplicate names the loop keeps going and the last
                        // match overwrites the earlier values.
                        if (baseNam == baseName)
                        {
                            ObjectId alignId = baseObj.AlignmentId;
                            Alignment alignObj = (Alignment)tr.GetObject(alignId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                            // Handle.ToString yields the hex form, the same form these functions
                            // take as their handle argument.
                            hndAlign = alignObj.Handle.ToString();
                            alignName = alignObj.Name;
                            site = alignObj.SiteName;
                            
                            ObjectId profId = baseObj.ProfileId;
                            Profile profObj = (Profile)tr.GetObject(profId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                            hndProf = profObj.Handle.ToString();
                            profName = profObj.Name;

                            // SortedStations returns the baseline's corridor stations in ascending
                            // order; they become the first inner list of the result.
                            stations = baseObj.SortedStations();
                           
                            BaselineFeatureLines mnBld = baseObj.MainBaselineFeatureLines;
                            // Codes of the main baseline feature lines; the next two lines collect
                            // the codes of the offset baselines' feature lines separately.
                            mnCodes = mnBld.CodeNames();
                            
                            BaselineFeatureLinesCollection ofColBld = baseObj.OffsetBaselineFeatureLinesCol;
                            ofCodes = ofColBld.CodeNames();
                        }
                    }
                    // A non-empty alignment name means a baseline matched, which also guarantees
                    // that stations, mnCodes and ofCodes were assigned before their Length is
                    // read.
                    if (alignName != "")
                    {
                        // An alignment with no site is reported under Civil 3D's siteless name
                        // instead of an empty string.
                        if (site == "") { site = CivilApplicationManager.m_sSitelessName; }
                        
                        // The outer list opens here and is closed only after all eight elements
                        // have been added.
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, alignName));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, site));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, hndAlign));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, profName));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, hndProf));
                       
                        // Each of the three inner lists becomes a single Nil value when empty, so
                        // the outer list always has eight elements and Lisp code can index them by
                        // position.
                        if (stations.Length != 0)
                        {
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));
                            foreach (double sta in stations)
                            {
                                retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Double, sta));
                            }
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                        }
                        else {retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Nil));}

                        if (mnCodes.Length != 0)
                        {
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));
                            foreach (string code in mnCodes)
                                {
                                    retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, code));
                                }
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                        }
                        else {retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Nil));}
                        
                        if (ofCodes.Length != 0)
                        {
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));
                            foreach (string code in ofCodes)
                            {
                                retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, code));
                            }
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                        }
                        else {retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Nil));}

                        // Closes the outer list opened before alignName.
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                    }
                    else { retval = null; }
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                retval = null;
            }
            
            return retval;
        }

        /// <summary>
        /// Returns the distinct stations to search, starting with sta and followed by each point's
        /// X in list order; with sta 100.0 and points at X 100.0, 100.5 and 100.5 it returns
        /// [100.0, 100.5].
        /// </summary>
        private List<double> ckOffSta(List<PointWCode> SOEList, double sta)
        {
            List<double> tgtStaLst = new List<double>();
            tgtStaLst.Add(sta);
            foreach (PointWCode soeInst in SOEList)
            {
                double ptSta = soeInst.X;
                // Contains compares doubles exactly, which matches here because the helper methods
                // round every X to five decimals.
                if (!tgtStaLst.Contains(ptSta))
                {
                    tgtStaLst.Add(ptSta);
                }
            }
            return tgtStaLst;
        }

        /// <summary>
        /// Converts a calculated corridor point into a rounded (station, offset, elevation) point;
        /// the branch depends on the type of baseline the point's subassembly is hooked to.
        /// </summary>
        private Point3d OffAlgn(Alignment algnObj, double elv, CalculatedPoint ptObj)
        {
            AppliedSubassembly appSub = ((CalculatedSubentity)ptObj).SubassemblyBelongedTo;
            BaseBaseline baseln = appSub.BaselineHookedTo;
            CorridorBaselineType baseType = baseln.BaselineType;
            // The point expressed as station, offset and elevation relative to the baseline it is
            // hooked to.
            Point3d targetPt = ptObj.StationOffsetElevationToBaseline;
            
            // For an alignment baseline the station and offset are kept and elv, the profile
            // elevation supplied by the caller, is added to Z; a Z of -0.5 with elv 100.25 gives
            // 99.75.
            if (baseType == CorridorBaselineType.AlignmentBaseline)
            {
                double calcX = targetPt.X;
                double calcY = targetPt.Y;
                double calcZ = targetPt.Z + elv;
                targetPt = new Point3d(calcX, calcY, calcZ);
            }
            else
            {
                // For any other baseline type the point is taken to world XYZ through its own
                // baseline, the offset is measured from algnObj, and Z comes from the world point,
                // while X keeps the station along the hooked baseline.
                Point3d basePt = baseln.StationOffsetElevationToXYZ(targetPt);
                
                double sta = 0.0;
                double off = 0.0;
                // StationOffset fills sta and off through ref; only the offset is used in this
                // branch.
                algnObj.StationOffset(basePt.X, basePt.Y, ref sta, ref off);
               
                double calcX = targetPt.X;
                double calcY = off;
                double calcZ = basePt.Z;
                
                targetPt = new Point3d(calcX, calcY, calcZ);
            }
            // Rounds each coordinate to five decimals by formatting and parsing it, so 12.3456789
            // becomes 12.34568; this lets points computed by separate routes compare equal in the
            // SOE list checks.
            double roundX = Convert.ToDouble(targetPt.X.ToString("F5"));
            double roundY = Convert.ToDouble(targetPt.Y.ToString("F5"));
            double roundZ = Convert.ToDouble(targetPt.Z.ToString("F5"));
            
            targetPt = new Point3d(roundX, roundY, roundZ);

            return targetPt;
        }

        /// <summary>
        /// Collects points from links whose codes appear in lnkLst, pairing the first code with the
        /// first calculated point and the second code with the second point; SOELst is shared with
        /// the caller and returns only points not already in it.
        /// </summary>
        private List<PointWCode> LnkSOE(List<string> lnkLst, CalculatedLinkCollection lnkCol, double elv, Alignment algnObj, ref List<Point3d> SOELst)
        {
            List<PointWCode> SOECLst = new List<PointWCode>();
                    
            foreach (CalculatedLink link in lnkCol)
            {
                CalculatedPointCollection cp = link.CalculatedPoints;
                CorridorCodeCollection cc = link.CorridorCodes;
                CalculatedPoint cp1 = cp[0];
                CalculatedPoint cp2 = cp[1];
                string code1 = "";
                string code2 = "";
                // A link with fewer than two codes leaves the missing codes as empty strings.
                if (0 < cc.Count) { code1 = cc[0]; }
                if (1 < cc.Count) { code2 = cc[1]; }
                if (lnkLst.Contains(code1))
                {
                    Point3d soePt = OffAlgn(algnObj, elv, cp1);
                    // Point3d equality is exact here; the five-decimal rounding in OffAlgn makes
                    // the same point reached through two links compare equal, so it is kept only
                    // once.
                    if (!SOELst.Contains(soePt))
                    {
                        SOELst.Add(soePt);
                        SOECLst.Add(new PointWCode(soePt.X, soePt.Y, soePt.Z, code1));
                    }
                }
                if (lnkLst.Contains(code2))
                {
                    Point3d soePt = OffAlgn(algnObj, elv, cp2);
                    if (!SOELst.Contains(soePt))
                    {
                        SOELst.Add(soePt);
                        SOECLst.Add(new PointWCode(soePt.X, soePt.Y, soePt.Z, code2));
                    }
                }
            }
            return SOECLst;
        }
                         
        /// <summary>
        /// For each feature line whose code is in flCLst, finds the point at station sta and adds
        /// it as a rounded alignment station/offset/elevation point; the same SOECLst object is
        /// returned after being added to, and SOELst receives the new keys as well.
        /// </summary>
        private List<PointWCode> FlSOE(List<string> flCLst, FeatureLineCollectionMap FlColMap, double sta, List<PointWCode> SOECLst,List<Point3d> SOELst, Alignment algnObj)
        {
            foreach (FeatureLineCollection flcol in FlColMap)
            {
                foreach (CorridorFeatureLine flline in flcol)
                {
                    string flCode = flline.CodeName;
                    if (flCLst.Contains(flCode)) 
                    {
                        FeatureLinePointCollection flptCol = flline.FeatureLinePoints;
                        int flptCnt = flptCol.Count;
                        
                        int flptNum = 0;
                        Point3d foundXYZ = new Point3d();
                        Boolean staFound = false;
                        
                        // The scan stops at the first point within tolerance of sta, or as soon as
                        // a point lies past sta, so it relies on feature line points being in
                        // ascending station order; a feature line with no point at sta contributes
                        // nothing.
                        while (flptNum < flptCnt)
                        {
                            FeatureLinePoint flpt = flptCol[flptNum];
                            double curSt = flpt.Station;
                            
                            // A point at 100.000004 matches a requested 100.0, since the
                            // difference is below 0.00001.
                            if (Math.Abs(curSt - sta) < .00001)
                            {
                                foundXYZ = flpt.XYZ;
                                // Setting the index to the count ends the while loop once a match
                                // is found.
                                flptNum = flptCnt;
                                staFound = true;
                            }
                            else if (sta < curSt)
                            {
                                flptNum = flptCnt;
                            }
                            else { flptNum = flptNum + 1; }

                            // This check sits inside the loop but only passes on the iteration
                            // that found the station, which is also the last one.
                            if (staFound)
                            {
                                double staUsed = 0.0;
                                double off = 0.0;
                                // The stored station is the one measured along algnObj, not the
                                // feature line point's own Station value.
                                algnObj.StationOffset(foundXYZ.X, foundXYZ.Y, ref staUsed, ref off);
                                
                                double roundX = Convert.ToDouble(staUsed.ToString("F5"));
                                double roundY = Convert.ToDouble(off.ToString("F5"));
                                double roundZ = Convert.ToDouble(foundXYZ.Z.ToString("F5"));
                                
                                Point3d soePt = new Point3d(roundX, roundY, roundZ);
                                PointWCode SOEptc = new PointWCode(roundX, roundY, roundZ, flCode);

                                if (!SOELst.Contains(soePt))
                                {
                                    SOELst.Add(soePt);
                                    SOECLst.Add(SOEptc);
                                }
                            }
                        }
                    }
                             
                }
            }
            return SOECLst;
        }
        
        /// <summary>
        /// Takes a corridor handle string, a baseline name string, a station real, a list of link
        /// codes or nil, and a list of feature line codes or nil; returns (station ((sta offset
        /// elev code) ...)) sorted by offset, or nil when nothing is found or an error occurs.
        /// </summary>
        [LispFunction("smSOEatSta")]
        public ResultBuffer smSOEatSta(ResultBuffer resBuf)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            ResultBuffer retval = new ResultBuffer();
            //check for arguments
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            Array resParr = resBuf.AsArray();
            // Five is the smallest valid buffer: handle, name, station, nil and nil; lists add
            // their elements and markers to the count.
            if (resParr.Length < 5)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            List<string> linkCodesUsed = new List<string>();
            List<string> mainFlCodesUsed = new List<string>();
            TypedValue[] resArr = resBuf.AsArray();
            if (resArr[0].TypeCode != (int)LispDataType.Text)
            {
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + type + " ");
                return null;
            }
            if (resArr[1].TypeCode != (int)LispDataType.Text)
            {
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(1))).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + type + " ");
                return null;
            }
            // Only a Lisp real is accepted, so an integer such as 100 is rejected here and callers
            // pass 100.0.
            if (resArr[2].TypeCode != (int)LispDataType.Double)
            {
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(2))).Value);
                ed.WriteMessage("\n; error: bad argument type: numberp " + type + " ");
                return null;
            }
            
            // Lisp lists arrive flattened as ListBegin, items, ListEnd, so ("A" "B") at index 3
            // occupies indexes 3 to 6 and parsing leaves argLstNum at 7.
            int argLstNum = 3;
            if (resArr[argLstNum].TypeCode == (int)LispDataType.ListBegin)
            {
                argLstNum++;
                // Each list element must be Text; a nested list shows up as a ListBegin and is
                // rejected with the type message.
                while (resArr[argLstNum].TypeCode != (int)LispDataType.ListEnd)
                {
                    if (resArr[argLstNum].TypeCode != (int)LispDataType.Text)
                    {
                        string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(argLstNum))).Value);
                        ed.WriteMessage("\n; error: bad argument type in link code list: stringp " + type + " ");
                        return null;
                    }
                    else
                    {
                        linkCodesUsed.Add(Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(argLstNum))).Value));
                        argLstNum++;
                    }
                }
                // Steps past the ListEnd so argLstNum points at the next argument.
                argLstNum++;
            }
            else if (resArr[argLstNum].TypeCode == (int)LispDataType.Nil)
            {
                argLstNum++;
            }
            else
            {
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(argLstNum))).Value);
                ed.WriteMessage("\n; error: bad argument type: listp " + type + " ");
                return null;
            }
            // Makes sure the feature line code argument exists before indexing it.
            if (resArr.Length == argLstNum)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            if (resArr[argLstNum].TypeCode == (int)LispDataType.ListBegin)
            {
                argLstNum++;
                while (resArr[argLstNum].TypeCode != (int)LispDataType.ListEnd)
                {
                    if (resArr[argLstNum].TypeCode != (int)LispDataType.Text)
                    {
                        string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(argLstNum))).Value);
                        ed.WriteMessage("\n; error: bad argument type in feature line code list: stringp " + type + " ");
                        return null;
                    }
                    else
                    {
                        mainFlCodesUsed.Add(Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(argLstNum))).Value));
                        argLstNum++;
                    }
                }
                argLstNum++;
            }
            else if (resArr[argLstNum].TypeCode == (int)LispDataType.Nil)
            {
                argLstNum++;
            }
            else
            {
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(argLstNum))).Value);
                ed.WriteMessage("\n; error: bad argument type: listp " + type + " ");
                return null;
            }

            // After both lists the index must land exactly on the end; for handle, name, 100.0,
            // ("A"), nil the buffer has 7 entries and argLstNum is 7.
            if (resParr.Length != argLstNum)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }
          
            Database acDb = doc.Database;

            string handle = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value);
            string baseName = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(1))).Value);
            double stationVal = Convert.ToDouble(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(2))).Value);
            // SOELst is the shared set of already collected points that keeps one call free of
            // repeats; SOECLst holds the coded points that are returned.
            List<Point3d> SOELst = new List<Point3d>();
            List<PointWCode> SOECLst = new List<PointWCode>();
  
            try
            {
                using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long handleVal = Convert.ToInt64(handle, 16);
                    Autodesk.AutoCAD.DatabaseServices.Handle corridorHand = new Autodesk.AutoCAD.DatabaseServices.Handle(handleVal);
                    Autodesk.AutoCAD.DatabaseServices.ObjectId coridorId = acDb.GetObjectId(false, corridorHand, 0);

                    Corridor cordrObj = (Corridor)tr.GetObject(coridorId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                    BaselineCollection baseCol = cordrObj.Baselines;

                    foreach (Baseline baseObj in baseCol)
                    {
                        string baseNam = baseObj.Name;

                        // Matching follows the same exact-name rule as smGetCorridorBaselineData.
                        if (baseName == baseNam)
                        {
                            ObjectId alignId = baseObj.AlignmentId;
                            Alignment alignObj = (Alignment)tr.GetObject(alignId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                            
                            ObjectId profId = baseObj.ProfileId;
                            Profile profObj = (Profile)tr.GetObject(profId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                            BaselineRegionCollection baseRegCol = baseObj.BaselineRegions;
                            
                            foreach (BaselineRegion baseReg in baseRegCol)
                            {
                                double strSta = baseReg.StartStation;
                                double endSta = baseReg.EndStation;
                                
                                // Both region ends are inclusive, so at a station shared by two
                                // regions each region is processed, and only the SOELst check
                                // keeps repeated points out.
                                if (((strSta <= stationVal) && (stationVal <= endSta)))
                                {
                                    AppliedAssemblyCollection appAsmCol = baseReg.AppliedAssemblies;
                                    AppliedAssembly appliedAssembly = appAsmCol.GetItemAt(stationVal);
                                    CalculatedLinkCollection lnkCol = appliedAssembly.Links;

                                    // Profile elevation at the station, which OffAlgn adds to
                                    // relative elevations of points on alignment baselines.
                                    double profElev = profObj.ElevationAt(stationVal);
                                    
                                    if (0 < linkCodesUsed.Count)
                                    {
                                        // LnkSOE gets SOELst by ref and returns only new points,
                                        // so they are appended here, unlike FlSOE whose result
                                        // replaces SOECLst.
                                        SOECLst.AddRange(LnkSOE(linkCodesUsed, lnkCol, profElev, alignObj, ref SOELst));
                                    }

                                    if (0 < mainFlCodesUsed.Count)
                                    {
                                        // Main baseline feature lines are searched at the
                                        // requested station only.
                                        BaselineFeatureLines mnbld = baseObj.MainBaselineFeatureLines;
                                        FeatureLineCollectionMap flColMap = mnbld.FeatureLineCollectionMap;

                                        SOECLst = FlSOE(mainFlCodesUsed, flColMap, stationVal, SOECLst, SOELst, alignObj);

                                        BaselineFeatureLinesCollection ofColBld = baseObj.OffsetBaselineFeatureLinesCol;
                                    
                                        if (0 < ofColBld.Count)
                                        {
                                            // Offset baseline feature lines are searched at the
                                            // requested station and at every station already
                                            // found, with the same feature line codes as the main
                                            // baseline.
                                            List<double> tgtStaLst = ckOffSta(SOECLst, stationVal);
                                            foreach (double stat in tgtStaLst)
                                            {
                                                foreach (BaselineFeatureLines ofBld in ofColBld)
                                                {
                                                    // Reuses flColMap for each offset baseline's feature
                                                    // lines; SOELst keeps repeats out across all these
                                                    // passes.
                                                    flColMap = ofBld.FeatureLineCollectionMap;
                                                    SOECLst = FlSOE(mainFlCodesUsed, flColMap, stat, SOECLst, SOELst, alignObj);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // No collected points means the result is nil rather than an empty list.
                    if (0 < SOECLst.Count)
                    {
                        // Orders points by offset, left to right; orderby is stable, so points
                        // with equal offsets keep their discovery order.
                        var sortedByOffset = from p in SOECLst
                                    orderby p.Y ascending
                                    select p;
                        
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));

                        // The requested station comes first, followed by the list of points.
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Double, stationVal));

                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));

                        foreach (PointWCode soePtc in sortedByOffset)
                        {
                            // Each point is emitted as its own sublist (station offset elevation
                            // code).
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Double, soePtc.X));
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Double, soePtc.Y));
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Double, soePtc.Z));
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, soePtc.code));
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                        }
                        // The first ListEnd closes the point list and the second closes the outer
                        // list.
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                    }
                    else { retval = null; }
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                // A bad hex handle, a non-corridor object or a failure in any corridor call ends
                // up here and the Lisp caller receives nil.
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                retval = null;
            }
        
            return retval;
        }
    }
}
