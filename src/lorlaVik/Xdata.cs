/*
 * Reads, searches and rewrites AutoCAD extended data (XData), addressing each value by its
 * position in the object's result buffer. Every Nth overload reads either all XData or one
 * application's XData, turns the buffer into an array and returns entry nth or a fallback. Find
 * and Nearest filter collections by calling Nth on each object, and FindById and FindFirst do the
 * same through IDNth. Overloads taking ObjectIds open their own transaction on the working
 * database, while those taking DBObjects expect objects the caller has already opened. The
 * constructor registers an application name so that XData can be stored under it.
 */
using System;

namespace lorlaVik
{
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;

    public class Xdata
    {
        #region Static methods
        /// <summary>
        /// Keeps the objects whose entry nth matches value and returns the one nearest to p by
        /// Dists.DistToPoint. Negative distances are skipped, so the -1 start marker never meets a
        /// real distance. Only a strictly smaller distance replaces the current best, so the
        /// earliest object wins a tie: matches at distances 5, 3 and 3 give the second one. Returns
        /// null when value is null or nothing matches.
        /// </summary>
        public static DBObject Nearest(DBObjectCollection dbs, int nth, string appname, object value, Point3d p)
        {
            DBObject near = null;
            DBObjectCollection specific = new DBObjectCollection();
            // get first all objects with the asked XData
            if (value == null) return null;
            foreach (DBObject db in dbs)
            {
                object val = Nth(db, nth, appname);
                if (val != null)
                {
                    // Values are compared as text, so a value of 5 matches a stored integer 5, the
                    // text "5" and the real 5.0, because each prints as "5".
                    if (val.ToString() == value.ToString()) specific.Add(db);
                }
            }
            double min = -1;
            foreach (DBObject db in specific)
            {
                double d = Dists.DistToPoint(p, db);
                if (d < 0) continue;
                if (min == -1 || min > d)
                {
                    near = db;
                    min = d;
                }
            }
            return near;
        }
        /// <summary>
        /// Works like the DBObject overload, but opens every id for read inside one transaction, so
        /// distances are measured while the objects are still open. It returns the winner's
        /// ObjectId, or ObjectId.Null. Any id that throws while being opened or read is skipped.
        /// </summary>
        public static ObjectId Nearest(ObjectIdCollection ids, int nth, string appname, object value, Point3d p)
        {
            ObjectId near = ObjectId.Null;
            if (value == null) return ObjectId.Null;
            DBObjectCollection dbs = new DBObjectCollection();
            // get first all entities
            using (Transaction t = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // first pass, select the correct XData
                foreach (ObjectId id in ids)
                {
                    try
                    {
                        DBObject db = t.GetObject(id, OpenMode.ForRead);
                        object val = Nth(db, nth, appname);
                        if (val != null)
                        {
                            if (val.ToString() == value.ToString())
                            {
                                dbs.Add(db);
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                double min = -1;
                foreach (DBObject specDb in dbs)
                {
                    double d = Dists.DistToPoint(p, specDb);
                    if (d < 0) continue;
                    if (min == -1 || min > d)
                    {
                        near = specDb.ObjectId;
                        min = d;
                    }
                }
                t.Commit();
            }
            return near;
        }
        /// <summary>
        /// Returns every object in dbs whose entry nth prints the same as value. When value is null
        /// it returns null rather than an empty collection.
        /// </summary>
        public static DBObjectCollection Find(DBObjectCollection dbs, int nth, string appname, object value)
        {
            DBObjectCollection specific = new DBObjectCollection();
            // get first all objects with the asked XData
            if (value == null) return null;
            foreach (DBObject db in dbs)
            {
                object val = Nth(db, nth, appname);
                if (val != null)
                {
                    if (val.ToString() == value.ToString()) specific.Add(db);
                }
            }
            return specific;
        }
        /// <summary>
        /// Passes openErased as false. Ids that open as null or throw are skipped, and the matching
        /// ids are returned in input order.
        /// </summary>
        public static ObjectIdCollection Find(ObjectIdCollection ids, int nth, string appname, object value)
        {
            if (value == null) return null;
            ObjectIdCollection dbs = new ObjectIdCollection();
            using (Transaction t = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // first get all specific objects
                foreach (ObjectId id in ids)
                {
                    try
                    {
                        DBObject db = t.GetObject(id, OpenMode.ForRead, false);
                        if (db == null) continue;
                        object val = Nth(db, nth, appname);
                        if (val != null)
                        {
                            if (val.ToString() == value.ToString()) dbs.Add(id);
                        }
                    }
                    catch
                    {

                    }
                }

                t.Commit();
            }
            return dbs;
        }
        #endregion
        /// <summary>
        /// Adds regAppName to the active document's RegAppTable when it is missing, because AutoCAD
        /// stores XData only under registered application names. The table is upgraded to write
        /// only when a record must be added, and the new record is given to the transaction before
        /// Commit.
        /// </summary>
        public Xdata(string regAppName)
        {
            var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction transaction = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                RegAppTable rat = (RegAppTable)transaction.GetObject(db.RegAppTableId, OpenMode.ForRead, false);

                if (rat.Has(regAppName) == false)
                {
                    rat.UpgradeOpen();

                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = regAppName;

                    rat.Add(ratr);
                    transaction.AddNewlyCreatedDBObject(ratr, true);
                }
                transaction.Commit();
            }
        }
        #region Static methods for easier handling of user defined information
        /// <summary>
        /// Returns the nth XData value (0 = first element), or null if there is none
        /// </summary>
        /// <param name="id">ObjectId</param>
        /// <param name="nth">index of the value</param>
        /// <param name="appname"></param>
        /// <returns></returns>
        public static object Nth(ObjectId id, int nth, string appname)
        {
            object ret = null;
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                DBObject db = transaction.GetObject(id, OpenMode.ForRead);
                ResultBuffer rb;
                // An empty or null appname reads the XData of every application, and otherwise
                // only that application's group is read. The buffer begins with the
                // application-name entry, so for [name, "abc", 2.5], nth 1 gives "abc" and nth 2
                // gives 2.5.
                if (appname == null || appname == "")
                {
                    rb = db.XData;
                }
                else
                {
                    rb = db.GetXDataForApplication(appname);
                }
                if (rb != null)
                {
                    TypedValue[] values = rb.AsArray();
                    if (values.Length > nth)
                    {
                        ret = values[nth].Value;
                    }
                }
                transaction.Commit();
            }
            return ret;
        }
        /// <summary>
        /// Unboxes the result as double. A missing entry, or one stored as an integer or as text,
        /// throws inside the try, and def is returned instead.
        /// </summary>
        public static double Nth(ObjectId id, int nth, string appname, double def)
        {
            double ret = def;
            try
            {
                ret = (double)Nth(id, nth, appname);
            }
            catch (Exception)
            {
            }
            return ret;
        }
        /// <summary>
        /// Does the same lookup as the ObjectId overload, but with no transaction of its own. A
        /// call with three arguments resolves here rather than to the overloads with optional
        /// defaults, because C# prefers the candidate that omits no arguments.
        /// </summary>
        public static object Nth(DBObject db, int nth, string appname)
        {
            ResultBuffer rb;
            if (appname == null || appname == "")
            {
                rb = db.XData;
            }
            else
            {
                rb = db.GetXDataForApplication(appname);
            }
            if (rb != null)
            {
                TypedValue[] values = rb.AsArray();
                if (values.Length > nth)
                {
                    return values[nth].Value;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns def when the buffer or entry is missing, or when the entry is not text and the
        /// string cast throws.
        /// </summary>
        public static string Nth(DBObject db, int nth, string appname, string def)
        {
            try
            {
                ResultBuffer rb;
                if (appname == null || appname == "")
                {
                    rb = db.XData;
                }
                else
                {
                    rb = db.GetXDataForApplication(appname);
                }
                if (rb != null)
                {
                    TypedValue[] values = rb.AsArray();
                    if (values.Length > nth)
                    {
                        return (string)values[nth].Value;
                    }
                }
            }
            catch
            {

            }

            return def;
        }
        /// <summary>
        /// Nothing is caught here. An entry that exists but is not a boxed double throws
        /// InvalidCastException to the caller, and defaultvalue is returned only when the entry is
        /// absent.
        /// </summary>
        public static double Nth(DBObject db, int nth, string appname, double defaultvalue = 0)
        {
            ResultBuffer rb;
            if (appname == null || appname == "")
            {
                rb = db.XData;
            }
            else
            {
                rb = db.GetXDataForApplication(appname);
            }
            if (rb != null)
            {
                TypedValue[] values = rb.AsArray();
                if (values.Length > nth)
                {
                    return (double)values[nth].Value;
                }
            }
            return defaultvalue;
        }
        /// <summary>
        /// Convert.ToInt32 rounds a real entry to the nearest integer, taking halves to the even
        /// one, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public static int Nth(DBObject db, int nth, string appname, int defaultvalue = 0)
        {
            // Reads the raw value, so an entry stored as an integer or as the text "12" gives 12, a
            // missing entry gives defaultvalue, and non-numeric text throws FormatException.
            return Convert.ToInt32(Nth(db, nth, appname) ?? defaultvalue);
        }
        /// <summary>
        /// Reads entry nth as a handle written in hexadecimal text, so "1A2" parses to 418, and
        /// looks up its ObjectId in the object's own database. Any value whose ToString is hex
        /// works. Any failure to parse or resolve it returns ObjectId.Null.
        /// </summary>
        public static ObjectId IDNth(DBObject db, int nth, string appname = null)
        {
            ObjectId id = ObjectId.Null;
            ResultBuffer rb;
            if (appname == null || appname == "")
            {
                rb = db.XData;
            }
            else
            {
                rb = db.GetXDataForApplication(appname);
            }
            if (rb != null)
            {
                TypedValue[] values = rb.AsArray();
                if (values.Length > nth)
                {
                    try
                    {
                        long id4 = Convert.ToInt64(values[nth].Value.ToString(), 16);
                        Handle h = new Handle(id4);
                        id = db.Database.GetObjectId(false, h, 0);
                    }
                    catch
                    {

                    }
                }
            }
            return id;
        }
        /// <summary>
        /// Collects the objects whose entry nth resolves through IDNth to exactly id. A null id
        /// gives an empty collection, and an entry that fails to resolve never matches.
        /// </summary>
        public static DBObjectCollection FindById(DBObjectCollection dbs, int nth, string appname, ObjectId id)
        {
            DBObjectCollection specific = new DBObjectCollection();
            // get first all objects with the asked XData
            if (id == ObjectId.Null) return specific;
            foreach (DBObject db in dbs)
            {
                ObjectId val = IDNth(db, nth, appname);
                if (val != ObjectId.Null)
                {
                    if (val == id) specific.Add(db);
                }
            }
            return specific;
        }
        /// <summary>
        /// Returns the first matching object in enumeration order, or null when id is ObjectId.Null
        /// or nothing matches.
        /// </summary>
        public static DBObject FindFirst(DBObjectCollection dbs, int nth, string appname, ObjectId id)
        {
            DBObject specific = null;
            if (id == ObjectId.Null) return specific;
            foreach (DBObject db in dbs)
            {
                ObjectId val = IDNth(db, nth, appname);
                if (val != ObjectId.Null)
                {
                    if (val == id) return db;
                }
            }
            return specific;
        }
        /// <summary>
        /// Replaces the value of entry nth but keeps its type code, then writes the whole rebuilt
        /// buffer back through db.XData. An index past the end throws inside the try, and every
        /// failure is reported through EDs.Princ instead of being thrown.
        /// </summary>
        public static void Set(DBObject db, int nth, string appname, Object value)
        {
            try
            {
                ResultBuffer rb;
                if (appname == "")
                {
                    rb = db.XData;
                }
                else
                {
                    rb = db.GetXDataForApplication(appname);
                }
                // Nothing is written when no XData exists, so Set can change entries but cannot
                // create them.
                if (rb == null) return;
                TypedValue[] values = rb.AsArray();
                // For example, the entry (1040, 2.5) set to 7.0 becomes (1040, 7.0).
                values[nth] = new TypedValue(values[nth].TypeCode, value);
                // Then save
                rb = new ResultBuffer(values);
                db.XData = rb;
            }
            catch (Exception e)
            {
                EDs.Princ("Xdata.Set: " + e.Message, "");
            }

        }
        /// <summary>
        /// Collects every entry from nth onward whose type code is DxfCode.ExtendedDataXCoordinate.
        /// All other entries are skipped.
        /// </summary>
        public static Point3dCollection GetPointCollection(DBObject db, int nth, string appname)
        {
            Point3dCollection res = new Point3dCollection();
            ResultBuffer rb;
            if (appname == null || appname == "")
            {
                rb = db.XData;
            }
            else
            {
                rb = db.GetXDataForApplication(appname);
            }
            if (rb != null)
            {
                TypedValue[] tvs = rb.AsArray();
                // Starting at nth skips the leading entries, and an nth at or past the end gives
                // an empty collection.
                for (int i = nth; i < tvs.Length; i++)
                {
                    if (tvs[i].TypeCode == (int)DxfCode.ExtendedDataXCoordinate)
                    {
                        res.Add((Point3d)tvs[i].Value);
                    }
                }
            }
            return res;
        }
        #endregion
    }
}
