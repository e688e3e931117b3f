/*
 * Geometry helpers for AutoCAD curves. They join touching curves, build rectangles and polylines
 * from points or extents, and turn regions and hatch boundaries into ordinary curve entities. They
 * also split curves by points or by another curve, measure length, area and direction, collect
 * intersection points, choose an offset side by area, and densify arc segments. Most methods
 * return new in-memory entities that are not added to any database, but Combine and TryExtend
 * change the curves they are given. Several methods build on one another: SplitCurveByCurve goes
 * through GetIntersectionCurves and OrderPointsOnCurve, the IntersectP, IntersectWhere and
 * FirstIntersects helpers rest on Intersects, and PolylineFromRegion uses BulgeFromCurve and calls
 * itself for nested regions.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Acap = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Reflection;


namespace lorlaVik
{
    /// <summary>
    /// Holds only static methods and keeps no fields, so no state carries over between calls.
    /// </summary>
    public static class Curves
    {
        /// <summary>
        /// Grows cv in place by joining into it every other curve from dbs that passes both the
        /// codirection and the connection test with a 1e-6 tolerance. Each joined curve goes into
        /// skip, so neither a later pass nor Combine's outer loop uses it again. Full passes repeat
        /// while any join happened, because a join moves cv's ends and can make a curve rejected
        /// earlier in the pass connect now. skip is the caller's collection and is changed
        /// directly.
        /// </summary>
        private static void AddNextSegment(Curve cv, DBObjectCollection dbs, ref DBObjectCollection skip)
        {
            bool contin = true;

            while (contin)
            {
                contin = false;
                foreach (DBObject dbo in dbs)
                {
                    Curve curve = dbo as Curve;
                    if (curve != null && curve != cv && !skip.Contains(dbo))
                    {
                        // The Princ lines only output values for each candidate pair. They do not
                        // affect which curves are joined, and the connection value printed uses a
                        // 0.0 tolerance rather than the 1e-6 used by the test below.
                        EDs.Princ($"{cv.Length().ToString()} {curve.Length().ToString()}", "");
                        EDs.Princ($"{cv.IsCodirectionalTo(curve, 0.000001).ToString()} {cv.IsConnectedTo(curve, 0.0).ToString()}", "");
                        EDs.Princ($"{Coords.Angle2d(cv.StartPoint, curve.EndPoint).ToString()} {Coords.Angle2d(curve.StartPoint, curve.EndPoint).ToString()}", "");
                        EDs.Princ($"{cv.MinDist(curve.StartPoint, false).ToString()} {cv.MinDist(curve.EndPoint, false).ToString()} {curve.MinDist(cv.StartPoint, false).ToString()} {curve.MinDist(cv.EndPoint, false).ToString()}", "");
                        if (cv.IsCodirectionalTo(curve, 0.000001) && cv.IsConnectedTo(curve, 0.000001))
                        {
                            EDs.Princ($"before: {cv.Length().ToString()}", "");
                            // JoinEntity changes cv itself. The joined curve stays in dbs and is
                            // only kept out of later use through skip.
                            cv.JoinEntity(curve);
                            EDs.Princ(cv.Length(), "");
                            skip.Add(curve);
                            contin = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the input unchanged when it has zero or one object. Otherwise each curve not yet
        /// absorbed becomes a seed, and AddNextSegment joins into it every chain of curves it can
        /// reach. The result holds only the seeds, lengthened in place, and objects that are not
        /// curves are dropped. For example, lines A, B and C laid end to start in one direction
        /// give one curve, A, which then spans all three.
        /// </summary>
        public static DBObjectCollection Combine(DBObjectCollection dbs)
        {
            if (dbs.Count <= 1) return dbs;
            DBObjectCollection entities = new DBObjectCollection();
            DBObjectCollection skip = new DBObjectCollection();
            foreach (DBObject dbo in dbs)
            {
                Curve cv = dbo as Curve;
                if (cv != null && !skip.Contains(cv))
                {
                    // The seed goes into skip before the join search so that no later seed can
                    // absorb it.
                    skip.Add(cv);
                    AddNextSegment(cv, dbs, ref skip);
                    entities.Add(cv);
                }
            }
            return entities;
        }
        /// <summary>
        /// Returns the distance from p to the nearest point of cv. With extend set to true, the
        /// curve's extension is measured as well.
        /// </summary>
        public static double MinDist(this Curve cv, Point3d p, bool extend = false)
        {
            Point3d p1 = cv.GetClosestPointTo(p, extend);
            return p.DistanceTo(p1);
        }
        /// <summary>
        /// Builds the rectangle from the extents' corners through the Point2d overload.
        /// </summary>
        public static Polyline Rec(Extents2d ext)
        {
            var p2Min = ext.MinPoint;
            var p2Max = ext.MaxPoint;
            return Curves.Rec(p2Min, p2Max);
        }
        /// <summary>
        /// Every vertex is inserted at index 0, so the final order is the reverse of the calls. For
        /// min (0,0) and max (2,1), the vertices are (2,0), (2,1), (0,1), (0,0). The polyline is
        /// not marked Closed, so it has three segments.
        /// </summary>
        public static Polyline Rec(Point2d minp, Point2d maxp)
        {
            Polyline p = new Polyline(4);
            p.AddVertexAt(0, minp, 0, 0, 0);
            p.AddVertexAt(0, new Point2d(minp.X, maxp.Y), 0, 0, 0);
            p.AddVertexAt(0, maxp, 0, 0, 0);
            p.AddVertexAt(0, new Point2d(maxp.X, minp.Y), 0, 0, 0);
            return p;
        }

        /// <summary>
        /// Works like the Point2d overload: Z values are dropped, and inserting at index 0 leaves
        /// the vertices in reverse call order.
        /// </summary>
        public static Polyline Rec(Point3d minp, Point3d maxp)
        {
            Polyline p = new Polyline(4);
            p.AddVertexAt(0, new Point2d(minp.X, minp.Y), 0, 0, 0);
            p.AddVertexAt(0, new Point2d(minp.X, maxp.Y), 0, 0, 0);
            p.AddVertexAt(0, new Point2d(maxp.X, maxp.Y), 0, 0, 0);
            p.AddVertexAt(0, new Point2d(maxp.X, minp.Y), 0, 0, 0);
            return p;
        }

        /// <summary>
        /// Turns an Arc into a polyline bulge, tan(included angle / 4), and gives 0 for any other
        /// curve, which means a straight segment. If the start angle is greater than the end angle,
        /// the arc crosses angle 0, so the start is shifted down by 2π. For example, start 3π/2 and
        /// end π/2 give a1 = -π/2, an included angle of π and a bulge of tan(π/4) = 1, a
        /// semicircle. The clockwise flag flips the sign for an arc walked from its end to its
        /// start.
        /// </summary>
        static double BulgeFromCurve(Curve cv, bool clockwise)
        {
            double bulge = 0;
            Arc arc = cv as Arc;
            if (arc != null)
            {
                double a1 = 0.0;
                if (arc.StartAngle > arc.EndAngle)
                {
                    a1 = arc.StartAngle - 2 * Math.PI;
                }
                else a1 = arc.StartAngle;
                bulge = Math.Tan((arc.EndAngle - a1) / 4);
                if (clockwise) bulge = -bulge;
            }
            return bulge;
        }
        /// <summary>
        /// Explodes the region into its boundary pieces. Closed curves are returned as they are.
        /// Open pieces are chained end to end into polylines built in a plane through the origin
        /// with the region's normal, then moved back to world coordinates. Exploded objects that
        /// are not curves are counted in nNulls, and those that are regions are converted by a
        /// recursive call. Each pass of the outer loop builds at most one polyline, starting from
        /// the first open piece left.
        /// </summary>
        public static DBObjectCollection PolylineFromRegion(Region reg)
        {
            DBObjectCollection hatchloop = new DBObjectCollection();
            DBObjectCollection outCl = new DBObjectCollection();
            reg.Explode(hatchloop);
            Plane pl = new Plane(new Point3d(), reg.Normal);
            using (pl)
            {
                bool f = false;
                while (!f && hatchloop.Count > 0)
                {
                    int nCurve = 0;
                    int nNulls = 0;
                    int firstOpenCurve = -1;
                    // When a closed curve is removed, the later items shift down by one, so i--
                    // keeps the scan from skipping the element that moves into slot i.
                    for (int i = 0; i < hatchloop.Count; i++)
                    {
                        Curve cv = hatchloop[i] as Curve;
                        if (cv == null)
                        {
                            nNulls++;
                            continue;
                        }
                        if (cv.Closed)
                        {
                            outCl.Add(cv);
                            hatchloop.Remove(cv);
                            i--;
                            continue;
                        }
                        nCurve++;
                        if (firstOpenCurve == -1) firstOpenCurve = i;
                    }

                    if (firstOpenCurve >= 0)
                    {
                        // The first open piece gives two vertices. Its bulge is stored on the
                        // start vertex because a bulge describes the segment that begins at that
                        // vertex.
                        Curve cv = (Curve)hatchloop[firstOpenCurve];
                        Polyline pLine = new Polyline();
                        pLine.SetPropertiesFrom(reg);
                        pLine.AddVertexAt(pLine.NumberOfVertices, cv.StartPoint.Convert2d(pl), BulgeFromCurve(cv, false), 0, 0);
                        pLine.AddVertexAt(pLine.NumberOfVertices, cv.EndPoint.Convert2d(pl), 0, 0, 0);
                        hatchloop.Remove(cv);

                        // pt is the free end of the chain. The next piece must start or end
                        // exactly there.
                        Point3d pt = cv.EndPoint;
                        cv.Dispose();

                        // n starts one above the count so that the loop runs at least once. It
                        // stops when a pass removes nothing, or when only non-curve objects are
                        // left.
                        int n = hatchloop.Count + 1;
                        while (hatchloop.Count > nNulls && hatchloop.Count < n)
                        {
                            n = hatchloop.Count;

                            foreach (DBObject dbo in hatchloop)
                            {
                                Curve cvTest = dbo as Curve;
                                if (cvTest != null)
                                {
                                    if (cvTest.StartPoint == pt || cvTest.EndPoint == pt)
                                    {
                                        // A piece reached through its end point is walked
                                        // backwards, so its bulge is negated. The bulge goes on
                                        // the current last vertex because that vertex begins the
                                        // new segment.
                                        double b1 = BulgeFromCurve(cvTest, cvTest.EndPoint == pt);
                                        if (b1 != 0) pLine.SetBulgeAt(pLine.NumberOfVertices - 1, b1);
                                        if (cvTest.StartPoint == pt)
                                        {
                                            pt = cvTest.EndPoint;
                                        }
                                        else
                                        {
                                            pt = cvTest.StartPoint;
                                        }

                                        pLine.AddVertexAt(pLine.NumberOfVertices, pt.Convert2d(pl), 0, 0, 0);
                                        hatchloop.Remove(cvTest);
                                        cvTest.Dispose();
                                        break;
                                    }
                                }
                            }
                        }
                        // The vertices were given in plane coordinates from Convert2d, and this
                        // maps them back into world space.
                        pLine.TransformBy(Matrix3d.PlaneToWorld(pl));
                        outCl.Add(pLine);
                        if (hatchloop.Count == nNulls) f = true;
                    }
                    // Non-curve leftovers are searched for nested regions, whose boundaries are
                    // converted recursively and added to the output.
                    if (nNulls > 0 && hatchloop.Count > 0)
                    {
                        foreach (DBObject dbo in hatchloop)
                        {
                            Region r1 = dbo as Region;
                            if (r1 != null)
                            {
                                foreach (DBObject clo in PolylineFromRegion(r1))
                                {
                                    outCl.Add(clo);
                                }
                                hatchloop.Remove(r1);
                                r1.Dispose();
                            }
                        }
                    }
                    if (hatchloop.Count == 0) f = true;
                }
            }
            return outCl;
        }
        /// <summary>
        /// Turns each loop of the hatch into curve entities. A polyline loop becomes a Polyline
        /// that copies the loop's 2D vertices and bulges. In any other loop, each 2D edge becomes
        /// the matching 3D entity, with its points and vectors mapped into world space through the
        /// hatch's plane. Line, circular arc, elliptical arc and NURBS edges are handled, and edges
        /// of any other type are skipped.
        /// </summary>
        static public DBObjectCollection HatchToCurves(Hatch hatch)
        {
            DBObjectCollection objs = new DBObjectCollection();
            Plane pl = hatch.GetPlane();
            int n = hatch.NumberOfLoops;
            for (int i = 0; i < n; i++)
            {
                HatchLoop loop = hatch.GetLoopAt(i);
                if (loop.IsPolyline)
                {
                    Polyline pline1 = new Polyline();
                    int n1 = 0;
                    foreach (BulgeVertex bv in loop.Polyline)
                    {
                        pline1.AddVertexAt(n1++, bv.Vertex, bv.Bulge, 0, 0);
                    }
                    objs.Add(pline1);
                }
                else
                {
                    foreach (Curve2d cv in loop.Curves)
                    {
                        LineSegment2d line = cv as LineSegment2d;
                        CircularArc2d arc = cv as CircularArc2d;
                        EllipticalArc2d elarc = cv as EllipticalArc2d;
                        NurbCurve2d spl = cv as NurbCurve2d;
                        if (line != null)
                        {
                            Line ln = new Line();
                            ln.StartPoint = new Point3d(pl, line.StartPoint);
                            ln.EndPoint = new Point3d(pl, line.EndPoint);
                            objs.Add(ln);
                        }
                        else if (arc != null)
                        {
                            // A circular edge whose start and end angles agree within 1e-5 is
                            // taken to be a full circle.
                            if (Math.Abs(arc.StartAngle - arc.EndAngle) < 0.00001)
                            {
                                Circle c = new Circle(new Point3d(pl, arc.Center),
                                  pl.Normal, arc.Radius);
                                objs.Add(c);
                            }
                            else
                            {
                                // CircularArc2d angles are measured from its reference vector, and
                                // Arc angles from the plane's X axis. Adding the reference
                                // vector's angle on the plane converts between them. For example,
                                // a reference angle of π/2 and edge angles from 0 to π/2 give an
                                // Arc from π/2 to π.
                                var oAngle = new Vector3d(pl, arc.ReferenceVector).AngleOnPlane(pl);
                                Arc acArc = new Arc(new Point3d(pl, arc.Center), arc.Radius, arc.StartAngle + oAngle, arc.EndAngle + oAngle);
                                objs.Add(acArc);
                            }
                        }
                        else if (elarc != null)
                        {
                    // The ellipse's major axis is the edge's unit major axis mapped into the plane
                    // and scaled by the major radius, and the radius ratio is minor over major.
                    Ellipse e = new Ellipse(
                      new Point3d(pl, elarc.Center),            // center
                      pl.Normal,                                // orientation
                      new Vector3d(
                        pl, elarc.MajorAxis                     // convert major axis
                      ) * elarc.MajorRadius,                    // convert major radius
                      elarc.MinorRadius / elarc.MajorRadius,    // calculate new ratio
                      elarc.StartAngle,                         // start arc angle
                      elarc.EndAngle                            // end arc angle
                    );
                            // set internal properties through reflection
                            e.GetType().InvokeMember(
                              "StartParam", BindingFlags.SetProperty, null,
                              e, new object[] { elarc.StartAngle }
                            );
                            // StartParam is written before EndParam, both taken directly from the
                            // edge's start and end angles.
                            e.GetType().InvokeMember(
                              "EndParam", BindingFlags.SetProperty, null,
                              e, new object[] { elarc.EndAngle }
                            );
                            objs.Add(e);
                        }
                        else if (spl != null)
                        {
                            // A spline with fit data is rebuilt from its fit points and end
                            // tangents mapped into the plane, using its degree and fit tolerance.
                            if (spl.HasFitData)
                            {
                                var fd = spl.FitData;
                                using (var fCol = new Point3dCollection())
                                {
                                    foreach (var pnt in fd.FitPoints)
                                    {
                                        fCol.Add(new Point3d(pl, pnt));
                                    }

                                    Spline res = new Spline(fCol, new Vector3d(pl, fd.StartTangent), new Vector3d(pl, fd.EndTangent), fd.Degree, fd.FitTolerance.EqualPoint);
                                    objs.Add(res);
                                }
                            }
                            else
                            {
                                // A spline without fit data is rebuilt from its control points,
                                // knots and weights. The knot tolerance is passed as both the
                                // control-point tolerance and the knot tolerance.
                                var ndd = spl.DefinitionData;
                                using (var pol = new Point3dCollection())
                                {
                                    var kn = new DoubleCollection(ndd.Knots.Count);
                                    foreach (var cpnt in ndd.ControlPoints)
                                    {
                                        pol.Add(new Point3d(pl, cpnt));
                                    }
                                    foreach (var knt in ndd.Knots)
                                    {
                                        kn.Add(knt);
                                    }
                                    double stspm;
                                    var sp = new Spline(ndd.Degree, ndd.Rational,
                                      spl.IsClosed(), spl.IsPeriodic(out stspm),
                                      pol, kn, ndd.Weights,
                                      ndd.Knots.Tolerance, ndd.Knots.Tolerance);
                                    objs.Add(sp);
                                }

                            }
                        }
                    }
                }
            }
            return objs;
        }

        /// <summary>
        /// Projects each point onto the curve, collects the distinct parameters, sorts them in
        /// ascending order and splits the curve there. Every piece that is an Entity gets the
        /// original curve's XData. A point whose projection throws is skipped without a message, a
        /// failed split gives an empty result, and an object that is not a curve also gives an
        /// empty collection.
        /// </summary>
        static public DBObjectCollection BreakByPoints(DBObject db, Point3dCollection pts)
        {
            DBObjectCollection res = new DBObjectCollection();
            Curve cv = db as Curve;
            if (cv == null) return res;

            // The XData is read before the split so that it can be copied onto each piece.
            ResultBuffer rb = cv.XData;

            DoubleCollection parameters = new DoubleCollection();
            foreach (Point3d pt in pts)
            {
                try
                {
                    Point3d p = cv.GetClosestPointTo(pt, false);
                    if (!parameters.Contains(cv.GetParameterAtPoint(p))) parameters.Add(cv.GetParameterAtPoint(p));
                }
                catch { }
            }
            if (parameters.Count > 1)
            {
                // Exchange sort into ascending order; for example, parameters 3, 1, 2 become 1, 2,
                // 3.
                for (int i = 0; i < parameters.Count - 1; i++)
                {
                    for (int j = i + 1; j < parameters.Count; j++)
                    {
                        if (parameters[i] > parameters[j])
                        {
                            double temp = parameters[i];
                            parameters[i] = parameters[j];
                            parameters[j] = temp;
                        }
                    }
                }
            }
            try
            {
                var db1 = cv.GetSplitCurves(parameters);
                foreach (DBObject db2 in db1)
                {
                    Entity et = db2 as Entity;
                    if (et != null)
                    {
                        et.XData = rb;
                        res.Add(et);
                    }
                }
            }
            catch
            {
            }


            return res;
        }

        /// <summary>
        /// Changes c in place so that it reaches p. Any failure of UpgradeOpen is ignored.
        /// </summary>
        public static bool TryExtend(Curve c, Point3d p)
        {
            // r becomes false as soon as the start cannot be extended, and a failed end extension
            // after that does not change the result.
            bool r = true;
            try
            {
                c.UpgradeOpen();
            }
            catch
            {
            }
            // Extending the start is tried first; false means the start could not be extended, and
            // the end is extended instead where it can be.
            try
            {
                c.Extend(true, p);
            }
            catch
            {
                r = false;
                try
                {
                    c.Extend(false, p);
                }
                catch { }
            }
            return r;
        }

        /// <summary>
        /// Returns null for fewer than two points. Otherwise it builds an open polyline with
        /// straight segments, using only the X and Y of each point.
        /// </summary>
        public static Polyline FromVertexs(Point3dCollection pts)
        {
            Polyline pl = null;
            if (pts.Count > 1)
            {
                pl = new Polyline(pts.Count);
                int n = 0;
                foreach (Point3d pt in pts)
                {
                    pl.AddVertexAt(n++, new Point2d(pt.X, pt.Y), 0, 0, 0);
                }
            }
            return pl;
        }

        /// <summary>
        /// Returns null for fewer than two points. Otherwise it builds an open polyline with
        /// straight segments from the points in order.
        /// </summary>
        public static Polyline FromVertexs(Point2dCollection pts)
        {
            Polyline pl = null;
            if (pts.Count > 1)
            {
                pl = new Polyline(pts.Count);
                int n = 0;
                foreach (Point2d pt in pts)
                {
                    pl.AddVertexAt(n++, pt, 0, 0, 0);
                }
            }
            return pl;
        }

        /// <summary>
        /// Passes five points, the last repeating the first, so the result is an open polyline
        /// whose last vertex lies on its first rather than one marked Closed. Z values are dropped
        /// by FromVertexs.
        /// </summary>
        public static Polyline FromExtents(Extents3d ext)
        {
            var pts = new Point3dCollection { ext.MinPoint, new Point3d(ext.MinPoint.X, ext.MaxPoint.Y, 0), ext.MaxPoint, new Point3d(ext.MaxPoint.X, ext.MinPoint.Y, 0), ext.MinPoint };
            return FromVertexs(pts);
        }

        /// <summary>
        /// Removes exact duplicate points and orders the rest by their distance along the curve
        /// from its start. GetDistAtPoint needs each point to lie on the curve.
        /// </summary>
        public static IEnumerable<Point3d> OrderPointsOnCurve(Curve curve, Point3dCollection pointsOnCurve)
        {
            if (curve == null) throw new ArgumentNullException("curve");
            if (pointsOnCurve == null) throw new ArgumentNullException("input");
            if (pointsOnCurve.Count == 0) return Enumerable.Empty<Point3d>();
            return pointsOnCurve.Cast<Point3d>().Distinct().OrderBy(p => curve.GetDistAtPoint(p));
        }

        /// <summary>
        /// Collects the points where curve and entity meet within both of their own extents, orders
        /// them along curve, and splits curve there. For example, two crossing points on an open
        /// curve give three pieces. If they do not meet, an empty collection is returned.
        /// </summary>
        public static DBObjectCollection GetIntersectionCurves(Curve curve, Entity entity)
        {
            if (curve == null) throw new ArgumentNullException("curve");
            if (entity == null) throw new ArgumentNullException("entity");
            Point3dCollection pointsOnCurve = new Point3dCollection();
            curve.IntersectWith(entity, Intersect.OnBothOperands, pointsOnCurve, IntPtr.Zero, IntPtr.Zero);
            if (pointsOnCurve.Count > 0)
            {
                return curve.GetSplitCurves(new Point3dCollection(OrderPointsOnCurve(curve, pointsOnCurve).ToArray()));
            }
            return new DBObjectCollection();
        }
        /// <summary>
        /// Splits Bound_Curve by pl and keeps one piece as bound. Then it splits pl by that piece
        /// and closes each result, appending the interior vertices from Coords.Get(bound) before
        /// setting Closed. If no intersection is found, an empty collection is returned.
        /// </summary>
        public static DBObjectCollection SplitCurveByCurve(Curve pl, Curve Bound_Curve)
        {
            DBObjectCollection polylines = new DBObjectCollection();
            DBObjectCollection curves = GetIntersectionCurves(Bound_Curve, pl);

            Curve bound = null;
            if (curves.Count == 0) return polylines;
            if (curves.Count > 1)
            {
                // Sorts the pieces by length, longest first, and takes the second. For example,
                // lengths 5, 9 and 2 become 9, 5 and 2, so the piece of length 5 is chosen.
                for (int i = 0; i < curves.Count - 1; i++)
                {
                    for (int j = i + 1; j < curves.Count; j++)
                    {
                        Curve ii = curves[i] as Curve;
                        Curve jj = curves[j] as Curve;
                        if (ii.Length() < jj.Length())
                        {
                            curves[i] = jj;
                            curves[j] = ii;
                        }
                    }
                }
                bound = curves[1] as Curve;
            }
            else
            {
                bound = curves[0] as Curve;
            }
            var closingPoint = Coords.Get(bound);
            curves = GetIntersectionCurves(pl, bound);
            foreach (DBObject db in curves)
            {
                Polyline curve = db as Polyline;
                if (closingPoint.Count > 2)
                {
                    // The vertex list is replaced by Coords.Reverse of it when this piece's end
                    // point is more than 1e-6 from the list's first point.
                    if (curve.EndPoint.DistanceTo(closingPoint[0]) > 1e-06) closingPoint = Coords.Reverse(closingPoint);
                    // The first and last entries are skipped. Setting Closed then adds the final
                    // segment back to the piece's start.
                    for (int i = 1; i < closingPoint.Count - 1; i++)
                    {
                        curve.AddVertexAt(curve.NumberOfVertices, new Point2d(closingPoint[i].X, closingPoint[i].Y), 0, 0, 0);
                    }
                }
                curve.Closed = true;
                polylines.Add(curve);
            }
            return polylines;
        }

        /// <summary>
        /// Returns true for any curve. For a Polyline, the new vertex takes p's own X and Y, and
        /// the closest point only chooses where it is inserted.
        /// </summary>
        public static bool AddVertex(Curve cv, Point3d p)
        {
            Polyline pl = cv as Polyline;
            if (pl != null)
            {
                Point3d cp = pl.GetClosestPointTo(p, false);
                double ind = pl.GetParameterAtPoint(cp);
                // Polyline parameters count vertices, so rounding up gives the index after the
                // segment's start: a closest point at parameter 2.4 puts the new vertex at index
                // 3, between vertices 2 and 3. A point at the very start goes in front at index 0,
                // and one at the very end goes after the last vertex.
                pl.AddVertexAt(ind == 0 ? 0 : ind == pl.EndParam ? pl.NumberOfVertices : (int)Math.Ceiling(ind), new Point2d(p.X, p.Y), 0, 0, 0);
            }
            else
            {
                Polyline3d pl3d = cv as Polyline3d;
                if (pl3d != null)
                {
                    Point3d cp = pl3d.GetClosestPointTo(p, false);
                    double ind = pl3d.GetParameterAtPoint(cp);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 0 for ObjectId.Null. Otherwise it opens the object for read in a transaction on
        /// the active document's database and measures it with Length(Curve), which also gives 0
        /// for anything that is not a curve.
        /// </summary>
        public static double Length(ObjectId id)
        {
            double r = 0;

            if (id != ObjectId.Null)
            {
                Document doc = Acap.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Transaction Tr;
                using (Tr = db.TransactionManager.StartTransaction())
                {
                    r = Length(Tr.GetObject(id, OpenMode.ForRead) as Curve);
                    Tr.Commit();
                }
            }
            return r;
        }

        /// <summary>
        /// Opens the object for read in a transaction on the working database, which may differ
        /// from the active document's, and measures it with Area(DBObject).
        /// </summary>
        public static double Area(ObjectId id)
        {
            double r = 0;
            Database db = HostApplicationServices.WorkingDatabase;
            Transaction Tr;
            using (Tr = db.TransactionManager.StartTransaction())
            {
                r = Area(Tr.GetObject(id, OpenMode.ForRead));
                Tr.Commit();
            }
            return r;
        }

        /// <summary>
        /// Gives the area of a curve or a region, and 0 for null or any other object.
        /// </summary>
        public static double Area(DBObject db)
        {
            if (db == null) return 0;
            Curve cv = db as Curve;
            if (cv != null) return cv.Area;

            Region rg = db as Region;
            if (rg != null) return rg.Area;

            return 0;
        }

        /// <summary>
        /// Types are matched exactly, so only Line, Polyline, Polyline2d, Polyline3d, Arc and
        /// Spline are measured. Any other type, including Circle, Ellipse and classes derived from
        /// those listed, returns 0.
        /// </summary>
        public static double Length(Curve cv)
        {
            if (cv == null) return 0;
            if (cv.GetType() == typeof(Line))
            {
                Line obline = (Line)cv;
                return obline.Length;

            }
            if (cv.GetType() == typeof(Polyline))
            {
                Polyline obline = (Polyline)cv;
                return obline.Length;

            }
            else if (cv.GetType() == typeof(Polyline2d))
            {
                Polyline2d obline = (Polyline2d)cv;
                return obline.Length;

            }
            else if (cv.GetType() == typeof(Polyline3d))
            {
                Polyline3d obline = (Polyline3d)cv;
                return obline.Length;
            }
            else if (cv.GetType() == typeof(Arc))
            {
                Arc obarc = (Arc)cv;
                return obarc.Length;
            }
            else if (cv.GetType() == typeof(Spline))
            {
                Spline spl = (Spline)cv;
                // A spline's length is the difference between the distances at its end and start
                // parameters.
                double a = spl.GetDistanceAtParameter(spl.StartParam);
                double b = spl.GetDistanceAtParameter(spl.EndParam);
                return b - a;
            }
            return 0;
        }

        /// <summary>
        /// Returns the angle between the two curves' directions at pt, in radians, folded into the
        /// range 0 to π. For example, directions of 350° and 10° differ by 340°, which folds to
        /// 20°.
        /// </summary>
        public static double InternalAngle(Curve cv1, Curve cv2, Point3d pt)
        {
            var a = 0.0;

            var angle1 = AngleAtPoint(cv1, pt);
            var angle2 = AngleAtPoint(cv2, pt);

            a = Math.Abs(angle1 - angle2);
            if (a > Math.PI) a = 2 * Math.PI - a;

            return a;
        }

        /// <summary>
        /// Samples a point at distance tolerance from the closest point, moving forward along the
        /// curve. Within 2*tolerance of the end, it samples backward instead, so the angle returned
        /// there points back toward the start. For example, on a curve of length 10, a point at 5
        /// samples at 5.000001, while a point at 10 samples at 9.999999. The angle is measured from
        /// pt itself, not from its projection.
        /// </summary>
        public static double AngleAtPoint(Curve cur, Point3d pt, double tolerance = 1e-6)
        {
            var d0 = cur.GetDistAtPoint(cur.GetClosestPointTo(pt, false));
            var d1 = 0.0;
            var pt0 = pt;
            if (d0 < cur.GetDistAtPoint(cur.EndPoint) - 2 * tolerance)
            {
                d1 = d0 + tolerance;
                pt0 = cur.GetPointAtDist(d1);
            }
            else
            {
                d1 = Math.Max(d0 - tolerance, cur.GetDistAtPoint(cur.StartPoint));
                pt0 = cur.GetPointAtDist(d1);
            }

            return Coords.Angle2d(pt, pt0);
        }

        public static double AngleOfSegment(Curve cur, Point3d vert)
        {
            //для сегмента кривой, образованного двумя соседними вершинами, находит угол с осью абсцисс
            var p1 = cur.GetParameterAtPoint(cur.GetClosestPointTo(vert, false));
            var p2 = 0.0;
            // A vertex at the start uses the first segment, one at the end uses the last, and any
            // other point uses the segment whose start parameter is the floor of its parameter.
            // For example, 2.4 gives segment 2 to 3, and an interior vertex at 2 gives the segment
            // that begins there. This relies on whole-number parameters at the vertices.
            if (p1 == cur.StartParam)
            {
                p2 = p1 + 1;
            }
            else if (p1 == cur.EndParam)
            {
                p2 = p1;
                p1 = p2 - 1;
            }
            else
            {
                p1 = Math.Floor(p1);
                p2 = p1 + 1;
            }
            return Coords.Angle2d(cur.GetPointAtParameter(p1), cur.GetPointAtParameter(p2));
        }

        /// <summary>
        /// True when Intersects finds at least one point of the given kind.
        /// </summary>
        public static bool IntersectP(DBObject db1, DBObject db2, Intersect itype = Intersect.OnBothOperands)
        {
            return Intersects(db1, db2, itype).Count > 0;
        }

        /// <summary>
        /// Stops at the first member of dbs that meets db, and returns false for an empty
        /// collection.
        /// </summary>
        public static bool IntersectP(DBObject db, DBObjectCollection dbs, Intersect itype)
        {
            bool intersects = false;
            foreach (DBObject dba in dbs)
            {
                intersects = Curves.IntersectP(dba, db, itype);
                if (intersects) break;
            }
            return intersects;
        }

        /// <summary>
        /// Returns the index of the first member of dbs that meets db, or -1 if none does.
        /// </summary>
        public static int IntersectWhere(DBObject db, DBObjectCollection dbs, Intersect itype)
        {
            int i = 0;
            foreach (DBObject dba in dbs)
            {
                if (Curves.IntersectP(dba, db, itype)) return i;
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Returns null when either object is not an Entity, and otherwise a collection that may be
        /// empty.
        /// </summary>
        public static Point3dCollection Intersects(DBObject db1, DBObject db2, Intersect itype = Intersect.OnBothOperands)
        {
            Entity ce1 = db1 as Entity;
            Entity ce2 = db2 as Entity;
            Point3dCollection p3c = new Point3dCollection();
            if (ce1 == null || ce2 == null)
            {
                return null;
            }
            ce1.IntersectWith(ce2, itype, p3c, IntPtr.Zero, IntPtr.Zero);
            return p3c;
        }
        /// <summary>
        /// Tests every unordered pair once, so n objects give n(n-1)/2 tests. A point already
        /// collected is not added again.
        /// </summary>
        public static Point3dCollection Intersects(DBObjectCollection dbs, Intersect itype = Intersect.OnBothOperands)
        {
            Point3dCollection p3c = new Point3dCollection();
            for (int i = 0; i < dbs.Count - 1; i++)
            {
                for (int j = i + 1; j < dbs.Count; j++)
                {
                    foreach (Point3d p3 in Intersects(dbs[i], dbs[j], itype))
                    {
                        if (!p3c.Contains(p3)) p3c.Add(p3);
                    }
                }

            }
            return p3c;
        }
        /// <summary>
        /// The points db shares with each member of dbs are merged into one collection through
        /// Maths.AddTo.
        /// </summary>
        public static Point3dCollection Intersects(DBObject db, DBObjectCollection dbs, Intersect itype = Intersect.OnBothOperands)
        {
            Point3dCollection p3c = new Point3dCollection();
            foreach (DBObject dba in dbs)
            {
                Maths.AddTo(ref p3c, Curves.Intersects(db, dba, itype), true);
            }
            return p3c;
        }
        /// <summary>
        /// Returns a boxed Point3d, or null when there is no intersection. In an extend mode, it
        /// returns the intersection nearest to the real geometry of the curve being extended, db1
        /// for ExtendThis and db2 for ExtendArgument. Otherwise it returns the first point found.
        /// </summary>
        public static Object FirstIntersects(DBObject db1, DBObject db2, Intersect itype = Intersect.OnBothOperands)
        {
            Point3dCollection p3c = new Point3dCollection();
            p3c = Curves.Intersects(db1, db2, itype);
            if (p3c != null && p3c.Count > 0)
            {
                if (itype == Intersect.ExtendThis || itype == Intersect.ExtendArgument)
                {

                    Curve cv1 = (itype == Intersect.ExtendThis ? db1 : db2) as Curve;
                    if (cv1 != null)
                    {
                        Point3d p3 = p3c[0];
                        double d = p3.DistanceTo(cv1.GetClosestPointTo(p3, false));
                        foreach (Point3d p4 in p3c)
                        {
                            if (p4.DistanceTo(cv1.GetClosestPointTo(p4, false)) < d)
                            {
                                p3 = p4;
                                d = p3.DistanceTo(cv1.GetClosestPointTo(p3, false));
                            }
                        }
                        return p3;
                    }
                }

                return p3c[0];
            }
            return null;
        }
        /// <summary>
        /// Chooses the offset side by area: a negative offset must not give a larger area, and a
        /// positive one must not give a smaller area. Zero returns a clone. When the API offsets to
        /// the wrong side, the opposite side is used. For example, if offset 1 on a curve of area
        /// 100 gives area 80, the result is recomputed with -1. Only the first curve of each result
        /// is used, and null is returned when nothing can be produced.
        /// </summary>
        public static Curve GetOffsetCurves(Curve cv, double offset)
        {
            if (offset == 0) return cv.Clone() as Curve;
            double a1 = cv.Area;
            DBObjectCollection dbs = cv.GetOffsetCurves(offset);
            Curve cv1 = null;
            // The side cv1 came from; a wrong area below is retried on the other side only.
            double side = offset;
            if (dbs.Count > 0)
            {
                cv1 = dbs[0] as Curve;
            }
            else
            {
                side = -offset;
                // When the requested side gives no curve, the opposite side is tried, and side
                // records which one supplied cv1.
                dbs = cv.GetOffsetCurves(-offset);
                if (dbs.Count > 0)
                {
                    cv1 = dbs[0] as Curve;
                }
            }
            if (cv1 != null)
            {
                if (offset < 0)
                {
                    if (cv1.Area > a1)
                    {
                        dbs = cv.GetOffsetCurves(-side);
                        if (dbs.Count > 0)
                        {
                            cv1 = dbs[0] as Curve;
                            return cv1;
                        }
                    }
                    else
                    {
                        return cv1;
                    }
                }
                else
                {
                    if (cv1.Area < a1)
                    {
                        dbs = cv.GetOffsetCurves(-side);
                        if (dbs.Count > 0)
                        {
                            cv1 = dbs[0] as Curve;
                            return cv1;
                        }
                    }
                    else
                    {
                        return cv1;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Rebuilds a Polyline with only straight segments. Straight segments keep their end
        /// vertex, while arc segments are sampled every min(mind, arc length / number) and then end
        /// on their vertex. For example, an arc of length 0.5 with the defaults gives a step of
        /// 0.05. Input that is not a Polyline, or that yields fewer than two points, returns null.
        /// </summary>
        public static Polyline Devide(Curve input, double mind = 0.1, double number = 10)
        {
            Polyline pl = new Polyline();
            Point3dCollection Devide_Points = new Point3dCollection();
            Polyline polyline = input as Polyline;
            if (polyline != null)
            {
                int n = polyline.NumberOfVertices;
                Devide_Points.Add(polyline.GetPoint3dAt(0));
                // d1 holds the parameter at the start of segment i-1 and goes up by one for each
                // segment.
                double d1 = polyline.GetParameterAtDistance(0);
                if (n > 1)
                {
                    for (int i = 1; i < n; i++)
                    {
                        if (polyline.GetBulgeAt(i - 1) == 0) Devide_Points.Add(polyline.GetPoint3dAt(i));
                        else
                        {
                            // The distance at the segment's start and the segment's length come
                            // from the distances at its two end parameters.
                            double distAt0 = polyline.GetDistanceAtParameter(d1);
                            double distLn = polyline.GetDistanceAtParameter(d1 + 1) - polyline.GetDistanceAtParameter(d1);
                            double d = Math.Min(mind, distLn / number);
                            double dis1 = d;
                            while (dis1 < distLn)
                            {
                                Devide_Points.Add(polyline.GetPointAtDist(distAt0 + dis1));
                                dis1 += d;
                            }
                            Devide_Points.Add(polyline.GetPoint3dAt(i));
                        }
                        d1 = d1 + 1;
                    }
                    // For a closed polyline, the segment from the last vertex back to the first is
                    // also added, so the point list ends on the first vertex again.
                    if (polyline.Closed)
                    {
                        if (polyline.GetBulgeAt(n - 1) == 0) Devide_Points.Add(polyline.GetPoint3dAt(0));
                        else
                        {
                            double distAt0 = polyline.GetDistanceAtParameter(d1);
                            double distLn = polyline.GetDistanceAtParameter(d1 + 1) - polyline.GetDistanceAtParameter(d1);
                            double d = Math.Min(mind, distLn / number);
                            double dis1 = d;
                            while (dis1 < distLn)
                            {
                                Devide_Points.Add(polyline.GetPointAtDist(distAt0 + dis1));
                                dis1 += d;
                            }
                            Devide_Points.Add(polyline.GetPoint3dAt(0));
                        }
                    }
                }
            }
            if (Devide_Points.Count > 1)
            {
                pl = new Polyline();
                // The collected points become the vertices of the new polyline through Coords.Set.
                Coords.Set(pl, Devide_Points, null);
            }
            else return null;
            return pl;
        }
    }
}
