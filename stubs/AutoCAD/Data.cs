// Stand-in for AutoCAD's typed values, result buffers and DXF codes.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Only a few of AutoCAD's DXF codes are listed here; the full enumeration holds many more.
    /// </summary>
    public enum DxfCode { Invalid = -9999, Start = 0, Text = 1, XRefPath = 1, BlockName = 2, LayerName = 8, ExtendedDataRegAppName = 1001, ExtendedDataAsciiString = 1000, ExtendedDataReal = 1040, ExtendedDataInteger16 = 1070, ExtendedDataInteger32 = 1071, ExtendedDataXCoordinate = 1010, ExtendedDataHandle = 1005, ExtendedDataControlString = 1002, XCoordinate = 10 }

    public struct TypedValue
    {
        public short TypeCode { get; }
        public object Value { get; }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public class ResultBuffer : IEnumerable<TypedValue>, System.IDisposable
    {
        readonly List<TypedValue> _values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { _values.AddRange(values); }
        public void Add(TypedValue v) => _values.Add(v);
        public TypedValue[] AsArray() => _values.ToArray();
        /// <summary>The values from the application's 1001 entry up to the next application.</summary>
        internal ResultBuffer ForApplication(string app)
        {
            var i = _values.FindIndex(v => v.TypeCode == (short)DxfCode.ExtendedDataRegAppName && (string)v.Value == app);
            if (i < 0) return null;
            var rest = _values.Skip(i + 1).TakeWhile(v => v.TypeCode != (short)DxfCode.ExtendedDataRegAppName);
            return new ResultBuffer(new[] { _values[i] }.Concat(rest).ToArray());
        }
        public IEnumerator<TypedValue> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }
}
