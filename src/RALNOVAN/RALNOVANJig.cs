/*
 * Runs interactive AutoCAD drags that copy a selection of entities together with one increment
 * entity, whose text is advanced by a configured step in each copy. QuickIncreaseCopyGetBasePoint
 * highlights the selection and drags a base-point jig. QuickIncreaseCopyGetSecondPoint drags a
 * preview from that point and, in Manual mode, deep-clones the selection to the picked spot.
 * RectangArrayGetThirdPoint takes a third point or given row and column counts and clones the
 * selection into every grid cell but the first. The selection, increment id and base point are
 * passed by ref and replaced with the new copies, so a caller can loop and keep stepping from the
 * last result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using lorlaVik;

using acApp = Autodesk.AutoCAD.ApplicationServices;


using AcadException = Autodesk.AutoCAD.Runtime.Exception;


namespace RALNOVAN
{
    class RALNOVANJig
    {
        /// <summary>
        /// Read once, when the class is first used, from whichever document is active at that
        /// moment; later UCS changes or document switches do not update it.
        /// </summary>
        public static Matrix3d UCS = acApp.Core.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;

        /// <summary>
        /// 生成矩阵阵列图
        /// </summary>
        /// <param name="row">行数，从0开始计数</param>
        /// <param name="col">列数，从0开始计数</param>
        /// <param name="unitheight">单位行距</param>
        /// <param name="unitwidth">单位列距</param>
        /// <returns></returns>
        public static Matrix3d ArrayMatrix(int row, int col, double unitheight,double unitwidth)
        {
            // Example: row 2, col 3, unitheight 5, unitwidth 10 gives (30, 10, 0) in UCS terms.
            // Transforming a vector applies only the UCS rotation and scale, not its origin, so
            // the result is a pure world-space displacement.
            Vector3d offsetVector = new Vector3d(unitwidth * col, unitheight * row, 0);
            return Matrix3d.Displacement(offsetVector.TransformBy(UCS));

        }


        /// <summary>
        /// Returns OK when copies were made, Keyword with retkword set, or the drag status
        /// otherwise. On OK, source is replaced by the ids of the new copies. bspt and sept set the
        /// array's first axis and its angle.
        /// </summary>
        public static PromptStatus RectangArrayGetThirdPoint(ref ObjectIdCollection source,
            ObjectId inc_id, ref Point3d bspt, Point3d sept, string kword, ref string retkword, int NumberRow = 0, int NumberCol = 0)
        {
            Database acCurDb = HostApplicationServices.WorkingDatabase;
            Editor ed = acApp.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // Both counts zero means the third point must still be picked. Any nonzero count makes
            // stat OK, so the given counts replace the third pick and the copies are made.
            PromptStatus stat = NumberRow == 0 && NumberCol == 0 ? PromptStatus.None : PromptStatus.OK;

            // Both the selection and the increment entity stay highlighted through the drag and
            // are unhighlighted at the end, whatever the outcome.
            source.Hightlight();
            inc_id.Hightlight();

            Entity inc_ent = null;
            List<Entity> entities = new List<Entity>();
            bool isAtr = false;
            string atrTag = "";
            ObjectId pid = ObjectId.Null;

            // This transaction only gathers the objects the jig previews and takes a template copy
            // of the increment entity; the entities in the list are left as read-opened objects.
            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                for (int i = 0; i < source.Count; i++)
                {
                    entities.Add(trans.GetObject(source[i], OpenMode.ForRead) as Entity);
                }

                // Opened for write because an attribute's visibility is changed below.
                Entity ent = trans.GetObject(inc_id, OpenMode.ForWrite) as Entity;

                // The clone is not in the database; it serves as the text source and as the
                // template that every copy is cloned from.
                inc_ent = ent.Clone() as Entity;

                // An exact type test, so only a plain AttributeReference counts. For an attribute,
                // its tag and owning block reference are kept so the matching attribute can be
                // found inside each cloned block.
                isAtr = ent.GetType() == typeof(AttributeReference);

                if (isAtr)
                {
                    AttributeReference ent2=  ent as AttributeReference;

                    atrTag = ent2.Tag;
                    // Hidden only for the drag; it is made visible again once the drag ends, on
                    // every outcome.
                    ent2.Visible = false;
                    pid = ent.OwnerId;


                }

                trans.Commit();
            }

            ObjectIdCollection NewIds = new ObjectIdCollection();

            // When true, every attribute of each cloned owner block is renumbered, not only the
            // one whose tag matches the original.
            bool allTags= Regs.GetTrueFalse("MIVELIA\\Common\\RALNOVAN", "allTags", false);


            {
                JigPromptPointOptions jppo = new JigPromptPointOptions("\nSpecify third point");
                // bspt is converted with the editor's current UCS matrix before it serves as the
                // rubber-band base.
                jppo.BasePoint = bspt.TransformBy(ed.CurrentUserCoordinateSystem);
                jppo.UseBasePoint = true;
                if (kword != "")
                {
                    Vars.AddKword(kword, jppo.Keywords);
                    jppo.AppendKeywordsToMessage = true;
                }
                jppo.Cursor = CursorType.RubberBand;
                jppo.UserInputControls = UserInputControls.Accept3dCoordinates;
                jppo.UserInputControls |= UserInputControls.NoZeroResponseAccepted;

                // chanAng is the angle from bspt to sept. It feeds the cell matrix only in
                // Rotation mode; Array mode passes 0.
                var chanAng = Point3dExtensions.GetAngleTo(bspt, sept);
                RALNOVANRectangArrayThirdPoint newJig = new RALNOVANRectangArrayThirdPoint(entities, inc_ent, bspt, sept, jppo, retkword);
                // The drag runs only when both counts were zero. Otherwise pt stays null and stat
                // stays OK, so the given counts are used directly.
                PromptResult pt = stat == PromptStatus.None ? acApp.Core.Application.DocumentManager.MdiActiveDocument.Editor.Drag(newJig) : null;
                if (pt != null) stat = pt.Status;

                // Keyword can only come from a drag, so pt is not null here. No copies are made
                // and the caller receives the keyword.
                if (stat == PromptStatus.Keyword)
                {
                    retkword = pt.StringResult;

                }
                else if (stat == PromptStatus.OK && pt != null)
                {
                    // Counts are taken from the jig only after a real drag, never when the caller
                    // supplied them.
                    NumberRow = newJig.NumberRow;
                    NumberCol = newJig.NumberCol;
                }

                // Restores the hidden attribute for every status, including a cancelled drag.
                using (Transaction ttras = acCurDb.TransactionManager.StartTransaction())
                {
                    if (isAtr)
                    {
                        Entity ent = ttras.GetObject(inc_id, OpenMode.ForWrite) as Entity;
                        ent.Visible = true;
                    }

                    ttras.Commit();
                }

                if (stat == PromptStatus.OK)
                {
                    var increment = Regs.Get("MIVELIA\\Common\\RALNOVAN", "Increment", 1.0);

                    using (Transaction tras = acCurDb.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord btr = (BlockTableRecord)tras.GetObject(acCurDb.CurrentSpaceId, OpenMode.ForWrite);

                        // All copies derive their text from this one base value plus an offset,
                        // not by chaining from the previous copy.
                        string textstring = Ents.Textstring(inc_ent);

                        // retkword selects the mode; any value other than Array or Rotation
                        // creates no copies.
                        if (retkword == "Array")
                        {

                            // Both bounds are inclusive: NumberRow 2 and NumberCol 3 give 3 × 4 =
                            // 12 cells, of which 11 receive copies.
                            for (var row = 0; row <= NumberRow; row++)
                            {
                                for (var col = 0; col <= NumberCol; col++)
                                {
                                    // Cell (0, 0) is skipped because the originals already stand
                                    // there.
                                    if (row != 0 || col != 0)
                                    {

                                        IdMapping acIdMap = new IdMapping();

                                        // Each cell gets its own deep clone into the current
                                        // space; acIdMap links every source id to its clone for
                                        // that cell only.
                                        acCurDb.DeepCloneObjects(source, acCurDb.CurrentSpaceId, acIdMap,
                                            false);
                                        Entity entity1 = inc_ent.Clone() as Entity;

                                        // A free-standing increment entity gets its own copy. An
                                        // attribute is not copied alone; its clone arrives inside
                                        // the cloned block and is renumbered below.
                                        if (entity1 != null && entity1.GetType() != typeof(AttributeReference))
                                        {

                                            // row * (NumberCol + 1) + col numbers the cells row by
                                            // row. With NumberCol 3 and increment 1.0, cell (1, 2)
                                            // gets index 6, so the base text is advanced by 6.
                                            entity1.Textstring(
                                                Maths.Increase(textstring,
                                                    (row * (NumberCol + 1) + col) * increment, 3));
                                            // Each cell's placement comes from the jig's matrix
                                            // for that row and column, with angle 0 in this mode.
                                            entity1.TransformBy(newJig.ArrayMatrix(row, col, 0));
                                            NewIds.Add(btr.AppendEntity(entity1));
                                            tras.AddNewlyCreatedDBObject(entity1, true);
                                        }

                                        foreach (ObjectId id in source)
                                        {
                                            // Only objects that were actually cloned are
                                            // processed; others are skipped.
                                            IdPair pair = acIdMap[id];
                                            if (pair.IsCloned)
                                            {
                                                // The id is recorded before the entity check, so a
                                                // cloned non-entity object still ends up in the new
                                                // selection.
                                                NewIds.Add(pair.Value);
                                                Entity entity2 = tras.GetObject(pair.Value, OpenMode.ForWrite) as
                                                    Entity;

                                                if (entity2 == null)
                                                    continue;



                                                entity2.TransformBy(newJig.ArrayMatrix(row, col, 0));

                                                // Only the clone of the block reference that owned
                                                // the original attribute is renumbered; clones of
                                                // other blocks keep their attribute text.
                                                if (isAtr && entity2.GetType() == typeof(BlockReference) && id == pid)
                                                {
                                                    foreach (ObjectId abjId in (entity2 as BlockReference)
                                                        .AttributeCollection)
                                                    {
                                                        AttributeReference atr =
                                                            tras.GetObject(abjId, OpenMode.ForRead) as
                                                                AttributeReference;

                                                        if (allTags || atrTag == atr.Tag)
                                                        {
                                                            // The attribute was opened for read to test its tag,
                                                            // so it is upgraded before its text is written.
                                                            atr.UpgradeOpen();

                                                            atr.Textstring(
                                                                Maths.Increase(textstring,
                                                                    (row * (NumberCol + 1) + col) * increment, 3));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (retkword == "Rotation")
                        {

                            // Same steps as Array mode, except that each cell's matrix also
                            // receives chanAng, so the grid follows the direction from bspt to
                            // sept.
                            for (var row = 0; row <= NumberRow; row++)
                            {
                                for (var col = 0; col <= NumberCol; col++)
                                {
                                    if (row != 0 || col != 0)
                                    {
                                        IdMapping acIdMap = new IdMapping();

                                        acCurDb.DeepCloneObjects(source, acCurDb.CurrentSpaceId, acIdMap,
                                            false);

                                        Entity entity1 = inc_ent.Clone() as Entity;

                                        if (entity1 != null && entity1.GetType() != typeof(AttributeReference))
                                        {

                                            entity1.Textstring(
                                                Maths.Increase(textstring,
                                                    (row * (NumberCol + 1) + col) * increment, 3));
                                            entity1.TransformBy(newJig.ArrayMatrix(row, col, chanAng));
                                            NewIds.Add(btr.AppendEntity(entity1));
                                            tras.AddNewlyCreatedDBObject(entity1, true);
                                        }

                                        foreach (ObjectId id in source)
                                        {
                                            IdPair pair = acIdMap[id];
                                            if (pair.IsCloned)
                                            {
                                                NewIds.Add(pair.Value);
                                                Entity entity2 = tras.GetObject(pair.Value, OpenMode.ForWrite) as
                                                    Entity;

                                                if (entity2 == null)
                                                    continue;

                                                entity2.TransformBy(newJig.ArrayMatrix(row, col, chanAng));

                                                if (isAtr && entity2.GetType() == typeof(BlockReference) && id == pid)
                                                {
                                                    foreach (ObjectId abjId in (entity2 as BlockReference)
                                                        .AttributeCollection)
                                                    {
                                                        AttributeReference atr =
                                                            tras.GetObject(abjId, OpenMode.ForRead) as
                                                                AttributeReference;

                                                        if (allTags || atrTag == atr.Tag)
                                                        {
                                                            atr.UpgradeOpen();

                                                            atr.Textstring(
                                                                Maths.Increase(textstring,
                                                                    (row * (NumberCol + 1) + col) * increment, 3));
                                                        }

                                                    }

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }


                        // Only on success. Later calls then step from the last grid instead of the
                        // originals, which lose their highlight here.
                        source.UnHightlight();
                        // NewIds also holds the free-standing increment copies, so the next grid
                        // is built from the copies as well as the cloned selection.
                        source = NewIds;
                        tras.Commit();
                    }

                }
            }
            // After success this unhighlights the new copies; on any other outcome it unhighlights
            // the original selection.
            source.UnHightlight();
            inc_id.UnHightlight();

            return stat;
        }



        /// <summary>
        /// On OK in Manual mode, source, inc_id and out_bspt are replaced with the copied
        /// selection, the new increment entity and the moved base point, so a loop steps from the
        /// latest copy. On Keyword, retkword is set and nothing is created.
        /// </summary>
        public static PromptStatus QuickIncreaseCopyGetSecondPoint(
            ref ObjectIdCollection source,
            ref ObjectId inc_id,
            Point3d bspt,
            ref Point3d out_bspt,
            string kword, ref string retkword)
        {
            Database acCurDb = HostApplicationServices.WorkingDatabase;
            Editor ed = acApp.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            PromptStatus stat = PromptStatus.None;

            List<Entity> entities = new List<Entity>();
            Entity inc_ent = null;

            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                // The original increment entity is hidden during the drag, leaving the jig's
                // preview as the only visible text.
                Entity ent = trans.GetObject(inc_id, OpenMode.ForWrite) as Entity;

                inc_ent = ent.Clone() as Entity;

                ent.Visible = false;

                for (int i = 0; i < source.Count; i++)
                {
                    Entity ent1 = trans.GetObject(source[i], OpenMode.ForRead) as Entity;
                    // Unlike the array method, the preview uses clones that are not in the
                    // database, so the jig can move them without touching the drawing.
                    entities.Add(ent1.Clone() as Entity);
                }

                trans.Commit();
            }

            JigPromptPointOptions jppo = new JigPromptPointOptions("\nSpecify next point");
            // Used as given, without the UCS conversion that the third-point method applies.
            jppo.BasePoint = bspt;
            jppo.UseBasePoint = true;
            if (kword != "")
            {
                Vars.AddKword(kword, jppo.Keywords);
                jppo.AppendKeywordsToMessage = true;
            }
            jppo.Cursor = CursorType.RubberBand;
            jppo.UserInputControls = UserInputControls.Accept3dCoordinates;
            jppo.UserInputControls |= UserInputControls.NoZeroResponseAccepted;

            source.Hightlight();

            // The jig receives the value of out_bspt as it stood before this call.
            QuickIncreaseCopySecondPoint newJig =
                new QuickIncreaseCopySecondPoint(entities, inc_ent, out_bspt, jppo, retkword);

            PromptResult pt = acApp.Core.Application.DocumentManager.MdiActiveDocument.Editor.Drag(newJig);

            source.UnHightlight();

            // Visibility is restored before the status is checked, so a cancel or keyword also
            // leaves the original visible.
            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                Entity ent = trans.GetObject(inc_id, OpenMode.ForWrite) as Entity;
                ent.Visible = true;
                trans.Commit();
            }
            stat = pt.Status;


            if (pt.Status == PromptStatus.OK)
            {
                // Only the Manual type (the default) creates objects; with any other type an OK
                // still moves out_bspt but adds nothing.
                if (Regs.Get("MIVELIA\\Common\\RALNOVAN", "Type", "Manual") == "Manual")
                {
                    using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
                    {
                        IdMapping acIdMap = new IdMapping();

                        // The selection is deep-cloned once into the current space; the clones are
                        // then moved by the jig's final transform.
                        acCurDb.DeepCloneObjects(source, acCurDb.CurrentSpaceId, acIdMap, false);

                        // Reopened so that its OwnerId can identify which cloned block reference
                        // holds the increment attribute.
                        Entity ent = trans.GetObject(inc_id, OpenMode.ForWrite) as Entity;
                        ent.Visible = true;



                        BlockTableRecord btr = (BlockTableRecord)trans.GetObject(acCurDb.CurrentSpaceId, OpenMode.ForWrite);

                        //创建增量文字
                        Entity entity1 = newJig.IncreaseEnts[0, 1];
                        // A free-standing increment text from the jig is added as a new entity and
                        // becomes inc_id, so the next call advances from it.
                        if (entity1 != null && entity1.GetType() != typeof(AttributeReference))
                        {
                            entity1.TransformBy(newJig.Transform);
                            inc_id = btr.AppendEntity(entity1);
                            trans.AddNewlyCreatedDBObject(entity1, true);
                        }


                        bool isCopy = true;
                        bool allTags = Regs.GetTrueFalse("MIVELIA\\Common\\RALNOVAN", "allTags", false);

                        ObjectIdCollection NewIds = new ObjectIdCollection();

                        foreach (ObjectId id in source)
                        {
                            IdPair pair = acIdMap[id];

                            if (pair.IsCloned)
                            {
                                Entity entity2 = trans.GetObject(pair.Value, OpenMode.ForWrite) as Entity;

                                if (entity2 == null)
                                    continue;

                                // The transform is applied before the id is recorded; a clone that
                                // is not an entity is skipped entirely and never enters NewIds.
                                entity2.TransformBy(newJig.Transform);
                                NewIds.Add(pair.Value);

                                if (isCopy)
                                {
                                    // Matches the clone of the block that owns the increment
                                    // attribute. The current-space test excludes an increment
                                    // entity that sits directly in model or paper space, whose
                                    // owner is the space itself.
                                    if (entity2.GetType() == typeof(BlockReference) && id == ent.OwnerId && id != acCurDb.CurrentSpaceId)
                                    {
                                        var bref = entity2 as BlockReference;

                                        var blkn = bref.RealName();

                                        foreach (ObjectId abjId in bref.AttributeCollection)
                                        {
                                            AttributeReference atr = trans.GetObject(abjId, OpenMode.ForRead) as AttributeReference;

                                            // Constant attributes are skipped.
                                            if (atr == null || atr.IsConstant)
                                                continue;

                                            if (allTags || (newJig.AttributeTag == atr.Tag))
                                            {
                                                atr.UpgradeOpen();

                                                // With allTags, each attribute advances from its own
                                                // current text; otherwise the matching tag is
                                                // rewritten from the jig's oldText. The step comes
                                                // from the Increment setting, default 1.0.
                                                atr.TextString = Maths.Increase(allTags ? atr.TextString : newJig.oldText, Regs.Get("MIVELIA\\Common\\RALNOVAN", "Increment", 1.0), 3);


                                                EDs.WriteLine("increase = " + Regs.Get("MIVELIA\\Common\\RALNOVAN", "Increment", 1.0));


                                                // inc_id moves to the cloned attribute so the next
                                                // copy increments from it; when several attributes
                                                // match, the last one in the collection wins.
                                                inc_id = abjId;
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    var bref = entity2 as BlockReference;

                                    if (bref != null)
                                    {

                                        var blkn = bref.RealName();

                                        foreach (ObjectId abjId in bref.AttributeCollection)
                                        {
                                            AttributeReference atr = trans.GetObject(abjId, OpenMode.ForRead) as AttributeReference;

                                            if (atr == null || atr.IsConstant)
                                                continue;

                                            // Per-tag tracking applies only when RALNOVANExts.Tags
                                            // holds more than one entry.
                                            if (RALNOVANExts.Tags.Count <= 1)
                                                continue;

                                            // An entry is matched on both the block's real name
                                            // and the attribute tag.
                                            var att = RALNOVANExts.Tags.FirstOrDefault(x => x.Name.Equals(blkn) && x.Tag.Equals(atr.Tag));


                                            if (att != null)
                                            {
                                                atr.UpgradeOpen();

                                                atr.TextString = Maths.Increase(att.ValueLast, Regs.Get("MIVELIA\\Common\\RALNOVAN", "Increment", 1.0), 3);

                                                // The new value is stored back so the next copy of
                                                // that tag is one step further on.
                                                att.ValueLast = atr.TextString;

                                            }

                                        }
                                    }

                                }
                            }


                        }
                        // The new selection holds only the cloned entities, and it replaces the
                        // caller's collection.
                        source = NewIds;
                        trans.Commit();
                    }

                }


                // The base point moves with the copy, so the next call's drag starts from where
                // this copy was placed. This also happens when the type is not Manual.
                out_bspt = bspt.TransformBy(newJig.Transform);


            }
            else if (pt.Status == PromptStatus.Keyword)
            {
                retkword = pt.StringResult;
            }


            return stat;
        }


        /// <summary>
        /// Returns the drag status; on OK out_bspt holds the picked point, on Keyword retkword
        /// holds the chosen keyword. type becomes the default keyword when kword contains it as a
        /// substring.
        /// </summary>
        public static PromptStatus QuickIncreaseCopyGetBasePoint(ObjectIdCollection ids, ObjectId inc_id, ref Point3d out_bspt, string kword, ref string retkword, string type)
        {
            Database acCurDb = HostApplicationServices.WorkingDatabase;
            Editor ed = acApp.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            PromptStatus stat = PromptStatus.None;

            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                // Entities are opened for write only to highlight them; ids that are not entities
                // are skipped.
                foreach (ObjectId id in ids)
                {
                    Entity ent = trans.GetObject(id, OpenMode.ForWrite) as Entity;

                    if (ent != null)
                    {
                        ent.Highlight();
                    }

                }

                // The increment entity is hidden and this change is committed, then made visible
                // again in the next transaction before the drag starts.
                Entity ent1 = trans.GetObject(inc_id, OpenMode.ForWrite) as Entity;
                ent1.Visible = false;



                trans.Commit();
            }


            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                JigPromptPointOptions jppo = new JigPromptPointOptions("\nSpecify base point");

                if (kword != "")
                {
                    Vars.AddKword(kword, jppo.Keywords);

                    if (kword.Contains(type))
                    {
                        jppo.Keywords.Default = type;
                    }
                    jppo.AppendKeywordsToMessage = true;
                }

                jppo.UserInputControls = UserInputControls.Accept3dCoordinates;
                jppo.UserInputControls |= UserInputControls.NoZeroResponseAccepted;

                Entity ent = trans.GetObject(inc_id, OpenMode.ForWrite) as Entity;

                // The jig is built from the write-opened increment entity while this transaction
                // stays open across the drag.
                QuickIncreseCopyBasePoint newJig = new QuickIncreseCopyBasePoint(ent, jppo);

                ent.Visible = true;

                PromptResult pt = acApp.Core.Application.DocumentManager.MdiActiveDocument.Editor.Drag(newJig);

                stat = pt.Status;


                if (pt.Status == PromptStatus.OK)
                {
                    // The picked point is read from the jig's dragPoint.
                    out_bspt = newJig.dragPoint;
                }
                else if (pt.Status == PromptStatus.Keyword)
                {
                    retkword = pt.StringResult;
                }

                // The selection is unhighlighted for every status before the transaction commits.
                ids.UnHightlight(trans);

                trans.Commit();
            }


            return stat;
        }

    }
}
