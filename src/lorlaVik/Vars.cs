/*
 * Wraps AutoCAD editor prompts for points, numbers, keywords, strings, files and nested entities,
 * keeping most answers under a path and name through Regs. Most value prompts follow one pattern.
 * They read the kept value with Regs.Get and offer it as the default. They write the answer back
 * with Regs.Set only when the status is OK, and return that status. The table-point methods loop
 * on the keywords the Jigs calls report, sending setting changes to Get and GetInt before showing
 * the jig again.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using IO = System.IO;
using Windows = System.Windows.Forms;

namespace lorlaVik
{
    public class Vars
    {
        /// <summary>
        /// Prompts for a possibly nested entity until the pick's exact type is listed in
        /// AllowedClass and, when Changeable is set, it lies in the current space or is an
        /// attribute definition or reference. When ids is given, the pick, or the id Ents.OwnerId
        /// returns for it, must also be in ids. On a keyword the keyword text goes to retkword.
        /// </summary>
        public static PromptStatus GetNestedEntity(ref ObjectId idout, List<Type> AllowedClass, string kwords, ref string retkword, string message = "\nSpecify entity", string rejectMess = "", bool Changeable = true, ObjectIdCollection ids = null)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            PromptNestedEntityOptions pEntNestOpts = new PromptNestedEntityOptions(message);
            // ids go to SS.Hightlight here and to SS.UnHightlight before each of the three
            // returns.
            if (ids != null)
            {
                SS.Hightlight(ids);
            }
            AddKword(kwords, pEntNestOpts.Keywords);
            // Enter ends the prompt with status None, which skips the inner loop, leaves the outer
            // one and is returned.
            pEntNestOpts.AllowNone = true;
            PromptNestedEntityResult res;
            while (true)
            {
                res = ed.GetNestedEntity(pEntNestOpts);
                // The inner loop repeats while picks are rejected. Leaving it by break means an
                // accepted pick; leaving it otherwise means a non-OK status from the first prompt.
                while (res.Status == PromptStatus.OK || res.Status == PromptStatus.Keyword)
                {
                    if (res.Status == PromptStatus.Keyword)
                    {
                        if (ids != null)
                        {
                            SS.UnHightlight(ids);
                        }
                        retkword = res.StringResult;
                        return res.Status;
                    }
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // Contains compares exact runtime types, so a subclass of a listed type is
                        // rejected; with Changeable false the owner test is skipped.
                        if (tr.GetObject(res.ObjectId, OpenMode.ForRead) is Entity ent && AllowedClass.Contains(ent.GetType())
                            && (!Changeable || (ent.OwnerId == db.CurrentSpaceId
                            || ent.GetType() == typeof(AttributeDefinition) || ent.GetType() == typeof(AttributeReference))))
                        {
                            break;
                        }
                    }
                    ed.WriteMessage(rejectMess);
                    // The changed message stays in place for later passes of the outer loop too.
                    pEntNestOpts.Message = "\nSpecify other object";
                    res = ed.GetNestedEntity(pEntNestOpts);
                    // Any status other than OK, a keyword included, ends the call here with that
                    // status.
                    if (res.Status != PromptStatus.OK)
                    {
                        if (ids != null)
                        {
                            SS.UnHightlight(ids);
                        }
                        return res.Status;
                    }
                }
                // Leaves the outer loop on a non-OK status, when no ids limit the pick, or when
                // the pick or its owner id is in ids; otherwise the user is told to pick again.
                if (res.Status != PromptStatus.OK || ids == null || ids.Contains(res.ObjectId) || ids.Contains(Ents.OwnerId(res.ObjectId)))
                {
                    break;
                }
                ed.WriteMessage("\nSelect in highlighted object" + (ids.Count > 1 ? "s" : "") + " only");
            }
            // idout is set whatever the status, so callers test the returned status first.
            idout = res.ObjectId;
            if (ids != null)
            {
                SS.UnHightlight(ids);
            }
            return res.Status;
        }

        /// <summary>
        /// Splits on single spaces and skips empty pieces, so "A  B" adds A and B and an empty
        /// kwords adds nothing; clear empties the collection first.
        /// </summary>
        public static void AddKword(string kwords, KeywordCollection kws, bool clear = false)
        {
            string[] k = kwords.Split(' ');
            if (clear)
            {
                kws.Clear();
            }
            foreach (string q in k)
            {
                if (q != "")
                {
                    kws.Add(q);
                }
            }
        }

        /// <summary>
        /// Stores the picked point on OK. A given pt must hold a boxed Point3d, or the cast throws,
        /// and becomes the rubber-band base.
        /// </summary>
        public static PromptStatus GetPoint(string path, string kname, string prompt = "", object pt = null)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptPointOptions ppo = new PromptPointOptions(prompt != "" ? prompt : "\nSpecify a point " + kname.ToUpper());
            if (pt != null)
            {
                ppo.BasePoint = (Point3d)pt;
                ppo.UseBasePoint = true;
            }
            ppo.AllowNone = true;
            PromptPointResult ptr = ed.GetPoint(ppo);
            if (ptr.Status == PromptStatus.OK)
            {
                Regs.Set(path, kname, ptr.Value);
            }
            return ptr.Status;
        }

        /// <summary>
        /// Offers the keywords in kwords with Regs.Get(path, kname, value) as the default keyword
        /// and stores the chosen one on OK.
        /// </summary>
        public static PromptStatus Kword(string path, string kname, string kwords, string value, string prompt = "")
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptKeywordOptions pk = new PromptKeywordOptions(prompt != "" ? prompt : "\nSelect option for " + kname.ToUpper());
            AddKword(kwords, pk.Keywords);
            // A kept value missing from kwords is added so it can stand as the default; this is a
            // substring test on the raw string, so with "Yes No" a kept "Ye" counts as present.
            if (!kwords.Contains(Regs.Get(path, kname, value)))
            {
                pk.Keywords.Add(Regs.Get(path, kname, value));
            }
            pk.Keywords.Default = Regs.Get(path, kname, value);
            PromptResult r = ed.GetKeywords(pk);
            if (r.Status == PromptStatus.OK)
            {
                Regs.Set(path, kname, r.StringResult);
            }
            return r.Status;
        }

        /// <summary>
        /// Same flow as Kword for an integer: the kept number is offered as keyword text, and the
        /// choice goes through Maths.CInt with value before it is stored.
        /// </summary>
        public static PromptStatus IntSwitch(string path, string kname, string kwords, int value, string prompt = "")
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptKeywordOptions pk = new PromptKeywordOptions(prompt != "" ? prompt : "\nSelect option for " + kname.ToUpper());
            AddKword(kwords, pk.Keywords);
            if (!kwords.Contains(Regs.Get(path, kname, value).ToString()))
            {
                pk.Keywords.Add(Regs.Get(path, kname, value).ToString());
            }
            pk.Keywords.Default = Regs.Get(path, kname, value).ToString();
            PromptResult r = ed.GetKeywords(pk);
            if (r.Status == PromptStatus.OK)
            {
                Regs.Set(path, kname, Maths.CInt(r.StringResult, value));
            }
            return r.Status;
        }

        /// <summary>
        /// Only the exact text ON becomes OFF; OFF, a lowercase on or any other text becomes ON.
        /// The new value is then echoed.
        /// </summary>
        public static void OnOffToggle(string path, string kname, string defaultval = "ON", string legend = "")
        {
            if (Regs.Get(path, kname, defaultval.ToUpper()) == "ON")
            {
                Regs.Set(path, kname, "OFF");
            }
            else
            {
                Regs.Set(path, kname, "ON");
            }
            EDs.WriteLine(kname + " = " + Regs.Get(path, kname, defaultval), "");
        }

        /// <summary>
        /// Inverts the kept boolean, then echoes kname with the value read as an integer, or
        /// PromptIfTrue or PromptIfFalse for the new state when PromptIfTrue is given.
        /// </summary>
        public static void TrueFalseToggle(string path, string kname, bool defaultval, string PromptIfTrue = "", string PromptIfFalse = "")
        {
            Regs.SetTrueFalse(path, kname, !Regs.GetTrueFalse(path, kname, false));
            EDs.WriteLine(PromptIfTrue == "" ? kname + " = " + Regs.Get(path, kname, 1).ToString() : Regs.GetTrueFalse(path, kname, true) ? PromptIfTrue : PromptIfFalse, "");
        }

        /// <summary>
        /// With UseDefaultValue set, Enter returns OK with the kept default, which is then stored
        /// again; the Allow flags pass straight to the prompt.
        /// </summary>
        public static PromptStatus Get(string path, string kname, string prompt = "", double value = 0.0, bool AllowNone = true, bool AllowZero = true, bool AllowNegative = true)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptDoubleOptions peo = new PromptDoubleOptions(prompt != "" ? prompt : "\nEnter new value for " + kname.ToUpper());
            peo.DefaultValue = Regs.Get(path, kname, value);
            peo.AllowNone = AllowNone;
            peo.AllowNegative = AllowNegative;
            peo.AllowZero = AllowZero;
            peo.UseDefaultValue = true;
            PromptDoubleResult der = ed.GetDouble(peo);
            if (der.Status == PromptStatus.OK)
            {
                Regs.Set(path, kname, der.Value);
            }
            return der.Status;
        }

        /// <summary>
        /// Like Get for a distance, typed or shown by two points; a given pt must be a boxed
        /// Point3d and becomes the first point.
        /// </summary>
        public static PromptStatus Distance(string path, string kname, string prompt = "", object pt = null, double value = 0.0, bool AllowNone = true, bool AllowZero = true, bool AllowNegative = true)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptDistanceOptions peo = new PromptDistanceOptions(prompt != "" ? prompt : "\nEnter new value for " + kname.ToUpper());
            if (pt != null)
            {
                peo.BasePoint = (Point3d)pt;
                peo.UseBasePoint = true;
            }
            peo.DefaultValue = Regs.Get(path, kname, value);
            peo.AllowNone = AllowNone;
            peo.AllowNegative = AllowNegative;
            peo.AllowZero = AllowZero;
            peo.UseDefaultValue = true;
            PromptDoubleResult der = ed.GetDistance(peo);
            if (der.Status == PromptStatus.OK)
            {
                Regs.Set(path, kname, der.Value);
            }
            return der.Status;
        }

        /// <summary>
        /// Like Distance for an angle, which the editor returns in radians; there is no
        /// negative-value option.
        /// </summary>
        public static PromptStatus Angle(string path, string kname, string prompt = "", object pt = null, double value = 0.0, bool AllowNone = true, bool AllowZero = true)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptAngleOptions peo = new PromptAngleOptions(prompt != "" ? prompt : "\nEnter new value for " + kname.ToUpper());
            if (pt != null)
            {
                peo.BasePoint = (Point3d)pt;
                peo.UseBasePoint = true;
            }
            peo.DefaultValue = Regs.Get(path, kname, value);
            peo.AllowNone = AllowNone;
            peo.AllowZero = AllowZero;
            peo.UseDefaultValue = true;
            PromptDoubleResult der = ed.GetAngle(peo);
            if (der.Status == PromptStatus.OK)
            {
                Regs.Set(path, kname, der.Value);
            }
            return der.Status;
        }

        public static PromptStatus GetInt(string path, string kname, string prompt = "", int value = 0, bool AllowNone = true, bool AllowZero = true, bool AllowNegative = true, int min = 0, int max = 0)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptIntegerOptions peo = new PromptIntegerOptions(prompt != "" ? prompt : "\nEnter new value for " + kname.ToUpper());
            // Limits apply only when min and max differ, so the default 0, 0 leaves the range
            // open, while min 1, max 10 allows 1 through 10.
            if (max != min)
            {
                peo.LowerLimit = min;
                peo.UpperLimit = max;
            }
            peo.DefaultValue = Regs.Get(path, kname, value);
            peo.AllowNone = AllowNone;
            peo.AllowNegative = AllowNegative;
            peo.AllowZero = AllowZero;
            peo.UseDefaultValue = true;
            PromptIntegerResult der = ed.GetInteger(peo);
            if (der.Status == PromptStatus.OK)
            {
                Regs.Set(path, kname, der.Value);
            }
            return der.Status;
        }

        /// <summary>
        /// With AllowSpaces false a space ends the input.
        /// </summary>
        public static PromptStatus GetString(string path, string kname, string prompt = "", string value = "", bool AllowSpaces = true)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptStringOptions peo = new PromptStringOptions(prompt != "" ? prompt : "\nEnter new string for " + kname.ToUpper());
            peo.DefaultValue = Regs.Get(path, kname, value);
            peo.AllowSpaces = AllowSpaces;
            peo.UseDefaultValue = true;
            PromptResult der = ed.GetString(peo);
            if (der.Status == PromptStatus.OK)
            {
                Regs.Set(path, kname, der.StringResult);
            }
            return der.Status;
        }

        /// <summary>
        /// Reruns the table jig from Jigs.InsertTableGetPoint until it reports something other than
        /// a keyword. n carries the sort column and key the reported keyword, both passed by
        /// reference so the jig can change them. Clipboard echoes result and ends with None.
        /// </summary>
        public static PromptStatus GetTablePoint(string path, string result, ref string retstr, string header, string retkw = "Clipboard Sort Textsize", string prompt = "", bool stt = true)
        {
            PromptPointOptions ppo = new PromptPointOptions(prompt == "" ? "\nSpecify a point" : prompt);
            AddKword(retkw, ppo.Keywords);
            ppo.AllowNone = true;
            int n = Regs.Get(path, "Sort", 0);
            string key = "";
            PromptStatus pst = Jigs.InsertTableGetPoint(ppo, result, ref retstr, header, ref n, ref key, Regs.Get(path, "Textsize", 1.0), stt);
            while (pst == PromptStatus.Keyword)
            {
                if (key == "Sort")
                {
                    // The sort prompt defaults to 1, allows zero but not negatives and has no
                    // limits; any status other than OK ends the call with Error.
                    if (GetInt(path, "Sort", "\nSpecify sort column", 1, true, true, false, 0, 0) != PromptStatus.OK)
                    {
                        return PromptStatus.Error;
                    }
                    n = Regs.Get(path, "Sort", 1);
                }
                else if (key == "Textsize")
                {
                    // Text size defaults to 1, and zero and negatives are refused.
                    if (Get(path, "Textsize", "", 1, true, false, false) != PromptStatus.OK)
                    {
                        return PromptStatus.Error;
                    }
                }
                else if (key == "Clipboard")
                {
                    EDs.WriteLine(result, "");
                    return PromptStatus.None;
                }
                // The text size is read again and n was updated, so a Sort or Textsize change
                // shows on this pass; an unknown keyword just reruns the jig.
                pst = Jigs.InsertTableGetPoint(ppo, result, ref retstr, header, ref n, ref key, Regs.Get(path, "Textsize", 1.0), stt);
            }
            return pst;
        }

        /// <summary>
        /// Same keyword loop for a titled table, using the jig overload that takes path. Textheight
        /// stores a new height under path; Clipboard copies the text and ends with None.
        /// </summary>
        public static PromptStatus GetTablePointWithTitle(string path, string result, string header, string title, string retkw = "Clipboard Textheight")
        {
            PromptPointOptions ppo = new PromptPointOptions("\nSpecify a point");
            AddKword(retkw, ppo.Keywords);
            ppo.AllowNone = true;
            string key = "";
            PromptStatus pst = Jigs.InsertTableGetPoint(ppo, result, header, title, ref key, path, false);
            while (pst == PromptStatus.Keyword)
            {
                if (key == "Textheight")
                {
                    if (Get(path, "Textheight", "", 1, true, false, false) != PromptStatus.OK)
                    {
                        return PromptStatus.Error;
                    }
                }
                else if (key == "Clipboard")
                {
                    // Header "A B" and result "1 2" give "A B\n1 2"; an empty header gives just "1
                    // 2".
                    Windows.Clipboard.SetText(header + (header != "" ? "\n" : "") + result);
                    return PromptStatus.None;
                }
                pst = Jigs.InsertTableGetPoint(ppo, result, header, title, ref key, path, false);
            }
            return pst;
        }
        /// <summary>
        /// Same as GetTablePointWithTitle but drives Jigs.InsertRealTableGetPoint.
        /// </summary>
        public static PromptStatus GetRealTablePoint(string path, string result, string header, string title, string retkw = "Clipboard Textheight")
        {
            PromptPointOptions ppo = new PromptPointOptions("\nSpecify a point");
            AddKword(retkw, ppo.Keywords);
            ppo.AllowNone = true;
            string key = "";
            PromptStatus pst = Jigs.InsertRealTableGetPoint(ppo, result, header, title, ref key, path, false);
            while (pst == PromptStatus.Keyword)
            {
                if (key == "Textheight")
                {
                    if (Get(path, "Textheight", "", 1, true, false, false) != PromptStatus.OK)
                    {
                        return PromptStatus.Error;
                    }
                }
                else if (key == "Clipboard")
                {
                    Windows.Clipboard.SetText(header + (header != "" ? "\n" : "") + result);
                    return PromptStatus.None;
                }
                pst = Jigs.InsertRealTableGetPoint(ppo, result, header, title, ref key, path, false);
            }
            return pst;
        }

        /// <summary>
        /// Returns the first chosen file, or an empty string when the dialog is cancelled.
        /// </summary>
        public static string OpenFile(string path, string kname, string prompt = "", string value = "", string filter = "Drawing (*.dwg)|*.dwg|All files (*.*)|*.*")
        {
            string fname = "";
            List<string> fnames = GetPath(path, kname, false, prompt, value, filter);
            if (fnames.Count > 0)
			{
                fname = fnames[0];
            }
            return fname;
        }

        public static List<string> OpenFiles(string path, string kname, string prompt = "", string value = "", string filter = "Drawing (*.dwg)|*.dwg|All files (*.*)|*.*")
        {
            return GetPath(path, kname, true, prompt, value, filter);
        }

        /// <summary>
        /// Shows a Windows open-file dialog and returns every chosen file, or an empty list on
        /// cancel. On OK, ofd.FileName, the first chosen file, is stored for next time.
        /// </summary>
        public static List<string> GetPath(string path, string kname, bool multiple = false, string prompt = "", string value = "", string filter = "Drawing (*.dwg)|*.dwg|All files (*.*)|*.*")
        {
            List<string> fnames = new List<string>();
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            value = Regs.Get(path, kname, value);
            Windows.OpenFileDialog ofd = new Windows.OpenFileDialog();
            ofd.Title = prompt != "" ? prompt : "\nSelect file";
            ofd.Filter = filter;
            // The kept full path is split so the dialog opens in its folder with its name
            // preselected.
            if (value != "")
            {
                ofd.InitialDirectory = IO.Path.GetDirectoryName(value);
                ofd.FileName = IO.Path.GetFileName(value);
            }
            ofd.Multiselect = multiple;
            if (ofd.ShowDialog() == Windows.DialogResult.OK)
            {
                foreach (string fn in ofd.FileNames)
                {
                    fnames.Add(fn);
                }
                Regs.Set(path, kname, ofd.FileName);
            }
            return fnames;
        }

        /// <summary>
        /// AutoCAD's own file prompt, returning a status. A string third argument selects this
        /// overload; a bool one selects the list version. A trailing backslash is added to the
        /// folder, and remote files are not transferred.
        /// </summary>
        public static PromptStatus GetPath(string path, string kname, string prompt = "", string value = "", string filter = "Drawing (*.dwg)|*.dwg|All files (*.*)|*.*")
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptOpenFileOptions peo = new PromptOpenFileOptions(prompt != "" ? prompt : "\nSelect file");
            peo.Filter = filter;
            value = Regs.Get(path, kname, value);
            if (value != "")
            {
                peo.InitialDirectory = IO.Path.GetDirectoryName(value) + "\\";
                peo.InitialFileName = IO.Path.GetFileName(value);
            }
            peo.TransferRemoteFiles = false;
            PromptFileNameResult fn = ed.GetFileNameForOpen(peo);
            if (fn.Status == PromptStatus.OK)
            {
                Regs.Set(path, kname, fn.StringResult);
            }
            return fn.Status;
        }

    }

}
