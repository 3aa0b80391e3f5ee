using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using C2D = Autodesk.Civil.DatabaseServices;
using Aco = Autodesk.AutoCAD.ApplicationServices;
using Ad2 = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Acaa = Autodesk.AutoCAD.Colors;
using Adc = Autodesk.Civil.DatabaseServices;
using Adex = Autodesk.AutoCAD.DatabaseServices.Extents3d;
using Adg = Autodesk.AutoCAD.Geometry;
using Adh = Autodesk.AutoCAD.DatabaseServices.Handle;
using Ado = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using Adp = Autodesk.AutoCAD.DatabaseServices.Polyline;
using Adr = Autodesk.AutoCAD.DatabaseServices.RXClass;
using Adrbt = Autodesk.AutoCAD.DatabaseServices.ResultBuffer;
using Ads = Autodesk.AutoCAD.DatabaseServices.Database;
using Ata = Autodesk.AutoCAD.DatabaseServices.TypedValue;
using AED = Autodesk.AutoCAD.EditorInput;
using Ag2 = Autodesk.AutoCAD.Geometry;

namespace VellaVo.C3DTools
{
    class C3DCorridors
    {
        private List<double> stationList = new List<double>();
        private List<Ag2.Point3d> corridorSOEList = new List<Ag2.Point3d>();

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
        
        [LispFunction("smGetCorridorBaselineList")]
        public ResultBuffer smGetCorridorBaselineList(ResultBuffer resBuf)
        {
            var doc = Aco.Core.Application.DocumentManager.MdiActiveDocument;
            AED.Editor ed11 = doc.Editor;
            
            ResultBuffer retval = new ResultBuffer();

            //check for arguments
            if (resBuf == null) 
            { 
                ed11.WriteMessage("\n; error: too few arguments "); 
                return null; 
            }
            Array resParr = resBuf.AsArray();
            if (resParr.Length > 1) 
            {
                ed11.WriteMessage("\n; error: too many arguments "); 
                return null; 
            }
            TypedValue[] resArr = resBuf.AsArray();
            if (resArr[0].TypeCode != (int)LispDataType.Text) 
            { 
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value); 
                ed11.WriteMessage("\n; error: bad argument type: stringp " + type + " "); 
                return null; 
            }

            var docspb = Aco.Core.Application.DocumentManager.MdiActiveDocument;
            Ads acDbspb = docspb.Database;
            
            string handle = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value);
            
            try
            {
                using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long handleVal = Convert.ToInt64(handle, 16);
                    Autodesk.AutoCAD.DatabaseServices.Handle corridorHand = new Autodesk.AutoCAD.DatabaseServices.Handle(handleVal);
                    Autodesk.AutoCAD.DatabaseServices.ObjectId coridorId = acDbspb.GetObjectId(false, corridorHand, 0);
                    
                    string nobName = "No Name ";
                    int noNameCtr = 1;
                    List<string> baseNamLst = new List<string>();
                    
                    Adc.Corridor cordrObj = (Adc.Corridor)tr.GetObject(coridorId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                    Adc.BaselineCollection baseCol = cordrObj.Baselines;
                    
                    foreach (Adc.Baseline baseObj in baseCol)
                    {
                        string baseName = baseObj.Name;
                        if (baseName == "")
                        {
                            string ctrStr = noNameCtr.ToString();
                            baseName = nobName + ctrStr;
                            baseNamLst.Add(baseName);
                            noNameCtr = 1 + noNameCtr;
                        }
                        else
                        {
                            baseNamLst.Add(baseName);
                        }
                    }
                    if (0 < baseNamLst.Count)
                    {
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
                ed11.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                retval = null;
            }
            
            return retval;
        }

        [LispFunction("smGetCorridorBaselineData")]
        public ResultBuffer smGetCorridorBaselineData(ResultBuffer resBuf)
        {
            var doc = Aco.Core.Application.DocumentManager.MdiActiveDocument;
            AED.Editor ed11 = doc.Editor;
            
            ResultBuffer retval = new ResultBuffer();

            //check for arguments
            if (resBuf == null) 
            { 
                ed11.WriteMessage("\n; error: too few arguments "); 
                return null; 
            }
            Array resParr = resBuf.AsArray();
            if (resParr.Length < 2)
            {
                ed11.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            if (resParr.Length > 2) 
            {
                ed11.WriteMessage("\n; error: too many arguments "); 
                return null; 
            }
            TypedValue[] resArr = resBuf.AsArray();
            if (resArr[0].TypeCode != (int)LispDataType.Text) 
            { 
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value); 
                ed11.WriteMessage("\n; error: bad argument type: stringp " + type + " "); 
                return null; 
            }
            if (resArr[1].TypeCode != (int)LispDataType.Text) 
            { 
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(1))).Value); 
                ed11.WriteMessage("\n; error: bad argument type: stringp " + type + " "); 
                return null; 
            }

            var docspb = Aco.Core.Application.DocumentManager.MdiActiveDocument;
            Ads acDbspb = docspb.Database;

            string handle = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value);
            string baseNam = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(1))).Value);
            
            try
            {
                using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long handleVal = Convert.ToInt64(handle, 16);
                    Autodesk.AutoCAD.DatabaseServices.Handle corridorHand = new Autodesk.AutoCAD.DatabaseServices.Handle(handleVal);
                    Autodesk.AutoCAD.DatabaseServices.ObjectId coridorId = acDbspb.GetObjectId(false, corridorHand, 0);
                    
                    Adc.Corridor cordrObj = (Adc.Corridor)tr.GetObject(coridorId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);

                    double[] stations = null;
                    string[] mnCodes = null;
                    string[] ofCodes = null;
                    string hndAlign = "";
                    string hndProf = "";
                    string alignName = "";
                    string profName = "";
                    string site = "";
                    
                    Adc.BaselineCollection baseCol = cordrObj.Baselines;
                    
                    foreach (Adc.Baseline baseObj in baseCol)
                    {
                        string baseName = baseObj.Name;
                       
                        if (baseNam == baseName)
                        {
                            Ado alignId = baseObj.AlignmentId;
                            Adc.Alignment alignObj = (Adc.Alignment)tr.GetObject(alignId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                            hndAlign = alignObj.Handle.ToString();
                            alignName = alignObj.Name;
                            site = alignObj.SiteName;
                            
                            Ado profId = baseObj.ProfileId;
                            Adc.Profile profObj = (Adc.Profile)tr.GetObject(profId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                            hndProf = profObj.Handle.ToString();
                            profName = profObj.Name;

                            stations = baseObj.SortedStations();
                           
                            Adc.BaselineFeatureLines mnBld = baseObj.MainBaselineFeatureLines;
                            mnCodes = mnBld.CodeNames();
                            
                            Adc.BaselineFeatureLinesCollection ofColBld = baseObj.OffsetBaselineFeatureLinesCol;
                            ofCodes = ofColBld.CodeNames();
                        }
                    }
                    if (alignName != "")
                    {
                        if (site == "") { site = "*Siteless*"; }
                        
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, alignName));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, site));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, hndAlign));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, profName));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, hndProf));
                       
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

                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                    }
                    else { retval = null; }
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                ed11.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                retval = null;
            }
            
            return retval;
        }

        private List<double> ckOffSta(List<PointWCode> SOEList, double sta)
        {
            List<double> tgtStaLst = new List<double>();
            tgtStaLst.Add(sta);
            foreach (PointWCode soeInst in SOEList)
            {
                double ptSta = soeInst.X;
                if (!tgtStaLst.Contains(ptSta))
                {
                    tgtStaLst.Add(ptSta);
                }
            }
            return tgtStaLst;
        }

        private Ag2.Point3d OffAlgn(Adc.Alignment algnObj, double elv, Adc.CalculatedPoint ptObj)
        {
            Adc.AppliedSubassembly appSub = ((Adc.CalculatedSubentity)ptObj).SubassemblyBelongedTo;
            Adc.BaseBaseline baseln = appSub.BaselineHookedTo;
            Ado algnId = baseln.AlignmentId;
            Adc.CorridorBaselineType baseType = baseln.BaselineType;
            Ag2.Point3d targetPt = ptObj.StationOffsetElevationToBaseline;
            
            if (baseType == Adc.CorridorBaselineType.AlignmentBaseline)
            {
                double calcX = targetPt.X;
                double calcY = targetPt.Y;
                double calcZ = targetPt.Z + elv;
                targetPt = new Ag2.Point3d(calcX, calcY, calcZ);
            }
            else
            {
                Ag2.Point3d basePt = baseln.StationOffsetElevationToXYZ(targetPt);
                
                double sta = 0.0;
                double off = 0.0;
                algnObj.StationOffset(basePt.X, basePt.Y, ref sta, ref off);
               
                double calcX = targetPt.X;
                double calcY = off;
                double calcZ = basePt.Z;
                
                targetPt = new Ag2.Point3d(calcX, calcY, calcZ);
            }
            double roundX = Convert.ToDouble(targetPt.X.ToString("F5"));
            double roundY = Convert.ToDouble(targetPt.Y.ToString("F5"));
            double roundZ = Convert.ToDouble(targetPt.Z.ToString("F5"));
            
            targetPt = new Ag2.Point3d(roundX, roundY, roundZ);

            return targetPt;
        }

        private List<PointWCode> LnkSOE(List<string> lnkLst, Adc.CalculatedLinkCollection lnkCol, double elv, Adc.Alignment algnObj, ref List<Ag2.Point3d> SOELst)
        {
            List<PointWCode> SOECLst = new List<PointWCode>();
                    
            foreach (Adc.CalculatedLink link in lnkCol)
            {
                Adc.CalculatedPointCollection cp = link.CalculatedPoints;
                Adc.CorridorCodeCollection cc = link.CorridorCodes;
                Adc.CalculatedPoint cp1 = cp[0];
                Adc.CalculatedPoint cp2 = cp[1];
                string code1 = "";
                string code2 = "";
                if (0 < cc.Count) { code1 = cc[0]; }
                if (1 < cc.Count) { code2 = cc[1]; }
                if (lnkLst.Contains(code1))
                {
                    Ag2.Point3d soePt = OffAlgn(algnObj, elv, cp1);
                    if (!SOELst.Contains(soePt))
                    {
                        SOELst.Add(soePt);
                        SOECLst.Add(new PointWCode(soePt.X, soePt.Y, soePt.Z, code1));
                    }
                }
                if (lnkLst.Contains(code2))
                {
                    Ag2.Point3d soePt = OffAlgn(algnObj, elv, cp2);
                    if (!SOELst.Contains(soePt))
                    {
                        SOELst.Add(soePt);
                        SOECLst.Add(new PointWCode(soePt.X, soePt.Y, soePt.Z, code2));
                    }
                }
            }
            return SOECLst;
        }
                         
        private List<PointWCode> FlSOE(List<string> flCLst, Adc.FeatureLineCollectionMap FlColMap, double sta, List<PointWCode> SOECLst,List<Ag2.Point3d> SOELst, Adc.Alignment algnObj)
        {
            foreach (Adc.FeatureLineCollection flcol in FlColMap)
            {
                foreach (Adc.CorridorFeatureLine flline in flcol)
                {
                    string flCode = flline.CodeName;
                    if (flCLst.Contains(flCode)) 
                    {
                        Adc.FeatureLinePointCollection flptCol = flline.FeatureLinePoints;
                        int flptCnt = flptCol.Count;
                        
                        int flptNum = 0;
                        Ag2.Point3d fltgtNts = new Ag2.Point3d();
                        Boolean ckpstRcd = false;
                        
                        while (flptNum < flptCnt)
                        {
                            Adc.FeatureLinePoint flpt = flptCol[flptNum];
                            double curSt = flpt.Station;
                            
                            if (Math.Abs(curSt - sta) < .00001)
                            {
                                fltgtNts = flpt.XYZ;
                                flptNum = flptCnt;
                                ckpstRcd = true;
                            }
                            else if (sta < curSt)
                            {
                                flptNum = flptCnt;
                            }
                            else { flptNum = flptNum + 1; }

                            if (ckpstRcd)
                            {
                                double staUsed = 0.0;
                                double off = 0.0;
                                algnObj.StationOffset(fltgtNts.X, fltgtNts.Y, ref staUsed, ref off);
                                
                                double roundX = Convert.ToDouble(staUsed.ToString("F5"));
                                double roundY = Convert.ToDouble(off.ToString("F5"));
                                double roundZ = Convert.ToDouble(fltgtNts.Z.ToString("F5"));
                                
                                Ag2.Point3d fltargNts = new Ag2.Point3d(roundX, roundY, roundZ);
                                PointWCode SOEptc = new PointWCode(roundX, roundY, roundZ, flCode);

                                if (!SOELst.Contains(fltargNts))
                                {
                                    SOELst.Add(fltargNts);
                                    SOECLst.Add(SOEptc);
                                }
                            }
                        }
                    }
                             
                }
            }
            return SOECLst;
        }
        
        [LispFunction("smSOEatSta")]
        public ResultBuffer smSOEatSta(ResultBuffer resBuf)
        {
            var doc = Aco.Core.Application.DocumentManager.MdiActiveDocument;
            AED.Editor ed11 = doc.Editor;
            ResultBuffer retval = new ResultBuffer();
            //check for arguments
            if (resBuf == null)
            {
                ed11.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            Array resParr = resBuf.AsArray();
            if (resParr.Length < 5)
            {
                ed11.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            List<string> linkCodesUsed = new List<string>();
            List<string> mainFlCodesUsed = new List<string>();
            TypedValue[] resArr = resBuf.AsArray();
            if (resArr[0].TypeCode != (int)LispDataType.Text)
            {
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value);
                ed11.WriteMessage("\n; error: bad argument type: stringp " + type + " ");
                return null;
            }
            if (resArr[1].TypeCode != (int)LispDataType.Text)
            {
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(1))).Value);
                ed11.WriteMessage("\n; error: bad argument type: stringp " + type + " ");
                return null;
            }
            if (resArr[2].TypeCode != (int)LispDataType.Double)
            {
                string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(2))).Value);
                ed11.WriteMessage("\n; error: bad argument type: numberp " + type + " ");
                return null;
            }
            
            int argLstNum = 3;
            if (resArr[argLstNum].TypeCode == (int)LispDataType.ListBegin)
            {
                argLstNum++;
                while (resArr[argLstNum].TypeCode != (int)LispDataType.ListEnd)
                {
                    if (resArr[argLstNum].TypeCode != (int)LispDataType.Text)
                    {
                        string type = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(argLstNum))).Value);
                        ed11.WriteMessage("\n; error: bad argument type in link code list: stringp " + type + " ");
                        return null;
                    }
                    else
                    {
                        linkCodesUsed.Add(Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(argLstNum))).Value));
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
                ed11.WriteMessage("\n; error: bad argument type: listp " + type + " ");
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
                        ed11.WriteMessage("\n; error: bad argument type in feature line code list: stringp " + type + " ");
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
                ed11.WriteMessage("\n; error: bad argument type: listp " + type + " ");
                return null;
            }

            if (resParr.Length != argLstNum)
            {
                ed11.WriteMessage("\n; error: too many arguments ");
                return null;
            }
          
            var docspb = Aco.Core.Application.DocumentManager.MdiActiveDocument;
            Ads acDbspb = docspb.Database;

            string handle = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(0))).Value);
            string baseName = Convert.ToString(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(1))).Value);
            double stationVal = Convert.ToDouble(((Autodesk.AutoCAD.DatabaseServices.TypedValue)(resParr.GetValue(2))).Value);
            List<Ag2.Point3d> SOELst = new List<Ag2.Point3d>();
            List<PointWCode> SOECLst = new List<PointWCode>();
  
            try
            {
                using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long handleVal = Convert.ToInt64(handle, 16);
                    Autodesk.AutoCAD.DatabaseServices.Handle corridorHand = new Autodesk.AutoCAD.DatabaseServices.Handle(handleVal);
                    Autodesk.AutoCAD.DatabaseServices.ObjectId coridorId = acDbspb.GetObjectId(false, corridorHand, 0);

                    Adc.Corridor cordrObj = (Adc.Corridor)tr.GetObject(coridorId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                    Adc.BaselineCollection baseCol = cordrObj.Baselines;

                    foreach (Adc.Baseline baseObj in baseCol)
                    {
                        string baseNam = baseObj.Name;

                        if (baseName == baseNam)
                        {
                            Ado alignId = baseObj.AlignmentId;
                            Adc.Alignment alignObj = (Adc.Alignment)tr.GetObject(alignId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                            string hndAlign = alignObj.Name;
                            
                            Ado profId = baseObj.ProfileId;
                            Adc.Profile profObj = (Adc.Profile)tr.GetObject(profId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

                            Adc.BaselineRegionCollection baseRegCol = baseObj.BaselineRegions;
                            
                            foreach (Adc.BaselineRegion baseReg in baseRegCol)
                            {
                                double strSta = baseReg.StartStation;
                                double endSta = baseReg.EndStation;
                                
                                if (((strSta <= stationVal) && (stationVal <= endSta)))
                                {
                                    Adc.AppliedAssemblyCollection appAsmCol = baseReg.AppliedAssemblies;
                                    Adc.AppliedAssembly appliedAssembly = appAsmCol.GetItemAt(stationVal);
                                    Adc.CalculatedLinkCollection lnkCol = appliedAssembly.Links;

                                    double profElev = profObj.ElevationAt(stationVal);
                                    
                                    if (0 < linkCodesUsed.Count)
                                    {
                                        SOECLst.AddRange(LnkSOE(linkCodesUsed, lnkCol, profElev, alignObj, ref SOELst));
                                    }

                                    if (0 < mainFlCodesUsed.Count)
                                    {
                                        Adc.BaselineFeatureLines mnbld = baseObj.MainBaselineFeatureLines;
                                        Adc.FeatureLineCollectionMap flColMap = mnbld.FeatureLineCollectionMap;

                                        SOECLst = FlSOE(mainFlCodesUsed, flColMap, stationVal, SOECLst, SOELst, alignObj);

                                        Adc.BaselineFeatureLinesCollection ofColBld = baseObj.OffsetBaselineFeatureLinesCol;
                                    
                                        if (0 < ofColBld.Count)
                                        {
                                            List<double> tgtStaLst = ckOffSta(SOECLst, stationVal);
                                            foreach (double stat in tgtStaLst)
                                            {
                                                foreach (Adc.BaselineFeatureLines ofBld in ofColBld)
                                                {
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

                    if (0 < SOECLst.Count)
                    {
                        var sort1 = from p in SOECLst
                                    orderby p.Y ascending
                                    select p;
                        
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));

                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Double, stationVal));

                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));

                        foreach (PointWCode sort1Pt in sort1)
                        {
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListBegin));
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Double, sort1Pt.X));
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Double, sort1Pt.Y));
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Double, sort1Pt.Z));
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.Text, sort1Pt.code));
                            retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                        }
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                        retval.Add(new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.LispDataType.ListEnd));
                    }
                    else { retval = null; }
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                ed11.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                retval = null;
            }
        
            return retval;
        }
    }
}
