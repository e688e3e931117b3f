/*
 * Wraps AutoCAD system-variable reads and writes, converting the returned object to the requested
 * type, and formats numbers with the drawing's linear precision.
 */
using System;

namespace lorlaVik {
	public class Sysvar {
		//===========================================================================
		// sysvar システム変数
		//===========================================================================
		public static double Double(string sysvar) {
			return Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable(sysvar));
		}

		public static int Int(string sysvar) {
			return Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable(sysvar));
		}

		public static string String(string sysvar) {
			return Convert.ToString(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable(sysvar));
		}

		public static Autodesk.AutoCAD.Geometry.Point3d Point3d(string sysvar) {
			// A direct cast, so it throws InvalidCastException if the variable does not hold a
			// Point3d.
			return (Autodesk.AutoCAD.Geometry.Point3d)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable(sysvar);
		}

		public static void Set(string sysvar, object value) {
			Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable(sysvar, value);
		}

		/// <summary>
		/// When min is positive it is the digit count. Otherwise Math.Max(min, LUPREC) gives
		/// LUPREC, since LUPREC is never negative. With LUPREC 4, 1.5 becomes "1.5000", while min 2
		/// gives "1.50".
		/// </summary>
		public static string Luprec(double value, int min = -1) {
			int digit = min <= 0 ? Math.Max(min, Sysvar.Int("LUPREC")) : min;
			return value.ToString("F" + digit.ToString());
		}
	}
}
