using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace lorlaVik
{
    /// <summary>
    /// Drags copies of the entities from the base point. Transform is the move from the base
    /// point to the last point picked.
    /// </summary>
    public class CopyJig : DrawJig
    {
        public Point3d dragPoint;
        public Matrix3d Transform = Matrix3d.Identity;
        private Entity[] ents;
        private Point3d basePoint;
        private JigPromptPointOptions moptions;
        public CopyJig(Entity[] ents, Point3d basePoint, JigPromptPointOptions options)
        {
            this.ents = ents;
            this.basePoint = basePoint;
            dragPoint = basePoint;
            moptions = options;
        }
        protected override bool WorldDraw(WorldDraw draw)
        {
            WorldGeometry geometry = draw.Geometry;
            if (geometry != null)
            {
                geometry.PushModelTransform(Transform);
                foreach (Entity e in ents)
                {
                    if (e != null) geometry.Draw(e);
                }
                geometry.PopModelTransform();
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
            Transform = Matrix3d.Displacement(basePoint.GetVectorTo(dragPoint));
            return SamplerStatus.OK;
        }
    }
}
