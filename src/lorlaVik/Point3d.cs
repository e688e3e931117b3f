/*
 * Extension helpers for AutoCAD points: copying a Point3dCollection to an array, converting points
 * between the active editor's current UCS and WCS, planar polar offsets that keep Z, and fetching
 * a collection's last point.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
namespace lorlaVik
{
    public static class Point3dExtensions
    {
        public static Point3d[] ToArray(this Point3dCollection pts)
        {
            Point3d[] Pts = new Point3d[pts.Count];

            pts.CopyTo(Pts, 0);

            return Pts;
        }

        /// <summary>
        /// CurrentUserCoordinateSystem maps UCS to WCS, so pt is treated as a UCS point; ToUCS
        /// applies the inverse.
        /// </summary>
        public static Point3d ToWCS(this Point3d pt)
        {
            return pt.TransformBy(Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);
        }
        public static Point3d ToUCS(this Point3d pt)
        {
            return pt.TransformBy(Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem.Inverse());
        }
        /// <summary>
        /// The angle is in radians in the XY plane: from (1,1,5) with angle 0 and distance 2, the
        /// result is (3,1,5).
        /// </summary>
        public static Point3d Polar(this Point3d basepoint, double angle, double distance)
        {
            return new Point3d(basepoint.X + distance * Math.Cos(angle)  , basepoint.Y + distance * Math.Sin(angle), basepoint.Z);
        }
        /// <summary>
        /// Ignores Z and returns the XY direction from pt1 to pt2 as given by Vector2d.Angle.
        /// </summary>
        public static double GetAngleTo(this Point3d pt1, Point3d pt2)
        {
            Vector2d vec = new Vector2d(pt2.X - pt1.X, pt2.Y - pt1.Y);
            return vec.Angle;
        }
        public static Point3d Polar(this Point3d basepoint, Point3d pt, double distance)
        {
            double angle = GetAngleTo(basepoint,  pt);
            return new Point3d(basepoint.X + distance * Math.Cos(angle), basepoint.Y + distance * Math.Sin(angle), basepoint.Z);
        }
    }
    public static class Point3dCollectionExtensions
    {
        /// <summary>
        /// An empty collection makes the index -1, and the resulting error is rethrown with the
        /// message PointListCount = 0.
        /// </summary>
        public static Point3d Last(this Point3dCollection pts)
        {
            try
            {
                return pts[pts.Count-1];
            }
            catch
            {
                throw new Exception("PointListCount = 0");
            }
        }
    }




}
