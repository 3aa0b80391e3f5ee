/*
 * Two AutoCAD commands read and change the Civil 3D drawing setting that gives the layer for pipe
 * objects. SM_LAYPIPEGET prints the configured pipe layer name, while SM_LAYPIPESET replaces it
 * with a fixed name, a suffix modifier and a lock. Both reach the settings through the active
 * Civil document and write to the active editor's command line inside a transaction they commit.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;
using Exception = System.Exception;

namespace VellaVo.C3DTools
{
    internal class Layers
    {
        [CommandMethod("SM_LAYPIPEGET")]
        public void smLayPipeGet()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            CivilDocument doc = CivilApplication.ActiveDocument;
            using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                SettingsDrawing casDraw = doc.Settings.DrawingSettings;
                // Reads only the base layer name, so the modifier and its value do not appear in
                // the printed text.
                string PipeLayerName = casDraw.ObjectLayerSettings.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).LayerName;
                ed.WriteMessage("\nDrawing Settings - Object Layers - Pipe Layer Name : " + PipeLayerName);
                acTrans.Commit();
            }// end transaction command
        }
        [CommandMethod("SM_LAYPIPESET")]
        public void smLayPipeSet()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            CivilDocument doc = CivilApplication.ActiveDocument;
            string newLayerName = "G-PIPE-COOL";// call it G-PIPE-COOL
            using (Transaction acTrans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                SettingsDrawing casDraw = doc.Settings.DrawingSettings;
                SettingsObjectLayers casLyr = casDraw.ObjectLayerSettings;
                // The setting is unlocked first so the modifier, value and name below can be
                // changed, then it is locked again after them.
                casLyr.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).Locked = false;
                casLyr.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).Modifier = ObjectLayerModifierType.Suffix;
                // With the Suffix modifier set just above, this value is added after the base
                // layer name.
                casLyr.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).ModifierValue = "-*";
                casLyr.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).LayerName = newLayerName;
                casLyr.GetObjectLayerSetting(SettingsObjectLayerType.Pipe).Locked = true;
                // Prints the requested name rather than reading it back from the setting.
                ed.WriteMessage("\nDrawing Settings - Object Layers - Pipe Layer Name : " + newLayerName);
                acTrans.Commit();
            }// end transaction command
        }


    }
}
