using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace lorlaVik
{
    /// <summary>
    /// Shows the line moved from the base point to the cursor and extended to the boundary.
    /// </summary>
    public class MoveAndExtendJig : DrawJig
    {
        public Point3d dragPoint;
        private Entity boundEnt;
        private Entity incEnt;
        private Point3d basePoint;
        private JigPromptPointOptions moptions;
        public MoveAndExtendJig(Entity boundEnt, Entity incEnt, Point3d basePoint, JigPromptPointOptions options)
        {
            this.boundEnt = boundEnt;
            this.incEnt = incEnt;
            this.basePoint = basePoint;
            dragPoint = basePoint;
            moptions = options;
        }
        protected override bool WorldDraw(WorldDraw draw)
        {
            WorldGeometry geometry = draw.Geometry;
            Line line = incEnt.Clone() as Line;
            if (geometry != null && line != null
                && Ents.MoveAndExtend(line, boundEnt as Curve, basePoint.GetVectorTo(dragPoint), Intersect.ExtendThis))
            {
                geometry.Draw(line);
            }
            return true;
        }
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var jppr = prompts.AcquirePoint(moptions);
            if (jppr.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            if (jppr.Value == dragPoint)
                return SamplerStatus.NoChange;
            dragPoint = jppr.Value;
            return SamplerStatus.OK;
        }
    }
}
