/*
 * Merges the bounding boxes of the entities whose ids are given, opened for read in the caller's
 * transaction, into one box.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Windows = System.Windows.Forms;

namespace lorlaVik
{
	public static class TransactionExtensions
	{
		public static Extents3d GetExtents(this Transaction tr, ObjectIdCollection ids)
		{
			Extents3d ext = new Extents3d();
			bool first = true;
			foreach (ObjectId item in ids)
			{
				if (tr.GetObject(item, OpenMode.ForRead) is Entity ent && ent != null)
				{
					// Ids that aren't entities and entities without bounds are skipped; if none
					// qualify, the default Extents3d is returned.
					if (ent.Bounds.HasValue)
					{
						// The first box replaces the default one, which would otherwise pull in the origin.
						if (first) { ext = ent.Bounds.Value; first = false; } else ext.AddExtents(ent.Bounds.Value);
					}
				}
			}
			return ext;
		}
	}
}
