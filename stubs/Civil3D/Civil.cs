// A plain stand-in for the AutoCAD Civil 3D API (Autodesk.Civil, .ApplicationServices, .Settings, .Runtime), used because the host cannot run here.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;

namespace Autodesk.Civil
{
    public enum StationEquationType
    {
        Increasing = 0,
        Decreasing = 1
    }

    public enum StationFormatType
    {
        Station = 0,
        PlusSign = 1
    }
}

namespace Autodesk.Civil.Runtime
{
    // C3DAlignment names this namespace; nothing of it is called.
    internal static class Namespace
    {
    }
}

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        // The Civil 3D side of the active drawing.
        public static CivilDocument ActiveDocument
        {
            get { return Of(HostApplicationServices.WorkingDatabase); }
        }

        internal static CivilDocument Of(Database db)
        {
            if (db.Civil == null)
            {
                db.Civil = new CivilDocument(db);
            }
            return (CivilDocument)db.Civil;
        }
    }

    public class CivilDocument
    {
        internal CivilDocument(Database database)
        {
            Database = database;
            CogoPoints = new CogoPointCollection(database);
            PointGroups = new PointGroupCollection(database);
        }

        internal Database Database { get; }
        public SettingsRoot Settings { get; } = new SettingsRoot();
        public CogoPointCollection CogoPoints { get; }
        public PointGroupCollection PointGroups { get; }

        public ObjectIdCollection GetAlignmentIds()
        {
            return Database.Ids<Alignment>(a => true);
        }

        public ObjectIdCollection GetSitelessAlignmentIds()
        {
            return Database.Ids<Alignment>(a => a.SiteName == "");
        }

        public ObjectIdCollection GetSiteIds()
        {
            return Database.Ids<Site>(s => true);
        }
    }
}

namespace Autodesk.Civil.Settings
{
    public enum SettingsObjectLayerType
    {
        Pipe = 0
    }

    public enum ObjectLayerModifierType
    {
        None = 0,
        Prefix = 1,
        Suffix = 2
    }

    public class PropertyEnum<T>
    {
        internal PropertyEnum(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
        public bool Locked { get; set; }
    }

    public class PropertyInt
    {
        internal PropertyInt(int value)
        {
            Value = value;
        }

        public int Value { get; set; }
        public bool Locked { get; set; }
    }

    public class SettingsRoot
    {
        private readonly List<object> settings = new List<object> { new SettingsAlignment() };

        public SettingsDrawing DrawingSettings { get; } = new SettingsDrawing();

        public T GetSettings<T>() where T : class
        {
            // Only SettingsAlignment is held in this stub, so asking for any other settings type
            // makes First throw, whereas Civil 3D returns the drawing's settings for each settings
            // class it defines.
            return settings.OfType<T>().First();
        }
    }

    public class SettingsAlignment
    {
        public SettingsStation Station { get; } = new SettingsStation();

        public class SettingsStation
        {
            public PropertyEnum<StationFormatType> Format { get; } = new PropertyEnum<StationFormatType>(StationFormatType.PlusSign);
            public PropertyInt Precision { get; } = new PropertyInt(2);
        }
    }

    public class SettingsDrawing
    {
        public SettingsObjectLayers ObjectLayerSettings { get; } = new SettingsObjectLayers();
    }

    public class SettingsObjectLayers
    {
        private readonly Dictionary<SettingsObjectLayerType, SettingsObjectLayer> layers = new Dictionary<SettingsObjectLayerType, SettingsObjectLayer>();

        public SettingsObjectLayer GetObjectLayerSetting(SettingsObjectLayerType settingsType)
        {
            if (!layers.ContainsKey(settingsType))
            {
                layers[settingsType] = new SettingsObjectLayer();
            }
            return layers[settingsType];
        }
    }

    // A locked setting refuses changes until it is unlocked.
    public class SettingsObjectLayer
    {
        private string layerName = "0";
        private ObjectLayerModifierType modifier = ObjectLayerModifierType.None;
        private string modifierValue = "";

        public bool Locked { get; set; }

        public string LayerName
        {
            get { return layerName; }
            set { CheckUnlocked(); layerName = value; }
        }

        public ObjectLayerModifierType Modifier
        {
            get { return modifier; }
            set { CheckUnlocked(); modifier = value; }
        }

        public string ModifierValue
        {
            get { return modifierValue; }
            set { CheckUnlocked(); modifierValue = value; }
        }

        private void CheckUnlocked()
        {
            if (Locked)
            {
                throw new AutoCAD.Runtime.Exception("eLockViolation");
            }
        }
    }
}
