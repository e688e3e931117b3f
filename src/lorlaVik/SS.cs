/*
 * Moves entities between memory and the drawing database, and wraps common per-object edits.
 * ToDatabase appends in-memory entities to the current space. Clone and CloneBlocks make in-memory
 * copies of stored objects. ToDBS, IDS and FromIds convert between ObjectId collections, object
 * collections and selection sets, and the highlight and visibility helpers open each object for
 * write. Methods that take a Transaction work inside the caller's transaction and leave committing
 * to the caller; the others start and commit their own, on either the working database or the
 * active document's database depending on the method.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace lorlaVik
{
    public static class SS
    {
        public static ObjectId ToDatabase(DBObject o, Transaction tr, Database db)
        {
            // 将DBOBJECT 对象写入数据库中。
            ObjectId objectid = ObjectId.Null;
            // The current space is opened for write inside the caller's transaction, and nothing
            // here commits, so the new entity becomes permanent only when the caller commits tr.
            BlockTableRecord acBlkTblRec = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
            Entity entity = o as Entity;
            // Non-entities are not appended, and any exception from appending is swallowed; in
            // both cases the result stays ObjectId.Null, so callers must check for Null rather
            // than catch.
            if (entity != null)
            {
                try
                {
                    objectid = acBlkTblRec.AppendEntity(entity);
                    tr.AddNewlyCreatedDBObject(entity, true);
                }
                catch { }
            }
            return objectid;
        }

        public static ObjectId ToDatabase(DBObject o)
        {
            // 将DBOBJECT 对象写入数据库中。
            ObjectId objectid = ObjectId.Null;
            // Unlike the collection overload, this one writes to
            // HostApplicationServices.WorkingDatabase rather than the active document's database.
            var db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord acBlkTblRec = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                Entity entity = o as Entity;
                if (entity != null)
                {
                    try
                    {
                        objectid = acBlkTblRec.AppendEntity(entity);
                        tr.AddNewlyCreatedDBObject(entity, true);
                    }
                    catch { }
                }
                // The commit runs even when the append failed or the object was not an entity; in
                // that case it only closes the transaction, and the method returns ObjectId.Null.
                tr.Commit();
            }
            return objectid;
        }

        public static ObjectIdCollection ToDatabase(DBObjectCollection dbs, OpenMode om = OpenMode.ForRead)
        {
            // 将一组图形写入数据库中。
            ObjectIdCollection ids = new ObjectIdCollection();
            // An empty input returns at once, so no transaction is started and the document's
            // database is not touched.
            if (dbs.Count == 0)
            {
                return ids;
            }

            // Writes to the active document's database, which may differ from the working database
            // used by the single-object overload.
            Database db = AcApp.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord acBlkTblRec = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                foreach (var obj in dbs)
                {
                    Entity entity = obj as Entity;
                    // Non-entities are skipped silently, so ids can be shorter than dbs and its
                    // positions need not match those of dbs.
                    if (entity == null)
                    {
                        continue;
                    }
                    // Unlike the single-object overloads, exceptions here are not caught; they
                    // leave the using block before Commit, so the transaction is disposed without
                    // committing and none of the appends are kept.
                    ids.Add(acBlkTblRec.AppendEntity(entity));
                    tr.AddNewlyCreatedDBObject(entity, true);
                }
                tr.Commit();
            }
            return ids;
        }

        public static DBObjectCollection ToDBS(ObjectIdCollection ids, OpenMode om = OpenMode.ForRead)
        {
            // 将Ids转换为DBS集。
            Database db = AcApp.DocumentManager.MdiActiveDocument.Database;
            DBObjectCollection acDBOC = new DBObjectCollection();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    // Each id is opened with the requested mode, so passing OpenMode.ForWrite
                    // makes the whole batch writable.
                    DBObject DBO = tr.GetObject(id, om);
                    acDBOC.Add(DBO);
                }
                // The objects are gathered inside a transaction that ends before the method
                // returns.
                tr.Commit();
            }
            return acDBOC;
        }

        /// <summary>
        /// Same conversion as above, but inside the caller's transaction, so the objects stay open
        /// for as long as tr is.
        /// </summary>
        public static DBObjectCollection ToDBS(Transaction tr, ObjectIdCollection ids, OpenMode om = OpenMode.ForRead)
        {
            // 将Ids转换为DBS集。
            DBObjectCollection acDBOC = new DBObjectCollection();
            foreach (ObjectId id in ids)
            {
                DBObject DBO = tr.GetObject(id, om);
                acDBOC.Add(DBO);
            }
            return acDBOC;
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static DBObject Clone(ObjectId id)
        {
            DBObject ob = null;
            using (var tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                var temp = tr.GetObject(id, OpenMode.ForRead);
                // The copy is not added to any database here; ToDatabase can append it.
                ob = temp.Clone() as DBObject;
                tr.Commit();
            }

            return ob;
        }

        /// <summary>
        /// One in-memory copy per id, in id order; every id must refer to an existing object,
        /// because nothing is skipped.
        /// </summary>
        public static DBObjectCollection Clone(ObjectIdCollection ids)
        {
            DBObjectCollection dbs = new DBObjectCollection();
            using (var tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                    dbs.Add(obj.Clone() as DBObject);
                }
                tr.Commit();
            }

            return dbs;
        }

        /// <summary>
        /// Replaces both ref arguments with new collections that run in parallel: atrss[k] holds
        /// the attribute copies for the block reference copied into dbs[k]. Ids that are not block
        /// references are skipped in both, which keeps the indexes aligned.
        /// </summary>
        public static void CloneBlocks(ObjectIdCollection ids, ref DBObjectCollection dbs, ref List<List<AttributeReference>> atrss)
        {
            dbs = new DBObjectCollection();
            atrss = new List<List<AttributeReference>>();
            using (var tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    var blk = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (blk == null)
                    {
                        continue;
                    }
                    dbs.Add(blk.Clone() as DBObject);
                    var atrs = new List<AttributeReference>();
                    // Attributes are separate database objects, so cloning the block reference
                    // does not carry them; each one is opened and copied on its own.
                    foreach (ObjectId atrid in blk.AttributeCollection)
                    {
                        var atr = tr.GetObject(atrid, OpenMode.ForRead) as AttributeReference;
                        if (atr == null)
                        {
                            continue;
                        }
                        atrs.Add(atr.Clone() as AttributeReference);
                    }
                    atrss.Add(atrs);
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// id集变成选择集
        /// </summary>
        /// <param name="ids">当前ids集合</param>
        public static SelectionSet FromIds(ObjectIdCollection ids)
        {
            // The ids are copied into a list so they can be passed as the array that
            // SelectionSet.FromObjectIds takes.
            List<ObjectId> idobjs = new List<ObjectId>();
            foreach (ObjectId id in ids)
            {
                idobjs.Add(id);
            }
            return SelectionSet.FromObjectIds(idobjs.ToArray());
        }

        /// <summary>
        /// 选择集返回一个id集
        /// </summary>
        /// <param name="objss">选择集对象</param>
        public static ObjectIdCollection IDS(SelectionSet objss)
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            // A null selection set gives an empty collection, so callers can pass a prompt's Value
            // without a null check.
            if (objss != null)
            {
                foreach (SelectedObject acSSObj in objss)
                {
                    ids.Add(acSSObj.ObjectId);
                }
            }
            return ids;
        }

        /// <summary>
        /// 高亮单个对象
        /// </summary>
        /// <param name="id">当前id对象</param>
        /// <param name="tr">当前的事务</param>
        public static void Hightlight(this ObjectId id, Transaction tr = null)
        {
            // With no transaction given, one is started on the id's own database and committed
            // right away. Otherwise the caller's transaction is used and is not committed here.
            if (tr == null)
            {
                using (Transaction trans = id.Database.TransactionManager.StartTransaction())
                {
                    var ent = trans.GetObject(id, OpenMode.ForWrite) as Entity;
                    // Ids of objects that are not entities are ignored without error.
                    if (ent != null)
                    {
                        ent.Highlight();
                    }
                    trans.Commit();
                }
            }
            else
            {
                var ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                if (ent != null)
                {
                    ent.Highlight();
                }
            }
        }

        /// <summary>
        /// 高亮一个id集合
        /// </summary>
        /// <param name="ids">当前id对象集</param>
        /// <param name="tr">当前的事务</param>
        public static void Hightlight(this ObjectIdCollection ids, Transaction tr = null)
        {
            // The same tr is passed on for every id; when it is null, each id gets a separate
            // short transaction.
            foreach (ObjectId id in ids)
            {
                Hightlight(id, tr);
            }
        }

        /// <summary>
        /// 取消高亮一个id集合
        /// </summary>
        /// <param name="ids">当前id对象集</param>
        /// <param name="tr">当前的事务</param>
        public static void UnHightlight(this ObjectIdCollection ids, Transaction tr = null)
        {
            // Mirrors the collection Hightlight: a null tr means one transaction per id.
            foreach (ObjectId id in ids)
            {
                UnHightlight(id, tr);
            }
        }

        /// <summary>
        /// 取消单个对象的高亮
        /// </summary>
        /// <param name="id">当前id对象</param>
        /// <param name="tr">当前的事务</param>
        public static void UnHightlight(this ObjectId id, Transaction tr = null)
        {
            // Same transaction rule as Hightlight: its own committed transaction when tr is null,
            // otherwise the caller's, uncommitted.
            if (tr == null)
            {
                using (Transaction trans = id.Database.TransactionManager.StartTransaction())
                {
                    var ent = trans.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (ent != null)
                    {
                        ent.Unhighlight();
                    }
                    trans.Commit();
                }
            }
            else
            {
                var ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                if (ent != null)
                {
                    ent.Unhighlight();
                }
            }
        }

        /// <summary>
        /// 显示或隐藏一个对象
        /// </summary>
        /// <param name="id">当前id对象</param>
        /// <param name="visible">默认为false，是隐藏对象，当为true，是显示对象</param>
        public static void Visible(ObjectId id, bool visible = false)
        {
            // Uses a separate transaction on the id's database and commits it, so the change is
            // saved on return.
            using (Transaction trans = id.Database.TransactionManager.StartTransaction())
            {
                var ent = trans.GetObject(id, OpenMode.ForWrite) as Entity;
                if (ent != null)
                {
                    ent.Visible = visible;
                }

                // Exact type comparison, so only objects whose runtime type is BlockReference
                // itself have their attributes changed; subclasses are not matched.
                if (ent != null && ent.GetType() == typeof(BlockReference))
                {
                    var atts = (ent as BlockReference).AttributeCollection;
                    // Attributes are separate objects with their own Visible flag, so they are set
                    // to the same value to hide or show along with the block.
                    foreach (ObjectId attid in atts)
                    {
                        var attr = trans.GetObject(attid, OpenMode.ForWrite) as AttributeReference;
                        attr.Visible = visible;
                    }
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// 显示或隐藏一个对象集
        /// </summary>
        /// <param name="ids">当前id对象集</param>
        /// <param name="visible">默认为false，是隐藏对象，当为true，是显示对象</param>
        public static void Visible(ObjectIdCollection ids, bool visible = false)
        {
            // Each id gets its own transaction through the single-id overload.
            foreach (ObjectId id in ids)
            {
                Visible(id, visible);
            }
        }
    }
}
