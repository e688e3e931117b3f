// Stand-in for AutoCAD's Autodesk.AutoCAD.Runtime: command attributes, the plug-in interface and
// AutoCAD's exception with its error status.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoHistory = 8, NoUndoMarker = 16, Session = 0x200000 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public string GlobalName { get; }
        public CommandFlags Flags { get; }
        public CommandMethodAttribute(string globalName) : this(globalName, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; Flags = flags; }
        /// <summary>
        /// The group name is dropped, unlike AutoCAD, which keeps it as the command's group.
        /// </summary>
        public CommandMethodAttribute(string group, string globalName, CommandFlags flags) : this(globalName, flags) { }
    }

    public enum ErrorStatus
    {
        OK = 0, NotImplementedYet = 3, InvalidInput = 5, InvalidIndex = 20, KeyNotFound = 57, NullObjectId = 80,
        WasErased = 84, NotOpenForWrite = 86, WasOpenForWrite = 87, NotInDatabase = 102, AlreadyInDb = 103,
        InvalidExtents = 114, PointNotOnEntity = 144, UserBreak = 0x11b, NoInputFiles = 0x4a, FileNotFound = 0x4b
    }

    public class Exception : System.Exception
    {
        public ErrorStatus ErrorStatus { get; }
        public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
        public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
    }

    /// <summary>Runtime class of a database object; names follow the .NET type.</summary>
    public class RXClass
    {
        public string Name { get; }
        public string DxfName { get; }
        internal Type Type { get; }
        static readonly System.Collections.Generic.Dictionary<string, string> Dxf = new System.Collections.Generic.Dictionary<string, string>
        {
            ["Polyline"] = "LWPOLYLINE", ["DBText"] = "TEXT", ["BlockReference"] = "INSERT", ["AttributeReference"] = "ATTRIB",
            ["AttributeDefinition"] = "ATTDEF", ["DBPoint"] = "POINT", ["Polyline2d"] = "POLYLINE", ["Polyline3d"] = "POLYLINE",
        };
        /// <summary>
        /// The name is always "AcDb" plus the .NET type name, so DBText gives AcDbDBText, where
        /// AutoCAD names that class AcDbText.
        /// </summary>
        RXClass(Type t) { Type = t; Name = "AcDb" + t.Name; DxfName = Dxf.TryGetValue(t.Name, out var d) ? d : t.Name.ToUpperInvariant(); }
        public static RXClass GetClass(Type t) => new RXClass(t);
        public bool IsDerivedFrom(RXClass other) => other.Type.IsAssignableFrom(Type);
        public override bool Equals(object o) => o is RXClass c && c.Type == Type;
        public override int GetHashCode() => Type.GetHashCode();
    }
}
