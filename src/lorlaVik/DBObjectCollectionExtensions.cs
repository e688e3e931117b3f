/*
 * Copies a DBObjectCollection into an Entity array in the same order; members that are not
 * entities become null entries rather than being dropped.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;

namespace lorlaVik
{
    public static class DBObjectCollectionExtensions
    {
        public static Entity[] ToArray(this DBObjectCollection dbs)
        {
            List<Entity> objs = new List<Entity>();
            foreach (DBObject obj in dbs)
            {
                objs.Add(obj as Entity);
            }
            return objs.ToArray();
        }
    }
}
