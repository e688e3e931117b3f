using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace lorlaVik
{
    /// <summary>
    /// Entity helpers: the text of texts and attributes, owners, centres and line extension.
    /// </summary>
    public static class Ents
    {
        /// <summary>
        /// The text of a DBText, AttributeDefinition or AttributeReference (all DBText), or the
        /// contents of an MText. Other entities give "".
        /// </summary>
        public static string Textstring(this Entity ent)
        {
            if (ent is DBText t) return t.TextString;
            if (ent is MText m) return m.Contents;
            return "";
        }

        public static void Textstring(this Entity ent, string text)
        {
            if (ent is DBText t) t.TextString = text;
            else if (ent is MText m) m.Contents = text;
        }

        public static ObjectId OwnerId(this ObjectId id)
        {
            if (id.IsNull) return ObjectId.Null;
            using (Transaction tr = id.Database.TransactionManager.StartTransaction())
            {
                ObjectId owner = tr.GetObject(id, OpenMode.ForRead).OwnerId;
                tr.Commit();
                return owner;
            }
        }

        /// <summary>
        /// The centre of the object's geometric extents.
        /// </summary>
        public static Point3d GeometryCenter(DBObject obj)
        {
            Extents3d ext = ((Entity)obj).GeometricExtents;
            return ext.MinPoint + ext.MinPoint.GetVectorTo(ext.MaxPoint) / 2;
        }

        /// <summary>
        /// Moves the line by v, then stretches it to where it meets curve. With two or more
        /// crossings the line runs from the first to the last along its direction; with one, the
        /// nearer end moves there. False when they do not meet.
        /// </summary>
        public static bool MoveAndExtend(Line line, Curve curve, Vector3d v, Intersect type)
        {
            line.TransformBy(Matrix3d.Displacement(v));
            Point3dCollection pts = new Point3dCollection();
            line.IntersectWith(curve, type, pts, IntPtr.Zero, IntPtr.Zero);
            if (pts.Count == 0) return false;
            Vector3d dir = line.StartPoint.GetVectorTo(line.EndPoint);
            Point3d first = pts[0], last = pts[0];
            foreach (Point3d p in pts)
            {
                if (line.StartPoint.GetVectorTo(p).DotProduct(dir) < line.StartPoint.GetVectorTo(first).DotProduct(dir)) first = p;
                if (line.StartPoint.GetVectorTo(p).DotProduct(dir) > line.StartPoint.GetVectorTo(last).DotProduct(dir)) last = p;
            }
            if (pts.Count == 1)
            {
                if (line.StartPoint.DistanceTo(first) < line.EndPoint.DistanceTo(first)) line.StartPoint = first;
                else line.EndPoint = first;
            }
            else
            {
                line.StartPoint = first;
                line.EndPoint = last;
            }
            return true;
        }
    }
}
