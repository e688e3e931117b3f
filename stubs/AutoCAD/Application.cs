// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices: the application, its one document,
// system variables, the status bar and the events the host raises.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        public Database Database { get; }
        public Editor Editor { get; }
        public string Name => "Drawing1.dwg";
        internal Document(Database db) { Database = db; Editor = new Editor(db); }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; internal set; }
        /// <summary>
        /// Holds at most one document here, while AutoCAD counts every open drawing.
        /// </summary>
        public int Count => MdiActiveDocument == null ? 0 : 1;
    }

    public static class Application
    {
        static readonly Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static StatusBar StatusBar { get; } = new StatusBar();
        public static Window MainWindow { get; } = new Window();
        public static event EventHandler Idle;
        public static event EventHandler BeginQuit;
        public static event EventHandler QuitWillStart;

        static Application() { NewDocument(); }

        /// <summary>Starts a fresh drawing with AutoCAD's default system variables; the host and tests call it.</summary>
        public static Document NewDocument()
        {
            Vars.Clear();
            // Only these six variables exist here and any other name throws on get or set, while
            // AutoCAD knows many more.
            Vars["CVPORT"] = (short)2; Vars["LUPREC"] = (short)4; Vars["NOMUTT"] = (short)0;
            Vars["ONLINEUSERID"] = ""; Vars["VIEWCTR"] = new Geometry.Point3d(0, 0, 0); Vars["VIEWSIZE"] = 10.0;
            var doc = new Document(new Database(true, false));
            HostApplicationServices.WorkingDatabase = doc.Database;
            DocumentManager.MdiActiveDocument = doc;
            return doc;
        }

        public static object GetSystemVariable(string name) =>
            Vars.TryGetValue(name, out var v) ? v : throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Unknown system variable " + name);

        public static void SetSystemVariable(string name, object value)
        {
            if (!Vars.ContainsKey(name)) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Unknown system variable " + name);
            Vars[name] = value;
        }

        /// <summary>WPF windows do not run in this stand-in.</summary>
        public static bool? ShowModalWindow(IntPtr owner, object window, bool persistSizeAndPosition) =>
            throw new Runtime.Exception(Runtime.ErrorStatus.NotImplementedYet, "WPF windows are not shown by the AutoCAD stand-in");

        /// <summary>Raised by the host between commands.</summary>
        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

        /// <summary>Raised by the host at QUIT or end of input, in AutoCAD's order.</summary>
        public static void RaiseQuit()
        {
            QuitWillStart?.Invoke(null, EventArgs.Empty);
            BeginQuit?.Invoke(null, EventArgs.Empty);
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => ApplicationServices.Application.DocumentManager;
        public static Windows.Window MainWindow => ApplicationServices.Application.MainWindow;
        public static object GetSystemVariable(string name) => ApplicationServices.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => ApplicationServices.Application.SetSystemVariable(name, value);
        public static bool? ShowModalWindow(IntPtr owner, object window, bool persist) =>
            ApplicationServices.Application.ShowModalWindow(owner, window, persist);
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>
    /// Handle is always zero here, unlike AutoCAD, which gives the main window's handle.
    /// </summary>
    public class Window { public IntPtr Handle => IntPtr.Zero; }

    public class StatusBar
    {
        public List<TrayItem> TrayItems { get; } = new List<TrayItem>();
        /// <summary>
        /// Update is empty here, so nothing on the tray is redrawn.
        /// </summary>
        public void Update() { }
    }

    public enum IconType { None = 0, Information = 1, Warning = 2, Critical = 3 }
    public enum TrayItemBubbleWindowCloseReason { FailedToCreate = 0, NoIcons = 1, TimedOut = 2, ClosedByUser = 3, HyperlinkClicked = 4, DocumentDeactivated = 5 }

    public class TrayItemBubbleWindowClosedEventArgs : EventArgs
    {
        public TrayItemBubbleWindowCloseReason CloseReason { get; }
        public TrayItemBubbleWindowClosedEventArgs(TrayItemBubbleWindowCloseReason r) { CloseReason = r; }
    }

    public class TrayItemBubbleWindow
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string HyperText { get; set; }
        public string HyperLink { get; set; }
        public IconType IconType { get; set; }
        public event EventHandler<TrayItemBubbleWindowClosedEventArgs> Closed;
        public void Close(TrayItemBubbleWindowCloseReason reason) => Closed?.Invoke(this, new TrayItemBubbleWindowClosedEventArgs(reason));
    }

    /// <summary>A status-bar tray icon; its bubble prints to the console.</summary>
    public class TrayItem
    {
        public string ToolTipText { get; set; }
        public System.Drawing.Icon Icon { get; set; }
        public bool Visible { get; set; }
        public event System.Windows.Forms.MouseEventHandler MouseDown;
        public void ShowBubbleWindow(TrayItemBubbleWindow w) =>
            EditorInput.Editor.Write("\n[Tray] " + w.Title + ": " + w.Text + (string.IsNullOrEmpty(w.HyperLink) ? "" : " <" + w.HyperLink + ">") + "\n");
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByBlock = 0xc0, ByLayer = 0xc1, ByColor = 0xc2, ByAci = 0xc3, ByPen = 0xc4, Foreground = 0xc5, None = 0xc8 }

    public class Color
    {
        public ColorMethod ColorMethod { get; private set; }
        public short ColorIndex { get; private set; }
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }
        public static Color FromColorIndex(ColorMethod m, short index) => new Color { ColorMethod = m, ColorIndex = index };
        public static Color FromRgb(byte r, byte g, byte b) => new Color { ColorMethod = ColorMethod.ByColor, Red = r, Green = g, Blue = b, ColorIndex = -1 };
        public override string ToString() => ColorMethod == ColorMethod.ByColor ? Red + "," + Green + "," + Blue : ColorIndex.ToString();
    }
}
