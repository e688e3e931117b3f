// Stand-in for AutoCAD's curves (Line, Polyline, Arc, Circle and the rarer kinds): each is a chain
// of line and arc pieces, measured with real geometry in the XY plane.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>One piece of a curve: a line from A to B, or an arc when Sweep is nonzero.</summary>
    internal struct Piece
    {
        public Point3d A, B, C; public double R, Start, Sweep;
        public bool IsArc => Sweep != 0;
        public double Length => IsArc ? Math.Abs(Sweep) * R : A.DistanceTo(B);
        public Point3d At(double t) => IsArc
            ? C + new Vector3d(Math.Cos(Start + Sweep * t), Math.Sin(Start + Sweep * t), 0) * R
            : A + A.GetVectorTo(B) * t;
        /// <summary>Closest t; unbounded for a line when extend is set.</summary>
        public double Closest(Point3d p, bool extend)
        {
            if (!IsArc)
            {
                var v = A.GetVectorTo(B); var l2 = v.DotProduct(v);
                var t = l2 == 0 ? 0 : A.GetVectorTo(p).DotProduct(v) / l2;
                return extend ? t : Math.Max(0, Math.Min(1, t));
            }
            var a = Math.Atan2(p.Y - C.Y, p.X - C.X);
            double best = 0, bd = double.MaxValue;
            foreach (var cand in new[] { 0.0, 1.0, Norm((a - Start) / Sweep, Sweep) })
                if (cand >= 0 && cand <= 1 && At(cand).DistanceTo(p) < bd) { bd = At(cand).DistanceTo(p); best = cand; }
            return best;
        }
        static double Norm(double t, double sweep)
        {
            // Brings an angle fraction into one turn in the sweep's direction.
            var turn = 2 * Math.PI / Math.Abs(sweep);
            while (t < 0) t += turn;
            while (t > turn) t -= turn;
            return t;
        }
        public static Piece Line(Point3d a, Point3d b) => new Piece { A = a, B = b };
        public static Piece Arc(Point3d c, double r, double start, double sweep) =>
            new Piece { C = c, R = r, Start = start, Sweep = sweep, A = c + new Vector3d(Math.Cos(start), Math.Sin(start), 0) * r, B = c + new Vector3d(Math.Cos(start + sweep), Math.Sin(start + sweep), 0) * r };
        /// <summary>A polyline segment from a to b with a bulge (tan of a quarter of the sweep).</summary>
        public static Piece Bulged(Point3d a, Point3d b, double bulge)
        {
            if (bulge == 0) return Line(a, b);
            var sweep = 4 * Math.Atan(bulge);
            var chord = a.DistanceTo(b);
            var r = chord / (2 * Math.Sin(Math.Abs(sweep) / 2));
            var mid = a + a.GetVectorTo(b) * 0.5;
            var n = new Vector3d(-(b.Y - a.Y), b.X - a.X, 0).GetNormal();
            var d = r * Math.Cos(sweep / 2) * Math.Sign(bulge);
            var c = mid + n * d;
            return Arc(c, r, Math.Atan2(a.Y - c.Y, a.X - c.X), sweep);
        }
    }

    public abstract class Curve : Entity
    {
        internal abstract List<Piece> Pieces { get; }
        /// <summary>Parameter at the start of piece i; pieces run over equal parameter spans by default.</summary>
        internal virtual double ParamOf(int piece, double t) => piece + t;
        internal virtual (int, double) PieceOf(double param)
        {
            var n = Pieces.Count;
            var i = Math.Max(0, Math.Min(n - 1, (int)Math.Floor(param)));
            return (i, param - i);
        }
        public virtual double StartParam => 0;
        public virtual double EndParam => Pieces.Count;
        public virtual bool Closed { get; set; }
        public bool IsPeriodic => false;
        public Point3d StartPoint => Pieces[0].At(0);
        public Point3d EndPoint => Pieces[Pieces.Count - 1].At(1);
        /// <summary>
        /// Area throws here for every curve but Circle and Polyline, while AutoCAD also gives the
        /// area of an arc or an ellipse.
        /// </summary>
        public virtual double Area => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);

        public Point3d GetPointAtParameter(double param) { var (i, t) = PieceOf(param); return Pieces[i].At(t); }
        public double GetDistanceAtParameter(double param)
        {
            var (i, t) = PieceOf(param);
            return Pieces.Take(i).Sum(x => x.Length) + Pieces[i].Length * t;
        }
        public double GetParameterAtDistance(double dist)
        {
            if (dist < -1e-9 || dist > Pieces.Sum(x => x.Length) + 1e-9) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            for (int i = 0; i < Pieces.Count; i++)
            {
                var l = Pieces[i].Length;
                if (dist <= l + 1e-12 || i == Pieces.Count - 1) return ParamOf(i, l == 0 ? 0 : Math.Min(1, dist / l));
                dist -= l;
            }
            return EndParam;
        }
        public Point3d GetPointAtDist(double dist) => GetPointAtParameter(GetParameterAtDistance(dist));
        public double GetParameterAtPoint(Point3d p)
        {
            var (i, t, d) = Nearest(p, false);
            if (d > 1e-6) throw new Runtime.Exception(ErrorStatus.PointNotOnEntity);
            return ParamOf(i, t);
        }
        public double GetDistAtPoint(Point3d p) => GetDistanceAtParameter(GetParameterAtPoint(p));
        /// <summary>
        /// Extension is honoured only for a Line here; AutoCAD also extends other curves, such as
        /// an arc to its full circle.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d p, bool extend) { var (i, t, _) = Nearest(p, extend && this is Line); return Pieces[i].At(t); }
        /// <summary>
        /// The direction is ignored here, whereas AutoCAD projects the curve along it before
        /// finding the closest point.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d p, Vector3d direction, bool extend) => GetClosestPointTo(p, extend);
        (int, double, double) Nearest(Point3d p, bool extend)
        {
            int bi = 0; double bt = 0, bd = double.MaxValue;
            for (int i = 0; i < Pieces.Count; i++)
            {
                var t = Pieces[i].Closest(p, extend);
                var d = Pieces[i].At(t).DistanceTo(p);
                if (d < bd) { bd = d; bi = i; bt = t; }
            }
            return (bi, bt, bd);
        }
        internal override double PickDistance(Point3d p) => GetClosestPointTo(p, false).DistanceTo(p);
        public override Extents3d GeometricExtents =>
            Extents3d.Of(Pieces.SelectMany(x => Enumerable.Range(0, 17).Select(k => x.At(k / 16.0))));
        /// <summary>
        /// These operations all throw here, while AutoCAD carries them out.
        /// </summary>
        public virtual DBObjectCollection GetOffsetCurves(double offset) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public virtual DBObjectCollection GetSplitCurves(Point3dCollection points) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public virtual DBObjectCollection GetSplitCurves(DoubleCollection parameters) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public virtual void Extend(bool extendStart, Point3d toPoint) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public virtual void Extend(double newParameter) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public virtual Geometry.Curve3d GetGeCurve() => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public static Curve CreateFromGeCurve(Geometry.Curve3d c) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public virtual void JoinEntity(Entity e) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);

        /// <summary>Points where two chains of pieces meet; lines are taken as unbounded where type says so.</summary>
        public override void IntersectWith(Entity e, Intersect type, Point3dCollection points, IntPtr thisGs, IntPtr otherGs)
        {
            if (!(e is Curve other)) throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
            // Only curve against curve works here and only lines are extended, all in the XY
            // plane; AutoCAD intersects other entities too, in 3D, and extends arcs as well.
            bool extThis = (type == Intersect.ExtendThis || type == Intersect.ExtendBoth) && this is Line;
            bool extOther = (type == Intersect.ExtendArgument || type == Intersect.ExtendBoth) && other is Line;
            foreach (var a in Pieces) foreach (var b in other.Pieces)
                foreach (var p in Cross(a, b, extThis, extOther))
                    if (!points.Any(q => q.DistanceTo(p) < 1e-9)) points.Add(p);
        }
        static IEnumerable<Point3d> Cross(Piece a, Piece b, bool extA, bool extB)
        {
            if (a.IsArc && !b.IsArc) return Cross(b, a, extB, extA);
            if (!a.IsArc && !b.IsArc)
            {
                var r = a.A.GetVectorTo(a.B); var s = b.A.GetVectorTo(b.B);
                var den = r.X * s.Y - r.Y * s.X;
                if (Math.Abs(den) < 1e-12) return new Point3d[0];
                var q = a.A.GetVectorTo(b.A);
                var t = (q.X * s.Y - q.Y * s.X) / den; var u = (q.X * r.Y - q.Y * r.X) / den;
                return (extA || In(t)) && (extB || In(u)) ? new[] { a.At(t) } : new Point3d[0];
            }
            // The first piece (a line, or an arc against an arc) is cut by b's circle.
            var hits = new List<Point3d>();
            if (!a.IsArc)
            {
                var d = a.A.GetVectorTo(a.B); var f = b.C.GetVectorTo(a.A);
                double qa = d.DotProduct(d), qb = 2 * f.DotProduct(d), qc = f.DotProduct(f) - b.R * b.R;
                var disc = qb * qb - 4 * qa * qc;
                if (disc < 0 || qa == 0) return hits;
                foreach (var t in new[] { (-qb - Math.Sqrt(disc)) / (2 * qa), (-qb + Math.Sqrt(disc)) / (2 * qa) })
                    if (extA || In(t)) hits.Add(a.At(t));
            }
            else
            {
                var dv = a.C.GetVectorTo(b.C); var dist = dv.Length;
                if (dist == 0 || dist > a.R + b.R || dist < Math.Abs(a.R - b.R)) return hits;
                var x = (dist * dist + a.R * a.R - b.R * b.R) / (2 * dist);
                var h = Math.Sqrt(Math.Max(0, a.R * a.R - x * x));
                var m = a.C + dv * (x / dist); var n = new Vector3d(-dv.Y, dv.X, 0) / dist;
                foreach (var p in new[] { m + n * h, m - n * h })
                    if (a.At(a.Closest(p, false)).DistanceTo(p) < 1e-7) hits.Add(p);
            }
            return hits.Where(p => b.At(b.Closest(p, extB)).DistanceTo(p) < 1e-7);
        }
        static bool In(double t) => t >= -1e-9 && t <= 1 + 1e-9;
    }

    public class Line : Curve
    {
        public Line() { }
        public Line(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public new Point3d StartPoint { get; set; }
        public new Point3d EndPoint { get; set; }
        public Vector3d Delta => StartPoint.GetVectorTo(EndPoint);
        public double Length => Delta.Length;
        public double Angle { get { var a = Math.Atan2(Delta.Y, Delta.X); return a < 0 ? a + 2 * Math.PI : a; } }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        internal override List<Piece> Pieces => new List<Piece> { Piece.Line(StartPoint, EndPoint) };
        internal override double ParamOf(int piece, double t) => t * Length;
        internal override (int, double) PieceOf(double param) => (0, Length == 0 ? 0 : param / Length);
        public override double EndParam => Length;
        public override void TransformBy(Matrix3d m) { StartPoint = StartPoint.TransformBy(m); EndPoint = EndPoint.TransformBy(m); }
        internal override string Describe() => "Line from " + StartPoint + " to " + EndPoint;
    }

    public class Arc : Curve
    {
        public Arc() { }
        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        { Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double TotalAngle { get { var s = EndAngle - StartAngle; while (s <= 0) s += 2 * Math.PI; return s; } }
        public double Length => TotalAngle * Radius;
        internal override List<Piece> Pieces => new List<Piece> { Piece.Arc(Center, Radius, StartAngle, TotalAngle) };
        internal override double ParamOf(int piece, double t) => StartAngle + t * TotalAngle;
        internal override (int, double) PieceOf(double param) => (0, (param - StartAngle) / TotalAngle);
        public override double StartParam => StartAngle;
        public override double EndParam => StartAngle + TotalAngle;
        public override void TransformBy(Matrix3d m)
        {
            StartAngle = TransformAngle(StartAngle, m); EndAngle = TransformAngle(EndAngle, m);
            Radius *= ScaleOf(m); Center = Center.TransformBy(m);
        }
        internal override string Describe() => "Arc center " + Center + " radius " + Radius;
    }

    public class Circle : Curve
    {
        public Circle() { }
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Normal = normal; Radius = radius; }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public override bool Closed { get => true; set { } }
        public override double Area => Math.PI * Radius * Radius;
        internal override List<Piece> Pieces => new List<Piece> { Piece.Arc(Center, Radius, 0, 2 * Math.PI) };
        internal override double ParamOf(int piece, double t) => t * 2 * Math.PI;
        internal override (int, double) PieceOf(double param) => (0, param / (2 * Math.PI));
        public override double EndParam => 2 * Math.PI;
        public override void TransformBy(Matrix3d m) { Radius *= ScaleOf(m); Center = Center.TransformBy(m); }
        internal override string Describe() => "Circle center " + Center + " radius " + Radius;
    }

    /// <summary>A lightweight polyline: 2D vertices with bulges at an elevation.</summary>
    public class Polyline : Curve
    {
        List<Point2d> _pts = new List<Point2d>();
        List<double> _bulges = new List<double>();
        public Polyline() { }
        public Polyline(int vertices) { }
        public int NumberOfVertices => _pts.Count;
        public double Elevation { get; set; }
        public double ConstantWidth { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public override bool Closed { get; set; }
        public double Length => Pieces.Sum(p => p.Length);
        public void AddVertexAt(int index, Point2d p, double bulge, double startWidth, double endWidth)
        { _pts.Insert(index, p); _bulges.Insert(index, bulge); }
        public void RemoveVertexAt(int index) { _pts.RemoveAt(index); _bulges.RemoveAt(index); }
        public Point2d GetPoint2dAt(int i) => _pts[i];
        public Point3d GetPoint3dAt(int i) => new Point3d(_pts[i].X, _pts[i].Y, Elevation);
        public void SetPointAt(int i, Point2d p) => _pts[i] = p;
        public double GetBulgeAt(int i) => _bulges[i];
        public void SetBulgeAt(int i, double b) => _bulges[i] = b;
        public override double Area
        {
            get
            {
                double a = 0;
                // Bulges are ignored here, so arc segments count as their chords, unlike AutoCAD.
                for (int i = 0; i < _pts.Count; i++) { var p = _pts[i]; var q = _pts[(i + 1) % _pts.Count]; a += p.X * q.Y - q.X * p.Y; }
                return Math.Abs(a / 2);
            }
        }
        internal override List<Piece> Pieces
        {
            get
            {
                var l = new List<Piece>();
                int n = Closed ? _pts.Count : _pts.Count - 1;
                for (int i = 0; i < n; i++) l.Add(Piece.Bulged(GetPoint3dAt(i), GetPoint3dAt((i + 1) % _pts.Count), _bulges[i]));
                if (l.Count == 0 && _pts.Count == 1) l.Add(Piece.Line(GetPoint3dAt(0), GetPoint3dAt(0)));
                return l;
            }
        }
        protected override void CopyOwnedLists() { _pts = new List<Point2d>(_pts); _bulges = new List<double>(_bulges); }
        /// <summary>Vertices move with the transform; a mirror flips the bulges.</summary>
        public override void TransformBy(Matrix3d m)
        {
            for (int i = 0; i < _pts.Count; i++)
            {
                var p = GetPoint3dAt(i).TransformBy(m);
                _pts[i] = new Point2d(p.X, p.Y);
                Elevation = p.Z;
            }
            // Normal is left as it was here and Elevation takes the Z of the last vertex, while
            // AutoCAD turns the normal with the matrix.
            var x = Vector3d.XAxis.TransformBy(m); var y = Vector3d.YAxis.TransformBy(m);
            if (x.X * y.Y - x.Y * y.X < 0) _bulges = _bulges.Select(b => -b).ToList();
        }
        internal override string Describe() => "Polyline " + string.Join(" ", _pts.Select(p => p.ToString()));
    }

    public class Ellipse : Curve
    {
        public Ellipse() { }
        /// <summary>
        /// Every argument is ignored here, and measuring the ellipse throws, while AutoCAD builds
        /// the ellipse from them.
        /// </summary>
        public Ellipse(Point3d center, Vector3d normal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle) { }
        internal override List<Piece> Pieces => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
    }

    public class Spline : Curve
    {
        public Spline() { }
        readonly List<Point3d> _fit = new List<Point3d>();
        public Spline(Point3dCollection fitPoints, Vector3d startTangent, Vector3d endTangent, int order, double fitTolerance) { _fit.AddRange(fitPoints); }
        /// <summary>
        /// The arguments are ignored here, unlike AutoCAD, which builds the spline from its control
        /// points, knots and weights.
        /// </summary>
        public Spline(int degree, bool rational, bool closed, bool periodic, Point3dCollection controlPoints, DoubleCollection knots, DoubleCollection weights, double controlPointTolerance, double knotTolerance) { }
        public int NumFitPoints => _fit.Count;
        public Point3d GetFitPointAt(int i) => i >= 0 && i < _fit.Count ? _fit[i] : throw new Runtime.Exception(ErrorStatus.InvalidIndex);
        internal override List<Piece> Pieces => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
    }

    public class Vertex2d : Entity
    {
        public Vertex2d() { }
        /// <summary>
        /// Bulge, widths and tangent are ignored here and only the position is kept, unlike
        /// AutoCAD.
        /// </summary>
        public Vertex2d(Point3d position, double bulge, double startWidth, double endWidth, double tangent) { Position = position; }
        public Point3d Position { get; set; }
    }
    public class PolylineVertex3d : Entity
    {
        public PolylineVertex3d() { }
        public PolylineVertex3d(Point3d position) { Position = position; }
        public Point3d Position { get; set; }
    }

    /// <summary>Old-style polylines own their vertices; reading DWG files that hold them is not done here.</summary>
    public class Polyline2d : Curve, IEnumerable
    {
        internal override List<Piece> Pieces => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        /// <summary>
        /// Enumerating gives no vertices here, and Length and AppendVertex throw, unlike AutoCAD,
        /// where these work on the owned vertices.
        /// </summary>
        public IEnumerator GetEnumerator() => Enumerable.Empty<ObjectId>().GetEnumerator();
        public double Length => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public ObjectId AppendVertex(Entity vertex) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
    }

    public class Polyline3d : Curve, IEnumerable
    {
        internal override List<Piece> Pieces => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        /// <summary>
        /// As with Polyline2d, no vertices are enumerated here and length and appending throw.
        /// </summary>
        public IEnumerator GetEnumerator() => Enumerable.Empty<ObjectId>().GetEnumerator();
        public double Length => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
        public ObjectId AppendVertex(Entity vertex) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
    }
}
