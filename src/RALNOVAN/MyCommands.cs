/*
 * Provides AutoCAD commands that copy text-bearing objects while stepping a number in them.
 * 123COPYCHECK shows the license state gathered by Lics. 123COPY checks the license, takes a
 * selection and picks one editable entity whose text is incremented. It then runs three jig stages
 * in order: a base point, a second point, and a third point for an array layout; a typed keyword
 * switches mode or edits a setting stored under one registry path, and the stage is prompted
 * again. Curve mode hands off to RALNOVAN_Curves, and the ids returned by the last stage become
 * the pick set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using lorlaVik;
using lhMSG;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using PromptStatus = Autodesk.AutoCAD.EditorInput.PromptStatus;

namespace RALNOVAN
{
    public class MyCommands
    {
        [CommandMethod("123COPYCHECK")]
        public static void cmd_LTT_Check()
        {
            // Refreshes the license fields before the lines below read them; MSG.HasLics receives
            // the result.
            MSG.HasLics = Lics.CheckAll();
            // Days left is the whole-day part of the span from the local clock, so 2.9 days shows
            // as 2.
            var s = new List<string>
            {
                "Application: ",
                "AppName: " + Defs.AppName,
                "Caption: Copy tăng số - MIVELIA",
                "DOP: " + Build.Date.ToString("HH:mm dd/MM/yyyy"),
                "",
                "Registered: " + Lics.UserName,
                "EXP: " + Lics.EXP.ToString("HH:mm dd/MM/yyyy") + " (" + (Lics.EXP - DateTime.Now).Days + " day(s) left)",
                "Type: " + Lics.Licstype,
                "",
                "Contacts: ",
                "Hotline: +84 300.00.00.00",
                "Website: www.vendor.example",
                "Email: admin@vendor.example",
            };
            MSG.Show(string.Join("\n", s), "Copy tăng số - MIVELIA");
        }

        [CommandMethod("123COPY", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void QuickIncreaseCopy()
        {
            // Both calls start with Lics.CheckAll; only when it fails does CheckOnline go on to
            // the store entitlement query.
            if (!(Lics.CheckOffline() || Lics.CheckOnline()))
                return;

            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // Objects on locked layers are dropped from the selection.
            PromptSelectionOptions opts = new PromptSelectionOptions()
            {
                RejectObjectsOnLockedLayers = true
            };
            PromptSelectionResult selection = ed.GetSelection(opts);
            if (selection.Status != PromptStatus.OK) return;

            var ids = SS.IDS(selection.Value);
            // The entity whose text is incremented is chosen from the selection, then removed from
            // ids so it is tracked apart from the other selected objects.
            var inc_id = ids.RALNOVANFindIncEntity();
            if (inc_id == ObjectId.Null)
            {
                ed.WriteMessage("\nEditable object (Eg: Text, Mtext, Attribute) not found");
                return;
            }
            if (ids.Contains(inc_id))
                ids.Remove(inc_id);

            string type = "Manual";
            // Every run starts in Manual mode and writes it to the registry, replacing the mode a
            // previous run stored.
            Regs.Set("MIVELIA\\Common\\RALNOVAN", "Type", type);
            string option = type;
            ed.WriteMessage("\nCurrent Type = " + type);

            string keyword = "Rotation Array Manual Increment Curve Entity MUltiple allTags";
            Point3d bspt = new Point3d();
            // option is passed by reference: on a Keyword status it holds the typed keyword, and
            // the loop below resets it to the current type before prompting again.
            var res = RALNOVANJig.QuickIncreaseCopyGetBasePoint(ids, inc_id, ref bspt, keyword, ref option, "Manual");

            // Each keyword either edits a stored setting or changes the mode, then the base point
            // is asked again with the current type; a cancel in any sub-prompt ends the command.
            while (res == PromptStatus.Keyword)
            {
                if (option == "Increment")
                {
                    var res1 = Vars.Get("MIVELIA\\Common\\RALNOVAN", option, "", 1d, true, false, true);
                    // None is accepted, so pressing Enter keeps the stored increment, which
                    // defaults to 1.
                    if (res1 != PromptStatus.OK && res1 != PromptStatus.None) return;
                    ed.WriteMessage("\nIncrement=" + Regs.Get("MIVELIA\\Common\\RALNOVAN", option, 1d).ToString());
                }
                else if (option == "Entity")
                {
                    // Entity re-picks the single incremented entity, with multi-select off.
                    if (RALNOVANExts.RALNOVANGetEntity(ids, ref inc_id, false) != PromptStatus.OK) return;
                }
                else if (option == "MUltiple")
                {
                    EDs.WriteLine("\nMultiple increase objects");
                    Regs.Set("MIVELIA\\Common\\RALNOVAN", "Type", "Manual");
                    // MUltiple, byX and byY each re-pick the incremented entities with
                    // multi-select on; they differ only in the Type value stored, and the local
                    // type is left unchanged.
                    if (RALNOVANExts.RALNOVANGetEntity(ids, ref inc_id, true) != PromptStatus.OK) return;
                }
                else if (option == "byX")
                {
                    EDs.WriteLine("\nIncrease byX");
                    Regs.Set("MIVELIA\\Common\\RALNOVAN", "Type", "byX");
                    if (RALNOVANExts.RALNOVANGetEntity(ids, ref inc_id, true) != PromptStatus.OK) return;
                }
                else if (option == "allTags")
                {
                    // Flips the stored allTags flag and echoes its new value.
                    Regs.SetTrueFalse("MIVELIA\\Common\\RALNOVAN", "allTags", !Regs.GetTrueFalse("MIVELIA\\Common\\RALNOVAN", "allTags"));
                    EDs.WriteLine("Increase All tags=" + Regs.GetTrueFalse("MIVELIA\\Common\\RALNOVAN", "allTags"));
                }
                else if (option == "byY")
                {
                    EDs.WriteLine("\nIncrease byY");
                    Regs.Set("MIVELIA\\Common\\RALNOVAN", "Type", "byY");
                    if (RALNOVANExts.RALNOVANGetEntity(ids, ref inc_id, true) != PromptStatus.OK) return;
                }
                else
                {
                    // Any other keyword, such as Rotation, Array, Manual or Curve, becomes the
                    // mode and is stored.
                    type = option;
                    Regs.Set("MIVELIA\\Common\\RALNOVAN", "Type", type);
                    ed.WriteMessage("\nCurrent Type = " + type);
                }
                option = type;
                res = RALNOVANJig.QuickIncreaseCopyGetBasePoint(ids, inc_id, ref bspt, keyword, ref option, type);
            }
            if (res != PromptStatus.OK) return;

            Point3d lpt = bspt;
            // Curve mode needs no second point, because the copies follow picked curves from the
            // base point.
            if (type == "Curve") { RALNOVAN_Curves(ids, bspt, inc_id); return; }

            res = RALNOVANJig.QuickIncreaseCopyGetSecondPoint(ref ids, ref inc_id, bspt, ref lpt, keyword, ref option);
            // After an OK, the loop goes on only when type is not Rotation and option is not
            // Array, moving the base to the picked point for the next prompt; otherwise it exits
            // to the array stage.
            while (res == PromptStatus.Keyword || res == PromptStatus.OK)
            {
                if (res == PromptStatus.Keyword)
                {
                    if (option == "Increment")
                    {
                        var res1 = Vars.Get("MIVELIA\\Common\\RALNOVAN", option, "", 1d, true, false, true);
                        if (res1 != PromptStatus.OK && res1 != PromptStatus.None) return;
                        ed.WriteMessage("\nIncrement=" + Regs.Get("MIVELIA\\Common\\RALNOVAN", option, 1d).ToString());
                    }
                    else if (option == "Entity")
                    {
                        if (RALNOVANExts.RALNOVANGetEntity(ids, ref inc_id, false) != PromptStatus.OK) return;
                    }
                    else if (option == "Curve")
                    {
                        type = option;
                        Regs.Set("MIVELIA\\Common\\RALNOVAN", "Type", type);
                        ed.WriteMessage("\nType = " + option.ToUpper());
                        RALNOVAN_Curves(ids, bspt, inc_id);
                        return;
                    }
                    else if (option == "allTags")
                    {
                        Regs.SetTrueFalse("MIVELIA\\Common\\RALNOVAN", "allTags", !Regs.GetTrueFalse("MIVELIA\\Common\\RALNOVAN", "allTags"));
                        EDs.WriteLine("Increase All tags=" + Regs.GetTrueFalse("MIVELIA\\Common\\RALNOVAN", "allTags"));
                    }
                }
                else
                {
                    if (type == "Rotation" || option == "Array") break;
                    bspt = lpt;
                }
                option = type;
                res = RALNOVANJig.QuickIncreaseCopyGetSecondPoint(ref ids, ref inc_id, bspt, ref lpt, keyword, ref option);
            }
            if (res != PromptStatus.OK) return;
            // A second point within 1E-7 of the base gives no direction for the array stage or for
            // Offset scaling, so the command stops.
            if (bspt.DistanceTo(lpt) < 1E-7) return;

            // lpt1 keeps the second point as the array direction, while lpt is reset to the base
            // as the starting value of the third point.
            var lpt1 = lpt;
            lpt = bspt;

            keyword = "Rotation Size";
            // Rotation mode offers Array, Number and Offset; the other modes offer Rotation and
            // Size.
            if (type == "Rotation") keyword = "Array Number Offset";
            int nr = 0, nc = 0;
            res = RALNOVANJig.RectangArrayGetThirdPoint(ref ids, inc_id, ref lpt, lpt1, keyword, ref option, 0, 0);
            while (res == PromptStatus.Keyword)
            {
                if (option == "Number")
                {
                    // Number asks for a count from 1 to 1000 (default 10), sets nc to it and nr to
                    // zero, prompts once more and leaves the loop; a Keyword status from that
                    // prompt still counts as finishing, as checked after the loop.
                    res = Vars.GetInt("MIVELIA\\Common\\RALNOVAN", "Number", "", 10, true, false, false, 1, 1000);
                    if (res != PromptStatus.OK && res != PromptStatus.None) return;
                    nc = Regs.Get("MIVELIA\\Common\\RALNOVAN", "Number", 1);
                    nr = 0;
                    option = type;
                    res = RALNOVANJig.RectangArrayGetThirdPoint(ref ids, inc_id, ref lpt, lpt1, keyword, ref option, nr, nc);
                    break;
                }
                else if (option == "Size")
                {
                    var size = Regs.Get("MIVELIA\\Common\\RALNOVAN", "Size", "2,2");
                    bool founded = false;
                    char c1 = ',';
                    var nr1 = 1;
                    var nc1 = 1;
                    do
                    {
                        res = Vars.GetString("MIVELIA\\Common\\RALNOVAN", "Size", "\nEnter new Size(row,col) or", size);
                        if (res != PromptStatus.OK) return;
                        size = Regs.Get("MIVELIA\\Common\\RALNOVAN", "Size", "2,2");
                        // The first separator in this list that appears in the text with an
                        // integer before it splits row from column; for example 3x4 gives nr1 3
                        // and nc1 4.
                        foreach (var i in new[] { '.', ',', 'x', 'X', '_', '+', '*', '~' })
                        {
                            if (size.Contains(i) && int.TryParse(size.Split(i)[0], out nr1))
                            {
                                c1 = i;
                                founded = true;
                                break;
                            }
                        }
                    } while (!founded && !int.TryParse(size, out nr1));
                    // If the part after the separator is not an integer, TryParse leaves nc1 at 0.
                    if (founded) int.TryParse(size.Split(c1)[1], out nc1);
                    else
                    {
                        int.TryParse(size, out nr1);
                        nc1 = nr1;
                    }
                    // Both counts are passed less one, with the first number in nc and the second
                    // in nr; 3x4 gives nc 2 and nr 3.
                    nc = nr1 - 1;
                    nr = nc1 - 1;
                    option = type;
                    res = RALNOVANJig.RectangArrayGetThirdPoint(ref ids, inc_id, ref lpt, lpt1, keyword, ref option, nr, nc);
                    break;
                }
                else if (option == "Offset")
                {
                    double offset = -10;
                    var res1 = Vars.Distance("MIVELIA\\Common\\RALNOVAN", "Offset", "", bspt, 10d, true, false, true);
                    if (res1 != PromptStatus.OK && res1 != PromptStatus.None) return;
                    offset = Regs.Get("MIVELIA\\Common\\RALNOVAN", "Offset", 10d);
                    // Offset rescales the base-to-second-point vector to the stored distance
                    // (default 10); for example, a second point 20 units away with offset 5 moves
                    // to 5 units from the base along the same line.
                    var v1 = bspt.GetVectorTo(lpt1);
                    if (v1.Length == 0) return;
                    v1 *= offset / v1.Length;
                    lpt1 = bspt + v1;
                    option = type;
                }
                else
                {
                    // Rotation or Array typed here becomes the mode, and the keyword set below
                    // switches to match.
                    type = option;
                }
                if (type == "Rotation") keyword = "Array Number Offset";
                else keyword = "Rotation Size";
                res = RALNOVANJig.RectangArrayGetThirdPoint(ref ids, inc_id, ref lpt, lpt1, keyword, ref option, nr, nc);
            }
            // A Keyword status is accepted as a finish here because the Number and Size branches
            // leave the loop straight after their last prompt.
            if (res != PromptStatus.OK && res != PromptStatus.Keyword) return;
            if (ids.Count > 0)
            {
                // The returned ids become the pick set so the user can act on them right away.
                ed.SetImpliedSelection(SS.FromIds(ids));
                ed.Regen();
            }
            ed.WriteMessage("\nwww.vendor.example");
        }

        /// <summary>
        /// Places copies of the selected objects at points taken from picked curves, starting from
        /// bspt, and makes the returned ids the pick set.
        /// </summary>
        public void RALNOVAN_Curves(ObjectIdCollection ids, Point3d bspt, ObjectId inc_id)
        {
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // The wildcard admits any DXF type name ending in LINE, plus ARC.
            var selection = ed.GetSelection(new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, "*LINE,ARC") }));
            if (selection.Status == PromptStatus.OK)
            {
                var pts = new List<Point3d>();
                using (var tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    List<Curve> curves = new List<Curve>();
                    foreach (SelectedObject i in selection.Value)
                    {
                        var curve = tr.GetObject(i.ObjectId, OpenMode.ForRead) as Curve;
                        if (curve != null) curves.Add(curve);
                    }
                    // Curves are sorted by distance to the base point and walked as a chain, each
                    // giving the endpoint nearer the previous point (ties take the end point); for
                    // example, from base (0,0) a line from (10,0) to (5,0) yields (5,0).
                    curves = curves.OrderBy(x => x.MinDist(bspt)).ToList();
                    var p1 = bspt;
                    foreach (var i in curves)
                    {
                        p1 = p1.DistanceTo(i.StartPoint) < p1.DistanceTo(i.EndPoint) ? i.StartPoint : i.EndPoint;
                        pts.Add(p1);
                    }

                    var ents = new List<Entity>();
                    foreach (ObjectId i in ids)
                    {
                        var ent = tr.GetObject(i, OpenMode.ForRead) as Entity;
                        // inc_id is left out here because it is passed separately along with its
                        // current text.
                        if (ent != null && i != inc_id) ents.Add(ent);
                    }
                    // With a single curve, its coordinates from lorlaVik.Coords replace the
                    // endpoint chain.
                    if (curves.Count == 1) pts = lorlaVik.Coords.Get(curves[0]).ToArray().ToList();
                    var inc_entity = tr.GetObject(inc_id, OpenMode.ForRead) as Entity;
                    if (inc_entity != null)
                        ids = ids.CloneToNextPosition(ents, bspt, pts, inc_entity, inc_entity.Textstring());

                    // Commit keeps the changes CloneToNextPosition made inside this transaction; a
                    // transaction disposed without it is rolled back.
                    tr.Commit();
                }
                if (ids.Count > 0)
                {
                    ed.SetImpliedSelection(SS.FromIds(ids));
                    ed.Regen();
                }
            }
        }
    }
}
