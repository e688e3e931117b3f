using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using lorlaVik;
using Xunit;

namespace RALNOVAN.Tests
{
    /// <summary>lorlaVik's database helpers on a drawing made through the AutoCAD stand-in.</summary>
    public class DatabaseHelperTests
    {
        [Fact]
        public void Helpers_UneraseMeasureAwayFromOriginAndSkipNonEntities()
        {
            Cad.Session("LINE\n10,10\n20,30\n\nLINE\n40,15\n50,12\n\n");
            var db = HostApplicationServices.WorkingDatabase;
            var ids = new ObjectIdCollection(Cad.ModelSpace().Select(e => e.ObjectId).ToArray());

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ext = tr.GetExtents(ids);
                Assert.Equal(10, ext.MinPoint.X);
                Assert.Equal(10, ext.MinPoint.Y);
                Assert.Equal(50, ext.MaxPoint.X);
                Assert.Equal(30, ext.MaxPoint.Y);
                tr.Commit();
            }

            // Erase false brings erased entities back, one id or a whole collection.
            Utils.Delete(ids);
            Utils.Delete(ids[0], false);
            Assert.False(ids[0].IsErased);
            Utils.Delete(ids, false);
            Assert.False(ids[1].IsErased);

            // A layer is no entity: nothing to show or hide, and no failure.
            SS.Visible(db.Clayer, true);
        }
    }
}
