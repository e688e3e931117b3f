// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices core: an in-memory drawing database with
// object ids, owners, transactions and deep cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public struct Handle
    {
        public long Value { get; }
        public Handle(long v) { Value = v; }
        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId : IComparable<ObjectId>
    {
        internal readonly DBObject Obj;
        internal ObjectId(DBObject o) { Obj = o; }
        public static ObjectId Null => default(ObjectId);
        public bool IsNull => Obj == null;
        public bool IsValid => Obj != null;
        public bool IsErased => Obj != null && Obj.IsErased;
        public Database Database => Obj?.Database;
        public Handle Handle => Obj?.Handle ?? default(Handle);
        /// <summary>
        /// OldIdPtr is the handle value here, not the native object address AutoCAD gives.
        /// </summary>
        public long OldIdPtr => Handle.Value;
        public DBObject GetObject(OpenMode mode) => Database.TransactionManager.GetObject(this, mode, false);
        public int CompareTo(ObjectId o) => Handle.Value.CompareTo(o.Handle.Value);
        public static bool operator ==(ObjectId a, ObjectId b) => ReferenceEquals(a.Obj, b.Obj);
        public static bool operator !=(ObjectId a, ObjectId b) => !(a == b);
        public override bool Equals(object o) => o is ObjectId id && id == this;
        public override int GetHashCode() => Obj == null ? 0 : Obj.GetHashCode();
        public override string ToString() => "(" + Handle.Value + ")";
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) : base(ids) { }
        public new int Add(ObjectId id) { base.Add(id); return Count - 1; }
    }

    public class DBObjectCollection : List<DBObject>, IDisposable
    {
        public new int Add(DBObject o) { base.Add(o); return Count - 1; }
        public void Dispose() { }
    }

    public abstract class DBObject : GraphicsInterface.Drawable, IDisposable
    {
        public virtual Extents3d? Bounds => null;
        public GraphicsInterface.Drawable Drawable => this;
        internal Database Db;
        internal ObjectId OwnerIdValue;
        internal Handle HandleValue;
        internal bool Erased;
        internal bool OpenForWrite;
        public ObjectId ObjectId => Db == null ? ObjectId.Null : new ObjectId(this);
        public ObjectId Id => ObjectId;
        public ObjectId OwnerId => OwnerIdValue;
        public Database Database => Db;
        public Handle Handle => HandleValue;
        public bool IsErased => Erased;
        public bool IsWriteEnabled => OpenForWrite || Db == null;
        public bool IsDisposed { get; private set; }
        public ResultBuffer XData { get; set; }
        public void Erase() => Erase(true);
        /// <summary>
        /// Erasing needs no write access here, unlike AutoCAD, which throws for an object not open
        /// for write.
        /// </summary>
        public virtual void Erase(bool erasing) { Erased = erasing; }
        public void UpgradeOpen()
        {
            if (OpenForWrite) throw new Runtime.Exception(ErrorStatus.WasOpenForWrite);
            OpenForWrite = true;
        }
        public void DowngradeOpen() { OpenForWrite = false; }
        public void Dispose() { IsDisposed = true; }
        public ResultBuffer GetXDataForApplication(string app) =>
            XData == null ? null : XData.ForApplication(app);

        /// <summary>A copy that is not in a database; owned lists are copied, owned objects are not.</summary>
        public virtual object Clone()
        {
            var c = (DBObject)MemberwiseClone();
            c.Db = null; c.OwnerIdValue = ObjectId.Null; c.HandleValue = default(Handle);
            c.Erased = false; c.OpenForWrite = false;
            c.XData = XData == null ? null : new ResultBuffer(XData.AsArray());
            c.CopyOwnedLists();
            return c;
        }
        protected virtual void CopyOwnedLists() { }
        /// <summary>Objects owned by this one (attributes of a block reference), cloned with it.</summary>
        internal virtual IEnumerable<ObjectId> OwnedIds => Enumerable.Empty<ObjectId>();
        internal virtual void AddOwned(ObjectId id) { }
    }

    public class IdPair
    {
        public ObjectId Key { get; }
        public ObjectId Value { get; }
        public bool IsCloned { get; }
        public bool IsPrimary { get; }
        public bool IsOwnerXlated { get; }
        public IdPair(ObjectId key, ObjectId value, bool isCloned, bool isPrimary, bool isOwnerXlated)
        { Key = key; Value = value; IsCloned = isCloned; IsPrimary = isPrimary; IsOwnerXlated = isOwnerXlated; }
    }

    public class IdMapping : IEnumerable<IdPair>, IDisposable
    {
        readonly Dictionary<ObjectId, IdPair> _pairs = new Dictionary<ObjectId, IdPair>();
        public IdPair this[ObjectId key] => _pairs.TryGetValue(key, out var p) ? p : throw new Runtime.Exception(ErrorStatus.KeyNotFound);
        public void Add(IdPair p) => _pairs[p.Key] = p;
        public bool Contains(ObjectId key) => _pairs.ContainsKey(key);
        public IEnumerator<IdPair> GetEnumerator() => _pairs.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class Database : IDisposable
    {
        long _nextHandle = 1;
        internal readonly List<DBObject> Objects = new List<DBObject>();
        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public ObjectId DimStyleTableId { get; }
        public ObjectId RegAppTableId { get; }
        public ObjectId Dimstyle { get; set; }
        public ObjectId Tablestyle { get; set; }
        public bool TileMode { get; set; } = true;
        public Point3d Pextmin => SpaceExtents(BlockTableRecord.PaperSpace).MinPoint;
        public Point3d Pextmax => SpaceExtents(BlockTableRecord.PaperSpace).MaxPoint;
        public ObjectId CurrentSpaceId { get; set; }
        public ObjectId Clayer { get; set; }
        public ObjectId Textstyle { get; set; }
        public double Textsize { get; set; } = 2.5;
        public Point3d Extmin => SpaceExtents(BlockTableRecord.ModelSpace).MinPoint;
        public Point3d Extmax => SpaceExtents(BlockTableRecord.ModelSpace).MaxPoint;

        /// <summary>The extents of a layout's entities; an empty layout gives the origin.</summary>
        Extents3d SpaceExtents(string layout)
        {
            var boxes = ((BlockTable)BlockTableId.Obj)[layout].Obj is BlockTableRecord space
                ? space.Select(i => i.Obj.Bounds).Where(b => b.HasValue).Select(b => b.Value).ToList()
                : new List<Extents3d>();
            if (boxes.Count == 0) return new Extents3d(Point3d.Origin, Point3d.Origin);
            var e = boxes[0];
            foreach (var b in boxes) e.AddExtents(b);
            return e;
        }

        /// <summary>
        /// Both arguments are ignored here: every database gets the default tables and records,
        /// even where AutoCAD would make an empty one.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            var bt = new BlockTable();
            BlockTableId = AddObject(bt, ObjectId.Null);
            var ms = new BlockTableRecord { Name = BlockTableRecord.ModelSpace };
            bt.Add(ms);
            bt.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            CurrentSpaceId = ms.ObjectId;
            var lt = new LayerTable();
            LayerTableId = AddObject(lt, ObjectId.Null);
            Clayer = lt.Add(new LayerTableRecord { Name = "0" });
            var st = new TextStyleTable();
            TextStyleTableId = AddObject(st, ObjectId.Null);
            Textstyle = st.Add(new TextStyleTableRecord { Name = "Standard" });
            var ds = new DimStyleTable();
            DimStyleTableId = AddObject(ds, ObjectId.Null);
            Dimstyle = ds.Add(new DimStyleTableRecord { Name = "Standard" });
            var ra = new RegAppTable();
            RegAppTableId = AddObject(ra, ObjectId.Null);
            ra.Add(new RegAppTableRecord { Name = "ACAD" });
        }

        internal ObjectId AddObject(DBObject o, ObjectId owner)
        {
            if (o.Db != null) throw new Runtime.Exception(ErrorStatus.AlreadyInDb);
            o.Db = this;
            o.OwnerIdValue = owner;
            o.HandleValue = new Handle(_nextHandle++);
            Objects.Add(o);
            return o.ObjectId;
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle h, int reserved) =>
            Objects.FirstOrDefault(o => o.Handle.Value == h.Value)?.ObjectId ?? ObjectId.Null;

        /// <summary>
        /// Clones each id and the objects it owns into owner; map gets one pair per cloned object,
        /// and references to owned objects point at their clones.
        /// </summary>
        public void DeepCloneObjects(ObjectIdCollection ids, ObjectId owner, IdMapping map, bool deferTranslation)
        {
            // The owner must be a block table record here and deferTranslation is ignored, while
            // AutoCAD accepts other owners.
            var target = (BlockTableRecord)owner.Obj;
            foreach (ObjectId id in ids)
            {
                if (id.IsNull || map.Contains(id)) continue;
                var src = id.Obj;
                var copy = (DBObject)src.Clone();
                if (copy is Entity e) target.AppendEntity(e); else AddObject(copy, owner);
                map.Add(new IdPair(id, copy.ObjectId, true, true, true));
                foreach (var sub in src.OwnedIds)
                {
                    var subId = AddObject((DBObject)sub.Obj.Clone(), copy.ObjectId);
                    copy.AddOwned(subId);
                    map.Add(new IdPair(sub, subId, true, false, true));
                }
            }
        }

        /// <summary>The stand-in reads no DWG files.</summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password) =>
            throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public void ReadDwgFile(string fileName, System.IO.FileShare share, bool allowCPConversion, string password) =>
            throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public void CloseInput(bool closeFile) { }
        /// <summary>
        /// Wblock cloning throws here, while AutoCAD copies the objects into the other database.
        /// </summary>
        public void WblockCloneObjects(ObjectIdCollection ids, ObjectId owner, IdMapping map, DuplicateRecordCloning cloning, bool deferTranslation) =>
            throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        /// <summary>Leaves the ids that nothing refers to; the stand-in keeps no references, so all stay.</summary>
        public void Purge(ObjectIdCollection ids) { }

        public void Dispose() { }
    }

    public class TransactionManager
    {
        readonly Database _db;
        readonly Stack<Transaction> _open = new Stack<Transaction>();
        internal TransactionManager(Database db) { _db = db; }
        public Transaction TopTransaction => _open.Count > 0 ? _open.Peek() : null;
        public Transaction StartTransaction() { var t = new Transaction(_db, this); _open.Push(t); return t; }
        internal void End(Transaction t) { if (_open.Count > 0 && _open.Peek() == t) _open.Pop(); }
        /// <summary>
        /// Opens objects here even when no transaction is running, where AutoCAD throws because no
        /// transaction is active.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased = false)
        {
            if (id.IsNull) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (id.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            var o = id.Obj;
            if (mode == OpenMode.ForWrite) o.OpenForWrite = true;
            TopTransaction?.Opened.Add(o);
            return o;
        }
        /// <summary>
        /// Does nothing here, while AutoCAD adds the object to the top transaction, so an abort
        /// here leaves such an object in place.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
    }

    /// <summary>
    /// Changes are made on the objects directly. Abort, or a Dispose without Commit, erases the
    /// objects this transaction added, which is all the undo that the plug-in relies on.
    /// </summary>
    public class Transaction : IDisposable
    {
        readonly Database _db;
        readonly TransactionManager _tm;
        readonly List<DBObject> _added = new List<DBObject>();
        internal readonly HashSet<DBObject> Opened = new HashSet<DBObject>();
        bool _done;
        internal Transaction(Database db, TransactionManager tm) { _db = db; _tm = tm; }
        public TransactionManager TransactionManager => _tm;
        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);
        /// <summary>
        /// forceOpenOnLockedLayer is ignored here, while AutoCAD refuses write access on a locked
        /// layer without it.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer = false)
        {
            var o = _tm.GetObject(id, mode, openErased);
            Opened.Add(o);
            return o;
        }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj.Db == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            if (add) _added.Add(obj);
        }
        public void Commit() { Close(); }
        public void Abort()
        {
            if (_done) return;
            foreach (var o in _added) o.Erased = true;
            Close();
        }
        void Close()
        {
            // Objects are closed when their transaction ends, so the next one opens them afresh.
            foreach (var o in Opened) o.OpenForWrite = false;
            _done = true;
            _tm.End(this);
        }
        public void Dispose() { if (!_done) Abort(); }
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }
}
