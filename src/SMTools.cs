/*
 * Static helpers for an AutoCAD/Civil 3D add-in that work on the working database and the active
 * document. They cover several jobs: keeping settings in the global user profile and in a
 * per-drawing dictionary of Xrecords, looking up text style properties, switching object snap
 * mode, erasing and moving objects, building the UCS transform, and turning a nested pick into a
 * line, arc or circle description. Most database helpers open and close their own short
 * transaction on HostApplicationServices.WorkingDatabase, so callers need no outer transaction.
 * SetEnv and GetEnv share the profile subsection that RegistryGlobal opens, while SetDwg writes
 * single-value Xrecords that the GetDwg overloads read back with a caller-supplied fallback.
 * Static state persists between calls: OSMODE bookkeeping for smOsmode and a spinner character
 * shared by LoadCycle and LoadCycleError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.GraphicsSystem;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace VellaVo.C3DTools
{
    public class SMTools
    {
        private const int maxResultLength = 511;

        /// <summary>
        /// Binds acedFindFile from acad.exe with the Cdecl convention; it takes a file name and a
        /// StringBuilder that receives the result string.
        /// </summary>
        [DllImport("acad.exe", EntryPoint = "acedFindFile", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int acedFindFile(string fileName, StringBuilder result);

        /// <summary>
        /// Current spinner character shared by LoadCycle and LoadCycleError; it starts at "|", so
        /// the first call of either shows "/".
        /// </summary>
        static string processCycleText = "|";
        /// <summary>
        /// OSMODE value saved by smOsmode when it first runs or when it sees that the user changed
        /// the snap mode; it starts at 0.
        /// </summary>
        public static int SMCOSnap = 0;
        /// <summary>
        /// Last snap mode that smOsmode was asked to set; -1 means no request has been recorded
        /// yet. It is updated on every call, even when the request is not applied.
        /// </summary>
        public static int SMCOSanpCk = -1;

        //AutoCAD Version
        public static double AutoCADVersion()
        {
            Version AutoCadVersion = Autodesk.AutoCAD.ApplicationServices.Core.Application.Version;
            // Folds the minor number in as tenths, e.g. version 24.2 gives 24 + 2/10 = 24.2.
            double dV = AutoCadVersion.Major + (double)AutoCadVersion.Minor / 10;
            return dV;
        }
        //set osmode
        public static int smOsmode(int newOSnap, bool Force)
        {
            // OSMODE comes back boxed as a short, so it is unboxed as short before widening to
            // int.
            int curOSnap = (short)Application.GetSystemVariable("OSMODE");
            bool qCn = true;
            // A recorded request that no longer matches the live value means the user changed
            // snaps; the live value is saved and the new request is not applied.
            if (SMCOSanpCk != -1 && SMCOSanpCk != curOSnap)
            {
                SMCOSnap = curOSnap;
                qCn = false;
            }
            else if (SMCOSanpCk == -1 && SMCOSanpCk != SMCOSnap)
            {
                SMCOSnap = curOSnap;
            }
            SMCOSanpCk = newOSnap;
            // Non-short-circuit OR; both operands are plain bools, so the result is the same as
            // ||.
            if (qCn | Force)
            {
                Application.SetSystemVariable("OSMODE", newOSnap);
                return newOSnap;
            }
            else
            {
                // Writes back the value just read, keeping the user's snap setting, and reports it
                // as the result.
                Application.SetSystemVariable("OSMODE", curOSnap);
                return curOSnap;
            }
        }

        /// <summary>
        /// Returns the id of the named text style, or ObjectId.Null when the table has no such
        /// name; the record is not opened, so its erased state is not checked here.
        /// </summary>
        public static ObjectId GetTextStyleId(string styleName)
        {
            ObjectId textStyleId = ObjectId.Null;

            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                TextStyleTable textStyleTable = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                if (textStyleTable.Has(styleName))
                {
                    textStyleId = textStyleTable[styleName];

                }
                tr.Commit();
            }
            return textStyleId;
        }
        /// <summary>
        /// Returns the style's TextSize, or -1 when the name is missing or its record is erased. A
        /// stored size of 0 is returned as 0, which stays distinct from -1.
        /// </summary>
        public static double GetTextStyleSize(string styleName)
        {
            double textStyleSize = -1.0;
            ObjectId textStyleId = ObjectId.Null;

            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                TextStyleTable textStyleTable = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                if (textStyleTable.Has(styleName))
                {
                    textStyleId = textStyleTable[styleName];
                    TextStyleTableRecord textStyleTableRecord = (TextStyleTableRecord)tr.GetObject(textStyleId, OpenMode.ForRead);
                    if (!textStyleTableRecord.IsErased)
                    {
                        textStyleSize = textStyleTableRecord.TextSize;
                    }
                    else
                    {
                        textStyleSize = -1;
                    }
                }
                else
                {
                    textStyleSize = -1;
                }
                tr.Commit();
            }
            return textStyleSize;
        }
        /// <summary>
        /// Same lookup as GetTextStyleSize, but returns the style's ObliquingAngle, which the API
        /// gives in radians; a missing or erased style gives -1.
        /// </summary>
        public static double GetTextStyleObliquingAngle(string styleName)
        {
            double obliquingAngle = -1.0;
            ObjectId textStyleId = ObjectId.Null;

            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                TextStyleTable textStyleTable = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                if (textStyleTable.Has(styleName))
                {
                    textStyleId = textStyleTable[styleName];
                    TextStyleTableRecord textStyleTableRecord = (TextStyleTableRecord)tr.GetObject(textStyleId, OpenMode.ForRead);
                    if (!textStyleTableRecord.IsErased)
                    {
                        obliquingAngle = textStyleTableRecord.ObliquingAngle;
                    }
                    else
                    {
                        obliquingAngle = -1;
                    }
                }
                else
                {
                    obliquingAngle = -1;
                }
                tr.Commit();
            }
            return obliquingAngle;
        }
        /// <summary>
        /// Same lookup pattern, returning XScale, the style's width factor, e.g. 0.8 for condensed
        /// text; a missing or erased style gives -1.
        /// </summary>
        public static double GetTextStyleWidthFactor(string styleName)
        {
            double widthFactor = -1.0;
            ObjectId textStyleId = ObjectId.Null;

            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                TextStyleTable textStyleTable = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                if (textStyleTable.Has(styleName))
                {
                    textStyleId = textStyleTable[styleName];
                    TextStyleTableRecord textStyleTableRecord = (TextStyleTableRecord)tr.GetObject(textStyleId, OpenMode.ForRead);
                    if (!textStyleTableRecord.IsErased)
                    {
                        widthFactor = textStyleTableRecord.XScale;
                    }
                    else
                    {
                        widthFactor = -1;
                    }
                }
                else
                {
                    widthFactor = -1;
                }
                tr.Commit();
            }
            return widthFactor;
        }
        //Get ColorId
        public static Color GetColorId(short color)
        {
            // Builds an AutoCAD Color from an AutoCAD Color Index value, e.g. 1 for red or 256 for
            // ByLayer.
            Color cstmColor = Color.FromColorIndex(ColorMethod.ByAci, color);
            return cstmColor;
        }
        //registry global section
        public static Autodesk.AutoCAD.ApplicationServices.IConfigurationSection RegistryGlobal(string subsection)
        {
            UserConfigurationManager profileMgr = Autodesk.AutoCAD.ApplicationServices.Core.Application.UserConfigurationManager;

            IConfigurationSection root;
            
            root = profileMgr.OpenGlobalSection();

            if (subsection == "") return root;
            

            if (root.ContainsSubsection(subsection))
            {
                return root.OpenSubsection(subsection);
            }
            
            return root.CreateSubsection(subsection); 
        }
        /// <summary>
        /// Reads key from the profile subsection, with val as the default. The stored value is kept
        /// and returned when it is acceptable under valid; otherwise val is written and returned.
        /// valid " " accepts any non-empty stored value. Any other non-empty valid accepts a stored
        /// value that occurs as a substring, e.g. valid "0,1,2" keeps a stored "1" but replaces a
        /// stored "5". An empty valid always overwrites with val.
        /// </summary>
        public static string SetEnv(string key, string val, string valid)
        {
            string result;
            IConfigurationSection root;

            root = RegistryGlobal(SMDefaults.ProfleKeyName);

            // Nulls are treated as empty strings, so an empty valid falls through to the write
            // below.
            if (val == null) val = "";
            if (valid == null) valid = "";
            // ReadProperty may return a non-string object, so it is converted to text before the
            // comparisons.
            object temp = root.ReadProperty(key, val);
            if (temp is string)
                result = (string)temp;
            else
                result = temp.ToString();

            if (" " == valid && "" != result)
                return result;
            if ("" != valid && "" != result)
            {
                if (valid.Contains(result)) return result;
            }

            root.WriteProperty(key, val);

            return val;
        }
        /// <summary>
        /// Returns the stored text for key, or "" when the key is absent; non-string values are
        /// converted with ToString.
        /// </summary>
        public static string GetEnv(string key)
        {
            IConfigurationSection root;
            root = RegistryGlobal(SMDefaults.ProfleKeyName);

            bool contain = root.Contains(key);
            if (! contain) return "";
            object val = root.ReadProperty(key, "");
            if (val is string)
                return val as string;
            return val.ToString();
        }
        /// <summary>
        /// Stores a string under key in the add-in's dictionary, inside the drawing's named objects
        /// dictionary. Both the dictionary and the Xrecord are created on first use. The record
        /// always ends up holding exactly one DxfCode.Text value, and any earlier data in it is
        /// replaced.
        /// </summary>
        public static void SetDwg(String key, string val)
        {
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr =
               db.TransactionManager.StartTransaction())
            {
                DBDictionary namedObjDict = (DBDictionary)tr.GetObject(
                   db.NamedObjectsDictionaryId, OpenMode.ForRead);

                DBDictionary smDict;

                //search for the dictionary
                try
                {
                    // GetAt throws when the name is absent, and the catch below uses that to
                    // create the dictionary instead.
                    smDict = (DBDictionary)tr.GetObject(namedObjDict.GetAt(SMDefaults.DictioaryKeyName), OpenMode.ForWrite);
                }
                catch
                {
                    // else create new dictionary
                    namedObjDict.UpgradeOpen();
                    smDict = new DBDictionary();
                    namedObjDict.SetAt(SMDefaults.DictioaryKeyName, smDict);
                    // The new object must be registered with the transaction after SetAt, or it
                    // would not be committed with the drawing.
                    tr.AddNewlyCreatedDBObject(smDict, true);
                }

                Xrecord smRec;

                try
                {
                    // An existing record is reused and its data replaced; a missing key throws and
                    // leads to creating a new Xrecord.
                    smRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForWrite);
                    smRec.Data = new ResultBuffer(
                                new TypedValue(
                                    (int)DxfCode.Text,
                                    val));
                }
                catch
                {
                    smRec = new Xrecord();
                    smRec.Data = new ResultBuffer(
                                new TypedValue(
                                    (int)DxfCode.Text,
                                    val));
                    smDict.SetAt(key, smRec);
                    tr.AddNewlyCreatedDBObject(smRec, true);
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Same storage path as the string overload, but the single value is written with
        /// DxfCode.Int32, so it reads back as a boxed int.
        /// </summary>
        public static void SetDwg(String key, int val)
        {
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary namedObjDict = (DBDictionary)tr.GetObject(
                   db.NamedObjectsDictionaryId, OpenMode.ForRead);

                DBDictionary smDict;

                //search for the dictionary
                try
                {
                    smDict = (DBDictionary)tr.GetObject(namedObjDict.GetAt(SMDefaults.DictioaryKeyName), OpenMode.ForWrite);
                }
                catch
                {
                    // else create new dictionary
                    namedObjDict.UpgradeOpen();
                    smDict = new DBDictionary();
                    namedObjDict.SetAt(SMDefaults.DictioaryKeyName, smDict);
                    tr.AddNewlyCreatedDBObject(smDict, true);
                }

                Xrecord smRec;

                try
                {
                    smRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForWrite);
                    smRec.Data = new ResultBuffer(
                                new TypedValue(
                                    (int)DxfCode.Int32,
                                    val));
                }
                catch
                {
                    smRec = new Xrecord();
                    smRec.Data = new ResultBuffer(
                                new TypedValue(
                                    (int)DxfCode.Int32,
                                    val));
                    smDict.SetAt(key, smRec);
                    tr.AddNewlyCreatedDBObject(smRec, true);
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Returns the first value of the key's Xrecord as a string, or val when the dictionary or
        /// record is missing or the first value is not a string. Every failure is swallowed, so the
        /// caller's default always serves as the fallback.
        /// </summary>
        public static string GetDwg(String key, string val)
        {
            string result = val;
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                DBDictionary namedObjDict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary smDict = (DBDictionary)tr.GetObject(namedObjDict.GetAt(SMDefaults.DictioaryKeyName), OpenMode.ForRead);

                    Xrecord smRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForRead);

                    TypedValue[] TVArray = smRec.Data.AsArray();

                    // The direct cast only succeeds for a string value, such as one written by
                    // SetDwg(String, string).
                    result = (string)TVArray[0].Value;
                }
                catch
                {
                }
                tr.Commit();
            }
            return result;
        }
        /// <summary>
        /// Returns every value in the key's Xrecord as strings, in stored order. If anything fails,
        /// including one non-string value, the whole call returns val rather than a partial list.
        /// </summary>
        public static List<string> GetDwg(String key, List<string> val)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            List<string> list = new List<string>();

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                DBDictionary namedObjDict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary smDict = (DBDictionary)tr.GetObject(namedObjDict.GetAt(SMDefaults.DictioaryKeyName), OpenMode.ForRead);

                    Xrecord smRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForRead);

                    TypedValue[] TVArray = smRec.Data.AsArray();
                    string a;
                    for (int i = 0; i != TVArray.Length; i++)
                    {
                        a = (string)TVArray[i].Value;
                        list.Add(a);
                    }
                }
                catch
                {
                    // The transaction is committed before the early return, so the read-only
                    // transaction still ends normally on this path.
                    tr.Commit();
                    return val;
                }
                tr.Commit();
            }
            return list;
        }
        /// <summary>
        /// Returns the first stored value as a double, or val on any failure. Unboxing needs an
        /// actual boxed double, so an Int32 written by SetDwg(String, int) lands in the catch and
        /// returns val.
        /// </summary>
        public static double GetDwg(String key, double val)
        {
            double result = val;
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                DBDictionary namedObjDict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary smDict = (DBDictionary)tr.GetObject(namedObjDict.GetAt(SMDefaults.DictioaryKeyName), OpenMode.ForRead);

                    Xrecord smRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForRead);

                    TypedValue[] TVArray = smRec.Data.AsArray();

                    result = (double)TVArray[0].Value;
                }
                catch
                {
                }
                tr.Commit();
            }
            return result;
        }
        /// <summary>
        /// Returns the first stored value as an int, matching what SetDwg(String, int) writes; any
        /// other type or a missing entry returns val.
        /// </summary>
        public static int GetDwg(String key, int val)
        {
            int result = val;
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                DBDictionary namedObjDict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary smDict = (DBDictionary)tr.GetObject(namedObjDict.GetAt(SMDefaults.DictioaryKeyName), OpenMode.ForRead);

                    Xrecord smRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForRead);

                    TypedValue[] TVArray = smRec.Data.AsArray();

                    result = (int)TVArray[0].Value;
                }
                catch
                {
                }
                tr.Commit();
            }
            return result;
        }
        /// <summary>
        /// Reads a flag kept as a 16-bit integer: 1 gives true and any other short gives false. The
        /// unboxing accepts only a boxed short, so any other type, or a missing dictionary or
        /// record, leaves val unchanged.
        /// </summary>
        public static bool GetDwg(String key, bool val)
        {
            bool result = val;
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                DBDictionary namedObjDict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                try
                {
                    DBDictionary smDict = (DBDictionary)tr.GetObject(namedObjDict.GetAt(SMDefaults.DictioaryKeyName), OpenMode.ForRead);

                    try
                    {
                        Xrecord smRec = (Xrecord)tr.GetObject(smDict.GetAt(key), OpenMode.ForRead);

                        TypedValue[] TVArray = smRec.Data.AsArray();

                        short temp = (short)TVArray[0].Value;
                        if (1 == temp)
                            result = true;
                        else
                            result = false;
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
                tr.Commit();
            }
            return result;
        }

        /// <summary>
        /// True only while the active document's editor is in layout paper space itself. With
        /// TileMode set (model tab) it is false, and inside a floating viewport the current
        /// viewport differs from PaperSpaceVportId, so it is also false. The editor comes from
        /// MdiActiveDocument, so db is expected to be that document's database.
        /// </summary>
        public static bool IsPaperSpace(Database db)
        {
            if (db.TileMode)
            {
                return false;
            }
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            if (db.PaperSpaceVportId == ed.CurrentViewportObjectId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Builds the UCS-to-world matrix from the stored UCS variables, using PUCS* in paper space
        /// and UCS* otherwise. Z is taken as x cross y. Example: a UCS with origin (10,0,0) and
        /// world axes gives a matrix that maps the UCS point (1,0,0) to world (11,0,0).
        /// </summary>
        public static Matrix3d GetUcsMatrix(Database db)
        {
            Point3d origin;
            Vector3d xAxis;
            Vector3d yAxis;

            if (IsPaperSpace(db))
            {
                origin = db.Pucsorg;
                xAxis = db.Pucsxdir;
                yAxis = db.Pucsydir;
            }
            else
            {
                origin = db.Ucsorg;
                xAxis = db.Ucsxdir;
                yAxis = db.Ucsydir;
            }
            Vector3d zAxis = xAxis.CrossProduct(yAxis);
            return Matrix3d.AlignCoordinateSystem(
                   Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                   origin, xAxis, yAxis, zAxis);
        }

       

        /// <summary>
        /// Erases the object in its own transaction and returns true once committed. Any exception,
        /// such as a null or erased id or a locked layer, returns false, and the uncommitted
        /// transaction is rolled back on dispose.
        /// </summary>
        public static bool Erase(ObjectId objId)
        {
            bool result = false;
            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    DBObject obj = tr.GetObject(objId, OpenMode.ForWrite);
                    obj.Erase();
                    obj = null;
                    tr.Commit();
                    result = true;
                }
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// Same as Erase(ObjectId), but takes the handle as hexadecimal text, e.g. "2A" parses to
        /// 42. Text that is not hex, or a handle not in the database, makes the call return false.
        /// </summary>
        public static bool Erase(string handle)
        {
            Database db = HostApplicationServices.WorkingDatabase;

            bool result = false;
            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long l = Convert.ToInt64(handle, 16);
                    Handle h = new Handle(l);
                    // The false argument asks only for an existing object; no id is created for an
                    // unknown handle.
                    ObjectId objId = db.GetObjectId(false, h, 0);
                    DBObject collectionObj = tr.GetObject(objId, OpenMode.ForWrite);
                    collectionObj.Erase();
                    collectionObj = null;
                    tr.Commit();
                    result = true;
                }
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// Converts a hexadecimal handle string to an ObjectId. It returns ObjectId.Null when
        /// parsing or lookup throws, or when the object is erased.
        /// </summary>
        public static ObjectId HandleToObjectId(string handle)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId objId = ObjectId.Null;
            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long l = Convert.ToInt64(handle, 16);
                    Handle h = new Handle(l);
                    objId = db.GetObjectId(false, h, 0);
                    if (objId.IsErased) objId = ObjectId.Null;
                }
            }
            catch(System.Exception ex)
            {
                string exs = ex.Message;
            }
            return objId;
        }

        /// <summary>
        /// Moves an entity by the vector from sPt to ePt, e.g. (0,0,0) to (5,2,0) shifts it by
        /// (5,2,0). A non-entity makes the cast give null, which throws; that is caught, reported
        /// on the command line, and returns false.
        /// </summary>
        public static bool Move(ObjectId objId, Point3d sPt, Point3d ePt)
        {
            bool result = false;
            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    DBObject obj = tr.GetObject(objId, OpenMode.ForWrite);
                    Vector3d V = ePt - sPt;
                    Matrix3d m = Matrix3d.Displacement(V);
                    Entity en = obj as Entity;
                    en.TransformBy(m);
                    tr.Commit();
                    result = true;
                }
            }
            catch
            {
                EditorUtils.Write("\nError: Moving the object. ");
            }
            
            return result;
        }
        /// <summary>
        /// Advances the spinner through | / - \ and back to |, and prints it after prompt. Repeated
        /// calls animate a progress indicator on the command line.
        /// </summary>
        public static void LoadCycle(string prompt)
        {

            // Any value outside the four characters restarts the cycle at backslash.
            if (processCycleText == @"\")
            {
                processCycleText = "|";
            }
            else if (processCycleText == "|")
            {
                processCycleText = "/";
            }
            else if (processCycleText == "/")
            {
                processCycleText = "-";
            }
            else if (processCycleText == "-")
            {
                processCycleText = @"\";
            }
            else processCycleText = @"\";

            EditorUtils.Write(prompt + processCycleText);
        }

        /// <summary>
        /// Same rotation as LoadCycle, sharing the same static character, but returns the text
        /// instead of printing it.
        /// </summary>
        public static string LoadCycleError(string prompt)
        {

            if (processCycleText == @"\")
            {
                processCycleText = "|";
            }
            else if (processCycleText == "|")
            {
                processCycleText = "/";
            }
            else if (processCycleText == "/")
            {
                processCycleText = "-";
            }
            else if (processCycleText == "-")
            {
                processCycleText = @"\";
            }
            else processCycleText = @"\";
            
            return prompt + processCycleText;
        }
        /// <summary>
        /// Describes the object under a nested pick as a five-slot array in the picked space. Slot
        /// [0] holds "LINE", "ARC", "CIRCLE" or "NOT". LINE puts endpoints in [1] and [2]. ARC puts
        /// start and end angles in [1] and [2], radius in [3] and center in [4], with angles
        /// running counterclockwise. CIRCLE puts the angle to its start point in [1], radius in [3]
        /// and center in [4]. Slots a kind does not use stay null.
        /// </summary>
        public static object[] InSide(PromptNestedEntityResult enS)
        {
            object[] result = new object[5];
            if (enS.Status == PromptStatus.OK)
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    try
                    {
                        string name = "";
                        bool nested = true;
                        Point3d pickPoint = enS.PickedPoint;
                        Matrix3d transform = enS.Transform;
                        ObjectId[] containers = enS.GetContainers();
                        ObjectId entityId = enS.ObjectId;
                        // The true argument allows opening erased objects as well.
                        DBObject xEnt = tr.GetObject(entityId, OpenMode.ForRead, true);
                        // Dispatch uses the runtime class name, so only these exact class names
                        // match; any other type falls to "NOT".
                        name = xEnt.GetType().Name;
                        

                        // A non-empty container list means the entity lies inside a block
                        // reference, so its coordinates must go through transform.
                        if (containers.Length != 0)
                        {
                            nested = true;
                        }
                        else
                        {
                            nested = false;
                        }

                        if (name == "Arc")
                        {
                            Arc arc = xEnt as Arc;
                            double sAd = arc.StartAngle;
                            double eAd = arc.EndAngle;
                            Point3d center = arc.Center;
                            double radius = arc.Radius;

                            Point3d sPt = SMPoints.Polar(center, sAd, radius);
                            Point3d ePt = SMPoints.Polar(center, eAd, radius);

                            if (nested)
                            {
                                
                                sPt = sPt.TransformBy(transform);
                                ePt = ePt.TransformBy(transform);
                                center = center.TransformBy(transform);

                                // A non-uniform block scale would turn the arc into an ellipse.
                                // The two transformed endpoints are then at different distances
                                // from the center, and that case is reported as "NOT".
                                double chkS = center.DistanceTo(sPt);
                                double chkE = center.DistanceTo(ePt);

                                if (SMMath.smEqual(chkS, chkE, 0.0001))
                                {
                                    // The angles are recomputed from the transformed points
                                    // because rotation or mirroring in the block changes them.
                                    sAd = SMPoints.Angle(center, sPt);
                                    eAd = SMPoints.Angle(center, ePt);

                                    result[0] = "ARC";
                                    result[1] = sAd;
                                    result[2] = eAd;
                                    result[3] = chkS;
                                    result[4] = center;

                                }
                                else
                                {
                                    result[0] = "NOT";
                                }
                            }
                            else
                            {
                                result[0] = "ARC";
                                result[1] = sAd;
                                result[2] = eAd;
                                result[3] = radius;
                                result[4] = center;
                            }
                        }
                        else if (name == "Line")
                        {
                            Line line = xEnt as Line;
                            result[0] = "LINE";
                            Point3d sPt = line.StartPoint;
                            Point3d ePt = line.EndPoint;
                            if (nested)
                            {
                                sPt = sPt.TransformBy(transform);
                                ePt = ePt.TransformBy(transform);
                            }

                            result[1] = sPt;
                            result[2] = ePt;

                        }
                        else if (name == "Circle")
                        {
                            Circle circle = xEnt as Circle;
                            result[0] = "CIRCLE";
                            Point3d center = circle.Center;
                            Point3d sPt = circle.StartPoint;
                            double radius = circle.Radius;
                            double ad;
                            if (nested)
                            {
                                // The circle's radius is scaled by the X scale factor of
                                // containers[0] alone.
                                ObjectId containerId = containers[0];
                                
                                BlockReference blockRef = tr.GetObject(containerId, OpenMode.ForRead, true) as BlockReference;
                                Scale3d scl = blockRef.ScaleFactors;
                                double sc1 = scl.X;

                                center = center.TransformBy(transform);
                                sPt = sPt.TransformBy(transform);
                                radius = radius * sc1;
                            }
                            // The start-point angle is taken after the transform, so it is
                            // measured in the picked space.
                            ad = SMPoints.Angle(center, sPt);
                            result[1] = ad;
                            result[3] = radius;
                            result[4] = center;
                        }

                        else if (name == "Polyline")
                        {
                            Polyline pline = xEnt as Polyline;
                            double paramA = 0;

                            if (nested)
                            {
                                // The pick point is in the outer space, so a transformed clone is
                                // used to find the picked parameter. The clone is disposed once
                                // used, and the original polyline stays untouched.
                                Polyline pl2 = pline.Clone() as Polyline;
                                pl2.TransformBy(transform);
                                pickPoint = pl2.GetClosestPointTo(pickPoint, false);
                                paramA = pl2.GetParameterAtPoint(pickPoint);
                                pl2.Dispose();
                            }
                            else
                            {
                                pickPoint = pline.GetClosestPointTo(pickPoint, false);
                                paramA = pline.GetParameterAtPoint(pickPoint);
                            }

                            double starP = pline.StartParam;
                            double endP = pline.EndParam;

                            // The parameter from SMMath.Fix(paramA, 0) is used as the vertex that
                            // starts the picked segment; the next whole parameter is its end
                            // vertex.
                            Point3d S1 = pline.GetPointAtParameter(SMMath.Fix(paramA, 0));
                            Point3d E1;
                            // A pick exactly at EndParam has no following vertex, so the end is
                            // taken at StartParam instead.
                            if (paramA < endP)
                            {
                                E1 = pline.GetPointAtParameter(SMMath.Fix(paramA, 0) + 1);
                            }
                            else
                            {
                                E1 = pline.GetPointAtParameter(starP);
                            }
                            if (nested)
                            {
                                S1 = S1.TransformBy(transform);
                                E1 = E1.TransformBy(transform);
                            }

                            // A zero bulge means a straight segment; otherwise the bulge turns the
                            // two vertices into an arc through SMMath.smBulge2Arc.
                            double bg1 = pline.GetBulgeAt((int)SMMath.Fix(paramA, 0));
                            if (bg1 == 0)
                            {
                                result[0] = "LINE";
                                result[1] = S1;
                                result[2] = E1;
                            }
                            else
                            {
                                result[0] = "ARC";
                                SMMath.Bulge2Arc b2A = SMMath.smBulge2Arc(S1, E1, bg1, false);

                                double r1 = b2A.radius;
                                Point3d c1 = b2A.radPnt;

                                // A positive bulge runs counterclockwise from S1 to E1, so the
                                // angles go start then end. A negative bulge runs clockwise, so
                                // they are swapped to keep counterclockwise order.
                                if (0 < bg1)
                                {
                                    result[1] = SMPoints.Angle(c1, S1);
                                    result[2] = SMPoints.Angle(c1, E1);
                                }
                                else
                                {
                                    result[1] = SMPoints.Angle(c1, E1);
                                    result[2] = SMPoints.Angle(c1, S1);
                                }
                                result[3] = r1;
                                result[4] = c1;
                            }
                        }

                        else if (name == "Vertex2d")
                        {
                            Vertex2d vtx2d = xEnt as Vertex2d;
                            Point3d sPt = vtx2d.Position;
                            Point3d ePt;
                            double bg1 = vtx2d.Bulge;
                            Vertex2dType vtx2dtyp = vtx2d.VertexType;

                            // Only simple vertices are described; fit or spline vertices of the 2D
                            // polyline return "NOT".
                            if (vtx2dtyp == Vertex2dType.SimpleVertex)
                            {
                                ObjectId owndObjId = xEnt.OwnerId;

                                Polyline2d p2d = tr.GetObject(owndObjId, OpenMode.ForRead, true) as Polyline2d;
                                // The segment is found by the vertex's parameter on its owning
                                // Polyline2d, taken at the untransformed vertex position before
                                // any nested transform is applied.
                                double paramA = p2d.GetParameterAtPoint(sPt);

                                double starP = p2d.StartParam;
                                double endP = p2d.EndParam;

                                if (paramA < endP)
                                {
                                    ePt = p2d.GetPointAtParameter(SMMath.Fix(paramA, 0) + 1);
                                }
                                else
                                {
                                    ePt = p2d.GetPointAtParameter(starP);
                                }

                                if (nested)
                                {
                                    sPt = sPt.TransformBy(transform);
                                    ePt = ePt.TransformBy(transform);
                                }

                                if (bg1 == 0)
                                {
                                    result[0] = "LINE";
                                    result[1] = sPt;
                                    result[2] = ePt;
                                }
                                else
                                {
                                    result[0] = "ARC";
                                    SMMath.Bulge2Arc b2A = SMMath.smBulge2Arc(sPt, ePt, bg1, false);

                                    double r1 = b2A.radius;
                                    Point3d c1 = b2A.radPnt;

                                    if (0 < bg1)
                                    {
                                        result[1] = SMPoints.Angle(c1, sPt);
                                        result[2] = SMPoints.Angle(c1, ePt);
                                    }
                                    else
                                    {
                                        result[1] = SMPoints.Angle(c1, ePt);
                                        result[2] = SMPoints.Angle(c1, sPt);
                                    }
                                    result[3] = r1;
                                    result[4] = c1;
                                }
                            }
                            else
                            {
                                result[0] = "NOT";
                            }
                        }
                        else if (name == "PolylineVertex3d")
                        {
                            PolylineVertex3d pnt3d = xEnt as PolylineVertex3d;
                            Point3d sPt = pnt3d.Position;
                            Point3d ePt;
                            Vertex3dType vtx3dtyp = pnt3d.VertexType;

                            // A 3D polyline vertex always yields a LINE to the next vertex.
                            // Non-simple vertex types set nothing, so [0] stays null.
                            if (vtx3dtyp == Vertex3dType.SimpleVertex)
                            {
                                ObjectId owndObjId = xEnt.OwnerId;

                                Polyline3d p3d = tr.GetObject(owndObjId, OpenMode.ForRead, true) as Polyline3d;
                                double paramA = p3d.GetParameterAtPoint(sPt);

                                double starP = p3d.StartParam;
                                double endP = p3d.EndParam;

                                if (paramA < endP)
                                {
                                    ePt = p3d.GetPointAtParameter(SMMath.Fix(paramA, 0) + 1);
                                }
                                else
                                {
                                    ePt = p3d.GetPointAtParameter(starP);
                                }

                                if (nested)
                                {
                                    sPt = sPt.TransformBy(transform);
                                    ePt = ePt.TransformBy(transform);
                                }

                                result[0] = "LINE";
                                result[1] = sPt;
                                result[2] = ePt;
                            }
                        }
                        else if (name == "Leader")
                        {
                            Leader line = xEnt as Leader;

                            // Only straight leaders are handled; a splined leader leaves [0] null.
                            if (!line.IsSplined)
                            {
                                double paramA = 0;

                                if (nested)
                                {
                                    Leader line2 = line.Clone() as Leader;
                                    line2.TransformBy(transform);
                                    pickPoint = line2.GetClosestPointTo(pickPoint, false);
                                    paramA = line2.GetParameterAtPoint(pickPoint);
                                    line2.Dispose();
                                }
                                else
                                {
                                    pickPoint = line.GetClosestPointTo(pickPoint, false);
                                    paramA = line.GetParameterAtPoint(pickPoint);
                                }

                                double endP = line.EndParam;

                                Point3d S1 = line.GetPointAtParameter(SMMath.Fix(paramA, 0));
                                // There is no end-of-leader check here, so a pick on the last
                                // segment asks for the parameter after it. A failure there is
                                // caught and gives "NOT".
                                Point3d E1 = line.GetPointAtParameter(SMMath.Fix(paramA, 0) + 1);

                                if (nested)
                                {
                                    S1 = S1.TransformBy(transform);
                                    E1 = E1.TransformBy(transform);
                                }

                                result[0] = "LINE";
                                result[1] = S1;
                                result[2] = E1;
                            }
                        }
                        else if (name == "Alignment" || name == "FeatureLine" || name == "ParcelSegment")
                        {
                            // These class names are handled as generic curves. The picked segment
                            // is sampled at its start, middle and end, and the result decides
                            // whether it is a line or an arc.
                            Curve line = xEnt as Curve;
                            double paramA = 0;

                            if (nested)
                            {
                                Curve line2 = line.Clone() as Curve;
                                line2.TransformBy(transform);
                                pickPoint = line2.GetClosestPointTo(pickPoint, false);
                                paramA = line2.GetParameterAtPoint(pickPoint);
                                line2.Dispose();
                            }
                            else
                            {
                                pickPoint = line.GetClosestPointTo(pickPoint, false);
                                paramA = line.GetParameterAtPoint(pickPoint);
                            }
                            // Convert.ToInt16 throws for a segment index beyond the short range;
                            // the catch then reports "NOT".
                            double parami = Convert.ToInt16(SMMath.Fix(paramA, 0));
                            Point3d S1 = line.GetPointAtParameter(parami);
                            Point3d P1 = line.GetPointAtParameter(parami + 0.5);
                            Point3d E1 = line.GetPointAtParameter(parami + 1);

                            // The samples are passed through SMPoints.XYZ2XY before the nested
                            // transform and the angle comparison.
                            S1 = SMPoints.XYZ2XY(S1);
                            P1 = SMPoints.XYZ2XY(P1);
                            E1 = SMPoints.XYZ2XY(E1);

                            if (nested)
                            {
                                S1 = S1.TransformBy(transform);
                                P1 = P1.TransformBy(transform);
                                E1 = E1.TransformBy(transform);
                            }

                            double A1 = SMPoints.Angle(S1, P1);
                            double A2 = SMPoints.Angle(P1, E1);

                            // Equal start-to-middle and middle-to-end directions (within 0.0001)
                            // mean the three samples are collinear, so the segment is a LINE.
                            // Otherwise an arc is fitted through the three points.
                            if (SMMath.smEqual(A1, A2, 0.0001))
                            {
                                result[0] = "LINE";
                                result[1] = S1;
                                result[2] = E1;
                            }
                            else
                            {
                                result[0] = "ARC";
                                SMMath.Arc3Pnts a3p = SMMath.smArc3Pnts(S1, P1, E1);
                                S1 = a3p.stPnt;
                                E1 = a3p.edPnt;
                                Point3d c1 = a3p.radPnt;
                                // The radius is measured from the fitted start point to the fitted
                                // center.
                                double r1 = S1.DistanceTo(c1);

                                result[1] = SMPoints.Angle(c1, S1);
                                result[2] = SMPoints.Angle(c1, E1);
                                result[3] = r1;
                                result[4] = c1;
                            }
                        }
                        else
                        {
                            result[0] = "NOT";
                        }
                    }
                    catch
                    {
                        // Any exception during the lookup, such as a failed cast or a bad
                        // parameter, reports the pick as "NOT".
                        result[0] = "NOT";
                    }
                    finally
                    {
                        // The finally block commits the read-only transaction on both the success
                        // and the error paths.
                        tr.Commit();
                    }
                }
            }
            else
            {
                // A cancelled or failed pick returns "NOT" without opening a transaction.
                result[0] = "NOT";
            }
            return result;
        }

        /// <summary>
        /// True only when both files exist and have the same creation timestamp; last-write times
        /// are not compared. A missing file gives false.
        /// </summary>
        public static bool IsDateEq(string sFNm, string dFNm)
        {
            bool result = false;

            bool t1 = File.Exists(sFNm);
            bool t2 = File.Exists(dFNm);
            if (File.Exists(sFNm) && File.Exists(dFNm))
            {
                FileInfo f1 = new FileInfo(sFNm);
                DateTime dt1 = f1.CreationTime;

                FileInfo f2 = new FileInfo(dFNm);
                DateTime dt2 = f2.CreationTime;

                if (DateTime.Equals(dt1, dt2)) result = true; else result = false;
            }
            return result;
        }


    }

 

}
