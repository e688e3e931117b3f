/*
 * Orders or picks items from curve collections, point collections and tables, and turns tables and
 * string grids into tab- and newline-separated text. The collection orderings modify the
 * collection passed in. The sorts use exchange loops that compare each position with every later
 * one, so their cost grows with the square of the count. The single-pick methods scan once and,
 * because they use strict comparisons, keep the earliest item on ties. Distances come from
 * Point3d.DistanceTo: to the closest point on each curve, or to the midpoint of each entity's
 * bounds.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lorlaVik
{
    public class Sorts
    {
        /// <summary>
        /// 集合按最大的进行排序。
        /// </summary>
        /// <param name="objs">集</param>
        public static void LargestFirst(DBObjectCollection objs)
        {
            // This does not fully sort: it only moves the object with the largest Curves.Area
            // value to index 0 and leaves the others in their current order. With areas [3, 9, 5]
            // the order becomes [9, 3, 5].
            if (objs.Count > 1)
            {
                double area = Curves.Area(objs[0]);
                var first = objs[0];
                foreach (DBObject obj in objs)
                {
                    double temp = Curves.Area(obj);
                    // A strict comparison, so on a tie the earliest object keeps first place.
                    if (temp > area)
                    {
                        area = temp;
                        first = obj;
                    }
                }
                objs.Remove(first);
                objs.Insert(0, first);
            }
        }

        /// <summary>
        /// 集合按离p点，最近的进行排序。
        /// </summary>
        /// <param name="p">当前点</param>
        /// <param name="dbs">集</param>
        public static void Near(Point3d p, DBObjectCollection dbs)
        {
            if (dbs.Count < 2)
            {
                return;
            }
            // Each pass leaves position i holding the curve closest to p among positions i and
            // later, giving ascending distance. Every member must be a Curve.
            for (int i = 0; i < dbs.Count - 1; i++)
            {
                for (int j = i + 1; j < dbs.Count; j++)
                {
                    Curve d1 = dbs[j] as Curve;
                    Curve d2 = dbs[i] as Curve;
                    // GetClosestPointTo with extend false measures to the curve itself, not to its
                    // extension. For example, a line from (10,0) to (20,0) is 10 away from p =
                    // (0,0), not 0.
                    if (p.DistanceTo(d2.GetClosestPointTo(p, false)) > p.DistanceTo(d1.GetClosestPointTo(p, false)))
                    {
                        DBObject temp = dbs[i];
                        dbs[i] = dbs[j];
                        dbs[j] = temp;
                    }
                }
            }
        }

        /// <summary>
        /// 将datatable转成字符串
        /// </summary>
        /// <param name="datas">当前表</param>
        /// <returns></returns>
        public static string ContentToString(System.Data.DataTable datas)
        {
            List<string> lines = new List<string>();
            for (int i = 0; i < datas.Rows.Count; i++)
            {
                List<string> cells = new List<string>();
                for (int j = 0; j < datas.Columns.Count; j++)
                {
                    // Each row becomes one line of tab-separated cell texts, and rows are joined
                    // with "\n" without a trailing newline. An empty table gives an empty string.
                    cells.Add((datas.Rows[i][j] != null) ? datas.Rows[i][j].ToString() : "");
                }
                lines.Add(String.Join("\t", cells.ToArray()));
            }
            return String.Join("\n", lines.ToArray());
        }

        /// <summary>
        /// 将datatable的第一行标题转换为字符串。
        /// </summary>
        /// <param name="datas">当前表</param>
        /// <returns></returns>
        public static string CaptionToString(System.Data.DataTable datas)
        {
            List<string> lines = new List<string>();
            for (int j = 0; j < datas.Columns.Count; j++)
            {
                // Uses each column's Caption, which DataTable sets to the column name unless
                // another caption was assigned.
                lines.Add((datas.Columns[j].Caption));
            }
            return String.Join("\t", lines.ToArray());
        }

        /// <summary>
        /// 将二维字符串转换为字符型。
        /// </summary>
        /// <param name="datas">当前字符表</param>
        /// <returns></returns>
        public static string ToString(List<List<string>> datas)
        {
            List<string> lines = new List<string>();
            foreach (List<string> line in datas)
            {
                // Inner lists can differ in length; each one becomes one tab-separated line.
                lines.Add(String.Join("\t", line.ToArray()));
            }
            return String.Join("\n", lines.ToArray());
        }
        /// <summary>
        /// 将 点集 按xy值进行排序。
        /// </summary>
        /// <param name="pts">当前点集</param>
        public static void Sort_X_Y(ref Point3dCollection pts)
        {
            // Orders points by descending Y, and by ascending X where the Y values are exactly
            // equal. Tracing (1,0),(0,5),(2,5) through the loop gives (0,5),(2,5),(1,0).
            Point3d temp;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                for (int j = i + 1; j < pts.Count; j++)
                {
                    // Exact double equality, so Y values that differ only by rounding are ordered
                    // by Y, not by X.
                    if (pts[i].Y == pts[j].Y)
                    {
                        if (pts[i].X > pts[j].X)
                        {
                            temp = pts[i];
                            pts[i] = pts[j];
                            pts[j] = temp;
                        }
                    }
                    else if (pts[i].Y < pts[j].Y)
                    {
                        temp = pts[i];
                        pts[i] = pts[j];
                        pts[j] = temp;
                    }
                }
            }
        }

        /// <summary>
        /// 将 点集 按最远进行排序。
        /// </summary>
        /// <param name="bspt">基点</param>
        /// <param name="inputpts">点集</param>
        /// <returns></returns>
        public static Point3dCollection MostFar(Point3d bspt, Point3dCollection inputpts)
        {
            // pts refers to the same collection as inputpts, so the caller's collection is
            // reordered in place and also returned.
            Point3dCollection pts = inputpts;
            Point3d temp;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                for (int j = i + 1; j < pts.Count; j++)
                {
                    // Swaps whenever a later point is farther away, giving descending distance
                    // from bspt.
                    if (bspt.DistanceTo(pts[i]) < bspt.DistanceTo(pts[j]))
                    {
                        temp = pts[i];
                        pts[i] = pts[j];
                        pts[j] = temp;
                    }
                }
            }
            return pts;
        }

        /// <summary>
        /// 将 点集 按最近进行排序。
        /// </summary>
        /// <param name="bspt">基点</param>
        /// <param name="inputpts">点集</param>
        /// <returns></returns>
        public static Point3dCollection Nearest(Point3d bspt, Point3dCollection inputpts)
        {
            // Same in-place rule as MostFar; the caller's collection is reordered and returned.
            Point3dCollection pts = inputpts;
            Point3d temp;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                for (int j = i + 1; j < pts.Count; j++)
                {
                    // Swaps whenever a later point is closer, giving ascending distance from bspt.
                    if (bspt.DistanceTo(pts[i]) > bspt.DistanceTo(pts[j]))
                    {
                        temp = pts[i];
                        pts[i] = pts[j];
                        pts[j] = temp;
                    }
                }
            }
            return pts;
        }

        /// <summary>
        /// 从基点中查找到距离最近的单点。
        /// </summary>
        /// <param name="bspt">基点</param>
        /// <param name="inputpts">点集</param>
        /// <returns></returns>
        public static Point3d NearestPoint(Point3d bspt, Point3dCollection inputpts)
        {
            // Requires at least one point, because index 0 is read before the count is checked.
            Point3d pt = inputpts[0];
            if (inputpts.Count > 1)
            {
                double dis = pt.DistanceTo(bspt);
                for (int i = 1; i < inputpts.Count; i++)
                {
                    if (inputpts[i].DistanceTo(bspt) < dis)
                    {
                        pt = inputpts[i];
                        dis = inputpts[i].DistanceTo(bspt);
                    }
                }
            }
            return pt;
        }

        /// <summary>
        /// 从基点中查找到距离最远的单点。
        /// </summary>
        /// <param name="bspt">基点</param>
        /// <param name="inputpts">点集</param>
        /// <returns></returns>
        public static Point3d MostfarPoint(Point3d bspt, Point3dCollection inputpts)
        {
            // Same precondition as NearestPoint: the collection must not be empty.
            Point3d pt = inputpts[0];
            if (inputpts.Count > 1)
            {
                double dis = pt.DistanceTo(bspt);
                for (int i = 1; i < inputpts.Count; i++)
                {
                    // A strict comparison, so among equally distant points the first one found is
                    // kept.
                    if (inputpts[i].DistanceTo(bspt) > dis)
                    {
                        pt = inputpts[i];
                        dis = inputpts[i].DistanceTo(bspt);
                    }
                }
            }
            return pt;
        }

        /// <summary>
        /// 从基点中查找到中心点最近一个图形对象。
        /// </summary>
        /// <param name="bspt">基点</param>
        /// <param name="dbs">图形对象</param>
        /// <returns></returns>
        public static DBObject NearestCenterPoint(Point3d bspt, DBObjectCollection dbs)
        {
            // An empty collection returns null, and a single member is returned without computing
            // its bounds.
            DBObject ir = null;
            if (dbs.Count > 0)
            {
                ir = dbs[0];
                if (dbs.Count == 1)
                {
                    return ir;
                }
                // Every member must be an Entity whose Bounds has a value, because Bounds.Value is
                // read without a check.
                Point3d pt = Coords.MidPoint((ir as Entity).Bounds.Value);
                double dis = pt.DistanceTo(bspt);
                for (int i = 1; i < dbs.Count; i++)
                {
                    pt = Coords.MidPoint((dbs[i] as Entity).Bounds.Value);
                    var tempdis = pt.DistanceTo(bspt);
                    if (tempdis < dis)
                    {
                        ir = dbs[i];
                        dis = tempdis;
                    }
                }
            }
            return ir;
        }
    }
}
