/*
 * A drag preview for the third point of a numbered rectangular or rotated array. The constructor
 * fixes the cell spacing from the base-to-second-point vector, rotated by -Angle outside Array
 * mode, and keeps the entities to repeat. On each redraw, WorldDraw measures the cursor against
 * that spacing in UCS coordinates to get row and column counts and stores them in NumberRow and
 * NumberCol. It then draws every cell with the entities and a copy of the increasing entity whose
 * text is stepped in row-major order. Sampler only records the cursor.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using lorlaVik;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;
using ErrorStatus = Autodesk.AutoCAD.Runtime.ErrorStatus;
using Exception = System.Exception;

namespace RALNOVAN
{
    public class RALNOVANRectangArrayThirdPoint : DrawJig
    {
        /// <summary>
        /// Static, so every instance shares it and each constructor replaces it. It holds the input
        /// entities themselves, not clones.
        /// </summary>
        public static DBObjectCollection ArrayedEntities;
        /// <summary>
        /// Cell spacing. WorldDraw may flip either sign, and the flip stays in the field for later
        /// redraws.
        /// </summary>
        public double unitwidth, unitheight;
        Point3d basePoint, dragPoint;
        Matrix3d xform;
        public string oldText;
        string arraytype;
        
        
        
        JigPromptPointOptions options;
        public string AttributeTag;
        Entity IncreaseEnt;

        double Angle = 0;
        public int NumberRow;
        public int NumberCol;
        public Matrix3d Transform
        {
            get { return xform; }
        }
        public Matrix3d UCS = Core.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
        public ObjectId blkId = ObjectId.Null;
        double Increment = lorlaVik.Regs.Get("MIVELIA\\Common\\RALNOVAN", "Increment", 1d);
        public RALNOVANRectangArrayThirdPoint(List<Entity> input_ents, Entity inIncrementEnt,Point3d basePt, Point3d secondPt, JigPromptPointOptions options, string arrayType)
        {
            // Angle comes from basePt.GetAngleTo(secondPt) and is printed along with the spacing
            // below.
            Angle = basePt.GetAngleTo(secondPt);
            lorlaVik.EDs.Princ("Angle=" + Angle.ToString(), "");
            oldText=lorlaVik.Ents.Textstring(inIncrementEnt);
            IncreaseEnt = inIncrementEnt.Clone() as Entity;
            // basePt is taken as UCS and stored in world coordinates; WorldDraw converts it back
            // with UCS.Inverse().
            basePoint =basePt.TransformBy(Core.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);
            this.options = options;
            arraytype = arrayType;
            // In Array mode the spacing is the raw base-to-second vector. Otherwise it is rotated
            // by -Angle, matching the rotation applied to the drag vector in WorldDraw.
            Vector3d v = arraytype == "Array" ? (basePt.GetVectorTo(secondPt)) : basePt.GetVectorTo(secondPt).RotateBy(-Angle,Vector3d.ZAxis);

            unitwidth = v.X;
            unitheight = v.Y;
            lorlaVik.EDs.Princ("unitwidth/height=" + unitwidth.ToString() +"/"+unitheight.ToString(), "");

           
            ArrayedEntities = new DBObjectCollection();
            foreach (Entity e in input_ents)
            {
                ArrayedEntities.Add(e);
            }
        }
        /// <summary>
        /// Scales the spacing by col and row, rotates the result by angle about Z, then maps it
        /// from UCS to a world displacement. (0,0) gives no move at any angle.
        /// </summary>
        public Matrix3d ArrayMatrix(int row, int col,double angle=0d)
        {
            Vector3d v= (new Vector3d(this.unitwidth * col, this.unitheight * row,0d)).RotateBy(angle, Vector3d.ZAxis);
            return Matrix3d.Displacement(v.TransformBy(UCS));
        }
        protected override bool WorldDraw(WorldDraw draw)
        {
            WorldGeometry geo = draw.Geometry;            
            // Without geometry the method returns false; every other path returns true.
            if (geo == null) { return false; }
            // Drawing errors are swallowed, and true is still returned.
            try
            {
                Vector3d v; //apply for rotated vector
                int colnumber;int rownumber;
                if (arraytype == "Array")
                {
                    // Both points are brought into UCS, so the drag vector and the spacing are
                    // compared in the same frame.
                    Point3d p = basePoint.TransformBy(UCS.Inverse());
                    v = p.GetVectorTo(dragPoint.TransformBy(UCS.Inverse()));
                }
                else
                {
                    Point3d p = basePoint.TransformBy(UCS.Inverse());
                    Vector3d v0 = p.GetVectorTo(dragPoint.TransformBy(UCS.Inverse()));
                    v = v0.RotateBy(-Angle, Vector3d.ZAxis);
                }
               
                // Counts are truncated toward zero: spacing 10 and v.X 35 give 3, so columns 0 to
                // 3 are drawn. A spacing within 0.001 of zero gives 0.
                colnumber= lorlaVik.Maths.Eq(unitwidth, 0, 0.001) ? 0 : (int)(v.X / unitwidth);
                
                rownumber =0;
                rownumber = lorlaVik.Maths.Eq(unitheight, 0, 0.001) ? 0 : (int)(v.Y / unitheight);
                xform = Matrix3d.Displacement(v);
                // A negative count is made positive and the spacing is negated, so the cells run
                // toward the cursor. For example, v.X -25 with spacing 10 gives -2, which becomes
                // 2 with spacing -10.
                if (colnumber < 0)
                {
                   
                    colnumber = Math.Abs(colnumber);
                    unitwidth = -unitwidth;
                }
                if (rownumber < 0)
                {
                    rownumber = Math.Abs(rownumber);
                    if (rownumber > 0) { unitheight = -unitheight; }
                }

                // Exposed so the caller can read the final counts after the drag.
                this.NumberRow = rownumber;
                this.NumberCol =colnumber;

                // The original label is drawn at the base with no offset and its own text.
                IncreaseEnt.Textstring(oldText);
                geo.PushModelTransform(ArrayMatrix(0, 0));
                geo.Draw(this.IncreaseEnt);
                geo.PopModelTransform();
                if (arraytype == "Array")
                {
                    // Array mode needs at least one extra row and one extra column; a drag along
                    // only one axis shows just the original.
                    if (NumberCol > 0 && NumberRow > 0)
                    {
                        for (int row = 0; row <= NumberRow; row++)
                        {
                            for (int col = 0; col <= NumberCol; col++)
                            {
                                if ((row != 0) || (col != 0))
                                {
                                    geo.PushModelTransform(ArrayMatrix(row, col));
                                    foreach (Entity e in ArrayedEntities)
                                    {
                                        geo.Draw(e);
                                    }
                                    // Numbering is row-major: with NumberCol 3, cell (1,2) gets
                                    // offset (1*4+2)*Increment = 6*Increment.
                                    IncreaseEnt.Textstring(oldText.Increase((row * (NumberCol + 1) + col) * Increment, 3));
                                    geo.Draw(IncreaseEnt);
                                    geo.PopModelTransform();
                                }
                            }//end col
                        }//end row
                    }
                }
                else if (arraytype == "Rotation")
                {
                    // Rotation mode needs only a column count above zero; rows are added when
                    // NumberRow is above zero. Manual mode matches neither branch and shows only
                    // the original.
                    if (NumberCol > 0)
                    {
                        for (int row = 0; row <= NumberRow; row++)
                        {
                            for (int col = 0; col <= NumberCol; col++)
                            {
                                if ((row != 0) || (col != 0))
                                {
                                    IncreaseEnt.Textstring(oldText.Increase((row * (NumberCol + 1) + col) * Increment, 3));
                                    // Angle rotates each cell offset, so the rows and columns
                                    // follow the rotated axes.
                                    geo.PushModelTransform(ArrayMatrix(row, col, Angle));
                                    
                                    foreach (Entity e in ArrayedEntities)
                                    {
                                        geo.Draw(e);
                                    }
                                    geo.Draw(IncreaseEnt);

                                    
                                    geo.PopModelTransform();
                                }
                            }//end col
                        }//end row
                    }
                }
            }
            catch { }
            return true;
        }

        #region Sampler
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            
            PromptPointResult dPres = prompts.AcquirePoint(options);
            if (dPres.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }
            dragPoint = dPres.Value;
            return SamplerStatus.OK;
        }
        #endregion

    }
}
