/*
 * Extension methods measuring an entity's width or height from its geometric extents, adding the
 * given margin once in total rather than on each side.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace lorlaVik
{
    /// <summary>
    /// Size of an entity's extents, with a margin added.
    /// </summary>
    public static class EntityExtents
    {
        public static double ExtendWidth(this Entity ent, double margin)
        {
            Extents3d ext = ent.GeometricExtents;
            // For example, X extents from 10 to 50 with margin 2 give 42.
            return ext.MaxPoint.X - ext.MinPoint.X + margin;
        }

        public static double ExtendHeight(this Entity ent, double margin)
        {
            Extents3d ext = ent.GeometricExtents;
            return ext.MaxPoint.Y - ext.MinPoint.Y + margin;
        }
    }
}
