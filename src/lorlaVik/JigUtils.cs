/*
 * Builds tables for the active AutoCAD drawing from text whose rows are split on '\n' and cells on
 * '\t', either as one native Table object or as a grid of single-line texts and lines. Each method
 * takes its column count from the header (or a fallback row) plus one extra column for a row
 * number. When numbering is on, and always in CreateFieldsTable, each row gets an "STT" label or a
 * two-digit index prefixed. The three grid builders share one layout: rows two text heights tall,
 * column widths grown in steps of 2.5 text heights to fit the widest cell, running sums for cell
 * offsets, and justification chosen by cell content. Only CreateFieldsTable writes into the
 * drawing, through the caller's transaction; the other methods return objects the caller must add.
 */
using AcGi = Autodesk.AutoCAD.GraphicsInterface;
using acApp = Autodesk.AutoCAD.ApplicationServices;
using acEd = Autodesk.AutoCAD.EditorInput;
using acGe = Autodesk.AutoCAD.Geometry;
using acDb = Autodesk.AutoCAD.DatabaseServices;
namespace lorlaVik
{
    /// <summary>
    /// Holds only static methods and no state; each call works from its arguments, the active
    /// document, and, in some methods, values read with Regs.Get under keypath.
    /// </summary>
    public class JigUtils
    {
        /// <summary>
        /// Builds one native Table at pt whose rows are the optional title, the optional header and
        /// the lines of contents, with text height read from Regs under keypath (default 1.0). The
        /// Table is not added to any database, so the caller must append it to a block table record
        /// inside a transaction.
        /// </summary>
        public static acDb.Table CreateRealTable(acGe.Point3d pt, string contents, string header, string title, string keypath, bool stt = true)
        {
            acApp.Document tDoc = acApp.Core.Application.DocumentManager.MdiActiveDocument;
            acDb.Database db = tDoc.Database;
            acEd.Editor ed = tDoc.Editor;
            double textsize = Regs.Get(keypath, "TextHeight", 1.0);
            // Title and header are stacked above the data only when non-empty, so with both given,
            // row 0 is the title and row 1 the header. A trailing newline in contents yields a
            // final empty row.
            string[] content = ((title != "" ? title + "\n" : "") + (header != "" ? header + "\n" : "") + contents).Split('\n');
            // Without a header, the column count comes from the first data line, which sits at
            // index 1 when a title is present.
            string[] headers = header != "" ? header.Split('\t') : content[title != "" ? 1 : 0].Split('\t');

            int numRow = content.Length;
            // One column more than the header has, kept for the row number; it is added whether or
            // not stt is set.
            int numCol = headers.Length + 1;

            acDb.Table t = new acDb.Table();
            t.Position = pt;
            // The table takes the database's current table style.
            t.TableStyle = db.Tablestyle;
            t.SetSize(numRow, numCol);
            // Row height is 3 and the starting column width 10 text heights; the widths are
            // replaced after the cells are filled.
            t.SetRowHeight(3 * textsize);
            t.SetColumnWidth(10 * textsize);

            // Without a title, the first row gets the _DATA cell style, so it is styled as a data
            // row rather than as the style's title row.
            if (title == "") { t.Rows[0].Style = "_DATA"; }

            // Holds, per column, the longest cell text in characters; this is used below to size
            // the column.
            acGe.DoubleCollection colsize = new acGe.DoubleCollection();
            for (int i = 0; i < numCol; i++) { colsize.Add(0.0); }

            int first = title != "" ? 1 : 0;
            for (int i = 0; i < numRow; i++)
            {
                if (stt && i >= first)
                {
                    // The title row is not numbered. The row after it gets the label STT and later
                    // rows get their index from there with at least two digits, so 1 gives "01",
                    // 12 gives "12" and 100 gives "100".
                    content[i] = (i == first ? "STT\t" : (i - first).ToString("00") + "\t") + content[i];
                }
                // Words beyond numCol are ignored, and a short line leaves its remaining cells
                // blank.
                string[] words = content[i].Split('\t');
                for (int j = 0; j < numCol; j++)
                {
                    if (j >= words.Length) { break; }
                    t.Cells[i, j].TextHeight = textsize;
                    t.Cells[i, j].TextString = words[j];
                    // Width is tracked as a character count, not as measured text extents.
                    if (colsize[j] < words[j].Length) { colsize[j] = words[j].Length; }
                    // Integers are centered, other numbers right-aligned and text left-aligned;
                    // IsInteger is tested first, so a whole number never reaches the right-aligned
                    // branch.
                    if (Maths.IsInteger(words[j]))
                    {
                        t.Cells[i, j].Alignment = acDb.CellAlignment.MiddleCenter;
                    }
                    else if (Maths.IsDouble(words[j]))
                    {
                        t.Cells[i, j].Alignment = acDb.CellAlignment.MiddleRight;
                    }
                    else
                    {
                        t.Cells[i, j].Alignment = acDb.CellAlignment.MiddleLeft;
                    }
                }
            }
            for (int i = 0; i < numCol; i++)
            {
                // Each character gets 1.5 text heights of width, rounded up to whole text heights,
                // with 10 text heights as the minimum. For example, at height 2.5, 12 characters
                // give ceil(18) × 2.5 = 45, while 4 characters give 15, which is raised to 25.
                t.Columns[i].Width = System.Math.Max(10 * textsize, System.Math.Ceiling(colsize[i] * 1.5) * textsize);
            }
            // Recomputes the table layout after the size, content and width changes made above.
            t.GenerateLayout();
            return t;
        }
        /// <summary>
        /// Draws a table as separate DBText and Line entities instead of a Table object, with
        /// height, layer and text style read from Regs under keypath. The title is not a row but is
        /// centered above the top edge. Nothing is added to the drawing, so the caller appends
        /// every object in the returned collection. Unlike CreateRealTable, the header row is
        /// numbered too, and with no header the first data line becomes row 0 and gets the STT
        /// label.
        /// </summary>
        public static acDb.DBObjectCollection CreateTable(acGe.Point3d pt, string contents, string header, string title, string keypath, bool stt = true)
        {
            acEd.Editor ed = acApp.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            double textsize = Regs.Get(keypath, "TextHeight", 1.0);
            // The layer named in the settings is obtained through Tbls.AddLayer; all texts and
            // lines go on it with color index 256 (ByLayer).
            acDb.ObjectId layerId = Tbls.AddLayer(Regs.Get(keypath, "TextLayer", "0"), true, 0, false);
            // A null id from this lookup leaves the texts on their default style; see the checks
            // below.
            acDb.ObjectId styleId = Tbls.Search(Regs.Get(keypath, "TextStyle", "Standard"), Tbls.TBType.TextStyle);

            acDb.DBObjectCollection oc = new acDb.DBObjectCollection();
            string[] content = ((header != "" ? header + "\n" : "") + contents).Split('\n');
            string[] headers = header != "" ? header.Split('\t') : content[0].Split('\t');

            int numRow = content.Length;
            int numCol = headers.Length + 1;

            acDb.DBText[,] dbTexts = new acDb.DBText[numRow, numCol];
            acGe.DoubleCollection colWidth = new acGe.DoubleCollection();
            acGe.DoubleCollection colWidth_ = new acGe.DoubleCollection();
            // Every row is two text heights tall; 2.5 text heights is both the minimum column
            // width and the step by which widths grow.
            double rowHeight = 2 * textsize;
            double colWidth0 = 2.5 * textsize;
            for (int j = 0; j < numCol; j++)
            {
                colWidth.Add(colWidth0);
            }

            acGe.DoubleCollection rowWidth = new acGe.DoubleCollection();
            acGe.DoubleCollection rowWidth_ = new acGe.DoubleCollection();
            for (int i = 0; i < numRow; i++)
            {
                rowWidth.Add(rowHeight);
            }
            // rowWidth_ becomes the running sum with 0 in front, so rowWidth_[i] is the distance
            // from pt down to the top of row i and rowWidth_[numRow] is the full height. With
            // three rows at height 1, it is 0, 2, 4, 6.
            for (int i = 0; i < numRow; i++)
            {
                rowWidth_.Add(rowHeight);
            }
            for (int i = 1; i < numRow; i++)
            {
                rowWidth_[i] += rowWidth_[i - 1];
            }
            rowWidth_.Insert(0, 0.0);

            for (int i = 0; i < numRow; i++)
            {
                if (stt)
                {
                    // Row 0 gets the STT label and row i the index i in two digits, so a given
                    // header is row 0 and data rows count from 01.
                    content[i] = (i == 0 ? "STT\t" : i.ToString("00") + "\t") + content[i];
                }
                string[] words = content[i].Split('\t');
                for (int j = 0; j < numCol; j++)
                {
                    if (j >= words.Length) { break; }
                    // Empty cells get no text, which leaves a null in dbTexts that later steps
                    // skip.
                    if (words[j] == "") { continue; }
                    acDb.DBText t = new acDb.DBText();
                    if (styleId != acDb.ObjectId.Null)
                    {
                        t.TextStyleId = styleId;
                    }
                    t.LayerId = layerId;
                    t.ColorIndex = 256;
                    // The cell text is wrapped in a Field and evaluated, so any field codes in the
                    // input are resolved before the text is measured.
                    acDb.Field field = new acDb.Field(words[j]);
                    field.Evaluate();
                    t.SetField(field);
                    t.Height = textsize;
                    // The value ExtendWidth returns is taken as the drawn width, measured after
                    // the field and height are applied.
                    double width = t.ExtendWidth(0.0);
                    t.Position = pt;
                    // A column grows when the text plus a 30% margin does not fit, and it grows in
                    // whole steps of colWidth0. For example, at height 1 a text 6 wide needs 7.8,
                    // ceil(7.8 / 2.5) = 4 steps, so the column becomes 10.
                    if (colWidth[j] < width * 1.3)
                    {
                        colWidth[j] = System.Math.Ceiling(1.3 * width / colWidth0) * colWidth0;
                    }
                    dbTexts[i, j] = t;
                }
            }
            // Built like rowWidth_: colWidth_[j] is the x offset of column j's left edge from pt,
            // and colWidth_[numCol] is the total width.
            colWidth_ = new acGe.DoubleCollection();
            for (int j = 0; j < numCol; j++)
            {
                colWidth_.Add(colWidth[j]);
            }
            for (int j = 1; j < numCol; j++)
            {
                colWidth_[j] += colWidth_[j - 1];
            }
            colWidth_.Insert(0, 0.0);

            for (int i = 0; i < numRow; i++)
            {
                // Draws the top edge of row i across the full width; the outer right and bottom
                // edges are drawn once, while handling row 0.
                acDb.Line l0 = new acDb.Line(new acGe.Point3d(pt.X, pt.Y - rowWidth_[i], 0), new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y - rowWidth_[i], 0));
                l0.LayerId = layerId;
                l0.ColorIndex = 256;
                oc.Add(l0);
                if (i == 0)
                {
                    // The title's middle sits one text height above pt.Y, and the title never
                    // widens any column.
                    if (title != "")
                    {
                        acDb.DBText t = new acDb.DBText();
                        t.Height = textsize;
                        t.TextString = title;
                        if (styleId != acDb.ObjectId.Null)
                        {
                            t.TextStyleId = styleId;
                        }
                        t.LayerId = layerId;
                        t.ColorIndex = 256;
                        double width = t.ExtendWidth(0.0);
                        double height = t.ExtendHeight(0.0);
                        acGe.Point3d center = new acGe.Point3d(pt.X + 0.5 * colWidth_[numCol], pt.Y + height, 0);
                        acGe.Point3d origin = new acGe.Point3d(center.X - 0.5 * width, center.Y - 0.5 * height, 0);
                        // Position is set, the modes are changed to middle-center, then Position
                        // and AlignmentPoint are set again. With this justification the text is
                        // placed by AlignmentPoint, and origin is the matching lower-left
                        // estimate.
                        t.Position = center;
                        t.VerticalMode = acDb.TextVerticalMode.TextVerticalMid;
                        t.HorizontalMode = acDb.TextHorizontalMode.TextCenter;
                        t.Position = origin;
                        t.AlignmentPoint = center;
                        oc.Add(t);
                    }
                    // Draws the right border, then the bottom border, each spanning the whole
                    // table.
                    l0 = new acDb.Line(new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y, 0), new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y - rowWidth_[numRow], 0));
                    l0.LayerId = layerId;
                    l0.ColorIndex = 256;
                    oc.Add(l0);
                    l0 = new acDb.Line(new acGe.Point3d(pt.X, pt.Y - rowWidth_[numRow], 0), new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y - rowWidth_[numRow], 0));
                    l0.LayerId = layerId;
                    l0.ColorIndex = 256;
                    oc.Add(l0);
                }
                for (int j = 0; j < numCol; j++)
                {
                    if (dbTexts[i, j] != null)
                    {
                        acDb.DBText t = dbTexts[i, j];
                        double width = t.ExtendWidth(0);
                        double height = t.ExtendHeight(0);
                        acGe.Point3d origin = pt;
                        acGe.Point3d center = pt;
                        t.VerticalMode = acDb.TextVerticalMode.TextVerticalMid;
                        double temp = 0.0;
                        // Text is centered in the header row when a header was given, and in
                        // column 0 when numbering is on or when the column-0 text of row 0 is STT
                        // or ORDER in any letter case. Otherwise, text that double.TryParse
                        // accepts in the current culture is right-aligned at 90% of the column
                        // width, and anything else is left-aligned at 10%, which leaves a tenth of
                        // the column as margin.
                        if ((i == 0 && header != "") || (j == 0 && (stt || (dbTexts[0, j] != null && (dbTexts[0, j].TextString.ToUpper() == "STT" || dbTexts[0, j].TextString.ToUpper() == "ORDER")))))
                        {
                            t.HorizontalMode = acDb.TextHorizontalMode.TextCenter;
                            // center is the middle of the cell: the column's left edge plus half
                            // its width, and the row's top minus half its height.
                            center = new acGe.Point3d(pt.X + colWidth_[j] + 0.5 * colWidth[j], pt.Y - rowWidth_[i] - 0.5 * rowWidth[i], 0);
                            origin = new acGe.Point3d(center.X - 0.5 * width, center.Y - 0.5 * height, 0);
                        }
                        else if (double.TryParse(t.TextString, out temp))
                        {
                            t.HorizontalMode = acDb.TextHorizontalMode.TextRight;
                            center = new acGe.Point3d(pt.X + colWidth_[j] + 0.9 * colWidth[j], pt.Y - rowWidth_[i] - 0.5 * rowWidth[i], 0);
                            origin = new acGe.Point3d(center.X - width, center.Y - 0.5 * height, 0);
                        }
                        else
                        {
                            t.HorizontalMode = acDb.TextHorizontalMode.TextLeft;
                            center = new acGe.Point3d(pt.X + colWidth_[j] + 0.1 * colWidth[j], pt.Y - rowWidth_[i] - 0.5 * rowWidth[i], 0);
                            origin = new acGe.Point3d(center.X, center.Y - 0.5 * height, 0);
                        }
                        t.Position = origin;
                        t.AlignmentPoint = center;
                        if (i == 0)
                        {
                            // In row 0 each present cell draws its column's left edge over the
                            // full height, so a column whose row-0 cell is empty gets no left
                            // line.
                            l0 = new acDb.Line(new acGe.Point3d(pt.X + colWidth_[j], pt.Y, 0), new acGe.Point3d(pt.X + colWidth_[j], pt.Y - rowWidth_[numRow], 0));
                            l0.LayerId = layerId;
                            l0.ColorIndex = 256;
                            oc.Add(l0);
                        }
                        oc.Add(dbTexts[i, j]);
                    }
                }
            }

            // For each row the collection holds its top line, then (for row 0 only) the title and
            // the right and bottom borders, then each cell's left line (row 0 only) and text.
            return oc;
        }
        /// <summary>
        /// Draws the same grid as the keypath overload, except that the text height is a parameter,
        /// texts use the current text style and layer, lines keep default properties, there is no
        /// title, and rows can be sorted. Afterwards, retcontents receives the table as drawn: the
        /// present cells of each row joined by tabs and the rows joined by newlines, including the
        /// numbers when stt is set.
        /// </summary>
        public static acDb.DBObjectCollection CreateTable(acGe.Point3d pt, string contents, ref string retcontents, string header, int sort = 1, double textsize = 1.0, bool stt = true)
        {
            string res = "";
            acEd.Editor ed = acApp.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            acDb.DBObjectCollection oc = new acDb.DBObjectCollection();
            // With no title here, the header, if given, becomes row 0.
            string[] content = ((header != "" ? header + "\n" : "") + contents).Split('\n');
            string[] headers = header != "" ? header.Split('\t') : content[0].Split('\t');

            int numRow = content.Length;
            int numCol = headers.Length + 1;

            acDb.DBText[,] dbTexts = new acDb.DBText[numRow, numCol];
            acGe.DoubleCollection colWidth = new acGe.DoubleCollection();
            acGe.DoubleCollection colWidth_ = new acGe.DoubleCollection();
            double rowHeight = 2 * textsize;
            double colWidth0 = 2.5 * textsize;
            for (int j = 0; j < numCol; j++)
            {
                colWidth.Add(colWidth0);
            }

            acGe.DoubleCollection rowWidth = new acGe.DoubleCollection();
            acGe.DoubleCollection rowWidth_ = new acGe.DoubleCollection();
            for (int i = 0; i < numRow; i++)
            {
                rowWidth.Add(rowHeight);
            }
            for (int i = 0; i < numRow; i++)
            {
                rowWidth_.Add(rowHeight);
            }
            for (int i = 1; i < numRow; i++)
            {
                rowWidth_[i] += rowWidth_[i - 1];
            }
            rowWidth_.Insert(0, 0.0);

            for (int i = 0; i < numRow; i++)
            {
                if (stt)
                {
                    // Same numbering as the keypath overload: row 0 gets STT even when it is a
                    // data line.
                    content[i] = (i == 0 ? "STT\t" : i.ToString("00") + "\t") + content[i];
                }
                string[] words = content[i].Split('\t');
                for (int j = 0; j < numCol; j++)
                {
                    if (j >= words.Length) { break; }
                    if (words[j] == "") { continue; }
                    acDb.DBText t = new acDb.DBText();
                    // Texts take the drawing's current text style and layer, read through Tbls,
                    // rather than stored settings.
                    t.TextStyleId = Tbls.CurrentTextStyleId();
                    t.LayerId = Tbls.CurrentLayerId();
                    acDb.Field field = new acDb.Field(words[j]);
                    field.Evaluate();
                    t.SetField(field);
                    t.Height = textsize;
                    double width = t.ExtendWidth(0.0);
                    t.Position = pt;
                    if (colWidth[j] < width * 1.3)
                    {
                        colWidth[j] = System.Math.Ceiling(1.3 * width / colWidth0) * colWidth0;
                    }
                    dbTexts[i, j] = t;
                }
            }
            colWidth_ = new acGe.DoubleCollection();
            for (int j = 0; j < numCol; j++)
            {
                colWidth_.Add(colWidth[j]);
            }
            for (int j = 1; j < numCol; j++)
            {
                colWidth_[j] += colWidth_[j - 1];
            }
            colWidth_.Insert(0, 0.0);

            // Sorting runs only for a key column from 1 to numCol-1, so column 0 is never a sort
            // key. Widths are already final, so sorting only reorders cells.
            if (sort > 0 && sort < numCol)
            {
                // This is an exchange sort over rows 1 onward, with row 0 kept on top. Each row is
                // compared with every later row and swapped when its key is not smaller, giving
                // ascending string.Compare order; that order is culture-aware text, so "10" sorts
                // before "9". Rows with an empty key cell keep their place, and equal keys are
                // swapped too, so their relative order can change.
                for (int i = 1; i < numRow - 1; i++)
                {
                    if (dbTexts[i, sort] == null) { continue; }
                    for (int i_ = i + 1; i_ < numRow; i_++)
                    {
                        if (dbTexts[i_, sort] == null) { continue; }
                        if (string.Compare(dbTexts[i, sort].TextString, dbTexts[i_, sort].TextString) >= 0)
                        {
                            // With numbering on, column 0 is not swapped, so the numbers still run
                            // 01, 02, … down the page after sorting; with numbering off it holds
                            // data and moves with its row. Column widths need no update because
                            // rows only trade places within the same columns.
                            for (int j = stt ? 1 : 0; j < numCol; j++)
                            {
                                acDb.DBText t = dbTexts[i, j];
                                dbTexts[i, j] = dbTexts[i_, j];
                                dbTexts[i_, j] = t;
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < numRow; i++)
            {
                // acc collects this row's texts for retcontents; empty cells are skipped, so later
                // cells move left in the string.
                string acc = "";
                // Lines in this overload get no layer or color of their own.
                acDb.Line l0 = new acDb.Line(new acGe.Point3d(pt.X, pt.Y - rowWidth_[i], 0), new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y - rowWidth_[i], 0));
                oc.Add(l0);
                if (i == 0)
                {
                    l0 = new acDb.Line(new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y, 0), new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y - rowWidth_[numRow], 0));
                    oc.Add(l0);
                    l0 = new acDb.Line(new acGe.Point3d(pt.X, pt.Y - rowWidth_[numRow], 0), new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y - rowWidth_[numRow], 0));
                    oc.Add(l0);
                }
                for (int j = 0; j < numCol; j++)
                {
                    if (dbTexts[i, j] != null)
                    {
                        acDb.DBText t = dbTexts[i, j];
                        double width = t.ExtendWidth(0);
                        double height = t.ExtendHeight(0);
                        acGe.Point3d origin = pt;
                        acGe.Point3d center = pt;
                        t.VerticalMode = acDb.TextVerticalMode.TextVerticalMid;
                        double temp = 0.0;
                        if ((i == 0 && header != "") || (j == 0 && (stt || (dbTexts[0, j] != null && (dbTexts[0, j].TextString.ToUpper() == "STT" || dbTexts[0, j].TextString.ToUpper() == "ORDER")))))
                        {
                            t.HorizontalMode = acDb.TextHorizontalMode.TextCenter;
                            center = new acGe.Point3d(pt.X + colWidth_[j] + 0.5 * colWidth[j], pt.Y - rowWidth_[i] - 0.5 * rowWidth[i], 0);
                            origin = new acGe.Point3d(center.X - 0.5 * width, center.Y - 0.5 * height, 0);
                        }
                        else if (double.TryParse(t.TextString, out temp))
                        {
                            t.HorizontalMode = acDb.TextHorizontalMode.TextRight;
                            center = new acGe.Point3d(pt.X + colWidth_[j] + 0.9 * colWidth[j], pt.Y - rowWidth_[i] - 0.5 * rowWidth[i], 0);
                            origin = new acGe.Point3d(center.X - width, center.Y - 0.5 * height, 0);
                        }
                        else
                        {
                            t.HorizontalMode = acDb.TextHorizontalMode.TextLeft;
                            center = new acGe.Point3d(pt.X + colWidth_[j] + 0.1 * colWidth[j], pt.Y - rowWidth_[i] - 0.5 * rowWidth[i], 0);
                            origin = new acGe.Point3d(center.X, center.Y - 0.5 * height, 0);
                        }
                        t.Position = origin;
                        t.AlignmentPoint = center;
                        if (i == 0)
                        {
                            l0 = new acDb.Line(new acGe.Point3d(pt.X + colWidth_[j], pt.Y, 0), new acGe.Point3d(pt.X + colWidth_[j], pt.Y - rowWidth_[numRow], 0));
                            oc.Add(l0);
                        }
                        oc.Add(dbTexts[i, j]);
                        acc += (acc == "" ? "" : "\t") + t.TextString;
                    }
                }
                // The newline is added only once res is non-empty, so leading rows without text
                // are dropped, while a later empty row leaves an empty line.
                res += (res == "" ? "" : "\n") + acc;
            }
            retcontents = res;
            return oc;
        }
        /// <summary>
        /// Writes the table into the current space through the caller's transaction: each text is
        /// appended when it is created, and the grid lines are appended at the end. Numbering is
        /// always on, row 0 is always the header line (an empty header gives a row holding only
        /// STT), and row 0 and column 0 are always centered. The returned collection holds only the
        /// lines, which are already in the drawing; the changes are kept only if the caller commits
        /// tr.
        /// </summary>
        public static acDb.DBObjectCollection CreateFieldsTable(acDb.Transaction tr, acGe.Point3d pt, string contents, string header, double textsize = 1.0)
        {
            acEd.Editor ed = acApp.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // The current space of the working database is opened for write, since texts are
            // appended inside the first loop.
            acDb.BlockTableRecord btr = tr.GetObject(acDb.HostApplicationServices.WorkingDatabase.CurrentSpaceId, acDb.OpenMode.ForWrite) as acDb.BlockTableRecord;
            acDb.DBObjectCollection oc = new acDb.DBObjectCollection();
            // The header is always put first, even when empty, so data rows start at index 1; that
            // is why the fallback column count reads content[1].
            string[] content = (header + "\n" + contents).Split('\n');
            string[] headers = header != "" ? header.Split('\t') : content[1].Split('\t');

            int numRow = content.Length;
            int numCol = headers.Length + 1;

            acDb.DBText[,] dbTexts = new acDb.DBText[numRow, numCol];
            acGe.DoubleCollection colWidth = new acGe.DoubleCollection();
            acGe.DoubleCollection colWidth_ = new acGe.DoubleCollection();
            double rowHeight = 2 * textsize;
            double colWidth0 = 2.5 * textsize;
            for (int j = 0; j < numCol; j++)
            {
                colWidth.Add(colWidth0);
            }

            acGe.DoubleCollection rowWidth = new acGe.DoubleCollection();
            acGe.DoubleCollection rowWidth_ = new acGe.DoubleCollection();
            for (int i = 0; i < numRow; i++)
            {
                rowWidth.Add(rowHeight);
            }
            for (int i = 0; i < numRow; i++)
            {
                rowWidth_.Add(rowHeight);
            }
            for (int i = 1; i < numRow; i++)
            {
                rowWidth_[i] += rowWidth_[i - 1];
            }
            rowWidth_.Insert(0, 0.0);

            for (int i = 0; i < numRow; i++)
            {
                if (i == 0)
                {
                    content[i] = "STT" + "\t" + content[i];
                }
                else
                {
                    content[i] = i.ToString("00") + "\t" + content[i];
                }
                string[] words = content[i].Split('\t');
                for (int j = 0; j < numCol; j++)
                {
                    if (j >= words.Length) { break; }
                    if (words[j] == "") { continue; }
                    acDb.DBText t = new acDb.DBText();
                    // The text is put into the current space and registered with tr before its
                    // field is set; the field is then registered with the same transaction right
                    // after SetField.
                    btr.AppendEntity(t);
                    tr.AddNewlyCreatedDBObject(t, true);
                    acDb.Field field = new acDb.Field(words[j]);
                    field.Evaluate();
                    t.SetField(field);
                    tr.AddNewlyCreatedDBObject(field, true);
                    t.Height = textsize;
                    double width = t.ExtendWidth(0.0);
                    t.Position = pt;
                    if (colWidth[j] < width * 1.3)
                    {
                        colWidth[j] = System.Math.Ceiling(1.3 * width / colWidth0) * colWidth0;
                    }
                    dbTexts[i, j] = t;
                }
            }
            colWidth_ = new acGe.DoubleCollection();
            for (int j = 0; j < numCol; j++)
            {
                colWidth_.Add(colWidth[j]);
            }
            for (int j = 1; j < numCol; j++)
            {
                colWidth_[j] += colWidth_[j - 1];
            }
            colWidth_.Insert(0, 0.0);

            for (int i = 0; i < numRow; i++)
            {
                acDb.Line l0 = new acDb.Line(new acGe.Point3d(pt.X, pt.Y - rowWidth_[i], 0), new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y - rowWidth_[i], 0));
                oc.Add(l0);
                if (i == 0)
                {
                    l0 = new acDb.Line(new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y, 0), new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y - rowWidth_[numRow], 0));
                    oc.Add(l0);
                    l0 = new acDb.Line(new acGe.Point3d(pt.X, pt.Y - rowWidth_[numRow], 0), new acGe.Point3d(pt.X + colWidth_[numCol], pt.Y - rowWidth_[numRow], 0));
                    oc.Add(l0);
                }
                for (int j = 0; j < numCol; j++)
                {
                    if (dbTexts[i, j] != null)
                    {
                        acDb.DBText t = dbTexts[i, j];
                        double width = t.ExtendWidth(0);
                        double height = t.ExtendHeight(0);
                        acGe.Point3d origin = pt;
                        acGe.Point3d center = pt;
                        t.VerticalMode = acDb.TextVerticalMode.TextVerticalMid;
                        double temp = 0.0;
                        // Row 0 and column 0 are centered whatever they contain; other cells
                        // follow the number and text rules used in CreateTable.
                        if (i == 0 || j == 0)
                        {
                            t.HorizontalMode = acDb.TextHorizontalMode.TextCenter;
                            center = new acGe.Point3d(pt.X + colWidth_[j] + 0.5 * colWidth[j], pt.Y - rowWidth_[i] - 0.5 * rowWidth[i], 0);
                            origin = new acGe.Point3d(center.X - 0.5 * width, center.Y - 0.5 * height, 0);
                        }
                        else if (double.TryParse(t.TextString, out temp))
                        {
                            t.HorizontalMode = acDb.TextHorizontalMode.TextRight;
                            center = new acGe.Point3d(pt.X + colWidth_[j] + 0.9 * colWidth[j], pt.Y - rowWidth_[i] - 0.5 * rowWidth[i], 0);
                            origin = new acGe.Point3d(center.X - width, center.Y - 0.5 * height, 0);
                        }
                        else
                        {
                            t.HorizontalMode = acDb.TextHorizontalMode.TextLeft;
                            center = new acGe.Point3d(pt.X + colWidth_[j] + 0.1 * colWidth[j], pt.Y - rowWidth_[i] - 0.5 * rowWidth[i], 0);
                            origin = new acGe.Point3d(center.X, center.Y - 0.5 * height, 0);
                        }
                        t.Position = origin;
                        t.AlignmentPoint = center;
                        // As in CreateTable, each present row-0 cell draws its column's left edge
                        // over the full height.
                        if (i == 0)
                        {
                            l0 = new acDb.Line(new acGe.Point3d(pt.X + colWidth_[j], pt.Y, 0), new acGe.Point3d(pt.X + colWidth_[j], pt.Y - rowWidth_[numRow], 0));
                            oc.Add(l0);
                        }
                    }
                }
            }
            // Only the lines in oc are appended here, because the texts were appended in the first
            // loop and were never added to oc.
            foreach (acDb.DBObject dbo in oc)
            {
                btr.AppendEntity(dbo as acDb.Entity);
                tr.AddNewlyCreatedDBObject(dbo, true);
            }
            return oc;
        }
    }
}
