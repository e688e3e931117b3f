// Stand-in for AutoCAD's symbol tables: block, layer, text style and other tables held in memory.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = "";
    }

    public class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; } = 10;
        public double Width { get; set; } = 10;
        public Point3d Target { get; set; }
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public double ViewTwist { get; set; }
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal readonly List<ObjectId> Records = new List<ObjectId>();
        public bool Has(string name) => Find(name) != null;
        public bool Has(ObjectId id) => Records.Contains(id);
        public ObjectId this[string name] => Find(name)?.ObjectId ?? throw new Runtime.Exception(ErrorStatus.KeyNotFound);
        /// <summary>
        /// A duplicate name is not checked and is added as a second record, unlike AutoCAD, which
        /// throws when the name is already in the table.
        /// </summary>
        public ObjectId Add(SymbolTableRecord r)
        {
            if (Db == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            var id = Db.AddObject(r, ObjectId);
            Records.Add(id);
            return id;
        }
        SymbolTableRecord Find(string name) =>
            Records.Select(i => (SymbolTableRecord)i.Obj).FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, System.StringComparison.OrdinalIgnoreCase));
        public IEnumerator<ObjectId> GetEnumerator() => Records.Where(i => !i.IsErased).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class TextStyleTable : SymbolTable { }
    public class DimStyleTable : SymbolTable { }
    public class RegAppTable : SymbolTable { }
    public class TextStyleTableRecord : SymbolTableRecord { public double TextSize { get; set; } public string FileName { get; set; } = "txt"; }
    public class RegAppTableRecord : SymbolTableRecord { }
    public class DimStyleTableRecord : SymbolTableRecord { }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public bool IsLocked { get; set; }
        public bool IsPlottable { get; set; } = true;
    }

    /// <summary>A block definition or a layout space; it owns the entities appended to it.</summary>
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal readonly List<ObjectId> Entities = new List<ObjectId>();
        public Point3d Origin { get; set; }
        public bool IsLayout => Name.StartsWith("*Model_Space") || Name.StartsWith("*Paper_Space");
        public bool IsAnonymous => Name.StartsWith("*") && !IsLayout;
        /// <summary>
        /// No block is ever reported as dynamic, unlike AutoCAD, which says whether the definition
        /// has dynamic parameters.
        /// </summary>
        public bool IsDynamicBlock => false;
        public ObjectId AppendEntity(Entity e)
        {
            if (Db == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            var id = Db.AddObject(e, ObjectId);
            Entities.Add(id);
            return id;
        }
        public IEnumerator<ObjectId> GetEnumerator() => Entities.Where(i => !i.IsErased).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Both arguments are ignored and only references whose block table record is this one are
        /// returned, unlike AutoCAD, where directOnly false also returns references nested inside
        /// other blocks.
        /// </summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity) =>
            new ObjectIdCollection(Db.Objects.OfType<BlockReference>().Where(b => !b.IsErased && b.BlockTableRecord == ObjectId).Select(b => b.ObjectId).ToArray());
    }

    public static class SymbolUtilityServices
    {
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny("<>/\\\":;?*=`".ToCharArray()) >= 0 || (!allowVerticalBar && name.Contains("|")))
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
        }
        public static ObjectId GetBlockModelSpaceId(Database db) =>
            ((BlockTable)db.BlockTableId.Obj)[BlockTableRecord.ModelSpace];
    }
}
