using System;
using System.Linq;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using lorlaVik;
using Xunit;

namespace RALNOVAN.Tests
{
    /// <summary>The native table builder and the file prompt, called directly on the AutoCAD stand-in.</summary>
    public class TableAndPromptTests : IDisposable
    {
        const string Key = "MIVELIA\\Common\\RALNOVAN.Tests";

        public TableAndPromptTests()
        {
            Regs.DeletePath(Key);
            Cad.Session("");
        }

        public void Dispose() => Regs.DeletePath(Key);

        [Fact]
        public void RealTable_TitleRowIsNeitherNumberedNorCounted()
        {
            // A title without a header: the columns come from the first data row.
            var t = JigUtils.CreateRealTable(Point3d.Origin, "a\tb\tc\n1\t2\t3", "", "Rooms", Key, false);
            Assert.Equal(4, t.Columns.Count);
            Assert.Equal("3", t.Cells[2, 2].TextString);

            // Title and header with numbering: the header row gets STT, the data rows 01 and 02.
            t = JigUtils.CreateRealTable(Point3d.Origin, "x\ny", "Name", "Rooms", Key);
            Assert.Equal(new[] { "Rooms", "STT", "01", "02" }, Enumerable.Range(0, 4).Select(i => t.Cells[i, 0].TextString));
            Assert.Equal("y", t.Cells[3, 1].TextString);
        }

        [Fact]
        public void GetPath_WithNothingSaved_AsksAndKeepsTheAnswer()
        {
            var status = PromptStatus.None;
            Cad.Run(() => status = Vars.GetPath(Key, "Drawing", ""), "/tmp/plan.dwg\n");
            Assert.Equal(PromptStatus.OK, status);
            Assert.Equal("/tmp/plan.dwg", Regs.Get(Key, "Drawing", ""));
        }
    }
}
