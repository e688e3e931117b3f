/*
 * Reads and edits block data in the AutoCAD drawing database. BlockProperties gathers a
 * reference's attributes and dynamic properties into parallel lists (Names, Values, Prompts), with
 * attributes first and dynamic properties after them. Given a block definition instead, it
 * collects only the definition's tags, prompts and dynamic property names. Each constructor either
 * opens its own transaction or works inside the caller's. Definition-only loading builds an
 * unsaved temporary reference so Initial can list the dynamic properties. Blocks and
 * BlockReferenceExtensions are static helpers that create a block from entities, read or write one
 * attribute or dynamic property by case-insensitive name, and resolve a reference's block name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;

namespace lorlaVik
{
    /// <summary>
    /// Snapshot of one block's attribute and dynamic-property data; the constructors fill the lists
    /// once, and nothing refreshes them if the drawing changes later.
    /// </summary>
    public class BlockProperties
    {
        /// <summary>
        /// Prompts for sequential of properties
        /// </summary>
        public List<string> Prompts= new List<string> { };

        /// <summary>
        /// Properties names for all attributes and dynamic properties
        /// </summary>
        public List<string> Names = new List<string> { };

        /// <summary>
        /// Dictionary that pair Prompt - Name
        /// </summary>
        public Dictionary<string,string> NameAndPrompt = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Dictionary that pair Value - Name
        /// </summary>
        public Dictionary<string, string> NameAndValue = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Attribute Collection
        /// </summary>
        public ObjectIdCollection Atts = new ObjectIdCollection() { };

        /// <summary>
        /// List of Values sequential with Prompts
        /// </summary>
        public List<object> Values= new List<object> { };

        /// <summary>
        /// Block Name
        /// </summary>
        public string BlockName = "";

        /// <summary>
        /// Case-sensitive lookup, because List.Contains uses the default string comparison, unlike
        /// the two case-insensitive dictionaries.
        /// </summary>
        public bool Has(string name)
        {
            return Names.Contains(name);
        }
        public object Get(string name)
        {
            if (Has(name))
            {
                // The value comes from the first position of name; this check returns null rather
                // than throwing when Values is shorter than Names.
                if(Names.IndexOf(name) < Values.Count)
                {
                    return Values[Names.IndexOf(name)];
                }
            }
            return null;
        }
        /// <summary>
        /// Get Bazed on Field, return Attribute Value or Get() 
        /// </summary>
        public object GetF(string name)
        {
            if (Has(name))
            {
                // Initial adds each attribute to Atts and Names together, before any dynamic
                // property, so an index below Atts.Count names an attribute; dynamic properties
                // fall through to Get.
                if (Names.IndexOf(name) < Atts.Count)
                {
                    // Builds an AutoCAD field expression that reads the attribute's TextString
                    // through its object pointer, so text using it follows later edits of the
                    // attribute.
                    return "%<\\AcObjProp Object(%<\\_ObjId " + Atts[Names.IndexOf(name)].OldIdPtr.ToString() + ">%).Textstring>%";
                }
            }
            return Get(name);
        }

        /// <summary>
        /// Tags and prompts of the definition's attribute definitions, kept as parallel lists in
        /// definition order; only the block-name constructor fills DefValues, with each
        /// definition's default text.
        /// </summary>
        public List<string> DefPrompts= new List<string>();
        public List<string> DefTags= new List<string>();
        public List<string> DefValues= new List<string>();

        /// <summary>
        /// Dynamic property names and values, in the order of the reference's property collection;
        /// the definition-only constructors fill only the names.
        /// </summary>
        public List<string> DynamicProperties = new List<string>();
        public List<object> DynamicValues= new List<object>() { };


        /// <summary>
        /// Takes either a block reference id, loading its full data, or a block table record id,
        /// loading only definition data; sourcedb picks the database and defaults to the working
        /// database.
        /// </summary>
        public BlockProperties(ObjectId BlockReferenceId, Database sourcedb = null)
        {
            using (Transaction tr = (sourcedb == null ? HostApplicationServices.WorkingDatabase : sourcedb).TransactionManager.StartTransaction())

            {
                BlockReference br = tr.GetObject(BlockReferenceId, OpenMode.ForRead) as BlockReference;
                if (br != null)
                {
                    Initial(tr, br);
                }
                else
                {
                    // Reached when the id is not a reference; layout records are skipped, which
                    // leaves every list empty.
                    BlockTableRecord bt = tr.GetObject(BlockReferenceId, OpenMode.ForRead) as BlockTableRecord;
                    if (bt != null)
                    {
                        if (!bt.IsLayout)
                        {
                            BlockName = bt.Name;
                            foreach (ObjectId id in bt)
                            {
                                AttributeDefinition ad = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                                if (ad != null)
                                {
                                    DefTags.Add(ad.Tag);
                                    DefPrompts.Add(ad.Prompt);
                                }
                            }
                            if (bt.IsDynamicBlock)
                            {
                                // This reference is never added to the database, so its ObjectId
                                // is Null and Initial skips the attribute loop, supplying just the
                                // dynamic property names.
                                BlockReference br1 = new BlockReference(new Point3d(0, 0, 0), bt.ObjectId);
                                BlockProperties bp = new BlockProperties(tr, br1);
                                foreach(string n in bp.DynamicProperties)
                                {
                                    DynamicProperties.Add(n);
                                }
                            }
                        }
                    }

                }

                tr.Commit();
            }
        }
        /// <summary>
        /// Runs inside the caller's transaction, which must stay open while the object is built; it
        /// does not commit.
        /// </summary>
        public BlockProperties(Transaction tr, BlockReference br)
        {
            Initial(tr, br);
        }
        public BlockProperties() { }

        /// <summary>
        /// Looks the definition up by name in the working database; a missing name or a layout is
        /// reported through EDs.Princ, and the lists stay empty.
        /// </summary>
        public BlockProperties(string blkName)
        {
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())

            {
                BlockTable blkTbl= tr.GetObject(HostApplicationServices.WorkingDatabase.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (blkTbl!=null && blkTbl.Has(blkName))
                {
                    BlockTableRecord bt = tr.GetObject(blkTbl[blkName], OpenMode.ForRead) as BlockTableRecord;
                    if (bt != null && !bt.IsLayout)
                    {
                        BlockName = bt.Name;
                        foreach (ObjectId id in bt)
                        {
                            AttributeDefinition ad = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                            if (ad != null)
                            {
                                DefTags.Add(ad.Tag);
                                DefPrompts.Add(ad.Prompt);
                                DefValues.Add(ad.TextString);
                            }
                        }
                        if (bt.IsDynamicBlock)
                        {
                            BlockReference br1 = new BlockReference(new Point3d(0, 0, 0), bt.ObjectId);
                            BlockProperties bp = new BlockProperties(tr, br1);
                            foreach (string n in bp.DynamicProperties)
                            {
                                DynamicProperties.Add(n);
                            }
                        }
                    }
                    else
                    {
                        EDs.Princ("Block is Layout or Null: " + blkName,"");
                    }
                }
                else
                {
                    EDs.Princ("No block found: " + blkName, "");
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Fills all lists from one reference: attribute entries come first and dynamic properties
        /// after them, which is the order GetF relies on.
        /// </summary>
        private void Initial(Transaction tr, BlockReference br)
        {
            BlockTableRecord bt = null;
            // For dynamic references the DynamicBlockTableRecord is read, so BlockName and the
            // attribute definitions come from the base definition rather than from the record the
            // reference currently points to.
            if (!br.IsDynamicBlock)
            {
                bt = tr.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
            }
            else
            {
                bt = tr.GetObject(br.DynamicBlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
            }
            BlockName = bt.Name;
            // DefPrompts and DefTags are replaced rather than appended to, so the tags come from
            // this definition only.
            DefPrompts = new List<string>();
            DefTags = new List<string>();
            foreach (ObjectId id in bt)
            {
                AttributeDefinition ad = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                if (ad != null)
                {
                    DefTags.Add(ad.Tag);
                    DefPrompts.Add(ad.Prompt);
                }
            }
            // Attributes are read only for references already stored in a database; the temporary
            // references built by the definition constructors skip this loop.
            if (br.ObjectId != ObjectId.Null)
            {
                foreach (ObjectId id in br.AttributeCollection)
                {
                    AttributeReference abr = tr.GetObject(id, OpenMode.ForRead) as AttributeReference;
                    Atts.Add(id);
                    Names.Add(abr.Tag);
                    Values.Add(abr.TextString);
                    // The prompt comes from the matching attribute definition, found by
                    // case-sensitive tag: for tag NUM with definition prompt Number, Prompts gets
                    // Number, while a tag with no definition keeps NUM as its prompt.
                    string prmpt = DefTags.Contains(abr.Tag) && DefTags.IndexOf(abr.Tag) < DefPrompts.Count ?
                        DefPrompts[DefTags.IndexOf(abr.Tag)] : abr.Tag;

                    Prompts.Add(prmpt);
                    // Names, Values and Prompts keep every attribute, but the dictionaries keep
                    // only the first of any tags that differ just in case, because their comparer
                    // ignores case.
                    if (!NameAndPrompt.ContainsKey(abr.Tag))
                    {
                        NameAndPrompt.Add(abr.Tag, prmpt);
                        NameAndValue.Add(abr.Tag, abr.TextString);
                    }
                }
            }

            // Dynamic properties use their own name as the prompt and are not added to either
            // dictionary.
            if (br.IsDynamicBlock)
            {
                foreach (DynamicBlockReferenceProperty dbp in br.DynamicBlockReferencePropertyCollection)
                {
                    Names.Add(dbp.PropertyName);
                    Values.Add(dbp.Value);
                    Prompts.Add(dbp.PropertyName);

                    DynamicProperties.Add(dbp.PropertyName);
                    DynamicValues.Add(dbp.Value);
                }

            }
        }

    }
    public static class BlockReferenceExtensions
    {
        /// <summary>
        /// Opens its own transaction on the active document's database, so br must belong to that
        /// database; a null reference yields an empty string.
        /// </summary>
        public static string RealName(this BlockReference br)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            string name = "";
            if (br != null)
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr = null;
                    // Dynamic references are resolved through DynamicBlockTableRecord so that the
                    // base definition's name is reported.
                    if (br.IsDynamicBlock)
                    {
                        btr = tr.GetObject(br.DynamicBlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    }
                    else
                    {
                        btr = tr.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    }                    

                    name = btr.Name;

                    tr.Commit();
                }

            }
            return name;
        }
    }
    public class Blocks
    {
        /// <summary>
        /// Builds a new definition from dbs and inserts one reference to it in the current space;
        /// the returned id is the definition's, not the reference's.
        /// </summary>
        public static ObjectId New(DBObjectCollection dbs, Point3d bspt, string blkname = "")
        {
            ObjectId Id=ObjectId.Null;
            // An empty name gets a generated NEO name, and ValidateSymbolName throws for a name
            // AutoCAD cannot accept, before any transaction starts.
            string newblkname = blkname == "" ? "NEO" + Maths.RandomString(8) : blkname;
            SymbolUtilityServices.ValidateSymbolName(newblkname, false);

            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                // A taken name, including one the caller gave, is replaced by a fresh generated
                // name until it is free, so the created definition may not carry blkname.
                while (bt.Has(newblkname) == true)
                {
                    newblkname = "NEO" + Maths.RandomString(8);
                }

                BlockTableRecord btr = new BlockTableRecord();

                btr.Name = newblkname;
                // Setting the origin to bspt and also inserting the reference at bspt leaves each
                // entity at its original coordinates: with bspt (2,2,0), a point at (5,5,0) sits
                // at (3,3,0) inside the block and maps back to (5,5,0).
                btr.Origin = bspt;

                bt.UpgradeOpen();
                Id = bt.Add(btr);
                tr.AddNewlyCreatedDBObject(btr, true);

                BlockReference br;
                // The foreach casts each item to Entity, and each is registered as newly created,
                // so the collection is expected to hold entities not yet in a database.
                foreach (Entity ent in dbs)
                {
                    btr.AppendEntity(ent);
                    tr.AddNewlyCreatedDBObject(ent, true);
                }
                // The reference goes into the current space, which is either model space or the
                // active layout.
                BlockTableRecord msp = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                br = new BlockReference(bspt, Id);
                msp.AppendEntity(br);
                tr.AddNewlyCreatedDBObject(br, true);
                tr.Commit();

            }
            return Id;
        }

        /// <summary>
        /// Returns "" when the id is not a block reference. The overload runs while the reference is
        /// still open in this transaction.
        /// </summary>
        public static string Attribute(ObjectId id, string tag, string value = null)
        {
            string res = "";
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())

            {
                // Ids of any other object type leave the result empty.
                if (tr.GetObject(id, OpenMode.ForRead) is BlockReference br)
                {
                    res = Attribute(br, tag, value);
                }
                tr.Commit();
            }
            return res;
        }
        
        /// <summary>
        /// Opens a transaction on the working database, so br must come from that database. With
        /// value null, it returns the text of the tag matched case-insensitively, and the last
        /// match wins if tags repeat; otherwise every matching attribute is set to value and the
        /// result stays empty.
        /// </summary>
        public static string Attribute(BlockReference br, string tag, string value = null)
        {
            string res = "";
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())

            {
                foreach (ObjectId id in br.AttributeCollection)
                {
                    AttributeReference abr = tr.GetObject(id, OpenMode.ForRead) as AttributeReference;
                    if (abr != null)
                    {
                        if (abr.Tag.ToUpper() == tag.ToUpper())
                        {
                            if (value == null)
                            {
                                res = abr.TextString;
                            }
                            else
                            {
                                // An attribute that cannot be upgraded for write is left
                                // unchanged, and the loop moves on to the next one.
                                try
                                {
                                    abr.UpgradeOpen();
                                    abr.TextString = value;
                                }
                                catch
                                {

                                }

                            }
                        }
                    }
                }
                tr.Commit();
            }
            return res;
        }
        
        public static object Property(ObjectId id, string pros, string value = null)
        {
            object res = null;
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())

            {
                // Opening for write when a value is given is what lets the overload assign dynamic
                // property values.
                if (tr.GetObject(id, value == null ? OpenMode.ForRead : OpenMode.ForWrite) is BlockReference br)                    
                {
                    res = Property(br, pros, value);
                }
                tr.Commit();
            }
            return res;
        }

        /// <summary>
        /// Returns value as a fallback when the property is missing, the block is not dynamic, or
        /// the stored value is not a boxed double, because the unboxing cast then throws; an Int16
        /// property therefore also yields the fallback.
        /// </summary>
        public static double DoubleProperty(BlockReference br, string pros, double value = 0)
        {
            double res = value;
            try
            {
                res = (double)Property(br, pros);
            }
            catch
            {

            }
            return res;
        }

        /// <summary>
        /// Reads return the first property whose name matches case-insensitively, or null; writes
        /// return null and change only the first writable match.
        /// </summary>
        public static object Property(BlockReference br, string pros, object value = null)
        {
            object res = null;
            if (!br.IsDynamicBlock) return res;
            if (value == null)
            {
                foreach (DynamicBlockReferenceProperty dbp in br.DynamicBlockReferencePropertyCollection)
                {
                    if (dbp.PropertyName.ToUpper() == pros.ToUpper())
                    {
                        res = dbp.Value; break;
                    }
                }
            }
            else
            {
                foreach (DynamicBlockReferenceProperty dbp in br.DynamicBlockReferencePropertyCollection)
                {
                    try
                    {
                        if (dbp.PropertyName.ToUpper() == pros.ToUpper() && !dbp.ReadOnly)
                        {
                            // Unitless properties whose current value is an Int16 get the value
                            // converted with Maths.CInt and cast back, so the stored type stays
                            // Int16; other unitless values are assigned as given.
                            if (dbp.UnitsType == DynamicBlockReferencePropertyUnitsType.NoUnits)
                            {
                                if (dbp.Value.GetType() == typeof(Int16))
                                {
                                    dbp.Value = (Int16)Maths.CInt(value.ToString(), 0);
                                }
                                else
                                {
                                    dbp.Value = value;
                                }

                            }
                            else if (dbp.UnitsType == DynamicBlockReferencePropertyUnitsType.Angular)
                            {
                                // Angular values are taken in degrees and stored in radians: 90
                                // becomes 90 × π / 180 ≈ 1.5708.
                                dbp.Value = Maths.CDouble(value, 1) * Math.PI / 180;
                            }
                            else
                            {
                                // Every other unit type is assigned as a double converted with
                                // Maths.CDouble.
                                dbp.Value = Maths.CDouble(value, 1);
                            }
                            break;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failed assignment is logged with the property's name, unit type,
                        // current value and type, and the loop continues with the remaining
                        // properties.
                        EDs.WriteLine(dbp.PropertyName.ToUpper() + " " + dbp.UnitsType.ToString() + " " + dbp.Value + " " + dbp.Value.GetType(), "");
                        EDs.Princ(dbp.GetType() + ":" + ex.Message, "");
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Resolves the id with the active document's database and returns an empty string for any
        /// object that is not a block reference.
        /// </summary>
        public static string GetName(ObjectId id)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            string name = "";
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                if (obj != null)
                {
                    name = GetName(obj);
                }
                tr.Commit();
            }
            return name;
        }

        /// <summary>
        /// Uses the same name resolution as RealName, so dynamic references report their base
        /// definition's name.
        /// </summary>
        public static string GetName(DBObject obj)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            string name = "";
            BlockReference br = obj as BlockReference;
            if (br != null)
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr = null;
                    if (br.IsDynamicBlock)
                    {
                        btr = tr.GetObject(br.DynamicBlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    }
                    else
                    {
                        btr = tr.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    }

                    name = btr.Name;

                    tr.Commit();
                }

            }
            return name;
        }
    }

}
