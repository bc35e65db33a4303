// Stand-in for AutoCAD's drawing database, written from this project's calls: objects, ids,
// transactions, symbol tables, dictionaries, layouts and extended data. Not AutoCAD; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }
    public enum DuplicateRecordCloning { NotApplicable = 0, Ignore = 1, Replace = 2, MangleName = 3 }
    public enum FileOpenMode { OpenTryForReadShare = 0, OpenForReadAndReadShare = 1, OpenForReadAndWriteNoShare = 2, OpenForReadAndAllShare = 3 }
    public enum DwgVersion { Current = 0, Newest = 1 }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() { return Value.ToString("X"); }
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        private readonly Database db;
        private readonly long handle;

        internal ObjectId(Database database, long handleValue) { db = database; handle = handleValue; }

        public static ObjectId Null => new ObjectId(null, 0);
        public bool IsNull => db == null;
        public bool IsValid => Target != null;
        public Database Database => db;
        public Handle Handle => new Handle(handle);
        public bool IsErased => Target != null && Target.IsErased;
        internal DBObject Target => db?.Find(handle);

        /// <summary>The class of the object this id names.</summary>
        public RXClass ObjectClass => Target == null ? null : RXObject.GetClass(Target.GetType());

        public DBObject GetObject(OpenMode mode) { return GetObject(mode, false); }

        public DBObject GetObject(OpenMode mode, bool openErased)
        {
            if (db == null) throw new Runtime.Exception(ErrorStatus.NotApplicable, "null id");
            return db.TransactionManager.GetObject(this, mode, openErased);
        }

        public bool Equals(ObjectId other) { return ReferenceEquals(db, other.db) && handle == other.handle; }
        public override bool Equals(object obj) { return obj is ObjectId id && Equals(id); }
        public override int GetHashCode() { return handle.GetHashCode(); }
        public static bool operator ==(ObjectId a, ObjectId b) { return a.Equals(b); }
        public static bool operator !=(ObjectId a, ObjectId b) { return !a.Equals(b); }
        public override string ToString() { return "(" + handle.ToString("X") + ")"; }
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> items = new List<ObjectId>();

        public ObjectIdCollection() { }
        public int Count => items.Count;
        public ObjectId this[int index] => items[index];
        public int Add(ObjectId id) { items.Add(id); return items.Count - 1; }
        public bool Contains(ObjectId id) { return items.Contains(id); }
        public IEnumerator<ObjectId> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public override string ToString() { return "(" + TypeCode + "," + Value + ")"; }
    }

    public sealed class ResultBufferEnumerator : IEnumerator
    {
        private readonly List<TypedValue> values;
        private int index = -1;

        internal ResultBufferEnumerator(List<TypedValue> list) { values = list; }
        public TypedValue Current => values[index];
        object IEnumerator.Current => Current;
        public bool MoveNext() { return ++index < values.Count; }
        public void Reset() { index = -1; }
    }

    public sealed class ResultBuffer : DisposableWrapper, IEnumerable
    {
        private readonly List<TypedValue> values = new List<TypedValue>();

        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public void Add(TypedValue value) { values.Add(value); }
        public TypedValue[] AsArray() { return values.ToArray(); }
        public ResultBufferEnumerator GetEnumerator() { return new ResultBufferEnumerator(values); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ObjectErasedEventArgs : EventArgs
    {
        public ObjectErasedEventArgs(DBObject obj, bool erased) { DBObject = obj; Erased = erased; }
        public DBObject DBObject { get; }
        public bool Erased { get; }
    }

    public delegate void ObjectErasedEventHandler(object sender, ObjectErasedEventArgs e);

    /// <summary>Maps source ids to the ids of their copies.</summary>
    public class IdMapping : DisposableWrapper
    {
        internal readonly Dictionary<ObjectId, ObjectId> Map = new Dictionary<ObjectId, ObjectId>();
    }

    public abstract class Drawable : RXObject { }

    /// <summary>Base of everything a database holds: identity, owner, erasure and extended data.</summary>
    public abstract class DBObject : Drawable
    {
        internal Database db;
        internal long handle;
        private List<KeyValuePair<string, List<TypedValue>>> xdata = new List<KeyValuePair<string, List<TypedValue>>>();

        public ObjectId ObjectId => db == null ? ObjectId.Null : new ObjectId(db, handle);
        public Database Database => db;
        public ObjectId OwnerId { get; internal set; }
        public bool IsErased { get; private set; }
        public bool IsNewObject => db == null;

        /// <summary>
        /// UpgradeOpen does nothing in this stub, because objects are never really opened; in
        /// AutoCAD it turns a read-open object into a write-open one.
        /// </summary>
        public void UpgradeOpen() { }

        public void Erase() { Erase(true); }

        /// <summary>Erasing takes the object out of its owner and raises Database.ObjectErased.</summary>
        public void Erase(bool erasing)
        {
            // Erase(false) returns without effect in this stub; in AutoCAD it unerases the object.
            if (!erasing || IsErased) return;
            IsErased = true;
            OnErased();
            db?.RaiseObjectErased(this);
        }

        internal virtual void OnErased()
        {
            (OwnerId.Target as IOwner)?.Detach(ObjectId);
        }

        /// <summary>Setting a buffer replaces the data of each application it names; a buffer with
        /// only an application's name removes that application's data.</summary>
        public ResultBuffer XData
        {
            get
            {
                if (xdata.Count == 0) return null;
                var rb = new ResultBuffer();
                foreach (var app in xdata)
                {
                    rb.Add(new TypedValue(1001, app.Key));
                    foreach (var v in app.Value) rb.Add(v);
                }
                return rb;
            }
            set
            {
                if (value == null) return;
                string app = null;
                var groups = new List<KeyValuePair<string, List<TypedValue>>>();
                foreach (var v in value.AsArray())
                {
                    if (v.TypeCode == 1001)
                    {
                        app = v.Value.ToString();
                        groups.Add(new KeyValuePair<string, List<TypedValue>>(app, new List<TypedValue>()));
                    }
                    else if (app == null)
                    {
                        throw new Runtime.Exception(ErrorStatus.InvalidInput, "xdata without an application name");
                    }
                    else
                    {
                        groups[groups.Count - 1].Value.Add(v);
                    }
                }
                foreach (var g in groups)
                {
                    int at = xdata.FindIndex(x => x.Key == g.Key);
                    if (g.Value.Count == 0)
                    {
                        if (at >= 0) xdata.RemoveAt(at);
                    }
                    else if (at >= 0)
                    {
                        xdata[at] = g;
                    }
                    else
                    {
                        xdata.Add(g);
                    }
                }
            }
        }

        /// <summary>1001 with the application's name, then its values; null when it has none.</summary>
        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            foreach (var app in xdata)
            {
                if (string.Equals(app.Key, applicationName, StringComparison.OrdinalIgnoreCase))
                {
                    var rb = new ResultBuffer(new TypedValue(1001, app.Key));
                    foreach (var v in app.Value) rb.Add(v);
                    return rb;
                }
            }
            return null;
        }

        internal IEnumerable<KeyValuePair<string, List<TypedValue>>> XDataApps => xdata;

        internal void CopyXDataFrom(DBObject source)
        {
            xdata.Clear();
            foreach (var app in source.xdata) xdata.Add(new KeyValuePair<string, List<TypedValue>>(app.Key, new List<TypedValue>(app.Value)));
        }

        /// <summary>A copy of the object's own data, not yet in any database.</summary>
        internal virtual DBObject CloneShallow()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.db = null;
            copy.handle = 0;
            copy.IsErased = false;
            copy.OwnerId = ObjectId.Null;
            copy.xdata = new List<KeyValuePair<string, List<TypedValue>>>();
            copy.CopyXDataFrom(this);
            return copy;
        }
    }

    /// <summary>An object that holds other objects by id.</summary>
    internal interface IOwner
    {
        void Detach(ObjectId id);
    }

    public sealed class DBDictionaryEntry
    {
        internal DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>, IOwner
    {
        private readonly List<DBDictionaryEntry> entries = new List<DBDictionaryEntry>();

        public int Count => entries.Count;

        public bool Contains(string key) { return entries.Any(e => KeyIs(e, key)); }

        public ObjectId GetAt(string key)
        {
            var entry = entries.FirstOrDefault(e => KeyIs(e, key));
            if (entry == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);
            return entry.Value;
        }

        public ObjectId SetAt(string key, DBObject value)
        {
            if (value.Database == null) db.AddObject(value, ObjectId);
            value.OwnerId = ObjectId;
            Remove(key);
            entries.Add(new DBDictionaryEntry(key, value.ObjectId));
            return value.ObjectId;
        }

        public void Remove(string key) { entries.RemoveAll(e => KeyIs(e, key)); }

        void IOwner.Detach(ObjectId id) { entries.RemoveAll(e => e.Value == id); }

        private static bool KeyIs(DBDictionaryEntry e, string key) { return string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase); }

        /// <summary>Enumerates a snapshot, so entries may be erased while it runs.</summary>
        public IEnumerator<DBDictionaryEntry> GetEnumerator() { return entries.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = "";
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>, IOwner
    {
        private readonly List<ObjectId> records = new List<ObjectId>();

        public bool Has(string name) { return Find(name) != null; }

        public ObjectId this[string name]
        {
            get
            {
                var rec = Find(name);
                if (rec == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, name);
                return rec.ObjectId;
            }
        }

        /// <summary>Adds a record. A taken name throws, except a '*' name, which is numbered on.</summary>
        public ObjectId Add(SymbolTableRecord record)
        {
            if (Has(record.Name))
            {
                if (!record.Name.StartsWith("*")) throw new Runtime.Exception(ErrorStatus.DuplicateRecordName, record.Name);
                string stem = record.Name.TrimEnd("0123456789".ToCharArray());
                int i = 0;
                while (Has(stem + i)) i++;
                record.Name = stem + i;
            }
            db.AddObject(record, ObjectId);
            records.Add(record.ObjectId);
            return record.ObjectId;
        }

        void IOwner.Detach(ObjectId id) { records.Remove(id); }

        private SymbolTableRecord Find(string name)
        {
            foreach (var id in records)
            {
                var rec = id.Target as SymbolTableRecord;
                if (rec != null && !rec.IsErased && string.Equals(rec.Name, name, StringComparison.OrdinalIgnoreCase)) return rec;
            }
            return null;
        }

        public IEnumerator<ObjectId> GetEnumerator() { return records.Where(r => !r.IsErased).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class RegAppTable : SymbolTable { }
    public class LayerTableRecord : SymbolTableRecord { }
    public class RegAppTableRecord : SymbolTableRecord { }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db)
        {
            var bt = (BlockTable)db.BlockTableId.Target;
            return bt[BlockTableRecord.ModelSpace];
        }
    }

    public static class HostApplicationServices
    {
        private static Database working;

        /// <summary>The database that commands work on: the one set, else the active drawing's.</summary>
        public static Database WorkingDatabase
        {
            get { return working ?? Application.DocumentManager.MdiActiveDocument?.Database; }
            set { working = value; }
        }
    }

    /// <summary>
    /// A transaction records what is added in it. Committing hands that on to the enclosing
    /// transaction; disposing it without a commit removes what was added.
    /// </summary>
    public class Transaction : DisposableWrapper
    {
        private readonly TransactionManager manager;
        internal readonly List<DBObject> Added = new List<DBObject>();
        private bool ended;

        internal Transaction(TransactionManager manager) { this.manager = manager; }

        public TransactionManager TransactionManager => manager;

        public DBObject GetObject(ObjectId id, OpenMode mode) { return manager.GetObject(id, mode, false); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return manager.GetObject(id, mode, openErased); }

        /// <summary>
        /// This does nothing in this stub, because AddObject already records the new object with
        /// the top transaction; AutoCAD needs this call for the transaction to take the new object.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }

        public void Commit()
        {
            if (ended) return;
            ended = true;
            manager.End(this, true);
        }

        public void Abort()
        {
            if (ended) return;
            ended = true;
            manager.End(this, false);
        }

        protected override void DisposeCore() { Abort(); }
    }

    public class TransactionManager
    {
        private readonly Database db;
        private readonly List<Transaction> stack = new List<Transaction>();

        internal TransactionManager(Database database) { db = database; }

        public Transaction TopTransaction => stack.Count == 0 ? null : stack[stack.Count - 1];

        public Transaction StartTransaction()
        {
            var tr = new Transaction(this);
            stack.Add(tr);
            return tr;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) { return GetObject(id, mode, false); }

        /// <summary>
        /// The mode is ignored in this stub, so an object opened ForRead can still be changed;
        /// AutoCAD throws when an object that is not open for write is modified.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            var obj = id.Target;
            if (obj == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, "no object " + id);
            if (obj.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased, id.ToString());
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }

        internal void Added(DBObject obj) { TopTransaction?.Added.Add(obj); }

        internal void End(Transaction tr, bool commit)
        {
            int at = stack.IndexOf(tr);
            if (at < 0) return;
            stack.RemoveAt(at);
            if (commit)
            {
                if (at > 0) stack[at - 1].Added.AddRange(tr.Added);
                return;
            }
            // Aborting here only removes the objects added in the transaction, and changes made to
            // objects that already existed remain; AutoCAD undoes those changes as well.
            for (int i = tr.Added.Count - 1; i >= 0; i--)
            {
                var obj = tr.Added[i];
                (obj.OwnerId.Target as IOwner)?.Detach(obj.ObjectId);
                db.Remove(obj);
            }
        }
    }

    public class ObjectContext
    {
        internal ObjectContext(string name) { Name = name; }
        public string Name { get; }
    }

    public class ObjectContextCollection
    {
        internal ObjectContextCollection(string name) { Name = name; }
        public string Name { get; }
        /// <summary>
        /// The current context is fixed at 1:1 in this stub; in AutoCAD it follows the drawing's
        /// current annotation scale.
        /// </summary>
        public ObjectContext CurrentContext { get; internal set; } = new ObjectContext("1:1");
    }

    public class ObjectContextManager
    {
        private readonly Dictionary<string, ObjectContextCollection> collections = new Dictionary<string, ObjectContextCollection>();

        public ObjectContextCollection GetContextCollection(string name)
        {
            if (!collections.TryGetValue(name, out var c))
            {
                c = new ObjectContextCollection(name);
                collections.Add(name, c);
            }
            return c;
        }
    }

    /// <summary>
    /// A drawing: its objects by handle, the block, layer and regapp tables, the layout and plot
    /// settings dictionaries. Files are read and written in the text format of DwgFile.
    /// </summary>
    public partial class Database : DisposableWrapper
    {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        private long nextHandle = 1;

        public Database() : this(true, false) { }

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            ObjectContextManager = new ObjectContextManager();
            if (buildDefaultDrawing) BuildDefault();
        }

        public TransactionManager TransactionManager { get; }
        public ObjectContextManager ObjectContextManager { get; }
        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId RegAppTableId { get; private set; }
        public ObjectId LayoutDictionaryId { get; private set; }
        public ObjectId PlotSettingsDictionaryId { get; private set; }
        public string Filename { get; private set; } = "";

        /// <summary>The name of the layout that is current (CTAB).</summary>
        internal string CurrentLayout { get; set; } = "Model";

        /// <summary>The block table record of the current layout.</summary>
        public ObjectId CurrentSpaceId
        {
            get
            {
                var dict = (DBDictionary)LayoutDictionaryId.Target;
                if (dict.Contains(CurrentLayout)) return ((Layout)dict.GetAt(CurrentLayout).Target).BlockTableRecordId;
                return SymbolUtilityServices.GetBlockModelSpaceId(this);
            }
        }

        public event ObjectErasedEventHandler ObjectErased;

        internal void RaiseObjectErased(DBObject obj) { ObjectErased?.Invoke(this, new ObjectErasedEventArgs(obj, true)); }

        internal DBObject Find(long handle) { return objects.TryGetValue(handle, out var o) ? o : null; }

        internal IEnumerable<DBObject> AllObjects => objects.Values;

        /// <summary>Gives the object a handle here and records it with the open transaction.</summary>
        internal ObjectId AddObject(DBObject obj, ObjectId owner)
        {
            obj.db = this;
            obj.handle = nextHandle++;
            obj.OwnerId = owner;
            objects.Add(obj.handle, obj);
            TransactionManager.Added(obj);
            return obj.ObjectId;
        }

        internal void Remove(DBObject obj)
        {
            objects.Remove(obj.handle);
            obj.db = null;
        }

        private void Clear()
        {
            objects.Clear();
            nextHandle = 1;
            CurrentLayout = "Model";
        }

        /// <summary>The tables and dictionaries every drawing has, empty.</summary>
        private void BuildSkeleton()
        {
            BlockTableId = AddObject(new BlockTable(), ObjectId.Null);
            LayerTableId = AddObject(new LayerTable(), ObjectId.Null);
            RegAppTableId = AddObject(new RegAppTable(), ObjectId.Null);
            LayoutDictionaryId = AddObject(new DBDictionary(), ObjectId.Null);
            PlotSettingsDictionaryId = AddObject(new DBDictionary(), ObjectId.Null);
        }

        private void BuildDefault()
        {
            BuildSkeleton();
            ((LayerTable)LayerTableId.Target).Add(new LayerTableRecord { Name = "0" });
            ((RegAppTable)RegAppTableId.Target).Add(new RegAppTableRecord { Name = "ACAD" });
            var bt = (BlockTable)BlockTableId.Target;
            string[] spaces = { BlockTableRecord.ModelSpace, BlockTableRecord.PaperSpace, "*Paper_Space0" };
            string[] layouts = { "Model", "Layout1", "Layout2" };
            for (int i = 0; i < 3; i++)
            {
                var btrId = bt.Add(new BlockTableRecord { Name = spaces[i] });
                var layout = new Layout { LayoutName = layouts[i], ModelType = i == 0 };
                layout.AddToLayoutDictionary(this, btrId);
            }
        }
    }
}
