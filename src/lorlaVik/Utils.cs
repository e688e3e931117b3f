/*
 * Gathers AutoCAD helpers: reflection-based property dumping, erasing or restoring entities,
 * appending new entities to the working database's current space, copying display properties
 * between entities, and setting layer or color from keys read through Regs and Tbls. Most database
 * helpers swallow exceptions and report failure through ObjectId.Null or empty collections.
 */
using System;
using System.Linq.Expressions;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;


namespace lorlaVik {
	public class Utils {

		/// <summary>
		/// The lambda body must be a member access such as () =&gt; item.Name, which returns
		/// "Name"; any other body makes the cast throw.
		/// </summary>
		public static string GetMemberName<T>(Expression<Func<T>> memberExpression) {
			MemberExpression expressionBody = (MemberExpression)memberExpression.Body;
			return expressionBody.Member.Name;
		}

		#region クラスのプロパティのみ
		private static System.Reflection.PropertyInfo[] GetProperties(object obj) {
			System.Reflection.PropertyInfo[] properties = obj.GetType().GetProperties();
			return properties;
		}
		/// <summary>
		/// Writes one Name=value line for each public property; a null value prints nothing after
		/// "=".
		/// </summary>
		public static void Printf(object some_object) {
			System.Reflection.PropertyInfo[] members = GetProperties(some_object);
			foreach (System.Reflection.PropertyInfo member in members) {
				string m = member.Name;
				var v = member.GetValue(some_object,null);
				EDs.WriteLine(member.Name + "=" + v, "");
			}
		}
		#endregion

		//===========================================================================
		// entata エンティティ・ツール
		//===========================================================================
		// ss:選択セットからエンティティを削除
		public static void Delete(SelectionSet ss, bool erase = true) {
			// Each selected object is handled in its own transaction.
			foreach (SelectedObject so in ss) {
				Delete(so.ObjectId, erase);
			}
		}

		public static void Delete(System.Collections.Generic.List<ObjectIdCollection> idss, bool erase=true) {
			if (idss.Count>0) {
				foreach (ObjectIdCollection ids in idss) {
					Delete(ids, erase);
				}
			}
		}

		/// <summary>
		/// When erase is false, erased objects are restored. Opening with openErased set to !erase
		/// is what allows an erased object to be reached for restoring. Every id is opened through
		/// the transaction of ids[0]'s database, so all ids must share that database. A failing id
		/// is skipped, and the others are still committed.
		/// </summary>
		public static void Delete(ObjectIdCollection ids, bool erase = true) {
			if (ids == null || ids.Count < 1)
				return;

			using (Transaction tr = ids[0].Database.TransactionManager.StartTransaction()) {
				foreach (ObjectId id in ids) {
					try {
						Entity ent = (Entity)tr.GetObject(id, OpenMode.ForWrite, !erase, true);
						ent.Erase(erase);
					} catch { }
				}
				tr.Commit();
			}
		}

		public static void Delete(ObjectId id, bool erase = true) {
			if (id==ObjectId.Null)
				return;

			using (Transaction tr = id.Database.TransactionManager.StartTransaction()) {
				try {
					// Commit sits inside the try, so on any failure the transaction is disposed
					// without committing and the change is rolled back.
					Entity ent=(Entity)tr.GetObject(id, OpenMode.ForWrite, !erase, true);
					ent.Erase(erase);
					tr.Commit();
				} catch { }
			}
		}

		//===========================================================================
		// DBObject・ツール
		// accoreで定義されているため汎用性あり
		//===========================================================================

		//
		// データベースに追加
		public static ObjectId AddToDatabase(DBObject db) {

			// Appends to the current space, model or paper, of the working database. A non-entity
			// or a failure returns ObjectId.Null. The object must not already be
			// database-resident.
			ObjectId id = ObjectId.Null;
			try {
				using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction()) {
					BlockTableRecord ms = tr.GetObject(HostApplicationServices.WorkingDatabase.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

					Entity ent = db as Entity;
					if (ent != null) {
						id = ms.AppendEntity(ent);
						tr.AddNewlyCreatedDBObject(ent, true);
					}

					tr.Commit();
				}
			} catch { id = ObjectId.Null; }
			return id;
		}
		/// <summary>
		/// A single transaction covers all objects. Non-entities are skipped, so positions in the
		/// result need not match the input. Any failure clears the ids and, because Commit is never
		/// reached, rolls back every append.
		/// </summary>
		public static ObjectIdCollection AddToDatabase(DBObjectCollection dbs) {
			ObjectIdCollection ids = new ObjectIdCollection();

			try {
				using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction()) {
					BlockTableRecord ms = tr.GetObject(HostApplicationServices.WorkingDatabase.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
					foreach (DBObject db in dbs) {
						Entity ent = db as Entity;
						if (ent == null)
							continue;
						ids.Add(ms.AppendEntity(ent));
						tr.AddNewlyCreatedDBObject(ent, true);
					}

					tr.Commit();
				}
			} catch { ids.Clear(); }

			return ids;
		}

		/// <summary>
		/// Each collection is added in its own transaction. A collection that fails yields an empty
		/// ObjectIdCollection at its position, while earlier ones stay committed.
		/// </summary>
		public static System.Collections.Generic.List<ObjectIdCollection> AddToDatabase(System.Collections.Generic.List<DBObjectCollection> dbs) {
			System.Collections.Generic.List<ObjectIdCollection> ids = new System.Collections.Generic.List<ObjectIdCollection>();

			try {
				foreach (DBObjectCollection dbc in dbs) {
					ObjectIdCollection dbid_ = AddToDatabase(dbc);
					ids.Add(dbid_);
				}
			} catch { }
			return ids;
		}

		//
		// プロパティのコピー
		public static void CopyProperties(DBObject source, DBObject target) {
			// If either object is not an Entity, SetPropertiesFrom fails on null and the catch
			// leaves the target unchanged.
			try {
				Entity sourceEntity = source as Entity;
				Entity targetEntity = target as Entity;
				targetEntity.SetPropertiesFrom(sourceEntity);

				Polyline sourceEntity_P = source as Polyline;
				Polyline targetEntity_P = target as Polyline;
				if (sourceEntity_P != null && targetEntity_P != null) {
					targetEntity_P.ConstantWidth = sourceEntity_P.ConstantWidth;
				}

				Hatch sourceEntity_H = source as Hatch;
				Hatch targetEntity_H = target as Hatch;
				if (sourceEntity_H != null && targetEntity_H != null) {
					targetEntity_H.SetPropertiesFrom(sourceEntity_H);
					targetEntity_H.SetHatchPattern(sourceEntity_H.PatternType, sourceEntity_H.PatternName);
					targetEntity_H.PatternScale = sourceEntity_H.PatternScale;
					targetEntity_H.PatternAngle = sourceEntity_H.PatternAngle;
					targetEntity_H.PatternSpace = sourceEntity_H.PatternSpace;
				} else {
					BlockReference sourceEntity_B = source as BlockReference;
					BlockReference targetEntity_B = target as BlockReference;
					if (sourceEntity_B != null && targetEntity_B != null) {
						targetEntity_B.ScaleFactors = sourceEntity_B.ScaleFactors;
						targetEntity_B.Position = sourceEntity_B.Position;
						targetEntity_B.Rotation = sourceEntity_B.Rotation;
					}

					DBText sourceEntity_T = source as DBText;
					DBText targetEntity_T = target as DBText;
					if (sourceEntity_T != null && targetEntity_T != null) {
						targetEntity_T.Height = sourceEntity_T.Height;
					}
				}
			} catch { }
		}

		//
		// レジストリからレイヤ・色を設定
		public static void SetPropertiesFromRegs(DBObject source, string kpath,string kname_by_kname) {
			// The key names are upper-cased and split on single spaces, so "layer color" becomes
			// LAYER and COLOR. A token containing both words triggers both branches.
			string[] k = kname_by_kname.ToUpper().Split(' ');
			Entity target = source as Entity;
			if (target == null)
				return;

			for(int i = 0; i < k.Length; i++) {
				if (k[i].Contains("LAYER")){
					Tbls.SetLayer(target, kpath, k[i], true);
				}
				if (k[i].Contains("COLOR")) {
					// If no value is stored, the default 256 applies, which is the ByLayer color
					// index.
					int c = Regs.Get(kpath, k[i], 256);
					target.ColorIndex = c;
				}
			}
		}
	}
}
