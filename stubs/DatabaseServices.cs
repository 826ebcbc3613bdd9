// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): an in-memory drawing of
// tables, block records and objects, with only the members FenneTro calls. There is no display, no
// undo and no DWG reader. It is not AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcadException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
    }

    public enum FileOpenMode
    {
        OpenForReadAndAllShare = 3,
    }

    public enum DxfCode
    {
        Start = 0,
        Visibility = 60,
        LayoutName = 410,
    }

    public enum UnitsValue
    {
        Undefined, Inches, Feet, Miles, Millimeters, Centimeters, Meters, Kilometers, Microinches, Mils,
        Yards, Angstroms, Nanometers, Microns, Decimeters, Dekameters, Hectometers, Gigameters,
        Astronomical, LightYears, Parsecs,
    }

    public static class UnitsConverter
    {
        // Millimetres in one unit, in the order of UnitsValue.
        private static readonly double[] millimetres = { 1, 25.4, 304.8, 1609344, 1, 10, 1000, 1e6, 2.54e-5,
            0.0254, 914.4, 1e-7, 1e-6, 1e-3, 100, 1e4, 1e5, 1e12, 1.495978707e14, 9.4607304725808e18, 3.0856775814913673e19 };

        public static double GetConversionFactor(UnitsValue from, UnitsValue to)
        {
            if (from == UnitsValue.Undefined || to == UnitsValue.Undefined) return 1;
            return millimetres[(int)from] / millimetres[(int)to];
        }
    }

    public static class SymbolUtilityServices
    {
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny("<>/\\\":;?*,=`".ToCharArray()) >= 0
                || (!allowVerticalBar && name.Contains("|")))
            {
                throw new AcadException("Invalid symbol name: " + name);
            }
        }
    }

    public static class HostApplicationServices
    {
        private static Database working;

        public static Database WorkingDatabase
        {
            get { return working ?? (working = new Database(true, true)); }
            set { working = value; }
        }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = typeCode;
            Value = value;
        }

        internal int TypeCode { get; }
        internal object Value { get; }
    }

    public struct Handle
    {
        internal Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString()
        {
            return Value.ToString("X");
        }
    }

    public struct ObjectId
    {
        internal readonly DBObject Target;

        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        public static ObjectId Null => new ObjectId();
        public Database Database => Target?.Database;
        public bool IsErased => Target != null && Target.IsErased;
        public RXClass ObjectClass => Target == null ? null : RXObject.GetClass(Target.GetType());

        /// <summary>
        /// The mode is ignored and no transaction is needed, unlike AutoCAD, where
        /// ObjectId.GetObject opens through the top transaction and throws when none is active.
        /// </summary>
        public DBObject GetObject(OpenMode mode)
        {
            return Open();
        }

        internal DBObject Open()
        {
            if (Target == null || Target.IsErased) throw new AcadException("eNullObjectId or eWasErased");
            return Target;
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return a.Target == b.Target;
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return a.Target != b.Target;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && (ObjectId)obj == this;
        }

        public override int GetHashCode()
        {
            return Target == null ? 0 : Target.GetHashCode();
        }
    }

    public class ObjectIdCollection : List<ObjectId>
    {
    }

    public class DBObjectCollection : List<DBObject>
    {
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

    /// <summary>
    /// Every change is kept at once: there is no undo. Of AutoCAD's rules on opening it keeps three:
    /// an object of another database is refused, an entity on a locked layer is not opened for
    /// write, and an object opened for read stays read-only (which only appending an attribute
    /// checks) until upgraded; what this transaction opened or made closes when it ends.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Database database;
        private readonly List<DBObject> opened = new List<DBObject>();

        internal Transaction(Database database)
        {
            this.database = database;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (id.Database != null && id.Database != database) throw new AcadException("eWrongDatabase");
            var obj = id.Open();
            if (mode == OpenMode.ForWrite && obj is Entity && database.IsLocked(((Entity)obj).Layer)) throw new AcadException("eOnLockedLayer");
            if (!obj.IsWriteEnabled) opened.Add(obj);
            if (mode == OpenMode.ForWrite) obj.IsWriteEnabled = true;
            return obj;
        }

        /// <summary>
        /// The add argument is ignored: the object is always tracked and made read-only when the
        /// transaction ends.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            opened.Add(obj);
        }

        public void Commit()
        {
            Dispose();
        }

        /// <summary>
        /// Commit and Dispose do the same thing, so a transaction disposed without Commit still
        /// keeps all its changes, unlike AutoCAD, where that aborts the transaction and rolls its
        /// changes back.
        /// </summary>
        public void Dispose()
        {
            foreach (var obj in opened) obj.IsWriteEnabled = false;
            opened.Clear();
        }
    }

    public class Database : IDisposable
    {
        internal readonly List<DBObject> objects = new List<DBObject>();
        private long nextHandle = 1;

        /// <summary>
        /// The noDocument argument is ignored, and a database built with buildDefaultDrawing false
        /// has no tables at all, so BlockTableId and the other table ids stay ObjectId.Null.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            if (buildDefaultDrawing) BuildBlankDrawing();
        }

        public TransactionManager TransactionManager { get; }
        public UnitsValue Insunits { get; set; }
        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId RegAppTableId { get; private set; }
        public ObjectId DimStyleTableId { get; private set; }
        public ObjectId LinetypeTableId { get; private set; }
        public ObjectId TextStyleTableId { get; private set; }
        public ObjectId UcsTableId { get; private set; }

        private void BuildBlankDrawing()
        {
            objects.Clear();
            var blocks = new BlockTable();
            BlockTableId = Add(blocks, null);
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            var layers = new LayerTable();
            LayerTableId = Add(layers, null);
            layers.Add(new LayerTableRecord { Name = "0" });
            RegAppTableId = Add(new RegAppTable(), null);
            DimStyleTableId = Add(new DimStyleTable(), null);
            LinetypeTableId = Add(new LinetypeTable(), null);
            TextStyleTableId = Add(new TextStyleTable(), null);
            UcsTableId = Add(new UcsTable(), null);
        }

        internal bool IsLocked(string layer)
        {
            var layers = (LayerTable)LayerTableId.Open();
            return layers.Has(layer) && ((LayerTableRecord)layers[layer].Open()).IsLocked;
        }

        internal ObjectId Add(DBObject obj, DBObject owner)
        {
            if (obj.Database != null) throw new AcadException("eAlreadyInDb");
            obj.Database = this;
            obj.Owner = owner;
            obj.Handle = new Handle(nextHandle++);
            objects.Add(obj);
            return obj.ObjectId;
        }

        /// <summary>
        /// Keeps in ids only the records that nothing references: layer "0" and model space are
        /// always referenced, and so is every layer or block that a live entity uses.
        /// </summary>
        public void Purge(ObjectIdCollection ids)
        {
            var layers = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "0" };
            var blocks = new HashSet<ObjectId>();
            foreach (ObjectId recordId in (BlockTable)BlockTableId.Open())
            {
                var record = (BlockTableRecord)recordId.Open();
                if (record.Name == BlockTableRecord.ModelSpace) blocks.Add(recordId);
                foreach (ObjectId entityId in record)
                {
                    var entity = (Entity)entityId.Open();
                    layers.Add(entity.Layer);
                    var reference = entity as BlockReference;
                    if (reference == null) continue;
                    blocks.Add(reference.BlockTableRecord);
                    foreach (ObjectId attributeId in reference.AttributeCollection)
                    {
                        layers.Add(((Entity)attributeId.Open()).Layer);
                    }
                }
            }
            ids.RemoveAll(id => blocks.Contains(id) || (id.Target is LayerTableRecord && layers.Contains(((LayerTableRecord)id.Target).Name)));
        }

        /// <summary>
        /// Adds a block record holding copies of the source's model-space entities.
        /// </summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            // The preserveSourceDatabase flag is ignored, and only the source's model-space
            // entities are cloned; no layers or other table records come across. The new name goes
            // through SymbolTable.Add, so a name already in the block table throws
            // eDuplicateRecordName.
            var record = new BlockTableRecord { Name = blockName };
            var id = ((BlockTable)BlockTableId.Open()).Add(record);
            var source = (BlockTable)dataBase.BlockTableId.Open();
            foreach (ObjectId entityId in (BlockTableRecord)source[BlockTableRecord.ModelSpace].Open())
            {
                record.AppendEntity((Entity)entityId.Open().Clone());
            }
            return id;
        }

        /// <summary>
        /// Reads no DWG content: an existing file leaves a blank drawing.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName)) throw new AcadException("eFileNotFound: " + fileName);
            BuildBlankDrawing();
        }

        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            ReadDwgFile(fileName, FileShare.Read, allowCPConversion, password);
        }

        /// <summary>
        /// Does nothing here; AutoCAD's CloseInput reads in every object of the file and then
        /// releases it.
        /// </summary>
        public void CloseInput(bool closeFile)
        {
        }

        /// <summary>
        /// Empty: nothing is freed or closed when a database is disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class DBObject : IDisposable
    {
        internal DBObject Owner;

        public Database Database { get; internal set; }
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);
        public Handle Handle { get; internal set; }
        internal bool IsErased { get; private set; }
        internal bool IsWriteEnabled { get; set; } = true;

        public void Erase()
        {
            Erase(true);
        }

        public void Erase(bool erasing)
        {
            IsErased = erasing;
        }

        public void UpgradeOpen()
        {
            IsWriteEnabled = true;
        }

        public void DowngradeOpen()
        {
            IsWriteEnabled = false;
        }

        /// <summary>
        /// A copy in no database.
        /// </summary>
        public virtual object Clone()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.Database = null;
            copy.Owner = null;
            copy.Handle = new Handle();
            copy.IsErased = false;
            copy.IsWriteEnabled = true;
            return copy;
        }

        public void Dispose()
        {
        }

        internal ObjectId Own(DBObject obj)
        {
            if (Database == null) throw new AcadException("eNoDatabase");
            return Database.Add(obj, this);
        }

        internal static IEnumerator<ObjectId> Live<T>(IEnumerable<T> objects) where T : DBObject
        {
            return objects.Where(o => !o.IsErased).Select(o => o.ObjectId).ToList().GetEnumerator();
        }
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();

        public ObjectId this[string key]
        {
            get
            {
                var record = Find(key);
                if (record == null) throw new AcadException("eKeyNotFound: " + key);
                return record.ObjectId;
            }
        }

        public bool Has(string key)
        {
            return Find(key) != null;
        }

        public ObjectId Add(SymbolTableRecord value)
        {
            if (Has(value.Name)) throw new AcadException("eDuplicateRecordName: " + value.Name);
            var id = Own(value);
            records.Add(value);
            return id;
        }

        private SymbolTableRecord Find(string key)
        {
            return records.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return Live(records);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
    }

    public class RegAppTable : SymbolTable
    {
    }

    public class DimStyleTable : SymbolTable
    {
    }

    public class LinetypeTable : SymbolTable
    {
    }

    public class TextStyleTable : SymbolTable
    {
    }

    public class UcsTable : SymbolTable
    {
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public bool IsLocked { get; set; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        private readonly List<Entity> entities = new List<Entity>();

        public UnitsValue Units { get; set; }
        public bool HasAttributeDefinitions => entities.Any(e => e is AttributeDefinition && !e.IsErased);

        public ObjectId AppendEntity(Entity entity)
        {
            var id = Own(entity);
            entities.Add(entity);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return Live(entities);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
