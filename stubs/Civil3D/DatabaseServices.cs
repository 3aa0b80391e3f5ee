// A plain stand-in for the AutoCAD Civil 3D API (Autodesk.AutoCAD.DatabaseServices: the drawing), used because the host cannot run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1
    }

    public enum LispDataType
    {
        Double = 5001,
        Point2d = 5002,
        Int16 = 5003,
        Text = 5005,
        Point3d = 5009,
        Int32 = 5010,
        ListBegin = 5016,
        ListEnd = 5017,
        Nil = 5019,
        T_atom = 5021
    }

    public enum DxfCode
    {
        Text = 1,
        Int32 = 90
    }

    public struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString()
        {
            return Value.ToString("X");
        }
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(DBObject obj)
        {
            Object = obj;
        }

        internal DBObject Object { get; }

        public static ObjectId Null { get { return new ObjectId(); } }
        public bool IsNull { get { return Object == null; } }
        public bool IsErased { get { return Object != null && Object.IsErased; } }
        public Handle Handle { get { return Object == null ? new Handle() : Object.Handle; } }

        public bool Equals(ObjectId other) { return ReferenceEquals(Object, other.Object); }
        public override bool Equals(object obj) { return obj is ObjectId id && Equals(id); }
        public override int GetHashCode() { return Object == null ? 0 : Object.Handle.Value.GetHashCode(); }
        public static bool operator ==(ObjectId a, ObjectId b) { return a.Equals(b); }
        public static bool operator !=(ObjectId a, ObjectId b) { return !a.Equals(b); }
        public override string ToString() { return "(" + Handle + ")"; }
    }

    public class ObjectIdCollection : Collection<ObjectId>
    {
        public ObjectIdCollection()
        {
        }

        internal ObjectIdCollection(IEnumerable<ObjectId> ids)
        {
            foreach (ObjectId id in ids)
            {
                Add(id);
            }
        }
    }

    public class DBObjectCollection : Collection<DBObject>
    {
    }

    public class DBObject : IDisposable
    {
        public ObjectId ObjectId { get { return Database == null ? ObjectId.Null : new ObjectId(this); } }
        public ObjectId OwnerId { get; internal set; }
        public Handle Handle { get; internal set; }
        public Database Database { get; internal set; }
        public bool IsErased { get; private set; }

        public void Erase()
        {
            if (Database == null || IsErased)
            {
                throw new Runtime.Exception(Database == null ? "eNotInDatabase" : "eWasErased");
            }
            IsErased = true;
        }

        /// <summary>
        /// Does nothing, because objects here carry no open mode. In AutoCAD it upgrades an object
        /// opened for read so that it can be modified, and writing without it throws
        /// eNotOpenForWrite.
        /// </summary>
        public void UpgradeOpen()
        {
        }

        public void Dispose()
        {
        }

        // A copy that is not in any drawing.
        public virtual object Clone()
        {
            DBObject copy = (DBObject)MemberwiseClone();
            copy.Database = null;
            copy.OwnerId = ObjectId.Null;
            copy.Handle = new Handle();
            copy.IsErased = false;
            return copy;
        }
    }

    public class Entity : DBObject
    {
        public string Layer { get; set; } = "0";

        /// <summary>
        /// Every entity type here that does not override this throws, whereas AutoCAD's standard
        /// entities move, rotate or scale by the matrix.
        /// </summary>
        public virtual void TransformBy(Matrix3d transform)
        {
            throw new Runtime.Exception("eNotApplicable");
        }

        public virtual void Explode(DBObjectCollection entitySet)
        {
            throw new Runtime.Exception("eNotApplicable");
        }

        public virtual Extents3d GeometricExtents
        {
            get { throw new Runtime.Exception("eNullExtents"); }
        }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode)
        {
            TypeCode = (short)typeCode;
            Value = null;
        }

        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IEnumerable<TypedValue>, IDisposable
    {
        private readonly List<TypedValue> values = new List<TypedValue>();

        public ResultBuffer(params TypedValue[] values)
        {
            this.values.AddRange(values);
        }

        public void Add(TypedValue value)
        {
            values.Add(value);
        }

        public TypedValue[] AsArray()
        {
            return values.ToArray();
        }

        public IEnumerator<TypedValue> GetEnumerator() { return values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }

        public void Dispose()
        {
        }
    }

    public class Database
    {
        private readonly SortedDictionary<long, DBObject> objects = new SortedDictionary<long, DBObject>();
        private long nextHandle = 1;
        private readonly ObjectId modelSpaceId;
        private readonly ObjectId paperSpaceId;

        public Database()
        {
            TransactionManager = new TransactionManager(this);
            BlockTable blockTable = new BlockTable();
            BlockTableId = Add(blockTable, ObjectId.Null);
            modelSpaceId = blockTable.Add("*Model_Space", new BlockTableRecord());
            paperSpaceId = blockTable.Add("*Paper_Space", new BlockTableRecord());
            TextStyleTable textStyles = new TextStyleTable();
            TextStyleTableId = Add(textStyles, ObjectId.Null);
            textStyles.Add(new TextStyleTableRecord { Name = "Standard" });
            NamedObjectsDictionaryId = Add(new DBDictionary(), ObjectId.Null);
            PaperSpaceVportId = Add(new DBObject(), paperSpaceId);
            CurrentViewportId = Add(new DBObject(), ObjectId.Null);
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public ObjectId PaperSpaceVportId { get; }
        public bool TileMode { get; set; } = true;
        public Point3d Ucsorg { get; set; } = Point3d.Origin;
        public Vector3d Ucsxdir { get; set; } = Vector3d.XAxis;
        public Vector3d Ucsydir { get; set; } = Vector3d.YAxis;
        public Point3d Pucsorg { get; set; } = Point3d.Origin;
        public Vector3d Pucsxdir { get; set; } = Vector3d.XAxis;
        public Vector3d Pucsydir { get; set; } = Vector3d.YAxis;

        // The viewport the editor works in: the model one at first, or the paper space one.
        internal ObjectId CurrentViewportId { get; set; }

        public ObjectId CurrentSpaceId
        {
            get { return !TileMode && CurrentViewportId == PaperSpaceVportId ? paperSpaceId : modelSpaceId; }
        }

        // The Civil 3D data of this drawing.
        internal object Civil { get; set; }

        /// <summary>
        /// The createIfNotFound and identifier arguments are ignored, so an unknown handle throws
        /// eUnknownHandle even when createIfNotFound is true. AutoCAD instead creates an id for the
        /// handle in that case.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            DBObject obj;
            if (!objects.TryGetValue(objHandle.Value, out obj))
            {
                throw new Runtime.Exception("eUnknownHandle");
            }
            return obj.ObjectId;
        }

        // Puts a new object into the drawing under the next handle.
        internal ObjectId Add(DBObject obj, ObjectId ownerId)
        {
            if (obj.Database != null)
            {
                throw new Runtime.Exception("eAlreadyInDb");
            }
            obj.Database = this;
            obj.Handle = new Handle(nextHandle++);
            obj.OwnerId = ownerId;
            objects.Add(obj.Handle.Value, obj);
            return obj.ObjectId;
        }

        // The objects of a kind that are not erased, in the order they were added.
        internal IEnumerable<T> Objects<T>() where T : DBObject
        {
            return objects.Values.OfType<T>().Where(o => !o.IsErased).ToList();
        }

        internal ObjectIdCollection Ids<T>(Func<T, bool> filter) where T : DBObject
        {
            return new ObjectIdCollection(Objects<T>().Where(filter).Select(o => o.ObjectId));
        }
    }

    public static class HostApplicationServices
    {
        /// <summary>
        /// This is always the active document's drawing and has no setter, whereas AutoCAD lets
        /// code set the working database to another drawing.
        /// </summary>
        public static Database WorkingDatabase
        {
            get { return ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database; }
        }
    }

    public class TransactionManager
    {
        private readonly Database database;

        internal TransactionManager(Database database)
        {
            this.database = database;
        }

        public Transaction StartTransaction()
        {
            return new Transaction(database);
        }
    }

    // No undo: Commit and Dispose roll nothing back.
    public class Transaction : IDisposable
    {
        private readonly Database database;

        internal Transaction(Database database)
        {
            this.database = database;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return GetObject(id, mode, false);
        }

        /// <summary>
        /// The mode is ignored and the object itself is returned, so an object opened ForRead can
        /// be changed freely. AutoCAD rejects such a change with eNotOpenForWrite.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.IsNull)
            {
                throw new Runtime.Exception("eNullObjectId");
            }
            if (id.Object.Database == null)
            {
                throw new Runtime.Exception("eUnknownHandle");
            }
            if (id.IsErased && !openErased)
            {
                throw new Runtime.Exception("eWasErased");
            }
            return id.Object;
        }

        /// <summary>
        /// An object that is not yet in a drawing is added here with no owner. In AutoCAD this call
        /// only hands the transaction an object that was already added, for example by AppendEntity
        /// or SetAt.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && obj.Database == null)
            {
                database.Add(obj, ObjectId.Null);
            }
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public class BlockTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public ObjectId this[string name]
        {
            get { return records[name]; }
        }

        /// <summary>
        /// The name is passed apart from the record, whereas AutoCAD's BlockTable.Add takes only
        /// the record and uses its Name.
        /// </summary>
        public ObjectId Add(string name, BlockTableRecord record)
        {
            ObjectId id = Database.Add(record, ObjectId);
            records.Add(name, id);
            return id;
        }
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> entities = new List<ObjectId>();

        public ObjectId AppendEntity(Entity entity)
        {
            ObjectId id = Database.Add(entity, ObjectId);
            entities.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() { return entities.Where(id => !id.IsErased).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class TextStyleTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> styles = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool Has(string name)
        {
            return styles.TryGetValue(name, out ObjectId id) && !id.IsErased;
        }

        public ObjectId this[string name]
        {
            get { return styles[name]; }
        }

        /// <summary>
        /// A record whose name is already present replaces the old entry in the lookup, whereas
        /// AutoCAD rejects a duplicate symbol name with eDuplicateRecordName.
        /// </summary>
        public ObjectId Add(TextStyleTableRecord record)
        {
            ObjectId id = Database.Add(record, ObjectId);
            styles[record.Name] = id;
            return id;
        }
    }

    public class TextStyleTableRecord : DBObject
    {
        public string Name { get; set; } = "";
        public double TextSize { get; set; }
        public double ObliquingAngle { get; set; }
        public double XScale { get; set; } = 1.0;
    }

    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public ObjectId GetAt(string entryName)
        {
            ObjectId id;
            if (!entries.TryGetValue(entryName, out id) || id.IsErased)
            {
                throw new Runtime.Exception("eKeyNotFound");
            }
            return id;
        }

        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            ObjectId id = newValue.Database == null ? Database.Add(newValue, ObjectId) : newValue.ObjectId;
            entries[searchKey] = id;
            return id;
        }
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }
}
