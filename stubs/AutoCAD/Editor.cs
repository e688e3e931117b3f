// Stand-in for AutoCAD's Autodesk.AutoCAD.EditorInput: prompts answered from typed input (one answer
// a line, echoed), entity picks, selections and jigs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { Other = 5028, Error = -5001, Cancel = -5002, None = 5000, Modeless = 5027, Keyword = -5005, OK = 5100 }
    public enum SamplerStatus { OK = 0, NoChange = 1, Cancel = 2 }
    public enum CursorType { NotSet = 0, Crosshair = 1, RectangularCursor = 2, RubberBand = 3, NoSpecialCursor = 4 }
    [Flags] public enum UserInputControls { Accept3dCoordinates = 0x80, NoZeroResponseAccepted = 0x10, NoNegativeResponseAccepted = 0x20, NullResponseAccepted = 0x08, GovernedByOrthoMode = 0x01 }

    public class Keyword
    {
        public string GlobalName { get; set; }
        public string LocalName { get; set; }
        public string DisplayName { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
    }

    public class KeywordCollection : IEnumerable<Keyword>
    {
        readonly List<Keyword> _list = new List<Keyword>();
        public string Default { get; set; } = "";
        public int Count => _list.Count;
        public Keyword this[int i] => _list[i];
        public void Add(string globalName) => Add(globalName, globalName, globalName);
        public void Add(string globalName, string localName) => Add(globalName, localName, localName);
        public void Add(string globalName, string localName, string displayName, bool visible = true, bool enabled = true) =>
            _list.Add(new Keyword { GlobalName = globalName, LocalName = localName, DisplayName = displayName, Visible = visible, Enabled = enabled });
        public void Clear() { _list.Clear(); Default = ""; }
        public string GetDisplayString(bool showNoDefault) => "[" + string.Join("/", _list.Select(k => k.DisplayName)) + "]";
        /// <summary>A keyword typed in full or as its capital letters, in any case.</summary>
        internal Keyword Match(string typed)
        {
            if (typed == "") return null;
            return _list.FirstOrDefault(k => k.Enabled && (string.Equals(k.LocalName, typed, StringComparison.OrdinalIgnoreCase)
                || string.Equals(new string(k.LocalName.Where(char.IsUpper).ToArray()), typed, StringComparison.OrdinalIgnoreCase)));
        }
        public IEnumerator<Keyword> GetEnumerator() => _list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; }
        internal virtual bool AcceptsNone => true;
        internal string FullMessage => Message + (AppendKeywordsToMessage && Keywords.Count > 0 ? " " + Keywords.GetDisplayString(false) : "")
            + (Keywords.Default != "" ? " <" + Keywords.Default + ">" : "");
    }

    public abstract class PromptEditorOptions : PromptOptions
    {
        protected PromptEditorOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        internal override bool AcceptsNone => AllowNone;
    }

    public class PromptPointOptions : PromptEditorOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public abstract class PromptNumericalOptions : PromptEditorOptions
    {
        protected PromptNumericalOptions(string message) : base(message) { }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public bool UseDefaultValue { get; set; }
    }
    public class PromptIntegerOptions : PromptNumericalOptions
    {
        public PromptIntegerOptions(string message) : base(message) { }
        public int DefaultValue { get; set; }
        public int LowerLimit { get; set; } = int.MinValue;
        public int UpperLimit { get; set; } = int.MaxValue;
    }
    public class PromptDoubleOptions : PromptNumericalOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }
        public double DefaultValue { get; set; }
    }
    public class PromptDistanceOptions : PromptDoubleOptions
    {
        public PromptDistanceOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }
    public class PromptAngleOptions : PromptDoubleOptions
    {
        public PromptAngleOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }
    public class PromptStringOptions : PromptEditorOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; } = "";
        public bool UseDefaultValue { get; set; }
    }
    public class PromptKeywordOptions : PromptEditorOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
    }
    public class PromptEntityOptions : PromptEditorOptions
    {
        internal readonly List<Type> Allowed = new List<Type>();
        internal string RejectMessage = "";
        public PromptEntityOptions(string message) : base(message) { }
        public void SetRejectMessage(string m) => RejectMessage = m;
        /// <summary>
        /// This stub ignores exactMatch, so a subclass of the type is always let through. AutoCAD
        /// accepts subclasses only when exactMatch is false. The stub also has no reject-message
        /// check: AutoCAD throws if SetRejectMessage has not been called before AddAllowedClass.
        /// </summary>
        public void AddAllowedClass(Type t, bool exactMatch) => Allowed.Add(t);
    }
    public class PromptNestedEntityOptions : PromptEditorOptions
    {
        public PromptNestedEntityOptions(string message) : base(message) { }
        public Point3d NonInteractivePickPoint { get; set; }
        public bool UseNonInteractivePickPoint { get; set; }
    }
    public class PromptSelectionOptions : PromptOptions
    {
        public PromptSelectionOptions() : base("\nSelect objects") { }
        public bool RejectObjectsOnLockedLayers { get; set; }
        public bool SingleOnly { get; set; }
    }
    public class PromptOpenFileOptions : PromptOptions
    {
        public PromptOpenFileOptions(string message) : base(message) { }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public string InitialFileName { get; set; }
        public bool TransferRemoteFiles { get; set; }
    }

    public class PromptResult
    {
        public PromptStatus Status { get; internal set; }
        public string StringResult { get; internal set; } = "";
        internal PromptResult(PromptStatus s, string text = "") { Status = s; StringResult = text; }
    }
    public class PromptPointResult : PromptResult { public Point3d Value { get; internal set; } internal PromptPointResult(PromptStatus s, string t = "") : base(s, t) { } }
    public class PromptIntegerResult : PromptResult { public int Value { get; internal set; } internal PromptIntegerResult(PromptStatus s, string t = "") : base(s, t) { } }
    public class PromptDoubleResult : PromptResult { public double Value { get; internal set; } internal PromptDoubleResult(PromptStatus s, string t = "") : base(s, t) { } }
    public class PromptFileNameResult : PromptResult { internal PromptFileNameResult(PromptStatus s, string t = "") : base(s, t) { } }
    public class PromptEntityResult : PromptResult
    {
        public ObjectId ObjectId { get; internal set; }
        public Point3d PickedPoint { get; internal set; }
        internal PromptEntityResult(PromptStatus s, string t = "") : base(s, t) { }
    }
    public class PromptNestedEntityResult : PromptEntityResult
    {
        internal ObjectId[] Containers = new ObjectId[0];
        public Matrix3d Transform { get; internal set; } = Matrix3d.Identity;
        public ObjectId[] GetContainers() => Containers;
        internal PromptNestedEntityResult(PromptStatus s, string t = "") : base(s, t) { }
    }
    public class PromptSelectionResult : PromptResult
    {
        public SelectionSet Value { get; internal set; }
        internal PromptSelectionResult(PromptStatus s, SelectionSet v = null) : base(s) { Value = v; }
    }

    public class SelectedObject
    {
        public ObjectId ObjectId { get; }
        public SelectedObject(ObjectId id) { ObjectId = id; }
    }

    public class SelectionSet : IEnumerable
    {
        readonly List<ObjectId> _ids;
        SelectionSet(IEnumerable<ObjectId> ids) { _ids = ids.ToList(); }
        public static SelectionSet FromObjectIds(ObjectId[] ids) => new SelectionSet(ids);
        public int Count => _ids.Count;
        public SelectedObject this[int i] => new SelectedObject(_ids[i]);
        public ObjectId[] GetObjectIds() => _ids.ToArray();
        public IEnumerator GetEnumerator() => _ids.Select(i => new SelectedObject(i)).GetEnumerator();
    }

    public class SelectionFilter
    {
        internal TypedValue[] Values;
        public SelectionFilter(TypedValue[] values) { Values = values; }
    }

    public partial class Editor
    {
        /// <summary>Where answers come from: standard input for the host, a StringReader for tests.</summary>
        public static TextReader Input { get; set; } = Console.In;
        readonly Database _db;
        SelectionSet _implied;
        ViewTableRecord _view = new ViewTableRecord();
        /// <summary>Set by the host while a command with the pick-first flag runs.</summary>
        internal bool UsePickSet;
        internal Editor(Database db) { _db = db; }
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        static bool _lineStart = true;
        public void WriteMessage(string message, params object[] args) => Write(args.Length == 0 ? message : string.Format(message, args));

        /// <summary>Console output in which a leading new line starts one line, never an empty one.</summary>
        internal static void Write(string text)
        {
            if (text.StartsWith("\n") && _lineStart) text = text.Substring(1);
            if (text.Length == 0) return;
            Console.Write(text);
            _lineStart = text.EndsWith("\n");
        }

        /// <summary>Shows the prompt and reads one answer; end of input cancels, as Esc does.</summary>
        internal string Ask(string message)
        {
            if (!_lineStart && !message.StartsWith("\n")) Write("\n");
            Write(message.TrimEnd(':', ' ') + ": ");
            var line = Input.ReadLine();
            Write((line ?? "*Cancel*") + "\n");
            return line?.Trim() ?? "*Cancel*";
        }

        internal static bool TryPoint(string s, out Point3d p)
        {
            p = default(Point3d);
            var parts = s.Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            p = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        /// <summary>Cancel, Enter (default keyword or None) and keywords are common to every prompt.</summary>
        internal bool Common<T>(PromptOptions o, string answer, Func<PromptStatus, string, T> make, out T result) where T : PromptResult
        {
            result = null;
            if (answer == "*Cancel*") result = make(PromptStatus.Cancel, "");
            else if (answer == "" && o.Keywords.Default != "") result = make(PromptStatus.Keyword, o.Keywords.Default);
            else if (answer == "" && o.AcceptsNone) result = make(PromptStatus.None, "");
            else if (o.Keywords.Match(answer) is Keyword k) result = make(PromptStatus.Keyword, k.GlobalName);
            return result != null;
        }

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));
        public PromptPointResult GetPoint(PromptPointOptions o)
        {
            while (true)
            {
                var a = Ask(o.FullMessage);
                if (Common(o, a, (s, t) => new PromptPointResult(s, t), out var r)) return r;
                if (TryPoint(a, out var p)) return new PromptPointResult(PromptStatus.OK) { Value = p };
                WriteMessage("\nInvalid point.");
            }
        }

        public PromptIntegerResult GetInteger(string message) => GetInteger(new PromptIntegerOptions(message));
        public PromptIntegerResult GetInteger(PromptIntegerOptions o)
        {
            while (true)
            {
                var a = Ask(o.FullMessage + (o.UseDefaultValue ? " <" + o.DefaultValue + ">" : ""));
                if (a == "" && o.UseDefaultValue) return new PromptIntegerResult(PromptStatus.OK) { Value = o.DefaultValue };
                if (Common(o, a, (s, t) => new PromptIntegerResult(s, t), out var r)) return r;
                if (!int.TryParse(a, out var v)) { WriteMessage("\nRequires an integer value."); continue; }
                if (v < o.LowerLimit || v > o.UpperLimit) { WriteMessage("\nValue must be between " + o.LowerLimit + " and " + o.UpperLimit + "."); continue; }
                if ((v == 0 && !o.AllowZero) || (v < 0 && !o.AllowNegative)) { WriteMessage("\nValue must be positive and nonzero."); continue; }
                return new PromptIntegerResult(PromptStatus.OK) { Value = v };
            }
        }

        public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));
        public PromptDoubleResult GetDouble(PromptDoubleOptions o) => AskDouble(o, null);
        public PromptDoubleResult GetDistance(PromptDistanceOptions o) => AskDouble(o, o.UseBasePoint ? o.BasePoint : (Point3d?)null);
        /// <summary>
        /// In this stub the angle is only ever typed as a number in degrees, and BasePoint and
        /// UseBasePoint are ignored. AutoCAD also lets the user pick a second point and measures
        /// the angle from the base point.
        /// </summary>
        public PromptDoubleResult GetAngle(PromptAngleOptions o) => AskDouble(o, null, true);
        /// <summary>A number, or for a distance a point measured from the base point.</summary>
        PromptDoubleResult AskDouble(PromptNumericalOptions o, Point3d? basePoint, bool degrees = false)
        {
            var def = (o as PromptDoubleOptions)?.DefaultValue ?? 0;
            while (true)
            {
                var a = Ask(o.FullMessage + (o.UseDefaultValue ? " <" + def.ToString(CultureInfo.InvariantCulture) + ">" : ""));
                if (a == "" && o.UseDefaultValue) return new PromptDoubleResult(PromptStatus.OK) { Value = def };
                if (Common(o, a, (s, t) => new PromptDoubleResult(s, t), out var r)) return r;
                double v;
                if (basePoint.HasValue && TryPoint(a, out var p)) v = basePoint.Value.DistanceTo(p);
                else if (!double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) { WriteMessage("\nRequires numeric value."); continue; }
                if ((v == 0 && !o.AllowZero) || (v < 0 && !o.AllowNegative)) { WriteMessage("\nValue must be positive and nonzero."); continue; }
                return new PromptDoubleResult(PromptStatus.OK) { Value = degrees ? v * Math.PI / 180 : v };
            }
        }

        public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));
        public PromptResult GetString(PromptStringOptions o)
        {
            var a = Ask(o.FullMessage + (o.UseDefaultValue && o.DefaultValue != "" ? " <" + o.DefaultValue + ">" : ""));
            if (a == "*Cancel*") return new PromptResult(PromptStatus.Cancel);
            if (a == "" && o.UseDefaultValue) return new PromptResult(PromptStatus.OK, o.DefaultValue);
            if (!o.AllowSpaces && a.Contains(" ")) a = a.Substring(0, a.IndexOf(' '));
            return new PromptResult(PromptStatus.OK, a);
        }

        public PromptResult GetKeywords(PromptKeywordOptions o)
        {
            while (true)
            {
                var a = Ask(o.FullMessage);
                if (Common(o, a, (s, t) => new PromptResult(s == PromptStatus.Keyword ? PromptStatus.OK : s, t), out var r)) return r;
                WriteMessage("\nInvalid option keyword.");
            }
        }

        /// <summary>
        /// This stub shows no file dialog: a typed path is returned as OK, and an empty answer
        /// counts as Cancel. Filter, InitialDirectory and InitialFileName are ignored. AutoCAD
        /// opens a file dialog when FILEDIA is on and applies these options there.
        /// </summary>
        public PromptFileNameResult GetFileNameForOpen(PromptOpenFileOptions o)
        {
            var a = Ask(o.Message);
            return a == "*Cancel*" || a == "" ? new PromptFileNameResult(PromptStatus.Cancel) : new PromptFileNameResult(PromptStatus.OK, a);
        }

        public void SetImpliedSelection(SelectionSet s) => _implied = s;
        public void SetImpliedSelection(ObjectId[] ids) => _implied = SelectionSet.FromObjectIds(ids);
        public PromptSelectionResult SelectImplied() =>
            _implied != null && _implied.Count > 0 ? new PromptSelectionResult(PromptStatus.OK, _implied) : new PromptSelectionResult(PromptStatus.Error);
        internal SelectionSet ImpliedSelection => _implied;

        /// <summary>
        /// The body is empty here, so nothing is redrawn; in AutoCAD, Regen regenerates the drawing
        /// display.
        /// </summary>
        public void Regen() { }
        public ViewTableRecord GetCurrentView() => _view;
        public void SetCurrentView(ViewTableRecord v) => _view = v;
        /// <summary>
        /// This stub always throws. AutoCAD's TraceBoundary traces the boundary around the seed
        /// point and returns its curves, including islands when detectIslands is set.
        /// </summary>
        public DBObjectCollection TraceBoundary(Point3d seed, bool detectIslands) => throw new Runtime.Exception(ErrorStatus.NotImplementedYet);
    }
}
