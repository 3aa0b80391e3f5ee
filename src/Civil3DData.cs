/*
 * Holds a station and elevation pair as public doubles inside an otherwise empty container class;
 * the parameterless constructor starts both values at zero.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Civil.DatabaseServices;

namespace VellaVo.C3DTools
{
    public class Civil3DData
    {
        public Civil3DData() { }

        public class StaElv
        {
            /// <summary>
            /// Values are stored exactly as given, with no range checks.
            /// </summary>
            public double station;
            public double elevation;

            public StaElv(double sta, double elv)
            {
                station = sta;
                elevation = elv;
            }
            public StaElv()
            {
                station = 0.0;
                elevation = 0.0;
            }
        }
    }
}
