/*
 * Static geometry helpers for AutoCAD drawings: distance and angle picking, polar offsets, UCS/WCS
 * conversion, polygon tests, and centroids. The central pair, Get and Set, read and write the
 * characteristic points of many entity kinds, such as polyline vertices, line ends, circle centres
 * and text insertion points. Any other entity falls back to its extents box. Several helpers read
 * the active document's current UCS on every call, so their results change when the user switches
 * UCS. Methods taking an ObjectId open their own transaction on the working database. Set instead
 * works inside a transaction the caller passes in and keeps open.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using System;
using System.ComponentModel.Design;
using ApplicationE = Autodesk.AutoCAD.ApplicationServices.Application;

namespace lorlaVik
{
    /// <summary>
    /// Holds no state; every member is static and works only on its arguments and the active
    /// document or working database.
    /// </summary>
    public class Coords
    {
        /// <summary>
        /// On a tie the first point wins, so p1 is returned when both are equally far from givenpt.
        /// </summary>
        public static Point3d Near(Point3d givenpt, Point3d p1, Point3d p2)
        {
            Point3d f = p1;
            if (p2.DistanceTo(givenpt) < p1.DistanceTo(givenpt))
                f = p2;
            return f;
        }
        /// <summary>
        /// As with Near, an exact tie keeps p1.
        /// </summary>
        public static Point3d Far(Point3d givenpt, Point3d p1, Point3d p2)
        {
            Point3d f = p1;
            if (p2.DistanceTo(givenpt) > p1.DistanceTo(givenpt))
                f = p2;
            return f;
        }
        /// <summary>
        /// VIEWCTR is expressed in UCS coordinates, so it is mapped to WCS here.
        /// </summary>
        public static Point3d ViewCtrWCS()
        {
            return ToWCS(Sysvar.Point3d("VIEWCTR"));
        }
        public static DBObject TraceBoundary(Point3d WCS_pt,
                 Editor ed)
        {
            //WCS_pt is the 3D Point selected
            //ed is the current editor
            //Will work from any UCS
            DBObjectCollection Boundary_BoundSet = new DBObjectCollection();

            //mute the command
            Sysvar.Set("NOMUTT", 1);
            //execute the traceBoundary, making sure no suppressed
            //object is selected for the boundary
            Boundary_BoundSet = ed.TraceBoundary(
                WCS_pt.TransformBy(ed.CurrentUserCoordinateSystem.Inverse()), false);
            //remove the mute command
            Sysvar.Set("NOMUTT", 0);
            // Only the last object of the traced set is returned; null means no boundary was found
            // around the point.
            if (Boundary_BoundSet.Count > 0)
                return Boundary_BoundSet[Boundary_BoundSet.Count - 1];
            return null;
        }
        /// <summary>
        /// Uses the shoelace sum of (x[i+1]-x[i])*(y[i+1]+y[i]) over the closed loop; a positive
        /// sum means clockwise. The -2*y0 shift cancels out because the x differences of a closed
        /// loop sum to zero, so it only keeps the products small. Example: (0,0),(0,1),(1,1),(1,0)
        /// gives 0+2+0+0 = 2, so the result is true. Fewer than two points return true.
        /// </summary>
        public static bool IsClockwise(Point3dCollection pts)
        {
            if (pts.Count < 2)
                return true;
            double val = 0;
            for (int i = 0; i < pts.Count - 1; i++)
                val += (pts[i + 1].X - pts[i].X) * (pts[i + 1].Y + pts[i].Y - 2 * pts[0].Y);
            val += (pts[0].X - pts[pts.Count - 1].X) * (pts[0].Y + pts[pts.Count - 1].Y - 2 * pts[0].Y);           
            return val > 0;
        }
        /// <summary>
        /// Ray-casting (crossing-number) test in XY; Z is ignored. Each edge from polygon[j] to
        /// polygon[i] that straddles the test Y and crosses it left of the test point flips the
        /// result. An odd count means inside. An empty polygon returns false.
        /// </summary>
        public static bool InsideP(Point3d testPoint,
           Point3dCollection polygon)
        {
            bool result = false;
            int j = polygon.Count - 1;
            for (int i = 0; i < polygon.Count; i++)
            {
                // The straddle test makes the two Y values differ, so the division below never
                // divides by zero.
                if (polygon[i].Y < testPoint.Y && polygon[j].Y >= testPoint.Y ||
                    polygon[j].Y < testPoint.Y && polygon[i].Y >= testPoint.Y)
                {

                    if (polygon[i].X + (testPoint.Y - polygon[i].Y) /
                        (polygon[j].Y - polygon[i].Y) *
                        (polygon[j].X - polygon[i].X) < testPoint.X)
                    {

                        result = !result;

                    }
                }
                j = i;
            }
            return result;
        }
        /// <summary>
        /// Maps a WCS point into the current UCS of the active document by the inverse of its UCS
        /// matrix.
        /// </summary>
        public static Point3d ToUCS(Point3d p)
        {
            return p.TransformBy(ApplicationE.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem.Inverse());
        }
        public static Point3d ToWCS(Point3d p)
        {
            Matrix3d m = ApplicationE.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            return p.TransformBy(m);
        }
        /// <summary>
        /// Converts in place element by element; a null or empty collection is left as it is.
        /// </summary>
        public static void ToUCS(ref Point3dCollection pts)
        {
            if (pts != null && pts.Count > 0)
                for (int i = 0; i < pts.Count; i++)
                    pts[i] = ToUCS(pts[i]);
        }
        public static void ToWCS(ref Point3dCollection pts)
        {
            if (pts != null && pts.Count > 0)
                for (int i = 0; i < pts.Count; i++)
                    pts[i] = ToWCS(pts[i]);
        }
        /// <summary>
        /// With zero or one point, or null, the same instance is returned, not a copy. Otherwise a
        /// new collection is built and the input is untouched.
        /// </summary>
        public static Point3dCollection Reverse(Point3dCollection pts)
        {
            Point3dCollection r = pts;
            if(pts != null && pts.Count > 1)
            {
                r = new Point3dCollection();
                for (int i = pts.Count-1; i >=0; i--)
                    r.Add(pts[i]);
            }
            return r;
        }
        /// <summary>
        /// The caller's reference is replaced only when a new collection was built, that is with
        /// two or more points.
        /// </summary>
        public static void Reverse(ref Point3dCollection pts)
        {
            pts = Reverse(pts);
        }
        /// <summary>
        /// Vector2d.Angle lies in [0, 2π), so the raw difference is folded into [0, π]. Example:
        /// rays at 350° and 10° give 340°, which becomes 20°.
        /// </summary>
        public static double InternalAngle(Point3d pt1, Point3d pcenter, Point3d pt2)
        {
            double ang = 0;
            double ang1 = Coords.Angle2d(pcenter, pt1);
            double ang2 = Coords.Angle2d(pcenter, pt2);
            ang = Math.Abs(ang1 - ang2);
            if (ang > Math.PI)
                ang = Math.PI * 2 - ang;
            return ang;
        }
        /// <summary>
        /// Z is always 0 here, even if both points share a non-zero Z.
        /// </summary>
        public static Point3d MidPoint(Point3d p1, Point3d p2)
        {
            return new Point3d((p1.X + p2.X) * 0.5, (p1.Y + p2.Y) * 0.5, 0);
        }
        /// <summary>
        /// Uses only the curve's start and end, so for an arc this is the chord midpoint, not a
        /// point on the arc.
        /// </summary>
        public static Point3d MidPoint(Curve ln)
        {
            return MidPoint(ln.StartPoint, ln.EndPoint);
        }
        public static Point3d MidPoint(Extents3d ext)
        {
            return new Point3d(
                0.5 * (ext.MaxPoint.X + ext.MinPoint.X), 
                0.5 * (ext.MaxPoint.Y + ext.MinPoint.Y), 0);
        }
        /// <summary>
        /// Opens the object in its own transaction on the working database and returns the centre
        /// of its bounds.
        /// </summary>
        public static Point3d CenterPoint(ObjectId id)
        {
            Point3d f = Point3d.Origin;
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                f = CenterPoint(transaction.GetObject(id, OpenMode.ForRead));
                transaction.Commit();
            }
            return f;
        }
        /// <summary>
        /// The object must be an Entity whose Bounds has a value; Bounds.Value fails on null
        /// bounds.
        /// </summary>
        public static Point3d CenterPoint(DBObject d)
        {            
            return Coords.MidPoint((d as Entity).Bounds.Value);
        }
        /// <summary>
        /// Places a point at distance from p1 along the bisector of the angle p0-p1-p2. The two
        /// rays are marked at equal length, their midpoint gives the direction, and distance is
        /// applied again. Example: p1 (0,0), p0 (1,0), p2 (0,1), distance 2 gives marks (2,0) and
        /// (0,2), midpoint (1,1) at 45°, result (1.414,1.414).
        /// </summary>
        public static Point3d CenterPolar(Point3d p0, Point3d p1, Point3d p2, Point3d centeroid, double distance)
        {
            Point3d ptc = Coords.MidPoint(Coords.Polar(p1, Angle2d(p1, p0), distance), Coords.Polar(p1, Angle2d(p1, p2), distance));
            return Polar(p1, Angle2d(p1, ptc), distance);
        }     
        /// <summary>
        /// Angle is measured in radians in the XY plane from +X; the base Z is kept.
        /// </summary>
        public static Point3d Polar(Point3d basepoint, double angle, double distance)
        {
            return new Point3d(basepoint.X + distance * Math.Cos(angle), basepoint.Y + distance * Math.Sin(angle), basepoint.Z);
        }
        public static Point3d Polar(Point3d basepoint, Point3d pt1, Point3d pt2, double distance)
        {
            return Polar(basepoint, Angle2d(pt1, pt2), distance);
        }
        /// <summary>
        /// Moves from pt1 toward pt2 by distance, which may be more or less than their actual
        /// separation.
        /// </summary>
        public static Point3d Polar(Point3d pt1, Point3d pt2, double distance)
        {
            return Polar(pt1, pt1, pt2, distance);
        }     
        public static Vector3d VectorPolar(double angle, double distance)
        {
            return new Vector3d(
                distance * Math.Cos(angle), 
                distance * Math.Sin(angle), 0);
        }
        public static Vector3d VectorPolar(Point3d pt1, Point3d pt2, double distance)
        {
            return VectorPolar(Angle2d(pt1, pt2), distance);
        }
        /// <summary>
        /// Angle of the XY projection of pt1→pt2, counterclockwise from +X, in [0, 2π).
        /// </summary>
        public static double Angle2d(Point3d pt1, Point3d pt2)
        {
            Vector2d v2 = new Vector2d(pt2.X - pt1.X, pt2.Y - pt1.Y);
            return v2.Angle;
        }
        public static double Dist2d(Point3d pt1, Point3d pt2)
        {
            Vector2d v2 = new Vector2d(pt2.X - pt1.X, pt2.Y - pt1.Y);
            return v2.Length;
        }
        public static Point3d To2d(Point3d pt)
        {
            return new Point3d(pt.X, pt.Y, 0);
        }
        /// <summary>
        /// Drops Z; order and duplicates are kept.
        /// </summary>
        public static Point2dCollection To2dCollection(Point3dCollection pts)
        {
            Point2dCollection pt2s = new Point2dCollection();
            foreach(Point3d p in pts)
            {
                pt2s.Add(new Point2d(p.X, p.Y));
            }
            return pt2s;
        }
        /// <summary>
        /// Opens the object read-only in its own transaction; a null result from GetObject yields
        /// an empty collection.
        /// </summary>
        public static Point3dCollection Get(ObjectId id)
        {
            Point3dCollection pts = new Point3dCollection();
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                DBObject obj = transaction.GetObject(id, OpenMode.ForRead);
                if (obj != null)
                    pts = Get(obj);
                transaction.Commit();
            }
            return pts;
        }
        /// <summary>
        /// Checked in a fixed order from specific types down to the generic Entity fallback, so a
        /// new type must be tested before that fallback. Each branch jumps to end so only one
        /// branch fills pts. The inner transaction is there to open Polyline2d and Polyline3d
        /// vertex subobjects.
        /// </summary>
        public static Point3dCollection Get(DBObject obj)
        {
            Matrix3d m = ApplicationE.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            Point3dCollection pts = new Point3dCollection();
            if (obj == null) return pts;
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {                
                Polyline p1 = obj as Polyline;
                if (p1 != null)
                {
                    int nn = p1.NumberOfVertices;
                    for (int i = 0; i < nn; i++)
                    {
                        Point3d p = p1.GetPoint3dAt(i);
                        pts.Add(p);
                    }
                    // A closed polyline repeats its first vertex at the end, so callers see an
                    // explicit closing segment.
                    if (p1.Closed)
                        pts.Add(pts[0]);
                    goto end;
                }
                Polyline2d p2 = obj as Polyline2d;
                if (p2 != null)
                {
                    foreach (ObjectId id in p2)
                    {
                        Vertex2d v = transaction.GetObject(id, OpenMode.ForRead) as Vertex2d;
                        pts.Add(v.Position);
                    }
                    if (p2.Closed)
                        pts.Add(pts[0]);
                    goto end;
                }
                Polyline3d p3 = obj as Polyline3d;
                if (p3 != null)
                {
                    foreach (ObjectId id in p3)
                    {
                        PolylineVertex3d v = transaction.GetObject(id, OpenMode.ForRead) as PolylineVertex3d;
                        if(v !=null) pts.Add(v.Position);
                    }
                    if (p3.Closed)
                        pts.Add(pts[0]);
                    goto end;
                }
                Line l = obj as Line;
                if(l != null)
                {
                    pts.Add(l.StartPoint);
                    pts.Add(l.EndPoint);
                    goto end;
                }
                Circle c = obj as Circle;
                if(c != null)
                {                    
                    pts.Add(c.Center);
                    goto end;
                }
                BlockReference br = obj as BlockReference;
                if(br != null)
                {
                    pts.Add(br.Position);
                    goto end;
                }
                DBPoint pbr = obj as DBPoint;
                if(pbr != null)
                {
                    pts.Add(pbr.Position);
                    goto end;
                }
                // For any justification other than left/baseline, the alignment point is the
                // anchor the text is placed by; otherwise Position is.
                DBText t = obj as DBText;
                if(t != null)
                {
                    if(t.VerticalMode != TextVerticalMode.TextBase || t.HorizontalMode != TextHorizontalMode.TextLeft)
                        pts.Add(t.AlignmentPoint);
                    else
                        pts.Add(t.Position);
                    goto end;
                }
                MText tm = obj as MText;
                if(tm != null)
                {
                    pts.Add(tm.Location);
                    goto end;
                }
                // Only fit points are read; a spline whose NumFitPoints is zero yields no points.
                Spline sp = obj as Spline;
                if(sp != null)
                {
                    for(int i=0;i<sp.NumFitPoints;i++)
                    {
                        pts.Add(sp.GetFitPointAt(i));
                    }
                    goto end;
                }
                // Exploded region curves are not in the database, so each is disposed after use.
                // Their points are merged without repeats, and curve types not listed above fall
                // back to their box corners.
                Region r = obj as Region;
                if(r !=null)
                {
                    var dbObjs = new DBObjectCollection();
                    r.Explode(dbObjs);
                    foreach (var dbObj in dbObjs)
                    {
                        var crv = dbObj as Curve;
                        if (crv != null)
                        {
                            foreach(Point3d p in Get(crv))
                            {
                                if(!pts.Contains(p))
                                    pts.Add(p);
                            }
                        }
                        dbObj.Dispose();
                    }
                    goto end;
                }
                // Fallback: the WCS extents are moved into the current UCS. The box is returned as
                // a closed five-point loop starting and ending at min. The two built corners have
                // Z 0, while min and max keep their own Z.
                Entity e = obj as Entity;
                if(e!=null)
                {
                    Extents3d extend = e.GeometricExtents;
                    extend.TransformBy(m.Inverse());
                    Point3d min = extend.MinPoint;
                    Point3d max = extend.MaxPoint;                    
                    pts.Add(min);
                    pts.Add(new Point3d(min.X, max.Y, 0));
                    pts.Add(max);
                    pts.Add(new Point3d(max.X, min.Y, 0));
                    pts.Add(min);
                }
                end:;
            }
            return pts;
        }
        /// <summary>
        /// Writes pts back onto obj in the same type order as Get, inside the caller's transaction
        /// tr, which must stay open. Any failure of UpgradeOpen is swallowed, so an object already
        /// open for write still proceeds.
        /// </summary>
        public static void Set(DBObject obj, Point3dCollection pts, Transaction tr)
        {
            Matrix3d m = ApplicationE.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            try { obj.UpgradeOpen(); } catch { }
            Polyline p1 = obj as Polyline;
            if (p1 != null)
            {
                // The first min(n, count) vertices are overwritten in XY only, and existing bulges
                // and widths stay. Surplus vertices are then removed, or missing ones appended
                // with zero bulge and width.
                int n = p1.NumberOfVertices;
                for (int i = 0; i < Math.Min(n, pts.Count); i++)
                    p1.SetPointAt(i, new Point2d(pts[i].X, pts[i].Y));
                // Each removal shifts later vertices down, so index pts.Count is removed
                // repeatedly. Example: n=5 and 3 points remove index 3 twice.
                if (n > pts.Count)
                    for (int i = pts.Count; i < n; i++)
                        p1.RemoveVertexAt(pts.Count);
                else
                    for (int i = n; i < pts.Count; i++)
                        p1.AddVertexAt(i, new Point2d(pts[i].X, pts[i].Y), 0, 0, 0);
                return;
            }
            Polyline2d p2 = obj as Polyline2d;
            if (p2 != null)
            {
                // Vertex ids are collected first so vertices can be addressed by position while
                // the polyline is changed.
                ObjectIdCollection ids = new ObjectIdCollection();
                foreach (ObjectId id in p2)
                    ids.Add(id);
                for (int i = 0; i < Math.Min(ids.Count, pts.Count); i++)
                    (tr.GetObject(ids[i], OpenMode.ForWrite) as Vertex2d).Position = pts[i];
                if (pts.Count > ids.Count)
                {
                    for (int i = ids.Count; i < pts.Count; i++)
                    {
                        Vertex2d v = new Vertex2d(pts[i], 0, 0, 0, 0);
                        p2.AppendVertex(v);
                        tr.AddNewlyCreatedDBObject(v, true);
                    }

                }
                else
                {
                    for (int i = pts.Count; i < ids.Count; i++)
                        (tr.GetObject(ids[i], OpenMode.ForWrite) as Vertex2d).Erase(true);
                }
                return;
            }
            Polyline3d p3 = obj as Polyline3d;
            if (p3 != null)
            {
                ObjectIdCollection ids = new ObjectIdCollection();
                foreach (ObjectId id in p3)
                    ids.Add(id);
                for (int i = 0; i < Math.Min(ids.Count, pts.Count); i++)
                    (tr.GetObject(ids[i], OpenMode.ForWrite) as PolylineVertex3d).Position = pts[i];
                if (pts.Count > ids.Count)
                {
                    for (int i = ids.Count; i < pts.Count; i++)
                    {
                        PolylineVertex3d v = new PolylineVertex3d(pts[i]);
                        p3.AppendVertex(v);
                        tr.AddNewlyCreatedDBObject(v, true);
                    }

                }
                else
                {
                    for (int i = pts.Count; i < ids.Count; i++)
                        (tr.GetObject(ids[i], OpenMode.ForWrite) as PolylineVertex3d).Erase(true);
                }
                return;
            }
            Line l = obj as Line;
            if (l != null)
            {
                // A Line needs at least two points, and a Circle below needs one.
                l.StartPoint = pts[0];
                l.EndPoint = pts[1];
                return;
            }
            Circle c = obj as Circle;
            if (c != null)
            {
                c.Center = pts[0];
                return;
            }
            Entity e = obj as Entity;
            if (e != null)
            {
                // As in Get, the box is read in UCS; the entity is moved so that the box's first
                // corner lands on pts[0].
                Extents3d extend = e.GeometricExtents;
                extend.TransformBy(m.Inverse());
                Point3d min = extend.MinPoint;
                e.TransformBy(Matrix3d.Displacement(min.GetVectorTo(pts[0]).TransformBy(m)));
            }
        }
        /// <summary>
        /// Returns the curve's vertices with extra points along curved spans. For each pair of
        /// vertices the length along the curve (dis) is compared with the chord. Where the curve is
        /// more than 1% longer, the span is split into pts_space equal steps, which grow with the
        /// length ratio and scale with tolerance. Get must return at least one point.
        /// </summary>
        public static Point3dCollection GetOffsetVertexs(Curve c, int tolerance = 1)
        {
            Point3dCollection pts = Get(c);
            Point3dCollection ptsoffset = new Point3dCollection();            
            for (int i = 0; i < pts.Count - 1; i++)
            {
                Point3d p1 = pts[i];
                Point3d p2 = pts[i + 1];
                ptsoffset.Add(p1);
                double p1dis = c.GetDistAtPoint(p1);
                // For the last span the full curve length is used. A closing point that coincides
                // with the start is then measured at the end, not at distance zero.
                double p2dis = i == pts.Count - 2 ? Curves.Length(c) : c.GetDistAtPoint(p2);
                double dis = p2dis - p1dis;
                double disp1p2 = p1.DistanceTo(p2);
                if (disp1p2 > 0.01 * dis && dis> disp1p2 + 0.01 * dis)
                {
                    // Example: a quarter circle of radius 1 has dis 1.571 and chord 1.414, a ratio
                    // of 1.11. That gives 7·tolerance steps; with tolerance 1, six interior points
                    // are spaced 0.224 apart.
                    double pts_space = 3 * tolerance;
                    if (dis < disp1p2 * 1.1) pts_space = 4 * tolerance;
                    else if (dis < disp1p2 * 1.5) pts_space = 7 * tolerance;
                    else if (dis < disp1p2 * 5) pts_space = 10 * tolerance;
                    else pts_space = (5 + dis / disp1p2) * tolerance;
                    for (int j = 1; j < pts_space; j++)
                    {
                        ptsoffset.Add(c.GetPointAtDist(p1dis + j * dis / pts_space));
                    }
                }
            }
            ptsoffset.Add(pts[pts.Count - 1]);
            return ptsoffset;
        }
        public static object GetPolyLineCentroid(Point3dCollection pts)
        {
            return GetPolyLineCentroid(Curves.FromVertexs(pts));
        }
        /// <summary>
        /// Builds regions from the curves and extrudes the first one by 1 to read the solid's
        /// centroid, whose XY is returned as a boxed Point3d with Z 0. Any failure returns null,
        /// and the regions are disposed in every case.
        /// </summary>
        public static object GetPolyLineCentroid(DBObjectCollection objs)
        {
            DBObjectCollection regions = new DBObjectCollection();
            try
            {
                using (Solid3d poly = new Solid3d())
                {
                    regions = Region.CreateFromCurves(objs);
                    poly.Extrude(regions[0] as Region, 1, 0);
                    Point3d centroid = new Point3d(poly.MassProperties.Centroid.X, poly.MassProperties.Centroid.Y, 0);
                    return centroid;
                }
            }
            catch { }
            finally
            {
                foreach (DBObject r in regions) r.Dispose();
            }
            return null;
        }
        public static object GetPolyLineCentroid(DBObject obj)
        {
            DBObjectCollection dbObjs = new DBObjectCollection();
            // The exact type test means only a plain Region is exploded into curves. If no
            // centroid can be found, the bounds midpoint is returned instead, so this overload
            // does not return null.
            if (obj.GetType() == typeof(Region))
                (obj as Entity).Explode(dbObjs);
            else
                dbObjs.Add(obj);
            object ob = GetPolyLineCentroid(dbObjs);
            if (ob == null)
                ob = MidPoint(obj.Bounds.Value.MaxPoint, obj.Bounds.Value.MinPoint);
            return ob;
        }
        /// <summary>
        /// Unlike the DBObject overload, this one has no bounds fallback and returns null when the
        /// centroid fails.
        /// </summary>
        public static object GetPolyLineCentroid(ObjectId id)
        {
            Document doc = ApplicationE.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            object ret;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBObjectCollection objs = new DBObjectCollection();
                DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                objs.Add(obj);
                ret = GetPolyLineCentroid(objs);
                tr.Commit();
            }
            return ret;
        }
        /// <summary>
        /// Keeps the first occurrence of each point in input order, as judged by
        /// Point3dCollection.Contains. The cost grows with the square of the count.
        /// </summary>
        public static Point3dCollection RemoveDuplicate(Point3dCollection inpts)
        {
            Point3dCollection pts = new Point3dCollection();
            foreach (Point3d p in inpts)
            {
                if (!pts.Contains(p))
                    pts.Add(p);
            }
            return pts;
        }
        /// <summary>
        /// Points are compared by their Maths.Round form at dec. The kept point is the original,
        /// unrounded one.
        /// </summary>
        public static Point3dCollection RemoveDuplicate(Point3dCollection inpts,int dec)
        {
            Point3dCollection pts = new Point3dCollection();
            Point3dCollection ref_pts = new Point3dCollection();
            foreach (Point3d p in inpts)
            {
                if(!ref_pts.Contains(Maths.Round(p,dec)))
                {
                    ref_pts.Add(Maths.Round(p, dec));
                    pts.Add(p);
                }
            }
            return pts;
        }
        /// <summary>
        /// Changes pts in place and adds only points not already there. Repeats inside inpts are
        /// therefore dropped too.
        /// </summary>
        public static void AddRange(Point3dCollection pts, Point3dCollection inpts)
        {
            if (inpts.Count > 0)
            {
                foreach (Point3d p in inpts)
                {
                    if (!pts.Contains(p))
                        pts.Add(p);
                }
            }
        }
        /// <summary>
        /// Greedy nearest-neighbour chain: starting from bspt, it repeatedly takes the closest
        /// remaining point and continues from it. The copy keeps the caller's collection unchanged.
        /// </summary>
        public static Point3dCollection NearContinuous(Point3d bspt, Point3dCollection inpts)
        {
            Point3dCollection inpts2 = new Point3dCollection();
            Point3dCollection pts = new Point3dCollection();
            foreach (Point3d p in inpts)
            {
                inpts2.Add(p);
            }
            Point3d last = bspt;
            while (inpts2.Count > 0)
            {
                Point3d nearP = Sorts.NearestPoint(last, inpts2);
                pts.Add(nearP);
                last = nearP;
                inpts2.Remove(nearP);
            };
            return pts;
        }
        /// <summary>
        /// Rotates the sequence so it starts at the point nearest bspt while keeping the cyclic
        /// order. Example: A,B,C,D with C nearest gives C,D,A,B.
        /// </summary>
        public static Point3dCollection NearContinuousOnCurve(Point3d bspt, Point3dCollection inpts)
        {
            Point3dCollection inpts2 = new Point3dCollection();
            Point3dCollection pts = new Point3dCollection();
            foreach (Point3d p in inpts)
            {
                inpts2.Add(p);
            }
            Point3d nearP = Sorts.NearestPoint(bspt, inpts2);
            int idx = inpts2.IndexOf(nearP);
            for(int i=idx;i<inpts2.Count;i++)
            {
                pts.Add(inpts2[i]);
            }
            for (int i = 0; i < idx; i++)
            {
                pts.Add(inpts2[i]);
            }
            return pts;
        }
        /// <summary>
        /// Expects a non-empty collection; an empty one makes the index -1.
        /// </summary>
        public static Point3d Last(Point3dCollection pts)
        {
            return pts[pts.Count - 1];
        }
    }
}
