/*
 * Exposes static helpers that check a file's age against a date kept through Regs and load a
 * drawing's model-space entities as detached copies. Callers of ReadDWG receive objects that
 * belong to no database, so they must add them to one (for example through Utils.AddToDatabase) or
 * dispose of them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace lorlaVik {
	public class Files {
		/// <summary>
		/// Uses the string Regs.Get returns for the key as a file path and compares that file's
		/// last write time with the date Regs.GetDateTime stores under the same key; a positive
		/// result means the file is newer than the stored date.
		/// </summary>
		public static int Compare(string kpath,string kname) {
			var wl0 = File.GetLastWriteTime(Regs.Get(kpath, kname, ""));
			var wl1 = Regs.GetDateTime(kpath, kname);
			return wl0.CompareTo(wl1);
		}

		/// <summary>
		/// A missing file gives an empty list rather than an exception.
		/// </summary>
		private List<string> ReadAllLines(string path) {
			List<string> lines = new List<string>();
			if (File.Exists(path)) {
				foreach (string line in File.ReadAllLines(path)) {
					lines.Add(line);
				}
			}
			return lines;
		}
		/// <summary>
		/// Opens the file in a side database and returns clones of every model-space entity.
		/// Nothing is returned when the file is missing. A scale other than 1 scales each clone
		/// about the origin, so with scale 2 a point at (3,4,0) ends up at (6,8,0).
		/// </summary>
		public static DBObjectCollection ReadDWG(string path,double scale=1) {
			DBObjectCollection dbs = new DBObjectCollection();

			if (File.Exists(path)) {
				using (Database db = new Database(false, true)) {
					db.ReadDwgFile(path, FileOpenMode.OpenForReadAndAllShare, true, null);
					db.CloseInput(true);
					using (Transaction tr = db.TransactionManager.StartTransaction()) {
						BlockTableRecord btr = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);

						foreach (ObjectId ent_id in btr) {
							Entity ent_ = (Entity)tr.GetObject(ent_id, OpenMode.ForRead);
							if (ent_ != null) {
								// Clones are needed because the originals are disposed of along
								// with the side database when the using block ends.
								Entity ent=ent_.Clone() as Entity;
								if (scale != 1) {
									ent.TransformBy(Matrix3d.Scaling(scale, new Point3d(0, 0,0)));
								}
								dbs.Add(ent);
							}
						}
						tr.Commit();
					}
					db.Dispose();
				}
			}
			return dbs;
		}
	}
}
