// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry: points, vectors and 4x4 matrices with real maths.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public class Tolerance
    {
        public static Tolerance Global { get; } = new Tolerance();
        public double EqualPoint { get; } = 1e-10;
        public double EqualVector { get; } = 1e-12;
    }

    public struct Point3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }
        /// <summary>A point of the plane's own coordinates, in the world.</summary>
        public Point3d(Plane plane, Point2d p) : this(0, 0, 0) { this = new Point3d(p.X, p.Y, 0).TransformBy(Matrix3d.PlaneToWorld(plane)); }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
        public double DistanceTo(Point3d p) => GetVectorTo(p).Length;
        public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);
        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);
        public Point3d TransformBy(Matrix3d m) => m.Apply(X, Y, Z, 1).ToPoint();
        public Point3d RotateBy(double angle, Vector3d axis, Point3d center) => TransformBy(Matrix3d.Rotation(angle, axis, center));
        public Point3d Add(Vector3d v) => this + v;
        public Point2d Convert2d(Plane plane) => new Point2d(X, Y);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => b.GetVectorTo(a);
        public static Point3d operator *(Matrix3d m, Point3d p) => p.TransformBy(m);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object o) => o is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() * 7 ^ Z.GetHashCode() * 13;
        public double[] ToArray() => new[] { X, Y, Z };
        public override string ToString() => "(" + X + "," + Y + "," + Z + ")";
    }

    public struct Point2d
    {
        public double X { get; }
        public double Y { get; }
        public Point2d(double x, double y) { X = x; Y = y; }
        public static Point2d Origin => new Point2d(0, 0);
        public double DistanceTo(Point2d p) => Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));
        public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);
        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);
        public override bool Equals(object o) => o is Point2d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() * 7;
        public override string ToString() => "(" + X + "," + Y + ")";
    }

    public struct Vector2d
    {
        public double X { get; }
        public double Y { get; }
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public double Angle { get { var a = Math.Atan2(Y, X); return a < 0 ? a + 2 * Math.PI : a; } }
    }

    public struct Vector3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Plane plane, Vector2d v) : this(0, 0, 0) { this = new Vector3d(v.X, v.Y, 0).TransformBy(Matrix3d.PlaneToWorld(plane.Normal)); }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vector3d GetNormal() { var l = Length; return l == 0 ? this : this / l; }
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public Vector3d TransformBy(Matrix3d m) => m.Apply(X, Y, Z, 0).ToVector();
        public Vector3d RotateBy(double angle, Vector3d axis) => TransformBy(Matrix3d.Rotation(angle, axis, Point3d.Origin));
        public Vector3d DivideBy(double d) => this / d;
        public Vector3d Add(Vector3d v) => this + v;
        public Point3d ToPoint() => new Point3d(X, Y, Z);
        public double GetAngleTo(Vector3d v)
        {
            var l = Length * v.Length;
            return l == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / l)));
        }
        /// <summary>Angle of the vector projected on the plane, counter-clockwise from the plane's X axis.</summary>
        public double AngleOnPlane(Plane plane)
        {
            var n = plane.Normal.GetNormal();
            var x = n.GetPerpendicularVector();
            var y = n.CrossProduct(x);
            var a = Math.Atan2(DotProduct(y), DotProduct(x));
            return a < 0 ? a + 2 * Math.PI : a;
        }
        public Vector3d GetPerpendicularVector()
        {
            // AutoCAD's arbitrary axis rule, so the world XY plane keeps its X axis.
            var n = GetNormal();
            return (Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? YAxis.CrossProduct(n) : ZAxis.CrossProduct(n)).GetNormal();
        }
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double d) => new Vector3d(a.X * d, a.Y * d, a.Z * d);
        public static Vector3d operator *(double d, Vector3d a) => a * d;
        public static Vector3d operator /(Vector3d a, double d) => new Vector3d(a.X / d, a.Y / d, a.Z / d);
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public override bool Equals(object o) => o is Vector3d v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() * 7 ^ Z.GetHashCode() * 13;
        public override string ToString() => "(" + X + "," + Y + "," + Z + ")";
    }

    public struct Scale3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Scale3d(double s) : this(s, s, s) { }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public class Plane : System.IDisposable
    {
        public void Dispose() { }
        public Point3d PointOnPlane { get; }
        public Vector3d Normal { get; }
        public Plane() : this(Point3d.Origin, Vector3d.ZAxis) { }
        public Plane(Point3d origin, Vector3d normal) { PointOnPlane = origin; Normal = normal; }
    }

    /// <summary>Row-major 4x4 matrix; points are columns (p' = M p), as in AutoCAD.</summary>
    public struct Matrix3d
    {
        readonly double[] _m;
        Matrix3d(double[] m) { _m = m; }
        double[] M => _m ?? Identity._m;
        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
        public double this[int r, int c] => M[r * 4 + c];

        internal (double x, double y, double z) Apply(double x, double y, double z, double w)
        {
            var m = M;
            return (m[0] * x + m[1] * y + m[2] * z + m[3] * w,
                    m[4] * x + m[5] * y + m[6] * z + m[7] * w,
                    m[8] * x + m[9] * y + m[10] * z + m[11] * w);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a[i, k] * b[k, j];
            return new Matrix3d(r);
        }

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        public static Matrix3d Scaling(double s, Point3d c) =>
            Displacement(c.GetAsVector()) * new Matrix3d(new double[] { s, 0, 0, 0, 0, s, 0, 0, 0, 0, s, 0, 0, 0, 0, 1 }) * Displacement(-c.GetAsVector());

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d c)
        {
            var n = axis.GetNormal();
            double cs = Math.Cos(angle), sn = Math.Sin(angle), t = 1 - cs;
            double x = n.X, y = n.Y, z = n.Z;
            var r = new Matrix3d(new double[]
            {
                t * x * x + cs, t * x * y - sn * z, t * x * z + sn * y, 0,
                t * x * y + sn * z, t * y * y + cs, t * y * z - sn * x, 0,
                t * x * z - sn * y, t * y * z + sn * x, t * z * z + cs, 0,
                0, 0, 0, 1,
            });
            return Displacement(c.GetAsVector()) * r * Displacement(-c.GetAsVector());
        }

        public static Matrix3d AlignCoordinateSystem(Point3d o1, Vector3d x1, Vector3d y1, Vector3d z1,
            Point3d o2, Vector3d x2, Vector3d y2, Vector3d z2) =>
            AlignToWorld(o2, x2, y2, z2) * AlignToWorld(o1, x1, y1, z1).Inverse();

        static Matrix3d AlignToWorld(Point3d o, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });

        /// <summary>Maps the plane's own coordinates (arbitrary axis rule) to the world.</summary>
        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            var z = normal.GetNormal();
            var x = z.GetPerpendicularVector();
            return AlignToWorld(Point3d.Origin, x, z.CrossProduct(x), z);
        }
        public static Matrix3d PlaneToWorld(Plane plane) =>
            Displacement(plane.PointOnPlane.GetAsVector()) * PlaneToWorld(plane.Normal);


        public Matrix3d Inverse()
        {
            // Gauss-Jordan elimination with partial pivoting.
            var a = (double[])M.Clone();
            var inv = (double[])Identity._m.Clone();
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
                if (Math.Abs(a[p * 4 + c]) < 1e-15) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
                for (int k = 0; k < 4; k++)
                {
                    (a[c * 4 + k], a[p * 4 + k]) = (a[p * 4 + k], a[c * 4 + k]);
                    (inv[c * 4 + k], inv[p * 4 + k]) = (inv[p * 4 + k], inv[c * 4 + k]);
                }
                var d = a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    var f = a[r * 4 + c];
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            return new Matrix3d(inv);
        }
    }

    internal static class TupleExt
    {
        public static Point3d ToPoint(this (double x, double y, double z) t) => new Point3d(t.x, t.y, t.z);
        public static Vector3d ToVector(this (double x, double y, double z) t) => new Vector3d(t.x, t.y, t.z);
    }

    public class Point3dCollection : List<Point3d>, System.IDisposable
    {
        public void Dispose() { }
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] pts) : base(pts) { }
    }
    public class Point2dCollection : List<Point2d>
    {
        public Point2dCollection() { }
        public Point2dCollection(Point2d[] pts) : base(pts) { }
    }
    public class DoubleCollection : List<double>
    {
        public DoubleCollection() { }
        public DoubleCollection(double[] v) : base(v) { }
        public DoubleCollection(int capacity) : base(capacity) { }
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>Geometry-library curves are not computed by the stand-in.</summary>
    public abstract class Entity3d
    {
        public Entity3d GetProjectedEntity(Plane plane, Vector3d direction) => throw new Runtime.Exception(Runtime.ErrorStatus.NotImplementedYet);
    }
    public abstract class Curve3d : Entity3d { }
}
