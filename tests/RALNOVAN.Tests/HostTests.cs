using System;
using System.IO;
using Autodesk.AutoCAD;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALNOVAN.Tests
{
    public class HostTests
    {
        [Fact]
        public void Smoke()
        {
            var o = new StringWriter();
            Console.SetOut(o);
            Autodesk.AutoCAD.EditorInput.Editor.Input = new StringReader("TEXT\n0,0\n\nA-01\nLIST\n");
            Host.Execute("TEXT");
            Host.Execute("LIST");
            Assert.Contains("A-01", o.ToString());
        }
    }
}
