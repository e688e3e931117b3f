/*
 * A drag preview for the second point of a quick numbered copy. The constructor keeps clones of
 * the entities plus a 2×2 table of clones of the increasing entity, each with text derived from
 * oldText at offset (row*2+col)*Increment. Sampler turns the cursor into a spacing vector from
 * basePoint. WorldDraw then draws the increasing entity plus copies displaced by that spacing:
 * three copies filling a 2×2 grid in Array mode, or a single copy at the full drag vector in
 * Rotation and Manual modes. Transform exposes the last displacement.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using lorlaVik;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;

namespace RALNOVAN
{
    public class QuickIncreaseCopySecondPoint : DrawJig
    {
        public static double Textheight = 1d;
        public static bool hasLics = false;
        /// <summary>
        /// Clones of the input entities, drawn at every copy position, so the inputs themselves are
        /// left untouched.
        /// </summary>
        public DBObjectCollection ArrayedEntities;
        /// <summary>
        /// Spacing taken from the X and Y of the base-to-drag vector; both stay zero until Sampler
        /// accepts a point.
        /// </summary>
        double unitwidth, unitheight;
        Point3d basePoint, dragPoint;
        public string oldText;
        string arraytype;
        Matrix3d xform;
        JigPromptPointOptions moptions;
        List<Entity> entities;
        /// <summary>
        /// A 2×2 table of increasing-entity clones indexed [row, col], built once in the
        /// constructor.
        /// </summary>
        public Entity[,] IncreaseEnts;
        /// <summary>
        /// Stays null unless the increasing entity is an attribute owned by something other than
        /// the current space record; in that case it holds the owner's id.
        /// </summary>
        public ObjectId blkId;

        public string AttributeTag;
        Entity IncreaseEnt;
        public Matrix3d UCS;

        public Matrix3d Transform
        {
            get { return xform; }
        }

        DBText Txt;
        DBText AdTxt;
        System.Random rand;
        public QuickIncreaseCopySecondPoint(List<Entity> in_ents, Entity IncreaseEnt, Point3d basePt, JigPromptPointOptions options, string arrayType)
        {
            UCS = Core.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            Txt = new DBText() { TextString = "MIVELIA www.vendor.example", Height = Textheight, VerticalMode = TextVerticalMode.TextVerticalMid, HorizontalMode = TextHorizontalMode.TextCenter, ColorIndex = 7 };
            AdTxt = new DBText() { TextString = "www.vendor.example", Height = Textheight, VerticalMode = TextVerticalMode.TextVerticalMid, HorizontalMode = TextHorizontalMode.TextCenter, ColorIndex = 1 };
            rand = new System.Random();
            Txt.Height = Math.Max(0.001, Textheight);
            AdTxt.Height = Math.Max(0.001, Textheight);
            Txt.SetDatabaseDefaults();
            Txt.AdjustAlignment(HostApplicationServices.WorkingDatabase);
            AdTxt.SetDatabaseDefaults();
            AdTxt.AdjustAlignment(HostApplicationServices.WorkingDatabase);
            Database db = HostApplicationServices.WorkingDatabase;
            entities = in_ents; 
            // Captured before any text change, so every later restore goes back to this value.
            oldText = IncreaseEnt.Textstring();
            basePoint = basePt;
            moptions = options;
            arraytype = arrayType;
            IncreaseEnts = new Entity[2, 2];
            blkId = ObjectId.Null;
            ArrayedEntities = new DBObjectCollection();
            foreach (Entity e in entities)
            {
                ArrayedEntities.Add(e.Clone() as Entity);
            }
            this.IncreaseEnt = IncreaseEnt;

            AttributeTag = "";
            if (IncreaseEnt.GetType() == typeof(AttributeReference))
            {

                // An attribute whose owner is the current space record gets neither an owner id
                // nor a tag.
                if (IncreaseEnt.OwnerId != db.CurrentSpaceId)
                {
                    blkId = IncreaseEnt.OwnerId;
                    AttributeReference attr = IncreaseEnt as AttributeReference;
                    AttributeTag =attr.Tag;
                }
            }

            for (int row = 0; row < 2; row++)
            {
                for (int col = 0; col < 2; col++)
                {
                    // Offsets run 0, Increment, 2*Increment and 3*Increment for [0,0], [0,1],
                    // [1,0] and [1,1]; for example, Increment 5 gives [1,1] an offset of 15. The
                    // original text is restored right after each clone is taken.
                    IncreaseEnt.Textstring(oldText.Increase((row * 2 + col) * lorlaVik.Regs.Get("MIVELIA\\Common\\RALNOVAN", "Increment", 1d), 3));
                    Entity ent = IncreaseEnt.Clone() as Entity;
                    IncreaseEnts[row, col] = ent;

                    IncreaseEnt.Textstring(oldText);
                }
            }
        }
        /// <summary>
        /// Displacement of col spacings along X and row spacings along Y, with no UCS transform.
        /// (1,1) equals the whole drag vector and (0,0) means no move.
        /// </summary>
        public Matrix3d ArrayMatrix(int row, int col)
        {
            return Matrix3d.Displacement(new Vector3d(this.unitwidth * col, this.unitheight * row, 0.0));
        }
        protected override bool WorldDraw(WorldDraw draw)
        {
            WorldGeometry geo = draw.Geometry;
            if (geo != null)
            {
                // Any drawing error inside this block is swallowed, and WorldDraw still returns
                // true.
                try
                {
                    // A new random color index from 1 to 10 on each redraw makes the preview
                    // flicker. It is set on the entity passed to the constructor, not on a clone.
                    IncreaseEnt.ColorIndex = rand.Next(1, 11);
                    geo.Draw(this.IncreaseEnt);

                    if (arraytype == "Array")
                    {
                        for (int row = 0; row < 2; row++)
                        {
                            for (int col = 0; col < 2; col++)
                            {
                                // Cell (0,0) is the increasing entity itself, which is already
                                // drawn above.
                                if ((row != 0) || (col != 0))
                                {
                                    geo.PushModelTransform(ArrayMatrix(row, col));
                                    geo.Draw(IncreaseEnts[row, col]);
                                    foreach (Entity e in ArrayedEntities)
                                    {
                                        geo.Draw(e);
                                    }

                                    geo.PopModelTransform();
                                }
                            }//end col
                        }//end row
                    }
                    else if ((arraytype == "Rotation") || (arraytype == "Manual"))
                    {
                        geo.PushModelTransform(ArrayMatrix(1, 1));
                        // The [0,1] clone, one Increment past the original, is shown at the (1,1)
                        // position, which is the full drag vector.
                        geo.Draw(IncreaseEnts[0, 1]);
                        foreach (Entity e in ArrayedEntities)
                        {
                            geo.Draw(e);
                        }
                        geo.PopModelTransform();
                    }


                }
                catch { }
            }
            return true;
        }
        #region Sampler
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            PromptPointResult dPres = prompts.AcquirePoint(moptions);
            if (dPres.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }
            dragPoint = dPres.Value;

            



            Vector3d v = basePoint.GetVectorTo(dragPoint);
            // Reads as "same X and same Y, or zero length". Either case returns NoChange and keeps
            // the previous spacing, for example when the cursor sits exactly on basePoint.
            if (unitwidth == v.X && unitheight == v.Y || v.Length == 0)
            {
                return SamplerStatus.NoChange;
            }
            unitwidth = v.X;
            unitheight = v.Y;
            // Kept for the caller through Transform.
            xform = Matrix3d.Displacement(v);
            return SamplerStatus.OK;
        }
        #endregion

    }
}
