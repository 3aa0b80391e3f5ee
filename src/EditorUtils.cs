/*
 * Static wrappers over the AutoCAD editor for messages, string prompts, the current UCS matrix and
 * regeneration. Each call fetches the active document's editor again through _editor, so it acts
 * on whichever drawing is active at that moment.
 */
using System;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;


namespace VellaVo.C3DTools
{
    public class EditorUtils
    {
        static private Editor _editor
        {
            get
            {
                return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            }
        }

        /// <summary>
        /// msg is a format string whose placeholders take the parameter values.
        /// </summary>
        static public void Write(string msg,params object [] parameter)
        {
            _editor.WriteMessage(msg,parameter);
        }

        static public string PromptForString(string prompt)
        {
            String sResult = String.Empty;
            PromptStringOptions opts = new PromptStringOptions(prompt);
            // Spaces become part of the text instead of ending the input.
            opts.AllowSpaces = true;
            PromptResult res = _editor.GetString(opts);
            // Cancel, or any other non-OK status, returns the same empty string as an empty entry.
            if (res.Status == PromptStatus.OK)
            {
                sResult = res.StringResult;
            }
            return sResult;
        }

        static public Matrix3d CurrentUserCoordinateSystem()
        {
            return _editor.CurrentUserCoordinateSystem;
        }

        static public void Regen()
        {
            _editor.Regen();
        }
    }
}
