// A plain stand-in for the AutoCAD Civil 3D API (Autodesk.AutoCAD.ApplicationServices, .Core, .EditorInput), used because the host cannot run here.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        // AutoCAD 2020, the release under Civil 3D 2020.
        public static Version Version { get; } = new Version(23, 1);

        public static UserConfigurationManager UserConfigurationManager { get; } = new UserConfigurationManager();

        public static object GetSystemVariable(string name)
        {
            object value;
            // Only the four variables seeded in Document.SystemVariables exist in this stub, so
            // any other name throws here, though AutoCAD answers every system variable it defines.
            if (!DocumentManager.MdiActiveDocument.SystemVariables.TryGetValue(name, out value))
            {
                throw new Runtime.Exception("eInvalidInput");
            }
            return value;
        }

        // The variable keeps its type: OSMODE set from an int is still a short.
        public static void SetSystemVariable(string name, object value)
        {
            object old = GetSystemVariable(name);
            DocumentManager.MdiActiveDocument.SystemVariables[name] = Convert.ChangeType(value, old.GetType());
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager
        {
            get { return Core.Application.DocumentManager; }
        }

        public static object GetSystemVariable(string name)
        {
            return Core.Application.GetSystemVariable(name);
        }
    }

    public class DocumentCollection
    {
        public DocumentCollection()
        {
            MdiActiveDocument = new Document();
        }

        public Document MdiActiveDocument { get; private set; }

        // Starts a new, empty drawing and makes it the active one.
        public Document Add(string templateFileName)
        {
            // The template file name is ignored and the new drawing starts blank, whereas AutoCAD
            // builds the new drawing from the template.
            MdiActiveDocument = new Document();
            return MdiActiveDocument;
        }
    }

    public class Document
    {
        internal Document()
        {
            Database = new Database();
            Editor = new Editor(Database);
        }

        public Database Database { get; }
        public Editor Editor { get; }

        // AutoCAD's defaults of the variables that the plug-in reads.
        internal Dictionary<string, object> SystemVariables { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "VIEWTWIST", 0.0 },
            { "AUPREC", (short)0 },
            { "DIMALTF", 25.4 },
            { "OSMODE", (short)4133 }
        };

        /// <summary>
        /// The returned lock locks nothing and its Dispose does nothing, whereas AutoCAD holds the
        /// document locked until the lock is disposed.
        /// </summary>
        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public interface IConfigurationSection
    {
        bool ContainsSubsection(string name);
        IConfigurationSection OpenSubsection(string name);
        IConfigurationSection CreateSubsection(string name);
        bool Contains(string name);
        object ReadProperty(string name, object defaultValue);
        void WriteProperty(string name, object value);
    }

    // The user's settings, kept in memory for the session.
    public class UserConfigurationManager
    {
        private readonly ConfigurationSection global = new ConfigurationSection();

        public IConfigurationSection OpenGlobalSection()
        {
            return global;
        }

        private class ConfigurationSection : IConfigurationSection
        {
            private readonly Dictionary<string, ConfigurationSection> subsections = new Dictionary<string, ConfigurationSection>(StringComparer.OrdinalIgnoreCase);
            private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            public bool ContainsSubsection(string name)
            {
                return subsections.ContainsKey(name);
            }

            public IConfigurationSection OpenSubsection(string name)
            {
                ConfigurationSection section;
                if (!subsections.TryGetValue(name, out section))
                {
                    throw new Runtime.Exception("eKeyNotFound");
                }
                return section;
            }

            public IConfigurationSection CreateSubsection(string name)
            {
                if (!subsections.ContainsKey(name))
                {
                    subsections[name] = new ConfigurationSection();
                }
                return subsections[name];
            }

            public bool Contains(string name)
            {
                return properties.ContainsKey(name);
            }

            public object ReadProperty(string name, object defaultValue)
            {
                object value;
                return properties.TryGetValue(name, out value) ? value : defaultValue;
            }

            public void WriteProperty(string name, object value)
            {
                properties[name] = value;
            }
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        Cancel = -5002,
        OK = 5100
    }

    public class PromptStringOptions
    {
        public PromptStringOptions(string message)
        {
            Message = message;
        }

        public string Message { get; }
        public bool AllowSpaces { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    // What a nested pick hands in: the picked entity, the blocks that hold it and their transform.
    public class PromptNestedEntityResult
    {
        private readonly ObjectId[] containers;

        public PromptNestedEntityResult(PromptStatus status, Point3d pickedPoint, Matrix3d transform, ObjectId[] containers, ObjectId objectId)
        {
            Status = status;
            PickedPoint = pickedPoint;
            Transform = transform;
            this.containers = containers;
            ObjectId = objectId;
        }

        public PromptStatus Status { get; }
        public Point3d PickedPoint { get; }
        public Matrix3d Transform { get; }
        public ObjectId ObjectId { get; }

        public ObjectId[] GetContainers()
        {
            return containers;
        }
    }

    // Messages go to standard output; answers come from standard input.
    public class Editor
    {
        // How near to an object a point must be for an object snap to find it.
        private const double Aperture = 1.0;

        private readonly Database database;

        internal Editor(Database database)
        {
            this.database = database;
        }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public ObjectId CurrentViewportObjectId
        {
            get { return database.CurrentViewportId; }
            set { database.CurrentViewportId = value; }
        }

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Out.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            Console.Out.Write(options.Message);
            string line = Console.In.ReadLine();
            if (line == null)
            {
                return new PromptResult(PromptStatus.Cancel, "");
            }
            if (!options.AllowSpaces && line.Contains(' '))
            {
                line = line.Substring(0, line.IndexOf(' '));
            }
            return new PromptResult(PromptStatus.OK, line);
        }

        // No display here: nothing to redraw.
        public void Regen()
        {
        }

        // The object snap named by the mode (end, mid, cen) on the curves of the current space near the point in plan.
        public Point3d Snap(string snapMode, Point3d input)
        {
            string mode = snapMode.TrimStart('_').ToLowerInvariant();
            BlockTableRecord space = (BlockTableRecord)database.CurrentSpaceId.Object;
            Point3d plan = Segment.Flat(input);
            List<Point3d> found = new List<Point3d>();
            foreach (ObjectId id in space)
            {
                Curve curve = id.Object as Curve;
                // The aperture here is a fixed distance in drawing units, measured in plan,
                // whereas AutoCAD sizes its object snap aperture in pixels through the APERTURE
                // variable.
                if (curve == null || Segment.Flat(curve.GetClosestPointTo(input, Vector3d.ZAxis, false)).DistanceTo(plan) > Aperture)
                {
                    continue;
                }
                found.AddRange(curve.SnapPoints(mode));
            }
            if (found.Count == 0)
            {
                throw new Runtime.Exception("eInvalidInput");
            }
            return found.OrderBy(p => Segment.Flat(p).DistanceTo(plan)).First();
        }
    }
}
