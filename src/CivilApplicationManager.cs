/*
 * Gives a static shortcut to the Civil 3D document that is currently active, plus a constant name
 * string. The property reads CivilApplication.ActiveDocument on every access, so it follows
 * document switches instead of holding on to one document.
 */
using System;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Exception = System.Exception;

namespace VellaVo.C3DTools
{
    public class CivilApplicationManager
    {
        public const string m_sSitelessName = "*Siteless*";

        public static Autodesk.Civil.ApplicationServices.CivilDocument ActiveCivilDocument
        {
            get { return Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument; }
        }
    }
}
