/*
 * Previews a collection of database objects under the cursor while the user picks a point. Sampler
 * stores each acquired point in DragPoint, and WorldDraw redraws every object in jigdbs shifted by
 * that point's X and Y. The objects are meant to be built around the origin, so the shift puts
 * them at the cursor. After Editor.Drag returns, callers read DragPoint to place the real objects.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace lorlaVik
{
    public class InsertTalbeJig : DrawJig
    {
        public Point3d DragPoint = new Point3d();
        private JigPromptPointOptions moptions;
        public Table JigTable;
        public DBObjectCollection jigdbs;
        private System.Random rand = new System.Random();
        public InsertTalbeJig(JigPromptPointOptions options, DBObjectCollection dbs)
        {
            var editor = AcadApp.DocumentManager.MdiActiveDocument.Editor;
            moptions = options;
            jigdbs = dbs;
        }
        protected override bool WorldDraw(WorldDraw draw)   // 实时存储并更新对象位置
        {
            var editor = AcadApp.DocumentManager.MdiActiveDocument.Editor;
            WorldGeometry geometry = draw.Geometry;
            if (geometry != null)
            {
                // Only X and Y of the picked point are used, so the preview stays at its own Z.
                // This push must be balanced by the PopModelTransform after the loop, or later
                // drawing would inherit the shift.
                geometry.PushModelTransform(
                    Matrix3d.Displacement(new Vector3d(DragPoint.X, DragPoint.Y, 0)));//实时平移几何对象
                foreach (DBObject ett in jigdbs)
                {
                    Entity e = ett as Entity;
                    geometry.Draw(e.Drawable);
                }
                geometry.PopModelTransform();
            }
            return true;    // OK to continue
        }
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var jppr = prompts.AcquirePoint(moptions); // 选取的目标点
            // Any status other than OK from AcquirePoint ends the sample as Cancel, and DragPoint
            // keeps the last accepted point.
            if (jppr.Status != PromptStatus.OK) // 继续?
                return SamplerStatus.Cancel;
            DragPoint = jppr.Value;
            return SamplerStatus.OK;
        }
    }
}
