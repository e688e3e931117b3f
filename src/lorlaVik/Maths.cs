/*
 * Collects static helpers for the AutoCAD add-in: tolerant comparisons, lenient parsing that falls
 * back to a default, element swaps and appends on AutoCAD collections, rounding, and routines that
 * bump the number inside a label or step an alphanumeric key. RandomString and GetRandomNumber
 * draw from one Random instance held in a static field. The double-step Increase extension passes
 * whole-number steps to IncreaseInt. IncreaseInt and the int overload of Increase do the same
 * reversed-string work. The double path handles a fractional part, a sign and a comma or point
 * separator itself.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace lorlaVik
{
    public static class Maths
    {
        const double Epsilon = 1e-10;
        /// <summary>
        /// True when a lies strictly inside the open interval (value - epxilon, value + epxilon);
        /// with the default 0.1, 2.05.Eq(2) is true and 2.2.Eq(2) is false.
        /// </summary>
        public static bool Eq(this double a, double value, double epxilon = 0.1)
            => a > value - epxilon && a < value + epxilon;


        /// <summary>
        /// One generator shared by RandomString and GetRandomNumber.
        /// </summary>
        static readonly Random random = new Random();

        /// <summary>
        /// Half-open band around max: true for max - precision &lt; a &lt;= max + precision, so
        /// Between(3, 2, 1) holds but Between(1, 2, 1) does not.
        /// </summary>
        public static bool Between(double a, double max, double precision)
        {
            return a <= max + precision && a > max - precision;
        }


        /// <summary>
        /// Each of the length characters is drawn independently from the 26 uppercase letters and
        /// 10 digits; length 0 gives an empty string.
        /// </summary>
        public static string RandomString(int length)
        {
            return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }


        /// <summary>
        /// LINQ Max throws InvalidOperationException when called with no values, and the same holds
        /// for the other Max and Min overloads.
        /// </summary>
        public static int Max(params int[] values)
        {
            return values.Max();
        }

        public static double Max(params double[] values)
        {
            return values.Max();
        }

        public static int Min(params int[] values)
        {
            return values.Min();
        }

        public static double Min(params double[] values)
        {
            return values.Min();
        }

        /// <summary>
        /// NextDouble lies in [0, 1), so the result lies in [minimum, maximum) when maximum &gt;
        /// minimum; with the bounds swapped it lies in (maximum, minimum].
        /// </summary>
        public static double GetRandomNumber(double minimum, double maximum)
        {
            return random.NextDouble() * (maximum - minimum) + minimum;
        }

        public static bool IsDouble(object obj)
        {
            double d = 0;
            // Parses the object's ToString text with the current culture; a null obj throws
            // NullReferenceException.
            return double.TryParse(obj.ToString(), out d);
        }

        public static bool IsInteger(object obj)
        {
            int d = 0;
            // Casts instead of calling ToString, so obj must be a string or null; a boxed int
            // throws InvalidCastException.
            return int.TryParse((string)obj, out d);
        }

        public static float CFloat(object obj, float def = 0)
        {
            float d = def;
            try
            {
                // TryParse sets d to 0 on failure, hence the reset to def; if obj is null,
                // ToString throws before d changes and the empty catch returns def.
                if (!float.TryParse(obj.ToString(), out d)) d = def;
            }
            catch
            {
            }
            return d;
        }

        public static double CDouble(object obj, double def = 0)
        {
            double d = def;
            try
            {
                // Same fallback rules as CFloat: failed parses and a null obj both give def.
                if (!double.TryParse(obj.ToString(), out d)) d = def;
            }
            catch
            {
            }
            return d;
        }

        public static int CInt(string str, int def = 0)
        {
            int out1 = def;
            // Returns def for null, empty, non-numeric or out-of-range text such as "3000000000".
            if (!int.TryParse(str, out out1)) out1 = def;
            return out1;
        }

        public static string Princ(object obj)
        {
            string d = "";
            // Matches exact types only: string, int and double give text, while any other type,
            // including float or long, gives an empty string; a null obj throws on GetType.
            if (obj.GetType() == typeof(string))
            {
                d = (string)obj;
            }
            else if (obj.GetType() == typeof(int))
            {
                d = obj.ToString();
            }
            else if (obj.GetType() == typeof(double))
            {
                d = obj.ToString();
            }
            return d;
        }

        public static void Swap(ref double a, ref double b)
        {
            double d = a;
            a = b;
            b = d;
        }
        public static void Swap(ref Point3d p1, ref Point3d p2)
        {
            Point3d d = p1;
            p1 = p2;
            p2 = d;
        }

        public static void Swap(DBObjectCollection dbs, int i, int j)
        {
            DBObject item = dbs[i];
            dbs[i] = dbs[j];
            dbs[j] = item;
        }


        /// <summary>
        /// Index errors surface from the collection indexers; among the Swap overloads only the
        /// List&lt;string&gt; one checks bounds.
        /// </summary>
        public static void Swap<T>(IList<T> list, int indexA, int indexB)
        {
            T tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
        }

        public static void Swap(DoubleCollection ds, int i, int j)
        {
            double item = ds[i];
            ds[i] = ds[j];
            ds[j] = item;
        }

        public static void Swap(Point3dCollection pts, int i, int j)
        {
            Point3d item = pts[i];
            pts[i] = pts[j];
            pts[j] = item;
        }

        public static void Swap(Point2dCollection pts, int i, int j)
        {
            Point2d item = pts[i];
            pts[i] = pts[j];
            pts[j] = item;
        }

        public static void Swap(ObjectIdCollection ids, int i, int j)
        {
            ObjectId item = ids[i];
            ids[i] = ids[j];
            ids[j] = item;
        }
        public static void Swap(List<string> strs, int i, int j)
        {
            // Indexes at or past Count turn the call into a no-op; negative indexes still reach
            // the List indexer.
            if (strs.Count <= i || strs.Count <= j)
                return;
            string s = strs[i];
            strs[i] = strs[j];
            strs[j] = s;
        }
        /// <summary>
        /// With checkexist, a point is skipped if pts already holds an equal point, including
        /// points added earlier in this loop, so duplicates inside pts1 are dropped too; without it
        /// every point is appended.
        /// </summary>
        public static void AddTo ( ref Point3dCollection pts, Point3dCollection pts1, bool checkexist = false)
        {
            foreach (Point3d p in pts1)
            {
                if (checkexist)
                {
                    if (!pts.Contains(p))
                        pts.Add(p);
                }
                else
                    pts.Add(p);
            }
        }

        /// <summary>
        /// Same append rule as the Point3dCollection overload, applied to DBObjects.
        /// </summary>
        public static void AddTo(ref DBObjectCollection dbs, DBObjectCollection dbs1, bool checkexist = false)
        {
            foreach (DBObject p in dbs1)
            {
                if (checkexist)
                {
                    if (!dbs.Contains(p))
                        dbs.Add(p);
                }
                else
                    dbs.Add(p);
            }
        }
        /// <summary>
        /// Returns the number of decimals from a string expression
        /// </summary>
        /// <param name="text">the text to evaluate</param>
        /// <returns></returns>
        public static int Decimal1 (string text)
        {
            int q = 0;

            // Counts only the trailing digit run: "12.345" reverses to "543.21" and the run "543"
            // gives 3, "1.5 m" gives 0 because it ends in a letter, and "1,2 x 30" gives 2.
            if (text.Contains(',') == false && text.Contains('.') == false)
                return q;

            string numberpart = new string(text.Reverse().ToArray());
            numberpart = new string(numberpart.TakeWhile(n => char.IsNumber(n)).Reverse().ToArray());
            q = numberpart.Length;
            return q;
        }

        public static int Decimal(string number)
        {
            // Everything after the first point counts: "3.25" gives 2 and "1.2.3" gives 3; with no
            // point, IndexOf returns -1, so "42" gives its full length 2.
            string num = number.Substring(number.IndexOf(".") + 1);
            return num.Length;
        }


        /// <summary>
        /// Incerease the number in a string
        /// Es: "1 x 20 x 3" -> "1 x 21 x 3" // increment of 1
        /// Es: 0001 -> 0004 // increment of 3
        /// Es: 0004 -> 0001 // increment of -3
        /// this also handles floating point numbers
        /// </summary>
        /// <param name="text"></param>
        /// <param name="increment"></param>
        /// <returns></returns>
        public static string Increase(this string text, double increment = 1, int dec = 3 )
        {
            // if no numbers then add number at the end
            if (text.Where(n => char.IsNumber(n)).Count() == 0)
                return text + increment.ToString();
            // Increments within 0.1 of a whole number, Eq's default band, go to IncreaseInt, so
            // 1.05 and 0.95 both act as 1; only clearly fractional steps reach the decimal logic
            // below.
            if (Eq(increment, Math.Round(increment, 0), 0.1))
                return IncreaseInt(text, (int)Math.Round(increment, 0), dec);
            // start
            string numberpart = new string(text.Reverse().ToArray());
            // Reversing puts the last digit run first; integer holds that run in reading order,
            // and when a separator precedes it, it is the fractional part rather than the whole
            // part.
            string integer = new string(numberpart.TakeWhile(n => char.IsNumber(n)).Reverse().ToArray());
            double decimals = 0;
            bool left2right = false;
            int decilength = 0;
            // check if the next one is a comma
            if (integer.Length < numberpart.Length)
            {
                // A comma separator sets left2right so the result is written back with a comma;
                // candidate is the digit run before the separator, and decilength counts it plus
                // the separator.
                if ((numberpart[integer.Length] == ',' || numberpart[integer.Length] == '.'))
                {
                    if (numberpart[integer.Length] == ',')
                        left2right = true;
                    string canditate = new string(numberpart.Skip(integer.Length + 1).TakeWhile(n => char.IsNumber(n)).Reverse().ToArray());
                    decilength = 1 + canditate.Length;
                    decimals = double.Parse(canditate);
                }
            }

            double multiplier = 1;
            // A '-' right before the number makes the value negative and is consumed so that it
            // does not stay in prefix.
            if (integer.Length + decilength < numberpart.Length)
                if (numberpart[integer.Length + decilength] == '-')
                    multiplier = -1;

            // prefix stays reversed; it is the text before the number, appended after the reversed
            // result so that the final reversal restores reading order.
            string prefix = numberpart.Substring(integer.Length + decilength + (multiplier == -1 ? 1 : 0));
            // Trace for "L=2.50" with increment 0.25: integer "50", candidate "2", decimals 2,
            // integrated 0.50, q = 2.75, format "0.00", result "L=2.75".
            double integrated = double.Parse((decilength > 0 ? "0." : "") + integer);
            // add 
            double q = multiplier * decimals + multiplier * integrated + increment;
            string formatting = "0";
            if (decilength > 0)
            {
                if ( integer.Length > 0 || dec > 0)
                {
                    formatting = "0.";
                    // Decimal places are the smaller of dec and the original fractional length, so
                    // "2.50" keeps two places and "2.12345" with dec 3 is formatted to three.
                    for (int i = 0; i < Math.Min(dec, integer.Length) ; i++)
                    {
                        formatting += "0";

                    }
                }
            }

            // Only the magnitude is formatted, using the current culture; the sign is reattached
            // separately so that it lands between prefix and digits.
            integer = Math.Abs(q).ToString(formatting);
            if (left2right)
                integer = integer.Replace('.', ',');

            StringBuilder sb = new StringBuilder();
            sb.Append(new string(integer.Reverse().ToArray()));
            // Because sb is built reversed, appending '-' after the digits puts it in front of
            // them once reversed.
            if (q < 0)
                sb.Append("-");
            sb.Append(prefix);
            return new string(sb.ToString().Reverse().ToArray());
        }
        /// <summary>
        /// Only the last digit run changes, and its zero padding keeps its width: "A0009" +1 gives
        /// "A0010", "0004" -3 gives "0001", and "1 x 20 x 3" +1 gives "1 x 20 x 4". Results below
        /// zero are clamped to 0, and text with no digits gets "1" appended whatever the increment.
        /// A digit run too large for int makes int.Parse throw.
        /// </summary>
        public static string IncreaseInt(string text, int increment = 1, int dec = 3)
        {
            // if no numbers then add number at the end
            if (text.Where(n => char.IsNumber(n)).Count() == 0)
                return text + "1";
            if (increment == 0)
                return text;
            string textinverted = new string(text.Reverse().ToArray());
            // On the reversed text, prefix is the trailing non-digit text of the original and
            // posfix is everything before the number; both stay reversed.
            string prefix = new string(textinverted.TakeWhile(n => !char.IsNumber(n)).ToArray());
            string number = new string(textinverted.Skip(prefix.Length).TakeWhile(n => char.IsNumber(n)).Reverse().ToArray());

            // Leading zeros of the number, never including its last digit, so "0000" yields the
            // padding "000" and keeps one digit.
            string zeropostnumber = new string(number.Take(number.Length - 1).TakeWhile(n => n.Equals('0')).ToArray());

            string posfix = textinverted.Substring(prefix.Length + number.Length);

            int val = int.Parse(number);
            int finalval = val + increment;
            if (finalval < 0)
                finalval = 0;
            
            number = finalval.ToString();


            StringBuilder sb = new StringBuilder();
            sb.Append(prefix);
            sb.Append(new string(number.Reverse().ToArray()));
            // Resizes the padding to keep the width: in "A0009" +1, val 9 becomes 10 and lendiff
            // is 1, so padding "000" shrinks to "00" and the reversed "0100A" reads "A0010"; when
            // the value loses digits, zeros are added instead.
            int lendiff = number.Length - val.ToString().Length;
            if (lendiff > 0)
            {
                if (zeropostnumber.Length > 0)
                    zeropostnumber = zeropostnumber.Remove(0, Math.Min(zeropostnumber.Length, lendiff));

            }
            else if (lendiff < 0)
            {
                for (int i = 0; i < val.ToString().Length - finalval.ToString().Length; i++)
                {
                    zeropostnumber += "0";
                
                    
                }
            }

            sb.Append(zeropostnumber);
            sb.Append(posfix);

            return new string(sb.ToString().Reverse().ToArray());
        }

        public static Point3d Round (Point3d pt , int decimals = -100)
        {
            // The sentinel -100 means the precision is taken from the LUPREC system variable
            // through Sysvar.Int; Math.Round throws ArgumentOutOfRangeException for digit counts
            // outside 0 to 15.
            if (decimals == -100)
                decimals = Sysvar.Int("LUPREC");

            return new Point3d(Math.Round(pt.X, decimals), Math.Round(pt.Y, decimals), Math.Round(pt.Z, decimals));
        }

        public static double Round ( double d, double percent)
        {
            // Snaps d to the nearest multiple of percent, so Round(7.3, 0.5) goes 14.6 → 15 → 7.5;
            // midpoints round to even, so Round(1.25, 0.5) gives 1.0, and a zero percent returns d
            // unchanged instead of dividing by zero.
            if (percent == 0)
                return d;
            return Math.Round(d / percent, 0) * percent;
        }


        /// <summary>
        /// Incerease the number in a string
        /// Es: "1 x 20 x 3" -> "1 x 21 x 3" // increment of 1
        /// </summary>
        /// <param name="text"></param>
        /// <param name="increment"></param>
        /// <returns></returns>
        public static string Increase(string text, int increment = 1)
        {
            // if no numbers then add number at the end
            if (text.Where(n => char.IsNumber(n)).Count() == 0)
                return text + "1";
            // Same algorithm as IncreaseInt without dec. A static call such as
            // Maths.Increase("A1", 2) binds to this overload, while "A1".Increase(2) can only use
            // the double extension, which still hands whole steps to IncreaseInt.
            if (increment == 0)
                return text;
            string textinverted = new string(text.Reverse().ToArray());
            string prefix = new string(textinverted.TakeWhile(n => !char.IsNumber(n)).ToArray());
            string number = new string(textinverted.Skip(prefix.Length).TakeWhile(n => char.IsNumber(n)).Reverse().ToArray());

            string zeropostnumber = new string(number.Take(number.Length - 1).TakeWhile(n => n.Equals('0')).ToArray());

            string posfix = textinverted.Substring(prefix.Length + number.Length);

            int val = int.Parse(number);
            int finalval = val + increment;
            if (finalval < 0)
                finalval = 0;
            
            number = finalval.ToString();

            StringBuilder sb = new StringBuilder();
            sb.Append(prefix);
            sb.Append(new string(number.Reverse().ToArray()));
            int lendiff = number.Length - val.ToString().Length;
            if (lendiff > 0)
            {
                if (zeropostnumber.Length > 0)
                    zeropostnumber = zeropostnumber.Remove(0, Math.Min(zeropostnumber.Length, lendiff));

            }
            else if (lendiff < 0)
            {
                for (int i = 0; i < val.ToString().Length - finalval.ToString().Length; i++)
                {
                    zeropostnumber += "0";
                
                    
                }
            }

            sb.Append(zeropostnumber);
            sb.Append(posfix);

            return new string(sb.ToString().Reverse().ToArray());
        }


        public static string NextKeyCode(string KeyCode)
        {
            // Steps an alphanumeric key to its successor using ASCII bytes. Each position counts 0
            // to 9 and A to Z and carries leftward, so "A9" gives "B0", "AZ" gives "BA" and "ZZ"
            // wraps to "AA". KeyCode must be non-empty, since the last byte is read
            // unconditionally.
            byte[] KeyCodeArray = Encoding.ASCII.GetBytes(KeyCode);

            int length = KeyCodeArray.Length;
            bool IsLetter = true;
            bool IsNumber = true;

            for (int i = 0; i < length - 1; i++)
            {
                if (KeyCodeArray[i] != 90)
                {
                    IsLetter = false;
                    break;
                }
            }
            // When every character but the last is 'Z' and the last is '9', the last becomes '@',
            // the byte just below 'A', so the increment below makes it a letter: "9" gives "A" and
            // "Z9" gives "ZA".
            if ((IsLetter == true) && (KeyCodeArray[length - 1] == 57))
                KeyCodeArray[length - 1] = 64;

            for (int i = 0; i < length; i++)
            {
                if (KeyCodeArray[i] != 57)
                {
                    IsNumber = false;
                    break;
                }
            }
            // A key of two or more '9's grows into a letter-led key: "99" becomes 'A' and '/', the
            // byte below '0', which the increment turns into "A0"; "999" gives "A00".
            if (IsNumber == true)
            {
                KeyCodeArray[length - 1] = 47;
                KeyCodeArray[0] = 65;
            }

            if (IsNumber == true)
                for (int i = 1; i < length - 1; i++)
                    KeyCodeArray[i] = 48;

            // Only the last byte is incremented. A byte that passes '9' or 'Z' is reset to '0' or
            // 'A', and the carry goes to its left neighbour, which the next iteration checks;
            // overflow of the first byte wraps with no carry.
            for (int i = length; i > 0; i--)
            {
                if (i - length == 0) ++KeyCodeArray[i - 1];
                if (KeyCodeArray[i - 1] == 58)
                {
                    KeyCodeArray[i - 1] = 48;
                    if ((i - 2) == -1) break;
                    KeyCodeArray[i - 2] = (byte)(KeyCodeArray[i - 2] + 1);
                }
                else if (KeyCodeArray[i - 1] == 91)
                {
                    KeyCodeArray[i - 1] = 65;
                    if ((i - 2) == -1) break;
                    KeyCodeArray[i - 2] = (byte)(KeyCodeArray[i - 2] + 1);
                }
                else
                    break;
            }

            KeyCode = Encoding.ASCII.GetString(KeyCodeArray);

            return KeyCode;
        }
    }

}
