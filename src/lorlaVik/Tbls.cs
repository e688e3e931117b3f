/*
 * Static helpers over AutoCAD symbol tables. They read and create layers, text styles, registered
 * application names and block definitions, lock and unlock layers, and move the view. Most methods
 * open their own short transaction on the working database, the active document's database or a
 * database passed in, so they can be called one after another without a surrounding transaction. A
 * block definition missing from the target drawing is copied from a drawing file opened as a side
 * database. TryReadFile falls back to a temporary copy of that file, and each caller deletes the
 * copy's folder after disposing the side database. Several file paths come from Regs and, when the
 * file is missing, from a prompt through Vars.GetPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using AEnt = Autodesk.AutoCAD.DatabaseServices.Entity;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace lorlaVik
{
    /// <summary>
    /// Holds only static members, so it is used as a plain function library and keeps no state
    /// between calls.
    /// </summary>
    public class Tbls
    {
        /// <summary>
        /// Picks the symbol table that Search looks in. Any other value leaves Search returning
        /// ObjectId.Null.
        /// </summary>
        public enum TBType { Block, TextStyle, DimStyle, Layer };
        #region Layer color
        /// <summary>
        /// Returns the colour index of the layer the entity sits on.
        /// </summary>
        public static int LayerColorIndex(AEnt e)
        {
            // This 0 is also the result on any failure, so a caller cannot tell a failed lookup
            // from a real index of 0.
            int colorindex = 0;
            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // If e is null, or its LayerId does not open as a LayerTableRecord, the next
                    // line throws. The empty catch below then swallows it.
                    LayerTableRecord l = tr.GetObject(e.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    colorindex = l.Color.ColorIndex;
                    tr.Commit();
                }
            }
            catch
            {
            }
            return colorindex;
        }
        #endregion

        #region Set Layer
        /// <summary>
        /// Reads the layer name through Regs.Get, with "0" as the third argument, and moves the
        /// entity with this id onto that layer, creating the layer first when createnew is true.
        /// </summary>
        public static void SetLayer(ObjectId id, string kpath, string kname, bool createnew = true)
        {
            string lname = Regs.Get(kpath, kname, "0");
            Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            using (tr)
            {
                // The single & evaluates both sides, so Search always runs even when createnew is
                // false.
                if (Search(lname, TBType.Layer) == ObjectId.Null & createnew)
                {
                    // Tao moi
                    AddLayer(lname);
                }
                try
                {
                    // The last argument forces the open even on a locked layer. The third argument
                    // excludes erased objects, so an erased or invalid id throws and the catch
                    // leaves everything unchanged.
                    AEnt ent = tr.GetObject(id, OpenMode.ForWrite, false, true) as AEnt;
                    // When the layer is still missing, because createnew was false or AddLayer
                    // rejected the name, this assignment throws and is swallowed.
                    ent.Layer = lname;
                }
                catch
                {
                }
                // Commit runs even when the assignment failed, so a layer that AddLayer created
                // stays in the drawing.
                tr.Commit();
            }
        }
        /// <summary>
        /// Same as the string overload, but the layer name comes through Regs.Get with "0" as the
        /// third argument.
        /// </summary>
        public static void SetLayer(AEnt ent, string kpath, string kname, bool createnew = true)
        {
            string lname = Regs.Get(kpath, kname, "0");
            SetLayer(ent, lname, createnew);
        }
        /// <summary>
        /// Works on an entity object the caller already holds, without a transaction of its own.
        /// The entity must already be open for write, or newly created, for the assignment to
        /// succeed.
        /// </summary>
        public static void SetLayer(AEnt ent, string la, bool createnew = true)
        {
            if (Search(la, TBType.Layer) == ObjectId.Null & createnew)
            {
                // Tao moi
                AddLayer(la);
            }
            try
            {
                // Any failure, such as a missing layer or an entity not open for write, is
                // swallowed and the entity keeps its layer.
                ent.Layer = la;
            }
            catch
            {
            }
        }
        #endregion

        #region LockedLayer
        /// <summary>
        /// Collects the ids of every locked layer in the working database. The collection can be
        /// passed to UnLockLayers before editing and to LockLayers afterwards to restore the locks.
        /// </summary>
        public static ObjectIdCollection LockedLayers()
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            using (tr)
            {
                LayerTable acTbl = tr.GetObject(HostApplicationServices.WorkingDatabase.LayerTableId, OpenMode.ForRead) as LayerTable;
                foreach (ObjectId id in acTbl)
                {
                    LayerTableRecord l = tr.GetObject(id, OpenMode.ForRead) as LayerTableRecord;
                    if (l.IsLocked) ids.Add(id);
                }
                tr.Commit();
            }
            return ids;
        }
        /// <summary>
        /// Unlocks each layer in the collection. An empty collection returns at once without
        /// starting a transaction.
        /// </summary>
        public static void UnLockLayers(ObjectIdCollection lockedlayers)
        {
            if (lockedlayers.Count == 0) return;
            Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            using (tr)
            {
                foreach (ObjectId id in lockedlayers)
                {
                    try
                    {
                        // Opens erased records too, and forces the open on locked layers. A record
                        // that still fails is skipped, so the other layers are still unlocked.
                        LayerTableRecord l = tr.GetObject(id, OpenMode.ForWrite, true, true) as LayerTableRecord;
                        l.IsLocked = false;
                    }
                    catch { }
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Locks each layer in the collection again. Unlike UnLockLayers there is no per-layer
        /// catch: one failing id throws, and the transaction is disposed without commit, so none of
        /// the layers gets locked.
        /// </summary>
        public static void LockLayers(ObjectIdCollection lockedlayers)
        {
            if (lockedlayers.Count == 0) return;
            Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            using (tr)
            {
                foreach (ObjectId id in lockedlayers)
                {
                    LayerTableRecord l = tr.GetObject(id, OpenMode.ForWrite) as LayerTableRecord;
                    l.IsLocked = true;
                }
                tr.Commit();
            }
        }
        #endregion

        #region BLOCK
        /// <summary>
        /// Loads dwgpath into db. If reading in place throws, the file is copied and the copy is
        /// read instead, and d receives the temporary folder so the caller can delete it after
        /// disposing db. On the direct path d keeps the caller's value; with the usual "" the later
        /// Directory.Exists check is false and nothing is deleted.
        /// </summary>
        public static void TryReadFile(Database db, string dwgpath, ref string d)
        {
            try
            {
                db.ReadDwgFile(dwgpath, System.IO.FileShare.Read, true, "");
            }
            catch
            {
                // Create Folder
                string foldertmp = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\Temp_" + Path.GetRandomFileName();
                // The folder is MyDocuments plus "Temp_" and a random name, so concurrent calls
                // get separate folders. If the copy or the second read throws, the exception
                // reaches the caller and the folder is left on disk.
                if (!Directory.Exists(foldertmp)) Directory.CreateDirectory(foldertmp);
                // Copy file
                string f = Path.GetFileName(dwgpath);
                string newpath = foldertmp + "\\" + f;
                System.IO.File.Copy(dwgpath, newpath, true);
                db.ReadDwgFile(newpath, System.IO.FileShare.Read, true, "");
                d = foldertmp;
            }
        }
        /// <summary>
        /// Builds one BlockProperties for every record in the working database's block table, with
        /// null as the database argument. The model space, paper space and anonymous records are
        /// included.
        /// </summary>
        public static List<BlockProperties> GetAllBlock()
        {
            List<BlockProperties> list = new List<BlockProperties>();
            Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            using (tr)
            {
                BlockTable acTbl = tr.GetObject(HostApplicationServices.WorkingDatabase.BlockTableId, OpenMode.ForRead) as BlockTable;
                foreach (ObjectId id in acTbl)
                {
                    list.Add(new BlockProperties(id, null));
                }
                tr.Commit();
            }
            return list;
        }
        /// <summary>
        /// Lists the block names in the drawing whose path Regs.Get gives for keypath/kname, with
        /// defaultpath as the third argument. A missing file gives an empty list.
        /// </summary>
        public static List<string> GetAllBlock(string keypath, string kname, string defaultpath, string filter = "")
        {
            List<string> listnames = new List<string>();
            string path = Regs.Get(keypath, kname, defaultpath);
            if (!System.IO.File.Exists(path)) return listnames;
            Database db = new Database(false, true);
            string d = "";
            TryReadFile(db, path, ref d);
            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                BlockTable acTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                ObjectIdCollection ids = new ObjectIdCollection();
                foreach (ObjectId id in acTbl)
                {
                    BlockTableRecord bd = tr.GetObject(id, OpenMode.ForRead) as BlockTableRecord;
                    // Neu khong phai Model hay Layout
                    if (!bd.IsLayout & !bd.IsAnonymous)
                    {
                        // Case-insensitive substring match, done by upper-casing both sides; an
                        // empty filter keeps every name. Example: filter "door" keeps "DOOR_01"
                        // and "FrontDoor", but not "Window".
                        if ((filter != "" ? bd.Name.ToUpper().Contains(filter.ToUpper()) : true))
                            listnames.Add(bd.Name);
                    }
                }
                tr.Commit();
            }
            // The side database is disposed before the temporary folder is deleted, because a
            // database still reading the copied file would keep it open and the delete would fail.
            db.Dispose();
            // Xoa file tam
            if (Directory.Exists(d)) Directory.Delete(d, true);
            return listnames;
        }
        /// <summary>
        /// A call with exactly three string arguments binds here rather than to the filtered
        /// overload above, since C# prefers a candidate that needs no default argument. Unlike that
        /// overload, this one keeps layout and anonymous records, and wraps each record in a
        /// BlockProperties tied to the side database.
        /// </summary>
        public static List<BlockProperties> GetAllBlock(string keypath, string kname, string defaultpath)
        {
            List<BlockProperties> listnames = new List<BlockProperties>();
            string path = Regs.GetNotNull(keypath, kname, defaultpath);
            // Only when the stored path names no file is the user prompted through Vars.GetPath.
            // Any status other than OK gives an empty list.
            if (!System.IO.File.Exists(path) && Vars.GetPath(keypath, kname, "", defaultpath, "Drawing (*.dwg)|*.dwg") != PromptStatus.OK) return listnames;
            // The path is read again through Regs.Get after the prompt and checked once more. If
            // it still names no file, the list stays empty.
            path = Regs.Get(keypath, kname, defaultpath);
            if (!System.IO.File.Exists(path)) return listnames;
            Database db = new Database(false, true);
            string d = "";
            TryReadFile(db, path, ref d);
            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                BlockTable acTbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                ObjectIdCollection ids = new ObjectIdCollection();
                foreach (ObjectId id in acTbl)
                {
                    listnames.Add(new BlockProperties(id, db));
                }
                tr.Commit();
            }
            db.Dispose();
            // Xoa file tam
            if (Directory.Exists(d)) Directory.Delete(d, true);
            return listnames;
        }
        /// <summary>
        /// This and the next four overloads only fill in defaults and forward: insertion point at
        /// the origin, rotation 0, uniform scale 1 and the working database.
        /// </summary>
        public static BlockReference InitialBlock(string blockName, string kpath, string kname)
        {
            List<AttributeReference> atrs = new List<AttributeReference>();
            double angle = 0, scale = 1;
            Point3d p = new Point3d(0, 0, 0);
            Database otherDb = null;
            return InitialBlock(blockName, p, ref atrs, kpath, kname, angle, scale, otherDb);
        }
        public static BlockReference InitialBlock(string blockName, ref List<AttributeReference> atrs, string kpath, string kname)
        {
            double angle = 0, scale = 1;
            Point3d p = new Point3d(0, 0, 0);
            Database otherDb = null;
            return InitialBlock(blockName, p, ref atrs, kpath, kname, angle, scale, otherDb);
        }
        public static BlockReference InitialBlock(string blockName, Point3d p, ref List<AttributeReference> atrs, string kpath, string kname)
        {
            double angle = 0, scale = 1;
            Database otherDb = null;
            return InitialBlock(blockName, p, ref atrs, kpath, kname, angle, scale, otherDb);
        }
        public static BlockReference InitialBlock(string blockName, Point3d p, ref List<AttributeReference> atrs, string kpath, string kname, double angle)
        {
            double scale = 1;
            Database otherDb = null;
            return InitialBlock(blockName, p, ref atrs, kpath, kname, angle, scale, otherDb);
        }
        public static BlockReference InitialBlock(string blockName, Point3d p, ref List<AttributeReference> atrs, string kpath, string kname, double angle, double scale)
        {
            Database otherDb = null;
            return InitialBlock(blockName, p, ref atrs, kpath, kname, angle, scale, otherDb);
        }
        /// <summary>
        /// A scalar scale becomes a uniform Scale3d, so 2 gives (2, 2, 2).
        /// </summary>
        public static BlockReference InitialBlock(string blockName, Point3d p, ref List<AttributeReference> atrs, string kpath, string kname, double angle, double scale, Database indb)
        {
            Scale3d s3 = new Scale3d(scale, scale, scale);
            return InitialBlock(blockName, p, ref atrs, kpath, kname, angle, s3, indb);
        }
        /// <summary>
        /// Tries each file in list order until one gives a reference. An empty list returns null.
        /// Example: with three paths and the block only in the third, the loop calls indices 0, 1
        /// and 2 and stops there. atrs is reset on every attempt, so it holds the attributes of the
        /// last attempt only.
        /// </summary>
        public static BlockReference InitialBlockFromFiles(string blockName, Point3d p, ref List<AttributeReference> atrs, List<string> filepaths, double angle, Scale3d scale)
        {
            if (filepaths.Count == 0) return null;
            BlockReference bl = null;
            int i = 0;
            bl = InitialBlockFromFile(blockName, p, ref atrs, filepaths[i], angle, scale);
            while (bl == null & i < filepaths.Count - 1)
            {
                i++;
                bl = InitialBlockFromFile(blockName, p, ref atrs, filepaths[i], angle, scale);
            }
            return bl;
        }
        /// <summary>
        /// Builds a BlockReference to blockName in the working database, cloning the definition
        /// from filepath first when the drawing lacks it. The reference and the attribute
        /// references in atrs belong to no database, so the caller must append them. Returns null
        /// when neither the drawing nor the file has the name.
        /// </summary>
        public static BlockReference InitialBlockFromFile(string blockName, Point3d p, ref List<AttributeReference> atrs, string filepath, double angle, Scale3d scale)
        {
            // thanh phan attr cua block
            atrs = new List<AttributeReference>();
            // co so du lieu block
            Database db = HostApplicationServices.WorkingDatabase;
            // block
            BlockReference bl = null;
            // Transaction
            Transaction tr = db.TransactionManager.StartTransaction();
            // A definition already present and not erased is used as it is, and the file is never
            // opened. This also makes InitialBlockFromFiles stop at its first path.
            using (tr)
            {
                // Bang block
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Id block
                ObjectId bid = ObjectId.Null;
                // Neu bang block da co block
                if (bt.Has(blockName))
                { if (!bt[blockName].IsErased) { bid = bt[blockName]; goto a; } }
                // Tai bang block tu File      
                if (!System.IO.File.Exists(filepath)) return bl;
                // The return above leaves the using block without Commit, so the transaction is
                // aborted. Nothing has been written by then.
                Database wdb = new Database(false, true);
                string d = "";
                TryReadFile(wdb, filepath, ref d);
                using (Transaction t = wdb.TransactionManager.StartTransaction())
                {
                    BlockTable bwt = t.GetObject(wdb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    ObjectIdCollection ids = new ObjectIdCollection();
                    if (bwt.Has(blockName))
                    {
                        bid = bwt[blockName];
                        ids.Add(bid);
                        IdMapping mapping = new IdMapping();
                        // Copies the definition into the target block table.
                        // DuplicateRecordCloning.Ignore keeps any same-named record already in the
                        // target, such as a layer or nested block the definition uses.
                        wdb.WblockCloneObjects(ids, db.BlockTableId, mapping, DuplicateRecordCloning.Ignore, false);
                        // The mapping turns the side database's id into the id of the clone in db.
                        // Only that new id is valid once wdb is disposed.
                        bid = mapping[bid].Value;
                    }
                }
                wdb.Dispose();
                // Xoa file tam
                if (Directory.Exists(d)) Directory.Delete(d, true);
            a:
                // co
                if (bid != ObjectId.Null)
                {
                    bl = new BlockReference(p, bid);
                    // Scale and rotation are set before the attribute step, because
                    // SetAttributeFromBlock places each attribute with bl.BlockTransform. Changing
                    // the order would leave attributes at the unscaled, unrotated position.
                    bl.ScaleFactors = scale;
                    bl.Rotation = angle;
                    // GetObject with no transaction argument uses db's top transaction, which here
                    // is tr.
                    BlockTableRecord blockDef = bid.GetObject(OpenMode.ForRead) as BlockTableRecord;
                    if (blockDef != null)
                    {
                        foreach (ObjectId id in blockDef)
                        {
                            AttributeDefinition ad = id.GetObject(OpenMode.ForRead) as AttributeDefinition;
                            // Constant attribute definitions get no attribute reference, since
                            // their value is fixed in the definition. The order in atrs follows
                            // the order inside the definition.
                            if (ad != null && !ad.Constant)
                            {
                                AttributeReference ar = new AttributeReference();
                                ar.SetAttributeFromBlock(ad, bl.BlockTransform);
                                atrs.Add(ar);
                            }
                        }
                    }
                }
                tr.Commit();
            }
            return bl;
        }
        /// <summary>
        /// Same steps as InitialBlockFromFile, but the target is indb or the working database, and
        /// the source file comes from Regs with "C:\\" as the third argument, with a Vars.GetPath
        /// prompt when no file exists there.
        /// </summary>
        public static BlockReference InitialBlock(string blockName, Point3d p, ref List<AttributeReference> atrs, string kpath, string kname, double angle, Scale3d scale, Database indb)
        {
            // thanh phan attr cua block
            atrs = new List<AttributeReference>();
            // co so du lieu block
            Database db = indb == null ? HostApplicationServices.WorkingDatabase : indb;
            // block
            BlockReference bl = null;
            // Transaction
            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                // Bang block
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Id block
                ObjectId bid = ObjectId.Null;
                // Neu bang block da co block
                if (bt.Has(blockName))
                { if (!bt[blockName].IsErased) { bid = bt[blockName]; goto a; } }
                // Tai bang block tu File      
                string path = Regs.Get(kpath, kname, "C:\\");
                // A cancelled or failed prompt returns null, with atrs already reset to an empty
                // list.
                if (!System.IO.File.Exists(path) && Vars.GetPath(kpath, kname, "", "C:\\", "Drawing (*.dwg)|*.dwg") != PromptStatus.OK) return bl;
                // The path is read again after the prompt and must name an existing file, or null
                // is returned.
                path = Regs.Get(kpath, kname, "C:\\");
                if (!System.IO.File.Exists(path)) return bl;
                Database wdb = new Database(false, true);
                string d = "";
                TryReadFile(wdb, path, ref d);
                using (Transaction t = wdb.TransactionManager.StartTransaction())
                {
                    BlockTable bwt = t.GetObject(wdb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    ObjectIdCollection ids = new ObjectIdCollection();
                    if (bwt.Has(blockName))
                    {
                        bid = bwt[blockName];
                        ids.Add(bid);
                        IdMapping mapping = new IdMapping();
                        wdb.WblockCloneObjects(ids, db.BlockTableId, mapping, DuplicateRecordCloning.Ignore, false);
                        bid = mapping[bid].Value;
                    }
                }
                wdb.Dispose();
                // Xoa file tam
                if (Directory.Exists(d)) Directory.Delete(d, true);
            a:
                // co
                if (bid != ObjectId.Null)
                {
                    bl = new BlockReference(p, bid);
                    bl.ScaleFactors = scale;
                    bl.Rotation = angle;
                    BlockTableRecord blockDef = bid.GetObject(OpenMode.ForRead) as BlockTableRecord;
                    if (blockDef != null)
                    {
                        foreach (ObjectId id in blockDef)
                        {
                            AttributeDefinition ad = id.GetObject(OpenMode.ForRead) as AttributeDefinition;
                            if (ad != null && !ad.Constant)
                            {
                                AttributeReference ar = new AttributeReference();
                                ar.SetAttributeFromBlock(ad, bl.BlockTransform);
                                atrs.Add(ar);
                            }
                        }
                    }
                }
                tr.Commit();
            }
            return bl;
        }
        /// <summary>
        /// Makes sure the definition blockName exists in indb, or the working database, and returns
        /// its id without building a reference. Returns ObjectId.Null when the file at dwgpath is
        /// missing or lacks the name.
        /// </summary>
        public static ObjectId InitialBlock(string blockName, string dwgpath, Database indb = null)
        {
            Database db = indb == null ? HostApplicationServices.WorkingDatabase : indb;
            ObjectId bid = ObjectId.Null;
            // Transaction
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Bang block
                BlockTable bt = db.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
                // Neu bang block da co block
                if (bt.Has(blockName)) { if (!bt[blockName].IsErased) { bid = bt[blockName]; goto a; } }
                // Tai bang block tu File      
                string path = dwgpath;
                if (!System.IO.File.Exists(path)) return bid;
                Database wdb = new Database(false, true);
                string d = "";
                TryReadFile(wdb, path, ref d);
                using (Transaction t = wdb.TransactionManager.StartTransaction())
                {
                    BlockTable bwt = t.GetObject(wdb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    ObjectIdCollection ids = new ObjectIdCollection();
                    if (bwt.Has(blockName))
                    {
                        bid = bwt[blockName];
                        ids.Add(bid);
                        IdMapping mapping = new IdMapping();
                        wdb.WblockCloneObjects(ids, db.BlockTableId, mapping, DuplicateRecordCloning.Ignore, false);
                        // Cloning uses DuplicateRecordCloning.Ignore, as in the other loaders, so
                        // same-named records already in db are kept.
                        bid = mapping[bid].Value;  
                    }
                }
                wdb.Dispose();
                // Xoa file tam
                if (Directory.Exists(d)) Directory.Delete(d, true);
            a:
                tr.Commit();
            }
            return bid;
        }
        /// <summary>
        /// Returns the entities a reference to blockName would show, at point p with the given
        /// rotation and uniform scale. These are exploded copies followed by attribute references,
        /// and none of them is added to a database.
        /// </summary>
        public static DBObjectCollection InitialBlockDBS(string blockName, Point3d p, string kpath, string kname, double angle, double scale, Database indb)
        {
            DBObjectCollection dbobjs = new DBObjectCollection();
            Database db = indb == null ? HostApplicationServices.WorkingDatabase : indb;
            BlockReference bl = null;
            // Transaction
            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                // Bang block
                BlockTable bt = db.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
                // Id block
                ObjectId bid = ObjectId.Null;
                // Neu bang block da co block
                if (bt.Has(blockName))
                { bid = bt[blockName]; if (!bid.IsErased) { bid = bt[blockName]; goto a; } }
                // Tai bang block tu File      
                string path = Regs.Get(kpath, kname, "C:\\");
                if (!System.IO.File.Exists(path) && Vars.GetPath(kpath, kname, "", "C:\\", "Drawing (*.dwg)|*.dwg") != PromptStatus.OK) return dbobjs;
                path = Regs.Get(kpath, kname, "C:\\");
                if (!System.IO.File.Exists(path)) return dbobjs;
                Database wdb = new Database(false, true);
                string d = "";
                TryReadFile(wdb, path, ref d);
                using (Transaction t = wdb.TransactionManager.StartTransaction())
                {
                    BlockTable bwt = t.GetObject(wdb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    ObjectIdCollection ids = new ObjectIdCollection();
                    if (bwt.Has(blockName))
                    {
                        bid = bwt[blockName];
                        ids.Add(bid);
                        bl = new BlockReference(p, bid);
                        // The scalar becomes a uniform Scale3d here, so 1.5 gives (1.5, 1.5, 1.5).
                        bl.ScaleFactors = new Scale3d(scale, scale, scale);
                        bl.Rotation = angle;
                        // Explode places copies of the definition's entities with the reference's
                        // transform, so point, scale and rotation must be set first.
                        bl.Explode(dbobjs);
                        BlockTableRecord blockDef = bid.GetObject(OpenMode.ForRead) as BlockTableRecord;
                        if (blockDef != null)
                        {
                            foreach (ObjectId id in blockDef)
                            {
                                AttributeDefinition ad = id.GetObject(OpenMode.ForRead) as AttributeDefinition;
                                if (ad != null && !ad.Constant)
                                {
                                    AttributeReference ar = new AttributeReference();
                                    // Each non-constant attribute gets a reference placed with the
                                    // same transform, and it is appended after the exploded
                                    // entities.
                                    ar.SetAttributeFromBlock(ad, bl.BlockTransform);
                                    dbobjs.Add(ar);
                                }
                            }
                        }
                    }
                }
                // If the file lacked the name, bid stays Null and bl stays null, so the delegation
                // below is skipped and the result is empty.
                wdb.Dispose();
                // Xoa file tam
                if (Directory.Exists(d)) Directory.Delete(d, true);
            a:
                // A definition already in db is exploded as the overload below does it.
                if (bl == null && bid != ObjectId.Null && !bid.IsErased) dbobjs = InitialBlockDBS(blockName, p, angle, new Scale3d(scale, scale, scale), db);
                tr.Commit();
            }
            return dbobjs;
        }
        /// <summary>
        /// Explodes a reference to a definition already in the working database, or in indb when
        /// given. The result is empty when the name is absent or the record is erased. Its objects
        /// belong to no database.
        /// </summary>
        public static DBObjectCollection InitialBlockDBS(string blockName, Point3d p, double angle, Scale3d scale, Database indb = null)
        {
            DBObjectCollection dbobjs = new DBObjectCollection();
            Database db = indb == null ? HostApplicationServices.WorkingDatabase : indb;
            BlockReference bl = null;
            // Transaction
            Transaction tr = db.TransactionManager.StartTransaction();
            // Starts its own transaction. When the first overload delegates here, this transaction
            // nests inside that one on the same database.
            using (tr)
            {
                // Bang block
                BlockTable bt = db.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
                // Id block
                ObjectId bid = ObjectId.Null;
                // Neu bang block da co block
                if (bt.Has(blockName))
                {
                    bid = bt[blockName];
                    if (!bid.IsErased)
                    {
                        bid = bt[blockName];
                        bl = new BlockReference(p, bid);
                        // Scale and rotation are applied before Explode and before the attribute
                        // transform is read, as in the loader overloads.
                        bl.ScaleFactors = scale;
                        bl.Rotation = angle;
                        bl.Explode(dbobjs);
                        BlockTableRecord blockDef = bid.GetObject(OpenMode.ForRead) as BlockTableRecord;
                        if (blockDef != null)
                        {
                            foreach (ObjectId id in blockDef)
                            {
                                AttributeDefinition ad = id.GetObject(OpenMode.ForRead) as AttributeDefinition;
                                if (ad != null && !ad.Constant)
                                {
                                    AttributeReference ar = new AttributeReference();
                                    ar.SetAttributeFromBlock(ad, bl.BlockTransform);
                                    dbobjs.Add(ar);
                                }
                            }
                        }
                    }
                }
                tr.Commit();
            }
            return dbobjs;
        }
        #endregion

        #region ZoomCenter
        /// <summary>
        /// Sets the current view's centre to cen's X and Y (Z is dropped) and its height to height.
        /// Width is not set on the view record.
        /// </summary>
        public static void ZoomCenter(Editor ed, Point3d cen, double height)
        {
            ViewTableRecord acView = new ViewTableRecord();
            acView.CenterPoint = new Point2d(cen.X, cen.Y);
            acView.Height = height;
            ed.SetCurrentView(acView);
        }
        #endregion

        #region Search
        /// <summary>
        /// Looks up entryname in the table chosen by tp and returns its id, or ObjectId.Null when
        /// the name is absent. No check is made whether the found record is erased.
        /// </summary>
        public static ObjectId Search(string entryname, TBType tp, Database db)
        {
            ObjectId id = ObjectId.Null;
            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                if (tp == TBType.Block)
                {
                    BlockTable blocktable = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    if (blocktable.Has(entryname))
                    { id = blocktable[entryname]; }
                }
                else if (tp == TBType.TextStyle)
                {
                    TextStyleTable txtstyletbl = tr.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable;
                    if (txtstyletbl.Has(entryname))
                    { id = txtstyletbl[entryname]; }
                }
                else if (tp == TBType.DimStyle)
                {
                    DimStyleTable dimstyletbl = tr.GetObject(db.DimStyleTableId, OpenMode.ForRead) as DimStyleTable;
                    if (dimstyletbl.Has(entryname))
                    { id = dimstyletbl[entryname]; }
                }
                else if (tp == TBType.Layer)
                {
                    LayerTable layertbl = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                    if (layertbl.Has(entryname))
                    { id = layertbl[entryname]; }
                }
                tr.Commit();
            }
            return id;
        }
        /// <summary>
        /// Shortcut that searches the working database.
        /// </summary>
        public static ObjectId Search(string entryname, TBType tp)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            return Search(entryname, tp, db);
        }
        #endregion

        #region AddRegApp
        /// <summary>
        /// Registers appname in the working database's RegAppTable unless it is already there. An
        /// application name must be registered before extended data under that name can be attached
        /// to an object.
        /// </summary>
        public static void AddRegApp(string appname)
        {
            Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            using (tr)
            {
                RegAppTable regTbl = (RegAppTable)tr.GetObject(HostApplicationServices.WorkingDatabase.RegAppTableId, OpenMode.ForRead, false);
                if (!regTbl.Has(appname))
                {
                    // The table is opened for read first and upgraded only when a record is added,
                    // so calling again with a present name writes nothing.
                    regTbl.UpgradeOpen();
                    RegAppTableRecord regTblRecord = new RegAppTableRecord();
                    regTblRecord.Name = appname;
                    regTbl.Add(regTblRecord);
                    tr.AddNewlyCreatedDBObject(regTblRecord, true);
                }
                tr.Commit();
            }
        }
        #endregion

        #region Purge Block
        /// <summary>
        /// Removes blockName from the active document when nothing still uses it. Otherwise, when
        /// RenameIfUnSuccess is set and the user confirms, it renames the block out of the way.
        /// Returns true when the name was absent, purged or renamed, and false otherwise.
        /// </summary>
        public static bool PurgeBlock(string BlockName, bool RenameIfUnSuccess = false, bool eng = true)
        {
            bool ok = false;
            Database db = AcApp.DocumentManager.MdiActiveDocument.Database;
            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                if (bt.Has(BlockName))
                {
                    ObjectIdCollection collection = new ObjectIdCollection();
                    collection.Add(bt[BlockName]);
                    // Database.Purge drops from the collection every id that is still referenced.
                    // So a count above zero means the block can be erased safely, and zero means
                    // it is still in use.
                    db.Purge(collection);
                    if (collection.Count > 0)
                    {
                        foreach (ObjectId id in collection) tr.GetObject(id, OpenMode.ForWrite).Erase();
                        ok = true;
                    }
                    else if (RenameIfUnSuccess)
                    {
                        // The suffix is a random file name with its dot removed, 11 characters.
                        // Example: "DOOR" becomes "DOOR_" followed by those 11 characters. eng
                        // chooses between the English and Vietnamese texts.
                        string nname = BlockName + "_" + Path.GetRandomFileName().Replace(".", "");
                        if (System.Windows.Forms.MessageBox.Show(eng ? ("Do you want to rename Block \"" + BlockName + "\" to \"" + nname + "\"?") : ("Bạn có muốn đổi tên Block \"" + BlockName + "\" thành \"" + nname + "\"?"), eng ? "Can not purge that item - Tbls" : "Không thể dọn dẹp được Block - Tbls", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                        {
                            BlockTableRecord btr = tr.GetObject(bt[BlockName], OpenMode.ForWrite) as BlockTableRecord;
                            btr.Name = nname;
                            EDs.WriteLine(eng ? ("Block \"" + BlockName + "\" was renamed to \"" + nname + "\"") : ("Block \"" + BlockName + "\" đã được đổi thành \"" + nname + "\""), "");
                            ok = true;
                        }
                    }
                }
                else ok = true;
                tr.Commit();
            }
            return ok;
        }
        #endregion

        #region Layer
        /// <summary>
        /// Creates a layer in the active document with the given plot flag and ACI colour index,
        /// and returns its id. An existing layer's id is returned unchanged, and ObjectId.Null is
        /// returned for a name that fails validation. cmdecho turns on command-line messages.
        /// </summary>
        public static ObjectId AddLayer(string layername, bool isplottable = true, short colorIndex = 0, bool cmdecho = false)
        {
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                LayerTable lyt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                try
                {
                    // ValidateSymbolName throws for a name AutoCAD would not accept. The catch
                    // below turns that into ObjectId.Null, and only the validation and lookup are
                    // covered by it.
                    SymbolUtilityServices.ValidateSymbolName(layername, false);
                    if (lyt.Has(layername))
                    {
                        if (cmdecho)
                            ed.WriteMessage("\nLayer \"{0}\" already exists.", layername);
                        // Returning from inside the using block disposes the transaction without
                        // commit. Nothing was changed, so nothing is lost, and the existing layer
                        // keeps its colour and plot setting.
                        return lyt[layername];
                    }
                }
                catch // if new name check fails, bail out
                {
                    if (cmdecho)
                        ed.WriteMessage("\nInvalid layer name.");
                    return ObjectId.Null;
                }
                // Otherwise continue
                LayerTableRecord lytrCur = new LayerTableRecord();
                lytrCur.Name = layername;
                // colorIndex goes straight to Color.FromColorIndex with ColorMethod.ByAci, so it
                // must be a valid ACI value.
                lytrCur.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, colorIndex);
                lytrCur.IsPlottable = isplottable;
                // The table is upgraded to write only after the name has passed validation and
                // been found absent.
                lyt.UpgradeOpen();
                ObjectId LytrId = lyt.Add(lytrCur);
                tr.AddNewlyCreatedDBObject(lytrCur, true);
                tr.Commit();
                if (cmdecho)
                    ed.WriteMessage("\nLayer \"{0}\" added.", layername);
                return LytrId;
            }
        }
        /// <summary>
        /// Reads the current layer from the working database's system variables, with no
        /// transaction needed.
        /// </summary>
        public static ObjectId CurrentLayerId()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            return db.Clayer;
        }
        #endregion

        #region TextStyle
        /// <summary>
        /// This and CurrentDimStyleId read the working database's current text and dimension styles
        /// in the same way.
        /// </summary>
        public static ObjectId CurrentTextStyleId()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            return db.Textstyle;
        }
        public static ObjectId CurrentDimStyleId()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            return db.Dimstyle;
        }
        /// <summary>
        /// Creates a text style in the active document with font as its font file name, or returns
        /// the existing style's id unchanged. A name that fails validation gives ObjectId.Null.
        /// cmdecho turns on command-line messages.
        /// </summary>
        public static ObjectId AddTextStyle(string textstylename, string font = "Arial.ttf", bool cmdecho = false)
        {
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            Transaction tr = db.TransactionManager.StartTransaction();
            using (tr)
            {
                TextStyleTable txtst = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                try
                {
                    // Validation and lookup share one try, so only an invalid name reaches the
                    // catch. An existing name returns before the table is opened for write.
                    SymbolUtilityServices.ValidateSymbolName(textstylename, false);
                    if (txtst.Has(textstylename))
                    {
                        if (cmdecho)
                            ed.WriteMessage("\nTextsyle \"{0}\" already exists.", textstylename);
                        return txtst[textstylename];
                    }
                }
                catch // if new name check fails, bail out
                {
                    if (cmdecho)
                        ed.WriteMessage("\nInvalid layer name.");
                    return ObjectId.Null;
                }
                // Otherwise continue
                TextStyleTableRecord txtstylCur = new TextStyleTableRecord();
                txtstylCur.Name = textstylename;
                // The font name is stored as given. Nothing here checks that such a font file
                // exists.
                txtstylCur.FileName = font;
                txtst.UpgradeOpen();
                ObjectId txtstylId = txtst.Add(txtstylCur);
                tr.AddNewlyCreatedDBObject(txtstylCur, true);
                if (cmdecho)
                    ed.WriteMessage("\nTextsyle \"{0}\" added.", textstylename);
                tr.Commit();
                return txtstylId;
            }
        }
        #endregion

    }
}
