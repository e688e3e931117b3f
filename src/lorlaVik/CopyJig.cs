using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace lorlaVik
{
    /// <summary>
    /// Drags copies of the entities from the base point. Transform is the move from the base
    /// point to the last point picked.
    /// </summary>
    public class CopyJig : JigGetPoint
    {
        public CopyJig(Entity[] ents, Point3d basePoint, JigPromptPointOptions options)
            : base(new DBObjectCollection(), basePoint, options)
        {
            foreach (Entity e in ents) jigdbs.Add(e);
        }
        public Matrix3d Transform
        {
            get { return Matrix3d.Displacement(basePoint.GetVectorTo(dragPoint)); }
        }
    }
}
