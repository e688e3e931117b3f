/*
 * Measures distances between a point and drawing objects, or between two objects, and uses them to
 * pick the nearest object or the objects within a range. Each measurement goes through BasePoint,
 * which reduces an object to one point: the closest point on a curve, a block reference's
 * position, or a text's center from Ents.GeometryCenter. DistToObject adds an alternating
 * projection for two curves and passes mixed pairs to Curves.MinDist. Nearest, NearThan and
 * OnCurve loop over a collection and compare these distances.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace lorlaVik
{
    public class Dists
    {
        /// <summary>
        /// The block and text checks use exact GetType equality, so derived types fall through to
        /// the end. Unsupported types are reported through EDs.Msg, which is silent outside
        /// development mode, and yield the default point at the origin, so their distance is
        /// measured to the origin.
        /// </summary>
        private static Point3d BasePoint(Point3d givenPt, DBObject obj)
        {
            Point3d result = new Point3d();
            if (obj is Curve)
            {
                // Passing false keeps the projected point on the curve itself rather than on its
                // extension.
                return (obj as Curve).GetClosestPointTo(givenPt, false);
            }
            if (obj.GetType() == typeof(BlockReference))
            {
                return (obj as BlockReference).Position;
            }
            if (obj.GetType() == typeof(DBText))
            {
                return Ents.GeometryCenter(obj);
            }
            EDs.Msg("Objecttype was not supported: " + obj.GetType());
            return result;
        }
        public static double DistToPoint(Point3d wcs_pt, DBObject obj)
        {
            return BasePoint(wcs_pt, obj).DistanceTo(wcs_pt);
        }
        public static double DistToObject(DBObject obj1, DBObject obj2)
        {
            Curve curve = obj1 as Curve;
            Curve curve2 = obj2 as Curve;
            if (curve != null && curve2 != null)
            {
                Point3d startPoint = curve.StartPoint;
                Point3d onCurve2 = curve2.GetClosestPointTo(startPoint, false);
                Point3d onCurve = curve.GetClosestPointTo(onCurve2, false);
                // Alternating projection: each round goes onto curve2 and back onto curve. The
                // loop stops once the point on curve no longer moves, or after five extra rounds,
                // and the distance of the last pair is returned.
                int rounds = 0;
                while (onCurve.DistanceTo(startPoint) > 0.0 && rounds++ < 5)
                {
                    startPoint = onCurve;
                    onCurve2 = curve2.GetClosestPointTo(startPoint, false);
                    onCurve = curve.GetClosestPointTo(onCurve2, false);
                }
                return onCurve.DistanceTo(onCurve2);
            }
            else
            {
                if (curve != null)
                {
                    // The given point is only used for curves, so the default point is enough to
                    // get a non-curve's base point.
                    return Curves.MinDist(curve, BasePoint(default, obj2), false);
                }
                if (curve2 != null)
                {
                    return Curves.MinDist(curve2, BasePoint(default, obj1), false);
                }
                return BasePoint(default, obj1).DistanceTo(BasePoint(default, obj2));
            }
        }
        public static DBObject Nearest(Point3d wcs_pt, DBObjectCollection dbs)
        {
            if (dbs == null || dbs.Count == 0)
            {
                return null;
            }
            // Starting from dbs[0] with a 100000 ceiling means an object is returned even when
            // every distance is 100000 or more. On equal distances the first object wins, because
            // the comparison is strict.
            DBObject result = dbs[0];
            double nearest = 100000.0;
            foreach (DBObject dbobject in dbs)
            {
                double dist = DistToPoint(wcs_pt, dbobject);
                if (dist < nearest && dist >= 0.0)
                {
                    nearest = dist;
                    result = dbobject;
                }
            }
            return result;
        }
        public static ObjectId Nearest(Point3d wcs_pt, ObjectIdCollection ids, bool nospace = false, double tolerance = 1E-08)
        {
            if (ids == null || ids.Count == 0)
            {
                return ObjectId.Null;
            }
            // Unlike the collection overload, the result starts as Null, so it stays Null when no
            // object is closer than 100000.
            ObjectId result = ObjectId.Null;
            double nearest = 100000.0;
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objectId in ids)
                {
                    DBObject obj = transaction.GetObject(objectId, OpenMode.ForRead, false);
                    double dist = DistToPoint(wcs_pt, obj);
                    if (dist < nearest && dist >= 0.0)
                    {
                        nearest = dist;
                        result = objectId;
                        // An exact hit cannot be beaten, so the scan stops early.
                        if (nearest == 0.0)
                        {
                            break;
                        }
                    }
                }
            }
            // With nospace, the best match must lie within tolerance of the point. For example, a
            // best distance of 0.001 with the default 1E-08 returns Null.
            if (nospace && nearest > tolerance)
            {
                return ObjectId.Null;
            }
            return result;
        }
        public static DBObjectCollection NearThan(Point3d wcs_pt, DBObjectCollection dbs, double neardst = 1.0)
        {
            DBObjectCollection near = new DBObjectCollection();
            if (dbs == null || dbs.Count == 0)
            {
                return near;
            }
            foreach (DBObject dbobject in dbs)
            {
                double dist = DistToPoint(wcs_pt, dbobject);
                if (dist < neardst && dist >= 0.0)
                {
                    near.Add(dbobject);
                }
            }
            return near;
        }
        public static DBObjectCollection NearThan(Point3d p1, Point3d p2, DBObjectCollection dbs, double neardst = 1.0)
        {
            DBObjectCollection near = new DBObjectCollection();
            if (dbs == null || dbs.Count == 0)
            {
                return near;
            }
            // The temporary line is never added to the database and is disposed after the scan. As
            // obj1 of DistToObject, it goes through the curve branches.
            using (Line line = new Line(p1, p2))
            {
                foreach (DBObject dbobject in dbs)
                {
                    double dist = DistToObject(line, dbobject);
                    if (dist < neardst && dist >= 0.0)
                    {
                        near.Add(dbobject);
                    }
                }
            }
            return near;
        }
        /// <summary>
        /// Returns the first object, in collection order, whose base point lies within tolerance of
        /// the point, or null when none does.
        /// </summary>
        public static DBObject OnCurve(Point3d wcs_pt, DBObjectCollection dbs, double tolerance = 0.0001)
        {
            DBObject result = null;
            foreach (DBObject dbobject in dbs)
            {
                if (DistToPoint(wcs_pt, dbobject) < tolerance)
                {
                    result = dbobject;
                    break;
                }
            }
            return result;
        }
    }
}
