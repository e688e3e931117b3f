// Stand-in for AutoCAD objects that no job of the plug-in makes (regions, hatches, tables, solids,
// fields, dynamic block properties, side databases): they hold what is set on them, and CAD work
// on them is not implemented here.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum FileOpenMode { OpenForReadAndReadShare = 1, OpenForReadAndWriteNoShare = 2, OpenForReadAndAllShare = 3 }
    public enum DuplicateRecordCloning { NotApplicable = 0, Ignore = 1, Replace = 2, MangleName = 4 }
    public enum CellAlignment { TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6, BottomLeft = 7, BottomCenter = 8, BottomRight = 9 }
    public enum DynamicBlockReferencePropertyUnitsType { NoUnits = 0, Angular = 1, Distance = 2, Area = 3 }

    public class Region : Entity
    {
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        /// <summary>
        /// The area is never computed here and reading it always throws NotImplementedYet, unlike
        /// AutoCAD, which returns the region's enclosed area.
        /// </summary>
        public double Area => throw new Exception(ErrorStatus.NotImplementedYet);
        /// <summary>
        /// No regions are built from the curves and the call always throws, unlike AutoCAD, which
        /// returns one region for each closed loop it finds.
        /// </summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curves) => throw new Exception(ErrorStatus.NotImplementedYet);
        public void BooleanOperation(BooleanOperationType op, Region other) => throw new Exception(ErrorStatus.NotImplementedYet);
    }
    public enum BooleanOperationType { BoolUnite = 0, BoolIntersect = 1, BoolSubtract = 2 }

    public class Hatch : Entity
    {
        /// <summary>
        /// The loop count is fixed at zero whatever the boundary, unlike AutoCAD, which reports the
        /// hatch's boundary loops.
        /// </summary>
        public int NumberOfLoops => 0;
        public HatchLoop GetLoopAt(int i) => throw new Exception(ErrorStatus.InvalidIndex);
        public Plane GetPlane() => new Plane();
        public HatchPatternType PatternType { get; private set; }
        public string PatternName { get; private set; } = "SOLID";
        public double PatternScale { get; set; } = 1;
        public double PatternAngle { get; set; }
        public bool PatternSpace { get; set; }
        public void SetHatchPattern(HatchPatternType type, string name) { PatternType = type; PatternName = name; }
    }
    public enum HatchPatternType { UserDefined = 0, PreDefined = 1, CustomDefined = 2 }

    public class HatchLoop
    {
        /// <summary>
        /// The loop is never reported as a polyline, unlike AutoCAD, where this depends on how the
        /// loop was defined.
        /// </summary>
        public bool IsPolyline => false;
        public BulgeVertexCollection Polyline { get; } = new BulgeVertexCollection();
        public Curve2dCollection Curves { get; } = new Curve2dCollection();
    }
    public class BulgeVertex
    {
        public Point2d Vertex { get; set; }
        public double Bulge { get; set; }
    }
    public class BulgeVertexCollection : List<BulgeVertex> { }

    public class Field : DBObject
    {
        public string Code { get; }
        public Field(string code) { Code = code; }
        /// <summary>
        /// Evaluating always throws here, unlike AutoCAD, which computes the field's value from its
        /// code.
        /// </summary>
        public void Evaluate() => throw new Exception(ErrorStatus.NotImplementedYet);
    }

    public class Cell
    {
        public double? TextHeight { get; set; }
        public string TextString { get; set; } = "";
        public CellAlignment? Alignment { get; set; }
    }
    public class CellRange
    {
        readonly Table _t;
        internal CellRange(Table t) { _t = t; }
        public Cell this[int row, int col] => _t.CellAt(row, col);
    }
    public class Row { public string Style { get; set; } = ""; public double Height { get; set; } }
    public class Column { public double Width { get; set; } }

    public class Table : Entity
    {
        readonly Dictionary<(int, int), Cell> _cells = new Dictionary<(int, int), Cell>();
        public Point3d Position { get; set; }
        public ObjectId TableStyle { get; set; }
        public List<Row> Rows { get; } = new List<Row>();
        public List<Column> Columns { get; } = new List<Column>();
        public CellRange Cells => new CellRange(this);
        internal Cell CellAt(int r, int c) => _cells.TryGetValue((r, c), out var x) ? x : (_cells[(r, c)] = new Cell());
        public void SetSize(int rows, int cols)
        {
            Rows.Clear(); Columns.Clear();
            for (int i = 0; i < rows; i++) Rows.Add(new Row());
            for (int i = 0; i < cols; i++) Columns.Add(new Column());
        }
        public void SetRowHeight(double h) => Rows.ForEach(r => r.Height = h);
        public void SetColumnWidth(double w) => Columns.ForEach(c => c.Width = w);
        /// <summary>
        /// The layout is not recalculated; the body is empty, unlike AutoCAD, which recomputes the
        /// table's rows, columns and cell contents.
        /// </summary>
        public void GenerateLayout() { }
    }

    public class Solid3d : Entity
    {
        /// <summary>
        /// No solid is built from the region and the call always throws, unlike AutoCAD, which
        /// extrudes the region by the height and taper.
        /// </summary>
        public void Extrude(Region region, double height, double taper) => throw new Exception(ErrorStatus.NotImplementedYet);
        public Solid3dMassProperties MassProperties => throw new Exception(ErrorStatus.NotImplementedYet);
    }
    public struct Solid3dMassProperties { public Point3d Centroid { get; } }

    public class Viewport : Entity { }

    public class DynamicBlockReferenceProperty
    {
        public string PropertyName { get; } = "";
        public object Value { get; set; }
        /// <summary>
        /// Every property reads as read-only with an empty name, unlike AutoCAD, where both come
        /// from the dynamic block's definition.
        /// </summary>
        public bool ReadOnly { get; } = true;
        public DynamicBlockReferencePropertyUnitsType UnitsType { get; }
    }
    public class DynamicBlockReferencePropertyCollection : List<DynamicBlockReferenceProperty> { }
}

namespace Autodesk.AutoCAD.Geometry
{
    public abstract class Curve2d : Entity3d
    {
        /// <summary>
        /// Closure is not tested and the call always throws, unlike AutoCAD, which reports whether
        /// the curve is closed.
        /// </summary>
        public bool IsClosed() => throw new Runtime.Exception(Runtime.ErrorStatus.NotImplementedYet);
        public bool IsPeriodic(out double period) => throw new Runtime.Exception(Runtime.ErrorStatus.NotImplementedYet);
    }
    public class Curve2dCollection : List<Curve2d> { }
    public class LineSegment2d : Curve2d { public Point2d StartPoint { get; set; } public Point2d EndPoint { get; set; } }
    public class CircularArc2d : Curve2d
    {
        public Point2d Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public Vector2d ReferenceVector { get; set; }
    }
    public class EllipticalArc2d : Curve2d
    {
        public Point2d Center { get; set; }
        public Vector2d MajorAxis { get; set; }
        public double MajorRadius { get; set; }
        public double MinorRadius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
    }
    public class NurbCurve2d : Curve2d
    {
        public bool HasFitData { get; set; }
        public NurbCurve2dFitData FitData { get; set; }
        public NurbCurve2dData DefinitionData { get; set; }
    }
    public class NurbCurve2dFitData
    {
        public Point2dCollection FitPoints { get; set; } = new Point2dCollection();
        public Vector2d StartTangent { get; set; }
        public Vector2d EndTangent { get; set; }
        public int Degree { get; set; }
        public Tolerance FitTolerance { get; set; } = Tolerance.Global;
    }
    public class NurbCurve2dData
    {
        public int Degree { get; set; }
        public bool Rational { get; set; }
        public Point2dCollection ControlPoints { get; set; } = new Point2dCollection();
        public KnotCollection Knots { get; set; } = new KnotCollection();
        public DoubleCollection Weights { get; set; } = new DoubleCollection();
    }
    public class KnotCollection : List<double> { public double Tolerance { get; set; } = 1e-9; }
}
