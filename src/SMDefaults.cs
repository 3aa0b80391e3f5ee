/*
 * Supplies two fixed key strings through read-only static properties backed by private constants,
 * so callers share one definition of each key.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;


namespace VellaVo.C3DTools
{
    public class SMDefaults
    {
        private const string _profileKeyName = @"FixedProfile\LorreZo";
        private const string _dictionaryKeyName = "LorreZo_Setup";

        public static string ProfleKeyName
        {
            get { return _profileKeyName; }
        }

        public static string DictioaryKeyName
        {
            get { return _dictionaryKeyName; }
        }
    }
}
