/*
 * Previews a line moved by the base-to-cursor offset: the inherited Sampler keeps dragPoint up to
 * date, and each redraw hands a clone of incEnt, that offset and boundEnt to Ents.MoveAndExtend,
 * drawing the clone only when that call returns true.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace lorlaVik
{
    /// <summary>
    /// Shows the line moved from the base point to the cursor and extended to the boundary.
    /// </summary>
    public class MoveAndExtendJig : JigGetPoint
    {
        private Entity boundEnt;
        private Entity incEnt;
        public MoveAndExtendJig(Entity boundEnt, Entity incEnt, Point3d basePoint, JigPromptPointOptions options)
            : base(new DBObjectCollection(), basePoint, options)
        {
            this.boundEnt = boundEnt;
            this.incEnt = incEnt;
        }
        protected override bool WorldDraw(WorldDraw draw)
        {
            WorldGeometry geometry = draw.Geometry;
            // A fresh clone on every frame leaves incEnt itself unchanged; an entity that is not a
            // Line gives null here, and then nothing is drawn.
            Line line = incEnt.Clone() as Line;
            if (geometry != null && line != null
                && Ents.MoveAndExtend(line, boundEnt as Curve, basePoint.GetVectorTo(dragPoint), Intersect.ExtendThis))
            {
                geometry.Draw(line);
            }
            return true;
        }
    }
}
