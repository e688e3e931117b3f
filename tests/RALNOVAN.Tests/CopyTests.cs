using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using lorlaVik;
using Xunit;

namespace RALNOVAN.Tests
{
    /// <summary>Command 123COPY driven by typed input on the AutoCAD stand-in, with the store entitlement marked paid.</summary>
    public class CopyTests : IDisposable
    {
        /// <summary>
        /// Registry key whose values the constructor resets before every test, since
        /// Increment_IsKeptForTheNextRun leaves 0.5 stored there.
        /// </summary>
        const string Key = "MIVELIA\\Common\\RALNOVAN";

        public CopyTests()
        {
            Regs.Set(Key, "Increment", 1.0);
            Regs.SetTrueFalse(Key, "allTags", false);
            Cad.SetStorePaid(true);
        }

        /// <summary>
        /// Clears the paid mark so tests that expect the licence refusal, as LicenceTests do, don't
        /// run with it.
        /// </summary>
        public void Dispose() => Cad.SetStorePaid(false);

        [Fact]
        public void Manual_ChainsCopiesWithRisingNumbers()
        {
            // Script: text A-01 at the origin with default height, a line under it, then 123COPY
            // picks both, an empty answer ends the selection, base 0,0 and three points each place
            // a copy until *Cancel*. The line is copied with each text but carries no number.
            Cad.Session("TEXT\n0,0\n\nA-01\nLINE\n0,-1\n5,-1\n\n123COPY\n0,0\n5,-1\n\n0,0\n10,0\n20,0\n30,0\n*Cancel*\n");
            var texts = Cad.Texts();
            Assert.Equal(new[] { "A-01", "A-02", "A-03", "A-04" }, texts.Select(t => t.TextString));
            Assert.Equal(new[] { 0.0, 10, 20, 30 }, texts.Select(t => t.Position.X));
            var lines = Cad.ModelSpace().OfType<Line>().OrderBy(l => l.StartPoint.X).ToArray();
            Assert.Equal(new[] { 0.0, 10, 20, 30 }, lines.Select(l => l.StartPoint.X));
        }
    
        /// <summary>
        /// Single throws unless exactly one text lies within 1e-6 of the point, so each At also
        /// proves nothing else sits there.
        /// </summary>
        static string At(double x, double y) =>
            Cad.Texts().Single(t => t.Position.DistanceTo(new Point3d(x, y, 0)) < 1e-6).TextString;

        [Fact]
        public void Array_NumbersEveryCellAndLeavesTheCopiesSelected()
        {
            // After A, the point 10,5 sets the cell step and 25,12 lies past two steps in each
            // direction, giving 3 columns by 3 rows. Cells are numbered row by row, so (20,5), row
            // 1 column 2, is 1 + 3 + 2 = A-06.
            var log = Cad.Session("TEXT\n0,0\n\nA-01\n123COPY\n0,0\n\nA\n0,0\n10,5\n25,12\n123COPY\n*Cancel*\n");
            Assert.Equal(9, Cad.Texts().Length);
            for (int row = 0; row <= 2; row++)
                for (int col = 0; col <= 2; col++)
                    Assert.Equal("A-" + (1 + row * 3 + col).ToString("00"), At(col * 10, row * 5));
            // The second run starts from the pick-first set: no selection prompt.
            Assert.DoesNotContain("Select objects", log.Substring(log.LastIndexOf("Command: 123COPY")));
        }

        [Fact]
        public void ArraySize_GivesTheGridWithoutAThirdPick()
        {
            // S replaces the third pick: 2 columns by 3 rows, so (10,10), column 1 of row 2, is 1
            // + 2*2 + 1 = A-06.
            Cad.Session("TEXT\n0,0\n\nA-01\n123COPY\n0,0\n\nA\n0,0\n10,5\nS\n2,3\n");
            // "2,3": the first number counts columns, the second rows.
            Assert.Equal(6, Cad.Texts().Length);
            Assert.Equal("A-06", At(10, 10));
            Assert.Equal("A-03", At(0, 5));
        }

        [Fact]
        public void Rotation_NumberAndOffsetAlongTheTurnedAxis()
        {
            // R takes the direction from 0,0 to 3,4, the unit vector (0.6, 0.8); O makes the step
            // 10 along it and N asks for three copies, at (6,8), (12,16) and (18,24).
            Cad.Session("TEXT\n0,0\n\nA-01\n123COPY\n0,0\n\nR\n0,0\n3,4\nO\n10\nN\n3\n");
            Assert.Equal(4, Cad.Texts().Length);
            Assert.Equal("A-02", At(6, 8));
            Assert.Equal("A-04", At(18, 24));
        }

        [Fact]
        public void Curve_CopiesAtTheCurvesInOrder()
        {
            // The window W 9,-1 41,6 takes the 10..20 line and the arc from 40,0 over 35,5 to 30,0
            // as the curves; the short line picked at 2,-1 travels with each copy.
            Cad.Session("TEXT\n0,0\n\nA-01\nLINE\n0,-1\n4,-1\n\nLINE\n10,0\n20,0\n\nARC\n40,0\n35,5\n30,0\n"
                + "123COPY\n0,0\n2,-1\n\nC\n0,0\nW 9,-1 41,6\n\n");
            Assert.Equal(new[] { "A-01", "A-02", "A-03" }, Cad.Texts().Select(t => t.TextString));
            // The copies land at the line's start (10,0) and at (30,0) on the arc; the three lines
            // shorter than 5 are the short line and its two copies.
            Assert.Equal("A-02", At(10, 0));
            Assert.Equal("A-03", At(30, 0));
            Assert.Equal(3, Cad.ModelSpace().OfType<Line>().Count(l => l.Length < 5));

            // Only the text selected, one polyline picked: a copy at each vertex.
            Cad.Session("TEXT\n0,0\n2\nN-1\nPLINE\n50,0\n60,0\n60,10\n\n123COPY\n0,0\n\nC\n0,0\n55,0\n\n");
            // With the polyline, N-2 goes to its first vertex (50,0) and N-4 to its last (60,10).
            Assert.Equal("N-2", At(50, 0));
            Assert.Equal("N-4", At(60, 10));
        }

        [Fact]
        public void Increment_IsKeptForTheNextRun()
        {
            var log = Cad.Session("TEXT\n0,0\n\n1.5\n123COPY\n0,0\n\nI\n0.5\n0,0\n10,0\n*Cancel*\n");
            Assert.Contains("Increment=0.5", log);
            Assert.Equal("2.0", At(10, 0));
            Assert.Equal(0.5, Regs.Get("MIVELIA\\Common\\RALNOVAN", "Increment", 1.0));
        }

        [Fact]
        public void Entity_PicksTheTextThatIncreases()
        {
            // E picks the text at 0.5,5.5, B-10, as the one to increase; the other text is copied
            // unchanged.
            Cad.Session("TEXT\n0,0\n\nA-01\nTEXT\n0,5\n\nB-10\n123COPY\n0,0\n0,5\n\nE\n0.5,5.5\n0,0\n10,0\n*Cancel*\n");
            Assert.Equal("B-11", At(10, 5));
            Assert.Equal("A-01", At(10, 0));
        }

        [Fact]
        public void Multiple_RenumbersTheAttributeInsideEachCopiedBlock()
        {
            // MU picks at 1.5,7.5 and an empty answer ends the picks; in the copy only NO rises,
            // R-07 to R-08, while NAME stays, and no loose text is made.
            Cad.Session("INSERT\nROOM\n0,0\nNO=R-07\nNAME=Hall\n\n123COPY\n5,5\n\nMU\n1.5,7.5\n\n0,0\n20,0\n*Cancel*\n");
            var blocks = Cad.ModelSpace().OfType<BlockReference>().OrderBy(b => b.Position.X).ToArray();
            Assert.Equal(2, blocks.Length);
            Assert.Equal(new[] { "R-08", "Hall" }, Attributes(blocks[1]));
            Assert.Empty(Cad.Texts());
        }

        [Fact]
        public void AllTags_RenumbersEveryAttribute()
        {
            // With T every attribute of the copy rises, the prefixed NO and the bare number SEQ
            // alike.
            Cad.Session("INSERT\nROOM\n0,0\nNO=R-07\nSEQ=5\n\n123COPY\n5,5\n\nT\n0,0\n20,0\n*Cancel*\n");
            var copy = Cad.ModelSpace().OfType<BlockReference>().Single(b => b.Position.X == 20);
            Assert.Equal(new[] { "R-08", "6" }, Attributes(copy));
        }

        /// <summary>
        /// Attribute texts in the block's own attribute order.
        /// </summary>
        static string[] Attributes(BlockReference b) =>
            b.AttributeCollection.Cast<ObjectId>().Select(i => ((AttributeReference)i.GetObject(OpenMode.ForRead)).TextString).ToArray();
    
        [Fact]
        public void Mistakes_AreRefusedAskedAgainOrEndTheCommand()
        {
            // A pick on a bare line finds nothing to number: the message is logged and the only
            // line is left uncopied.
            Assert.Contains("Editable object (Eg: Text, Mtext, Attribute) not found", Cad.Session("LINE\n0,0\n5,0\n\n123COPY\n2,0\n\n"));
            Assert.Empty(Cad.ModelSpace().OfType<Line>().Skip(1));

            // A second point on the base point gives no direction: nothing is copied.
            Cad.Session("TEXT\n0,0\n\nA-01\n123COPY\n0,0\n\nA\n0,0\n0,0\n");
            Assert.Single(Cad.Texts());

            // Size without a number is asked again; "3x1" gives three columns.
            var log = Cad.Session("TEXT\n0,0\n\nA-01\n123COPY\n0,0\n\nA\n0,0\n10,5\nS\nabc\n3x1\n");
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(log, "Enter new Size").Count);
            // With a step of 10, the third column of the single row sits at (20,0).
            Assert.Equal("A-03", At(20, 0));

            // Number must lie in 1..1000.
            log = Cad.Session("TEXT\n0,0\n\nA-01\n123COPY\n0,0\n\nR\n0,0\n10,0\nN\n0\n1001\n2\n");
            // 0 and 1001 are each refused with the message, then 2 gives two copies.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(log, "Value must be between 1 and 1000").Count);
            Assert.Equal(new[] { "A-01", "A-02", "A-03" }, Cad.Texts().Select(t => t.TextString));
        }

        [Fact]
        public void Increase_KeepsPrefixPaddingAndSeparator()
        {
            // The number keeps its width and the text around it: 0009 plus 1 gives 0010 in four
            // digits, and 10 less 1 gives 09; P1-02 less 5 keeps the prefix P1- and gives P1-00.
            Assert.Equal("A0010", "A0009".Increase(1, 3));
            Assert.Equal("A09", "A10".Increase(-1, 3));
            Assert.Equal("P1-00", "P1-02".Increase(-5, 3));
            // One decimal stays one decimal, a comma decimal sign stays a comma, and text with no
            // number gets the increment appended.
            Assert.Equal("x4.0", "x1.5".Increase(2.5, 3));
            Assert.Equal("L2,0", "L1,5".Increase(0.5, 3));
            Assert.Equal("abc2.5", "abc".Increase(2.5, 3));
            // A zero keeps its width, a whole part of zero its fraction, a negative result one sign.
            Assert.Equal("A1", "A0".Increase(1, 3));
            // The two-argument form keeps the width of 00 as well.
            Assert.Equal("A01", Maths.Increase("A00", 1));
            Assert.Equal("1.0", "0.5".Increase(0.5, 3));
            Assert.Equal("-1.0", "-1.5".Increase(0.5, 3));
        }
    }
}
