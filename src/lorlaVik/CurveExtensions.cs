/*
 * Extension methods on AutoCAD curves that intersect a curve with a plane, compare the directions
 * of two curves, test whether they share an endpoint, and pass length and angle to the Curves and
 * Coords helpers; Angle is what IsCodirectionalTo compares.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;

namespace lorlaVik {
    public static class CurveExtensions {
        public static Point3d[] IntersectWith(this Curve cur, Plane p, Intersect its = Intersect.OnBothOperands) {
            using (var result = new Point3dCollection()) {
                    
                // The curve is projected onto the plane along its normal; if the projection is not
                // a Curve3d, the returned array is empty.
                var cvsv = cur.GetGeCurve().GetProjectedEntity( p, p.Normal) as Autodesk.AutoCAD.Geometry.Curve3d;

                if (cvsv is object)  {
                    using (var cu = Autodesk.AutoCAD.DatabaseServices.Curve.CreateFromGeCurve( cvsv)) {
                        // The original curve is intersected with its own projection, and the hits
                        // are collected in result.
                        cur.IntersectWith( cu, its, result, IntPtr.Zero, IntPtr.Zero);                        
                    }
                }
                    return result.ToArray();
                }
        }

        public static bool IsCodirectionalTo(this Curve cv, Curve cv1, double tol = 1e-6) {
            {
                var angl = cv.Angle();
                var angl1 = cv1.Angle();

                var dd = Math.Abs( angl - angl1);

                // A difference near a full turn is the same direction across the wrap point.
                if (dd > Math.PI*1.5)
                    dd = Math.PI*2 - dd;
                // Near-opposite directions are folded too, so antiparallel curves also match:
                // angles 0 and π+1e-7 give dd≈π, then 1e-7 < tol, so the result is true.
                if (dd > Math.PI*0.9)
                    dd = Math.Abs( dd - Math.PI);
                return (dd < tol);
            }
        }
        public static bool IsConnectedTo(this Curve cv, Curve cv1, double tol = 1e-6) {
            // Any of the four endpoint pairings within tol counts as connected.
            return cv1.StartPoint.DistanceTo( cv.StartPoint) <= tol
                   || cv1.StartPoint.DistanceTo( cv.EndPoint) <= tol
                   || cv1.EndPoint.DistanceTo( cv.StartPoint) <= tol
                   || cv1.EndPoint.DistanceTo( cv.EndPoint) <= tol;
        }

        public static double Length(this Curve cv) {
            return Curves.Length( cv);
        }

        public static double Angle(this Curve cv) {
            // Only the start and end points are used, so the shape of the curve between them does
            // not affect the angle.
            return Coords.Angle2d( cv.StartPoint, cv.EndPoint);
        }
    }
}
