// Stand-in for AutoCAD's entity picks, selections and jigs, driven by typed input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.EditorInput
{
    public partial class Editor
    {
        /// <summary>Half the pick box, in drawing units (a fiftieth of VIEWSIZE).</summary>
        static double PickBox => Convert.ToDouble(ApplicationServices.Application.GetSystemVariable("VIEWSIZE")) / 50;

        IEnumerable<Entity> SpaceEntities() =>
            ((BlockTableRecord)_db.TransactionManager.GetObject(_db.CurrentSpaceId, OpenMode.ForRead)).Select(i => (Entity)i.Obj);

        Entity Nearest(IEnumerable<Entity> ents, Point3d p) =>
            ents.Select(e => (e, d: SafeDistance(e, p))).Where(x => x.d <= PickBox).OrderBy(x => x.d).Select(x => x.e).FirstOrDefault();

        static double SafeDistance(Entity e, Point3d p)
        {
            try { return e.PickDistance(p); } catch (Runtime.Exception) { return double.MaxValue; }
        }

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));
        public PromptEntityResult GetEntity(PromptEntityOptions o)
        {
            while (true)
            {
                var a = Ask(o.FullMessage);
                if (Common(o, a, (s, t) => new PromptEntityResult(s, t), out var r)) return r;
                if (!TryPoint(a, out var p)) { WriteMessage("\nInvalid point."); continue; }
                var e = Nearest(SpaceEntities(), p);
                if (e == null) { WriteMessage("\nNothing selected."); continue; }
                if (o.Allowed.Count > 0 && !o.Allowed.Any(t => t.IsInstanceOfType(e))) { WriteMessage(o.RejectMessage); continue; }
                return new PromptEntityResult(PromptStatus.OK) { ObjectId = e.ObjectId, PickedPoint = p };
            }
        }

        /// <summary>A pick on a block reference gets the attribute at that point, else the entity of the block there.</summary>
        public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions o)
        {
            while (true)
            {
                Point3d p;
                if (o.UseNonInteractivePickPoint) p = o.NonInteractivePickPoint;
                else
                {
                    var a = Ask(o.FullMessage);
                    if (Common(o, a, (s, t) => new PromptNestedEntityResult(s, t), out var r)) return r;
                    if (!TryPoint(a, out p)) { WriteMessage("\nInvalid point."); continue; }
                }
                var e = Nearest(SpaceEntities(), p);
                if (e is BlockReference br)
                {
                    var attr = Nearest(br.AttributeCollection.Select(i => (Entity)i.Obj), p);
                    if (attr != null) return new PromptNestedEntityResult(PromptStatus.OK) { ObjectId = attr.ObjectId, PickedPoint = p };
                    // Only one level of nesting is searched, so Containers holds at most the outer
                    // block reference, unlike AutoCAD, which reports the full chain of nested
                    // containers.
                    var inv = br.BlockTransform.Inverse();
                    var inner = Nearest(((BlockTableRecord)br.BlockTableRecord.Obj).Select(i => (Entity)i.Obj).Where(x => !(x is AttributeDefinition)), p.TransformBy(inv));
                    if (inner != null)
                        return new PromptNestedEntityResult(PromptStatus.OK) { ObjectId = inner.ObjectId, PickedPoint = p, Transform = br.BlockTransform, Containers = new[] { br.ObjectId } };
                }
                if (e != null) return new PromptNestedEntityResult(PromptStatus.OK) { ObjectId = e.ObjectId, PickedPoint = p };
                WriteMessage("\nNothing selected.");
                if (o.UseNonInteractivePickPoint) return new PromptNestedEntityResult(PromptStatus.Error);
            }
        }

        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions(), null);
        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);
        public PromptSelectionResult GetSelection(PromptSelectionOptions o) => GetSelection(o, null);
        /// <summary>
        /// The pick-first set when the command allows it; else ALL, W x1,y1 x2,y2 or points, one a
        /// line, until Enter. The filter's type names are honoured.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions o, SelectionFilter filter)
        {
            if (UsePickSet && _implied != null && _implied.Count > 0)
            {
                var pick = _implied.GetObjectIds().Where(i => !i.IsErased && Passes(i.Obj as Entity, filter)).ToArray();
                _implied = null;
                UsePickSet = false;
                if (pick.Length > 0) return new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(pick));
            }
            _implied = null;
            var ids = new List<ObjectId>();
            while (true)
            {
                var a = Ask(o.Message);
                if (a == "*Cancel*") return new PromptSelectionResult(PromptStatus.Cancel);
                if (a == "") break;
                var found = new List<Entity>();
                var w = Regex.Match(a, @"^[Ww]\s+(\S+)\s+(\S+)$");
                if (a.Equals("ALL", StringComparison.OrdinalIgnoreCase)) found.AddRange(SpaceEntities());
                else if (w.Success && TryPoint(w.Groups[1].Value, out var c1) && TryPoint(w.Groups[2].Value, out var c2))
                    found.AddRange(SpaceEntities().Where(e => Inside(e, c1, c2)));
                else if (TryPoint(a, out var p)) { var e = Nearest(SpaceEntities(), p); if (e != null) found.Add(e); }
                else { WriteMessage("\n*Invalid selection*"); continue; }
                var added = found.Where(e => Passes(e, filter) && !ids.Contains(e.ObjectId)).ToList();
                ids.AddRange(added.Select(e => e.ObjectId));
                WriteMessage(added.Count + " found, " + ids.Count + " total\n");
                if (o.SingleOnly && ids.Count > 0) break;
            }
            return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error) : new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(ids.ToArray()));
        }

        /// <summary>
        /// An entity whose extents throw is never taken as inside the window.
        /// </summary>
        static bool Inside(Entity e, Point3d a, Point3d b)
        {
            try
            {
                var x = e.GeometricExtents;
                return x.MinPoint.X >= Math.Min(a.X, b.X) && x.MaxPoint.X <= Math.Max(a.X, b.X)
                    && x.MinPoint.Y >= Math.Min(a.Y, b.Y) && x.MaxPoint.Y <= Math.Max(a.Y, b.Y);
            }
            catch (Runtime.Exception) { return false; }
        }

        /// <summary>Type names (DxfCode.Start) with * wildcards and comma lists; other codes are not filtered.</summary>
        static bool Passes(Entity e, SelectionFilter f)
        {
            if (e == null) return false;
            if (f == null) return true;
            foreach (var tv in f.Values.Where(v => v.TypeCode == (short)DxfCode.Start))
            {
                var name = RXClass.GetClass(e.GetType()).DxfName;
                if (!tv.Value.ToString().Split(',').Any(pat => Regex.IsMatch(name, "^" + Regex.Escape(pat.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase)))
                    return false;
            }
            return true;
        }

        /// <summary>Each typed answer is one Sampler call, followed by WorldDraw or Update, then the result.</summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts(this);
            var status = jig.Sampler(prompts);
            var last = prompts.Last ?? new PromptResult(PromptStatus.Cancel);
            if (last.Status != PromptStatus.OK) return last;
            if (status == SamplerStatus.Cancel) return new PromptResult(PromptStatus.Cancel);
            if (jig is DrawJig dj) dj.WorldDraw(new WorldDraw());
            else if (jig is EntityJig ej) ej.Update();
            return last;
        }
    }

    public abstract class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);
    }

    public abstract class DrawJig : Jig
    {
        protected internal abstract bool WorldDraw(WorldDraw draw);
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity e) { Entity = e; }
        public Entity Entity { get; }
        protected internal abstract bool Update();
    }

    public class JigPromptOptions : PromptOptions
    {
        public JigPromptOptions() : base("") { }
        public JigPromptOptions(string message) : base(message) { }
        public CursorType Cursor { get; set; }
        public UserInputControls UserInputControls { get; set; }
        internal override bool AcceptsNone => (UserInputControls & UserInputControls.NullResponseAccepted) != 0;
    }
    public class JigPromptPointOptions : JigPromptOptions
    {
        public JigPromptPointOptions() { }
        public JigPromptPointOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }
    public class JigPromptDistanceOptions : JigPromptPointOptions { public JigPromptDistanceOptions(string m) : base(m) { } }
    public class JigPromptAngleOptions : JigPromptPointOptions { public JigPromptAngleOptions(string m) : base(m) { } }

    public class JigPrompts
    {
        readonly Editor _ed;
        internal PromptResult Last;
        internal JigPrompts(Editor ed) { _ed = ed; }
        public PromptPointResult AcquirePoint(JigPromptPointOptions o)
        {
            while (true)
            {
                var a = _ed.Ask(o.FullMessage);
                if (_ed.Common(o, a, (s, t) => new PromptPointResult(s, t), out var r)) { Last = r; return r; }
                if (Editor.TryPoint(a, out var p)) { Last = new PromptPointResult(PromptStatus.OK) { Value = p }; return (PromptPointResult)Last; }
                _ed.WriteMessage("\nInvalid point.");
            }
        }
        public PromptDoubleResult AcquireDistance(JigPromptDistanceOptions o) => AcquireNumber(o, (b, p) => b.DistanceTo(p));
        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions o) => AcquireNumber(o, (b, p) => Math.Atan2(p.Y - b.Y, p.X - b.X));
        PromptDoubleResult AcquireNumber(JigPromptPointOptions o, Func<Point3d, Point3d, double> fromPoint)
        {
            var pr = AcquirePoint(o);
            var d = new PromptDoubleResult(pr.Status, pr.StringResult) { Value = pr.Status == PromptStatus.OK ? fromPoint(o.BasePoint, pr.Value) : 0 };
            Last = d;
            return d;
        }
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>Drawing in a jig: the stand-in has no screen, so geometry drawn is only counted.</summary>
    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
        public SubEntityTraits SubEntityTraits { get; } = new SubEntityTraits();
    }
    public class WorldGeometry
    {
        public int Drawn { get; private set; }
        public bool Draw(Drawable d) { Drawn++; return true; }
        public bool Draw(DatabaseServices.Entity e) { Drawn++; return true; }
        public bool Polyline(Point3dCollection pts, Vector3d normal, IntPtr subEntityMarker) { Drawn++; return true; }
        public bool Circle(Point3d c, double r, Vector3d n) { Drawn++; return true; }
        public bool Text(Point3d p, Vector3d n, Vector3d dir, double h, double w, double oblique, string s) { Drawn++; return true; }
        /// <summary>
        /// The transform is ignored and later drawing is not moved, unlike AutoCAD, which applies
        /// it to everything drawn until the matching pop.
        /// </summary>
        public void PushModelTransform(Matrix3d m) { }
        public void PopModelTransform() { }
    }
    public class SubEntityTraits
    {
        public short Color { get; set; }
        public DatabaseServices.LineWeight LineWeight { get; set; }
    }
    public abstract class Drawable { }
}
