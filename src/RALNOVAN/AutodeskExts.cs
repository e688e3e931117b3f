/*
 * Lets the user pick text, multiline text or attribute entities, including ones nested in block
 * references, and then finds the entity to increase from a collection of object ids.
 * RALNOVANGetEntity edits the caller's ObjectIdCollection in place. It also refills the shared
 * static Tags list and saves each picked attribute tag in the registry under Defs.Tags, keyed by
 * block name. RALNOVANFindIncEntity later walks such a collection and reads that saved tag to
 * choose the matching attribute in each block reference. RALNOVANParseRowColumn prompts for a size
 * string and splits it into two zero-based numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using velbevex.ACIColor;
using lorlaVik;


namespace RALNOVAN
{
    /// <summary>
    /// Holds one picked attribute: block name, tag and text. RALNOVANGetEntity fills Value, Value0 and
    /// ValueLast with the same text.
    /// </summary>
    public class Attribute
    {
        public string Name { get; set; } = "";
        public string Value { get; set; } = "";
        public string Value0 { get; set; } = "";
        public string ValueLast { get; set; } = "";
        public string Tag { get; set; } = "";
    }
    internal static class RALNOVANExts
    {
        /// <summary>
        /// Static, so one list is shared by every caller. It is replaced at the start of each
        /// RALNOVANGetEntity call.
        /// </summary>
        public static List<Attribute> Tags { get; set; } = new List<Attribute>();
        /// <summary>
        /// Returns the prompt status and leaves the last pick in inc_id. With multiple false, one
        /// pick is made and its status is returned unchanged. With multiple true, picking repeats
        /// until the prompt returns something other than OK. The result is then OK only when at
        /// least one nested attribute reference was recorded in Tags, so a run of plain text picks
        /// ends as Cancel.
        /// </summary>
        public static PromptStatus RALNOVANGetEntity(this ObjectIdCollection ids, ref ObjectId inc_id, bool multiple = false)
        {
            Tags = new List<Attribute>();
            List<Type> seeks = new List<Type>() { typeof(DBText), typeof(MText), typeof(AttributeDefinition), typeof(AttributeReference) };
            string kw = "";
            // tmpid holds the previous pick; on the first pass that is the incoming inc_id, which
            // is put back into ids after the new pick has been taken out.
            ObjectId tmpid = inc_id;
            PromptStatus res = Vars.GetNestedEntity(ref inc_id, seeks, "", ref kw, "\nSpecify increase-entity", "\nText, Mtext, Attribute only", Changeable: true, ids);
            while (res == PromptStatus.OK)
            {
                // The picked entity itself is taken out of ids; a nested pick is represented by
                // its owner block instead.
                if (ids.Contains(inc_id)) { ids.Remove(inc_id); }
                ObjectId ownerid = inc_id.OwnerId();
                // Only nested picks reach here. The tag is stored per block name so
                // RALNOVANFindIncEntity can choose the same attribute later.
                if (ownerid != inc_id.Database.CurrentSpaceId)
                {
                    // With the pick removed above and its owner added here, ids holds the block
                    // rather than the nested entity.
                    if (!ids.Contains(ownerid)) { ids.Add(ownerid); }
                    using (Transaction trans = inc_id.Database.TransactionManager.StartTransaction())
                    {
                        // The as-cast yields null for nested text or multiline text, so those
                        // picks add their owner to ids but record no tag.
                        AttributeReference attref = trans.GetObject(inc_id, OpenMode.ForRead) as AttributeReference;
                        if (attref != null)
                        {
                            BlockReference blockRef = trans.GetObject(attref.OwnerId, OpenMode.ForRead) as BlockReference;
                            if (blockRef != null)
                            {
                                var blkname = blockRef.RealName();
                                Regs.Set(Defs.Tags, blkname, attref.Tag);
                                EDs.WriteLine($"Block: {blkname} Tag = {attref.Tag}", "");
                                Tags.Add(new Attribute
                                {
                                    Name = blkname,
                                    Tag = attref.Tag,
                                    Value = attref.TextString,
                                    Value0 = attref.TextString,
                                    ValueLast = attref.TextString,
                                });
                            }
                        }
                    }
                }
                // ownerid is reused for the previous pick: a top-level entity goes back into ids
                // itself, a nested one through its owner block, and duplicates are skipped in both
                // branches.
                ownerid = tmpid.OwnerId();
                if (ownerid == tmpid.Database.CurrentSpaceId) { if (!ids.Contains(tmpid)) { ids.Add(tmpid); } }
                else { if (!ids.Contains(ownerid)) { ids.Add(ownerid); } }
                if (multiple == false) break;
                if(inc_id!= ObjectId.Null) { tmpid = inc_id; }
                res = Vars.GetNestedEntity(ref inc_id, seeks, "", ref kw, "\nSpecify increase-entity", "\nText, Mtext, Attribute only", Changeable: true, ids);
            }
            // A Null id from the last prompt would otherwise be returned; copying back the
            // previous pick gives the caller the last real selection.
            if (inc_id == ObjectId.Null && tmpid != ObjectId.Null) inc_id = tmpid;
            if (multiple == false) return res;
            if (Tags.Count > 0) return PromptStatus.OK; return PromptStatus.Cancel; 
        }
        /// <summary>
        /// Returns ObjectId.Null when nothing in ids yields an id. A text, multiline text,
        /// attribute definition or attribute reference is returned as is. The check compares the
        /// exact runtime type, so a type derived from these but not in the list is not matched. For
        /// a block reference, the result is one of its attribute references, not the block itself.
        /// </summary>
        public static ObjectId RALNOVANFindIncEntity(this ObjectIdCollection ids)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            ObjectId resId = ObjectId.Null;Database thisdrawing = Application.DocumentManager.MdiActiveDocument.Database;
            List<Type> seeks = new List<Type>() { typeof(DBText), typeof(MText), typeof(AttributeDefinition), typeof(AttributeReference) };
            using (Transaction trans = thisdrawing.TransactionManager.StartTransaction())
            {
                bool found = false;
                foreach (ObjectId id in ids)
                {
                    Entity ent = trans.GetObject(id, OpenMode.ForRead) as Entity;
                    if (seeks.Contains(ent.GetType())) { resId = id; break; }
                    else if (ent.GetType() == typeof(BlockReference))
                    {
                        BlockReference br = ent as BlockReference;
                        // The tag saved for this block name by an earlier pick, or empty when none
                        // was saved.
                        string tag = Regs.Get(Defs.Tags, br.RealName(), "");
                        AttributeCollection attColl = br.AttributeCollection;
                        foreach (ObjectId attRef in attColl)
                        {
                            AttributeReference attr = trans.GetObject(attRef, OpenMode.ForRead) as AttributeReference;
                            if (!attr.IsConstant)
                            {
                                // With no saved tag the condition is always true, so the first
                                // non-constant attribute wins. Example: attributes A (constant), B
                                // and C with saved tag C give C; with an empty saved tag they give
                                // B.
                                if (tag != "" ? attr.Tag == tag : true) { found = true; resId = attRef; break; }
                            }
                        }
                        // The saved tag is not on this block, so the first non-constant attribute
                        // is taken and its tag replaces the saved one; later calls then match it
                        // directly.
                        if (!found && tag != "")
                        {
                            foreach (ObjectId attRef in attColl)
                            {
                                AttributeReference attr = trans.GetObject(attRef, OpenMode.ForRead) as AttributeReference;
                                    if (!attr.IsConstant)
                                    {
                                        Regs.Set(Defs.Tags, br.RealName(), attr.Tag);
                                        found = true; resId = attRef; break;
                                    }
                                }
                        }
                    }
                    // found is only set in the block branch; the text branch leaves the loop
                    // through its own break.
                    if (found) break;
                }
                trans.Dispose();
            }
            return resId;
        }
        /// <summary>
        /// Returns the prompt status; row and col are only written once a prompt returns OK. The
        /// number before the separator becomes col and the one after it becomes row, each minus
        /// one. Example: 3x5 gives col 2 and row 4, and a bare 4 gives both 3.
        /// </summary>
        static PromptStatus RALNOVANParseRowColumn(string str, ref int row, ref int col)
        {
            PromptStatus res = PromptStatus.None;
            string path = Defs.kpath;
            // 2,2 is the fallback whenever the registry holds no Size value, both here and after
            // each prompt.
            string str1 = Regs.Get(path, "Size", "2,2"), fi; bool bflag = false;char ichar = ',';
            int tmp1 = 1, tmp2 = 1;
            do
            {
                res = Vars.GetString(path, "Size", "\nEnter new Size(row,col) or", str1, false);
                if (res != PromptStatus.OK) return res;
                else str1 = Regs.Get(path, "Size", "2,2");
                // Separators are tried in this order, and the first one present whose left part
                // parses as an integer is kept. Example: for 12x3.5, the '.' is tried first but
                // 12x3 does not parse, so 'x' is used.
                char[] sign = new char[] { '.', ',', 'x', 'X', '_', '+', '*', '~' };
                foreach(char ss in sign)
                {
                    if (str1.Contains(ss))
                    {
                        if (int.TryParse(str1.Split(ss)[0], out tmp1)) { ichar = ss; bflag = true; break; }
                    }
                }            
            } while (!bflag && !int.TryParse(str1, out tmp1));
            col = 0; row = 0;
            if (bflag)
            {
                // Only the part right after the first separator is read. If it does not parse,
                // TryParse leaves tmp2 at 0 and row becomes -1, as for 3, or 12x3.5.
                int.TryParse(str1.Split(ichar)[1], out tmp2); col = tmp1 - 1; row = tmp2 - 1;
            }
            else
            {
                int.TryParse(str1, out tmp1); col = tmp1 - 1; row = tmp1 - 1;
            }
            return res;
        }
    }
}
