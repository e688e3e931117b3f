/*
 * Places numbered copies of a selection at a list of points in the current space. First, a short
 * transaction checks whether the increasing entity is an attribute and, if so, records its tag and
 * owner. Next, in-memory clones are built whose text is derived from oldText with a growing
 * offset. Finally, a second transaction deep-clones the source ids once per point, moves each
 * clone by the vector from bspt to that point, and either appends the increasing entity or retexts
 * the matching attribute. The static arrays are replaced on every call.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using lorlaVik;
using ErrorStatus = Autodesk.AutoCAD.Runtime.ErrorStatus;
namespace RALNOVAN
{
    static class QICs
    {
        /// <summary>
        /// Per-point clone sets, resized to one row of PointCount + 1 slots on every call.
        /// </summary>
        static DBObjectCollection[,] ArrayedEntities = new DBObjectCollection[1,1];
        static Entity[,] IncreaseEnts = new Entity[1, 1];
        /// <summary>
        /// Returns the ids of every entity appended or deep-cloned, across all points. source may
        /// be empty, and then only the increasing entity is copied. With no points the result is
        /// empty.
        /// </summary>
        public static ObjectIdCollection CloneToNextPosition(this ObjectIdCollection source,
                         List<Entity> entities, Point3d bspt, List<Point3d> pts, Entity IncreaseEnt, string oldText)
        {
            // The database of source, or of the increasing entity when source is empty, receives
            // every clone.
            Database db = source.Count > 0 ? source[0].Database : IncreaseEnt.Database;
            
            ObjectIdCollection ids = new ObjectIdCollection();
            int PointCount = pts.Count;
            ArrayedEntities = new DBObjectCollection[1, PointCount + 1];

            IncreaseEnts = new Entity[1, PointCount + 1];
            bool IsAttributeReference = false;
            string AttributeTag = "";
            ObjectId blkId = ObjectId.Null;
            using (Transaction trx = db.TransactionManager.StartTransaction())
            {
                // The type test is exact, so subclasses don't count. For an attribute, its tag and
                // owner id are kept so the matching attribute can be found in each cloned block
                // later.
                IsAttributeReference = IncreaseEnt.GetType() == typeof(AttributeReference);

                if (IsAttributeReference == true)
                {
                    AttributeTag = (IncreaseEnt as AttributeReference).Tag;
                    blkId = IncreaseEnt.OwnerId;
                }
                trx.Commit();
            }


            // Step between successive copies, read through lorlaVik.Regs.Get with a default of 1.
            double Increment = lorlaVik.Regs.Get("MIVELIA\\Common\\RALNOVAN", "Increment", 1d);
            
            // The rest of the method works on a clone, so the caller's entity keeps its text. The
            // clone's text is set for each point and then restored to oldText after each snapshot.
            IncreaseEnt = IncreaseEnt.Clone() as Entity;   
            for (int i = 0; i < PointCount; i++)
            {
                DBObjectCollection dbc = new DBObjectCollection();                
                // Copy i gets offset 1 + i*Increment, so even the first copy is one step past the
                // original. For example, Increment 2 gives offsets 1, 3 and 5 for three points.
                IncreaseEnt.Textstring(oldText.Increase(1+ i *Increment, 3));
                foreach (Entity ent in entities)
                {
                    Entity ent1 = ent.Clone() as Entity;
                    dbc.Add(ent1);
                }
                ArrayedEntities[0, i] = dbc;
                // The snapshot is taken after the text is set, so each slot keeps its own numbered
                // text.
                IncreaseEnts[0, i] = IncreaseEnt.Clone() as Entity;
                IncreaseEnt.Textstring(oldText);
            }            

            using (Transaction trx = db.TransactionManager.StartTransaction())
            {
                // Copies go into whichever space is current, opened once for writing.
                BlockTableRecord btr = trx.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                for (int i = 0; i < PointCount; i++)
                {
                    IdMapping map = new IdMapping();
                    // A fresh IdMapping per point lets map[id] below find this point's clone of
                    // each source id.
                    if (source.Count > 0) db.DeepCloneObjects(source, db.CurrentSpaceId, map, false);
                    Entity ent1 = IncreaseEnts[0, i];
                    // An attribute is not appended on its own. For attributes, the number is
                    // instead written into the cloned block's attribute further down.
                    if (ent1 != null&&ent1.GetType() != typeof(AttributeReference))
                    {
                        // Moves the copy by the vector from bspt to this point.
                        ent1.TransformBy(Matrix3d.Displacement(bspt.GetVectorTo(pts[i])));
                        ids.Add(btr.AppendEntity(ent1));
                        trx.AddNewlyCreatedDBObject(ent1, true);
                    }

                    foreach (ObjectId id in source)
                    {
                        // Only clones that IsCloned reports are collected, moved and checked.
                        IdPair pair = map[id];
                        if (pair.IsCloned)
                        {
                            ids.Add(pair.Value);
                            Entity ent = (trx.GetObject(pair.Value, OpenMode.ForWrite)) as Entity;
                            if (ent != null)
                            {
                                ent.TransformBy(Matrix3d.Displacement(bspt.GetVectorTo(pts[i])));

                                if (IsAttributeReference == true && ent.GetType() == typeof(BlockReference))
                                {
                                    // Only the clone of the block reference that owns the selected
                                    // attribute is retexted, and within it only attributes whose
                                    // tag matches.
                                    if (id == blkId)
                                    {
                                        foreach (ObjectId arf in (ent as BlockReference).AttributeCollection)
                                        {
                                            AttributeReference ab = (trx.GetObject(arf, OpenMode.ForRead)) as AttributeReference;

                                            if (AttributeTag == ab.Tag)
                                            {
                                                // Each attribute is opened for read and upgraded
                                                // only on a tag match, so the others stay read-only.
                                                ab.UpgradeOpen();
                                                ab.Textstring(oldText.Increase(1 + i *Increment, 3));
                                            }
                                        }
                                    }
                                }                          
                            }
                        }                        
                    }
                }
                trx.Commit();
            }

            return ids;
        }
    }
}
