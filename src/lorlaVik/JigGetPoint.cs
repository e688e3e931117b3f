/*
 * Drags a set of objects for a point prompt: each cursor sample read in Sampler is kept in
 * dragPoint, and WorldDraw then draws every entity in jigdbs under a displacement from basePoint
 * to dragPoint, so the image moves while the objects keep their own coordinates.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace lorlaVik
{
    /// <summary>
    /// Asks for a point while the objects follow the cursor from the base point.
    /// </summary>
    public class JigGetPoint : DrawJig
    {
        public Point3d dragPoint;
        protected DBObjectCollection jigdbs;
        protected Point3d basePoint;
        private JigPromptPointOptions moptions;
        public JigGetPoint(DBObjectCollection jigdbs, Point3d basePoint, JigPromptPointOptions options)
        {
            this.jigdbs = jigdbs;
            this.basePoint = basePoint;
            // Starting at the base point makes the first offset zero, so the objects first appear
            // where they already are.
            dragPoint = basePoint;
            moptions = options;
        }
        protected override bool WorldDraw(WorldDraw draw)
        {
            WorldGeometry geometry = draw.Geometry;
            if (geometry != null)
            {
                geometry.PushModelTransform(Matrix3d.Displacement(basePoint.GetVectorTo(dragPoint)));
                foreach (DBObject obj in jigdbs)
                {
                    if (obj is Entity e) geometry.Draw(e);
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
            // An unchanged cursor returns NoChange, so no redraw is asked for.
            if (jppr.Value == dragPoint)
                return SamplerStatus.NoChange;
            dragPoint = jppr.Value;
            return SamplerStatus.OK;
        }
    }
}
