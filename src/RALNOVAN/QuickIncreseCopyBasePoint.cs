/*
 * A drag preview that only renumbers: the clone of the increasing entity stays in place, and the
 * distance from a base point to the cursor decides how far its text is stepped. Sampler records
 * the cursor. WorldDraw compares that distance with the current VIEWSIZE to get a step count from
 * 0 to 30, then draws the clone.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using lorlaVik;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;
using Exception = System.Exception;

namespace RALNOVAN
{
    public class QuickIncreseCopyBasePoint:DrawJig
    {
        public Point3d dragPoint, basePoint;
        JigPromptPointOptions moptions;
        System.Random rand = new System.Random();
        Entity IncreaseEnt;
        public string oldText;
        public Matrix3d UCS = Core.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
        /// <summary>
        /// Last level used, so the text is rebuilt only when the level changes; it starts at 255.
        /// </summary>
        int oldRed = 255;
        public QuickIncreseCopyBasePoint(Entity IncreaseEnt, JigPromptPointOptions options)
        {
            moptions = options;
            // The preview draws a clone, so the caller's entity keeps its text and visibility.
            this.IncreaseEnt = IncreaseEnt.Clone() as Entity;
            this.IncreaseEnt.Visible = true;
            oldText = IncreaseEnt.Textstring();
            // The base point is the centre of the bounds in X and Y, with Z forced to 0. With no
            // bounds it falls back to the origin.
            if(IncreaseEnt.Bounds != null)
            {
                Extents3d extents = (Extents3d)IncreaseEnt.Bounds;
                basePoint = new Point3d(0.5 * (extents.MaxPoint.X + extents.MinPoint.X),
                            0.5 * (extents.MaxPoint.Y + extents.MinPoint.Y), 0);
               
            }
            else
            {
                basePoint = new Point3d(0, 0, 0);
            }
        }
        protected override bool WorldDraw(WorldDraw draw)
        {

            WorldGeometry geo = draw.Geometry;
            if (geo != null)
            {
                try
                {
                    double VIEWSIZE = lorlaVik.Sysvar.Double("VIEWSIZE");
                    // The level is the distance as a share of twice VIEWSIZE, scaled to 0..255 and
                    // capped. For example, a distance equal to VIEWSIZE gives 127.5, which the
                    // byte cast truncates to 127.
                    byte l = (byte)Math.Min(255d, 255d * (basePoint.DistanceTo(dragPoint) / (2 * VIEWSIZE)));
                    if (l != oldRed)
                    {
                        // The level maps to 0..30 steps: 127 gives (int)(30*127/255) = 14, so the
                        // offset is 14*Increment. Any distance of 2*VIEWSIZE or more gives 30.
                        IncreaseEnt.Textstring(oldText.Increase((int)(30d*l/255d) * lorlaVik.Regs.Get("MIVELIA\\Common\\RALNOVAN", "Increment", 1d), 3));
                        oldRed = l;
                    }
                    // The identity transform keeps the preview at the entity's own position
                    // wherever the cursor is.
                    geo.PushModelTransform(Matrix3d.Identity);
                    geo.Draw(this.IncreaseEnt);
                     
                    geo.PopModelTransform();
                }
                catch { }
                                                
            }
            return true;
        }

        #region Sampler
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            PromptPointResult pres = prompts.AcquirePoint(moptions);
            if (pres.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }
            dragPoint = pres.Value;
            return SamplerStatus.OK;
        }
        #endregion
    }
}
