/*
 * Checks the lorlaVik geometry helpers (Coords, Curves and the IsCodirectionalTo extension) on
 * small hand-built entities. Each test first opens an empty session so the helpers run with a
 * fresh drawing, and polylines are built from x,y pairs through Curves.FromVertexs.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using lorlaVik;
using Xunit;

namespace RALNOVAN.Tests
{
    /// <summary>The lorlaVik geometry helpers on plain curves, with a fresh drawing open.</summary>
    public class GeometryTests
    {
        public GeometryTests() => Cad.Session("");

        /// <summary>
        /// Takes x,y pairs, so xy must hold an even count.
        /// </summary>
        static Polyline Pline(params double[] xy)
        {
            var pts = new Point3dCollection();
            for (int i = 0; i < xy.Length; i += 2) pts.Add(new Point3d(xy[i], xy[i + 1], 0));
            return Curves.FromVertexs(pts);
        }

        static Point3d[] Vertices(Polyline p) =>
            Enumerable.Range(0, p.NumberOfVertices).Select(p.GetPoint3dAt).ToArray();

        [Fact]
        public void Set_MovesCirclesAndOtherEntitiesAndLeavesThePointsAlone()
        {
            var c = new Circle(new Point3d(0, 0, 0), Vector3d.ZAxis, 2);
            var pts = new Point3dCollection { new Point3d(5, 6, 0) };
            // Set moves the circle's center to the first point and leaves pts as it was.
            Coords.Set(c, pts, null);
            Assert.Equal(new Point3d(5, 6, 0), c.Center);
            Assert.Single(pts);

            // An arc is read and set by its box: the box corner goes to the first point.
            var a = new Arc(new Point3d(0, 0, 0), 1, 0, Math.PI / 2);
            // Get gives five points for a quarter arc; shifting them all by (10,20) moves the
            // center from the origin to (10,20).
            pts = Coords.Get(a);
            Assert.Equal(5, pts.Count);
            var moved = new Point3dCollection(pts.Cast<Point3d>().Select(p => p + new Vector3d(10, 20, 0)).ToArray());
            Coords.Set(a, moved, null);
            Assert.True(a.Center.DistanceTo(new Point3d(10, 20, 0)) < 1e-9);
            Assert.Equal(5, moved.Count);
        }

        [Fact]
        public void GetOffsetVertexs_GivesEachVertexOnce()
        {
            // A two-segment polyline gives its three vertices, none repeated.
            var pts = Coords.GetOffsetVertexs(Pline(0, 0, 10, 0, 10, 10));
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0) }, pts.Cast<Point3d>());
        }

        [Fact]
        public void IsCodirectionalTo_HoldsAcrossTheAngleWrap()
        {
            // The two lines point just below and just above angle 0, so their angles fall at
            // opposite ends of the full turn yet count as one direction.
            var below = new Line(new Point3d(0, 0, 0), new Point3d(10, -1e-9, 0));
            var above = new Line(new Point3d(0, 0, 0), new Point3d(10, 1e-9, 0));
            Assert.True(below.IsCodirectionalTo(above));
        }

        [Fact]
        public void SplitCurveByCurve_ApartGivesNothing()
        {
            Assert.Empty(Curves.SplitCurveByCurve(Pline(0, 0, 10, 0), Pline(0, 5, 10, 5)));
        }

        [Fact]
        public void AddVertex_PastTheEndGoesAfterTheLastVertex()
        {
            var pl = Pline(0, 0, 10, 0);
            // 15,0 lies beyond the end at 10,0, so the new vertex is appended.
            Curves.AddVertex(pl, new Point3d(15, 0, 0));
            Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(15, 0, 0) }, Vertices(pl));
        }
    }
}
