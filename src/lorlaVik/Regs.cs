/*
 * Stores and reads settings as named values under registry-style key paths through ModifyRegistry,
 * which every method opens afresh for the given path. Most getters follow a read-or-initialize
 * pattern: if a value is missing, they write the supplied default first and then read the stored
 * value back, so the value exists afterwards. Compound data is spread over several values. A point
 * uses three names with ".X", ".Y" and ".Z" suffixes. A point list uses a count plus indexed point
 * names. A date uses a subkey holding six integer values.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lorlaVik
{
    public class Regs
    {
        /// <summary>
        /// Each missing coordinate is written as 0 before the read-back, so a first call for "Base"
        /// creates Base.X, Base.Y and Base.Z and returns (0,0,0).
        /// </summary>
        public static Point3d Get(string path, string kname)
        {
            Point3d val = new Point3d(0, 0, 0);
            ModifyRegistry regs = new ModifyRegistry(path);

            object o;
            string sname;
            sname = kname + ".X";
            o = regs.Readobject(sname);
            if (o == null)
            {
                regs.Write(sname, val.X);
            }
            sname = kname + ".Y";
            o = regs.Readobject(sname);
            if (o == null)
            {
                regs.Write(sname, val.Y);
            }
            sname = kname + ".Z";
            o = regs.Readobject(sname);
            if (o == null)
            {
                regs.Write(sname, val.Z);
            }
            return new Point3d(Convert.ToDouble(regs.Readobject(kname + ".X")), Convert.ToDouble(regs.Readobject(kname + ".Y")), Convert.ToDouble(regs.Readobject(kname + ".Z")));
        }
        
        /// <summary>
        /// The int overload of Get reads the count stored under kname. If the count is missing, -1
        /// is written and an empty collection comes back. For a count of 2, it reads points kname0
        /// and kname1, creating zero coordinates for any that are missing.
        /// </summary>
        public static Point3dCollection GetPTS(string path, string kname)
        {
            Point3dCollection pts = new Point3dCollection();
            int count = Get(path, kname, -1);                         
            if(count<1) return pts;
            for (int i = 0; i < count; i++)
            {
                pts.Add(Get(path, kname + i.ToString()));
            }
            return pts;
        }

        public static void Set(string path, string kname, Point3d value)
        {
            string sname;
            ModifyRegistry regs = new ModifyRegistry(path);
            sname = kname + ".X";
            regs.Write(sname, value.X);
            sname = kname + ".Y";
            regs.Write(sname, value.Y);
            sname = kname + ".Z";
            regs.Write(sname, value.Z);
        }
        /// <summary>
        /// Mirrors GetPTS: the count goes under kname, and each point goes under kname plus its
        /// zero-based index. Entries left from an earlier, longer list are not removed.
        /// </summary>
        public static void Set(string path, string kname, Point3dCollection pts)
        {
            ModifyRegistry regs = new ModifyRegistry(path);         
            int count = 0;
            regs.Write(kname, pts.Count);
            foreach (Point3d item in pts)
            {               
                regs.Write(kname + count.ToString() + ".X", item.X);
                regs.Write(kname + count.ToString() + ".Y", item.Y);
                regs.Write(kname + count.ToString() + ".Z", item.Z);
                count++;
            }
            
        }

        /// <summary>
        /// The result comes from the stored value read back and converted by Maths.CDouble, with
        /// value passed along as its fallback.
        /// </summary>
        public static double Get(string path, string kname, double value)
        {
            ModifyRegistry regs = new ModifyRegistry(path);
            object o = regs.Readobject(kname);
            if (o == null)
            {
                regs.Write(kname, value);
            }
            return Maths.CDouble(regs.Readobject(kname), value);

        }
        /// <summary>
        /// Every part falls back to 1, so a missing date is created as year 1, January 1, 01:01:01
        /// and returned as that DateTime.
        /// </summary>
        public static DateTime GetDateTime(string path, string kname)
        {
            string pth = path + "\\" + kname;           
            int y = Get(pth, "Year", 1);
            int m = Get(pth, "Month", 1);
            int d = Get(pth, "Day", 1);
            int h = Get(pth, "Hour", 1);
            int min = Get(pth, "Minute", 1);
            int sec = Get(pth, "Second", 1);
            return new DateTime(y,m,d,h,min,sec);
        }
        /// <summary>
        /// The read-back value goes through ToString before Maths.CInt, with value passed along as
        /// its fallback.
        /// </summary>
        public static int Get(string path, string kname, int value)
        {
            ModifyRegistry regs = new ModifyRegistry(path);
            object o = regs.Readobject(kname);
            if (o == null)
            {
                regs.Write(kname, value);
            }
            return Maths.CInt(regs.Readobject(kname).ToString(), value);
        }
        /// <summary>
        /// Unlike the plain string Get, a stored empty string is replaced by value in the result
        /// only; the empty value stays in storage.
        /// </summary>
        public static string GetNotNull(string path, string kname, string value)
        {
            ModifyRegistry regs = new ModifyRegistry(path);
            object o = regs.Readobject(kname);
            if (o == null)
            {
                regs.Write(kname, value);
            }
            string objVal = regs.Readobject(kname).ToString();
            if (objVal == "") objVal = value;
            return objVal;
        }

        /// <summary>
        /// Convert.ToString turns the read-back object into text, whatever type was stored.
        /// </summary>
        public static string Get(string path, string kname, string value)
        {
            ModifyRegistry regs = new ModifyRegistry(path);
            object o = regs.Readobject(kname);
            if (o == null)
            {
                regs.Write(kname, value);
            }
            return Convert.ToString(regs.Readobject(kname));

        }
        /// <summary>
        /// With three string arguments, the call below resolves to the non-optional string
        /// overload. An empty stored value is overwritten with value, then the text is split. For
        /// example, "a,b" with ',' gives ["a","b"].
        /// </summary>
        public static string[] Get(string path, string kname, string value, char splitter = ',')
        {

            string result = Get(path, kname, value);
            if (result == "")
            {
                result = value;
                Set(path, kname, value);
            }
            return result.Split(splitter);

        }
        /// <summary>
        /// A value that is missing or does not parse as an int is overwritten with 1 or 0 from
        /// value. The result is true only when the stored value converts to 1.
        /// </summary>
        public static bool GetTrueFalse(string path, string kname, bool value = false)
        {
            ModifyRegistry regs = new ModifyRegistry(path);
            int sw = 1;
            if (regs.Readobject(kname) == null || !int.TryParse(regs.Readobject(kname).ToString(), out sw))
            {
                regs.Write(kname, value ? 1 : 0);
            }          
            
            return Convert.ToInt16(regs.Readobject(kname)) == 1 ? true : false;
        }

        /// <summary>
        /// The value under kname in path is read as a file path, with "C:\\" written as its
        /// default. That file's LastWriteTime is stored under the subkey path\kname in the same
        /// six-part layout that GetDateTime reads, and it is also returned.
        /// </summary>
        public static DateTime SetDateTime(string path, string kname)
        {
            System.IO.FileInfo fi;          
            // With three string arguments, this resolves to the string overload of Get.
            fi = new System.IO.FileInfo(Regs.Get(path, kname, "C:\\"));
            var d = fi.LastWriteTime;
            string pth = path + "\\" + kname;
            // The int arguments bind to the object overload of Set.
            Set(pth, "Year", d.Year);
            Set(pth, "Month", d.Month);
            Set(pth, "Day", d.Day);
            Set(pth, "Hour", d.Hour);
            Set(pth, "Minute", d.Minute);
            Set(pth, "Second", d.Second);
            return d;
        }

        /// <summary>
        /// Writes the same six integer values that GetDateTime reads back.
        /// </summary>
        public static void SetDateTime(string path, string kname, System.DateTime dt)
        {           
            string pth = path + "\\" + kname;
            Set(pth, "Year", dt.Year);
            Set(pth, "Month", dt.Month);
            Set(pth, "Day", dt.Day);
            Set(pth, "Hour", dt.Hour);
            Set(pth, "Minute", dt.Minute);
            Set(pth, "Second", dt.Second);           
        }

        /// <summary>
        /// Stored as 1 or 0, which is the form GetTrueFalse expects.
        /// </summary>
        public static void SetTrueFalse(string path, string kname, bool val)
        {
            ModifyRegistry regs = new ModifyRegistry(path);
            regs.Write(kname, val ? 1 : 0);
        }

        /// <summary>
        /// This overload also receives calls whose value matches no more specific Set, such as
        /// strings and ints.
        /// </summary>
        public static void Set(string path, string kname, object value)
        {
            ModifyRegistry regs = new ModifyRegistry(path);

            regs.Write(kname, value);
        }
        //' Liest alle Key-Names aus
        public static List<string> GetNames(string path)
        {
            // Any exception from opening the path or listing its values is swallowed, so the
            // caller gets an empty list instead.
            ModifyRegistry regs;
            List<string> ks = new List<string>();
            try
            {
                regs = new ModifyRegistry(path);
                ks = regs.Subvalues().ToList();               
            }
            catch (Exception)
            {

            }           
            return ks;
        }
        //' Liest alle Key-Names und Inhalte aus
        //' Returns a Collection containig all key names and values within the key
        //' Daten zurückgeben
        //' Index 0 = Benennung
        //' Index 1 = Inhalt
        public static List<List<object>> Gets(string path)
        {
            // Each entry is a two-item list holding the value name and the value read for it. A
            // name whose read throws is skipped.
            List<List<object>> vs = new List<List<object>>();           
            ModifyRegistry regs = new ModifyRegistry(path);            
            var ks = GetNames(path);
            if (ks.Count > 0)
            {
                foreach (string k in ks)
                {
                    try
                    {
                        vs.Add(new List<object>() { k, regs.Readobject(k)});
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            return vs;
        }
        /// <summary>
        /// The values' text forms are kept without duplicates, in first-seen order.
        /// </summary>
        public static List<string> GetStrings(string path)
        {
            var vs = GetValues(path);
            List<string> strVs = new List<string>();
            if (vs.Count > 0)
            {
                foreach (var v in vs)
                {
                    if (!strVs.Contains(v.ToString())) strVs.Add(v.ToString());
                }
            }
            return strVs;
        }
        /// <summary>
        /// Returns the first distinct value text, or val when the key has no values.
        /// </summary>
        public static string FirstString(string path, string val)
        {
            var strVs = GetStrings(path);
            if (strVs.Count == 0) return val;
            return strVs[0];
            
        }
        /// <summary>
        /// Resturns a collection of all existing values within the key only.
        /// Sub-keys and its values are not being returned.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static List<object> GetValues(string path)
        {

            // Values come back in the order GetNames lists their names. A value whose read throws
            // is left out.
            List<object> vs = new List<object>();

            ModifyRegistry regs = new ModifyRegistry(path);
            List<string> ks = GetNames(path);

            if (ks.Count > 0)
            {
                foreach (string k in ks)
                {
                    try
                    {
                        //Register auslesen und sammeln
                        vs.Add(regs.Readobject(k));
                    }
                    catch (Exception)
                    {

                    }

                }
            }
            return vs;
        }
        /// <summary>
        /// Löschen eines Keys im Pfad
        /// </summary>
        /// <param name="path"></param>
        public static void DeletePath(string path)
        {
            // The deletion itself is passed on to ModifyRegistry.DeleteSubKeyTree for the opened
            // path.
            ModifyRegistry regs = new ModifyRegistry(path);
            regs.DeleteSubKeyTree();
        }
    }
}
