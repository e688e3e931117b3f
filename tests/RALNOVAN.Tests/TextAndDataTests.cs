/*
 * Checks the Maths conversions on text that holds no number and Xdata reading from a text's
 * extended data.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using lorlaVik;
using Xunit;

namespace RALNOVAN.Tests
{
    /// <summary>Numbers read from text, and values read from extended data.</summary>
    public class TextAndDataTests
    {
        [Fact]
        public void Conversions_GiveTheDefaultForTextThatIsNoNumber()
        {
            // Each conversion returns the given default when the text doesn't parse.
            Assert.Equal(2.5f, Maths.CFloat("abc", 2.5f));
            Assert.Equal(2.5, Maths.CDouble("abc", 2.5));
            Assert.Equal(7, Maths.CInt("abc", 7));
        }

        [Fact]
        public void Xdata_ReadsStoredIntegersAndPoints()
        {
            var text = new DBText();
            text.XData = new ResultBuffer(
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "RALNOVAN"),
                new TypedValue((int)DxfCode.ExtendedDataInteger16, (short)12),
                new TypedValue((int)DxfCode.ExtendedDataXCoordinate, new Point3d(1, 2, 0)));
            // Nth with 1 yields the stored 16-bit integer 12 rather than the default 5.
            Assert.Equal(12, Xdata.Nth(text, 1, "RALNOVAN", 5));
            Assert.Equal(new[] { new Point3d(1, 2, 0) }, Xdata.GetPointCollection(text, 1, "RALNOVAN").Cast<Point3d>());
        }
    }
}
