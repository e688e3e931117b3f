/*
 * Gathers the names the RALNOVAN code shares: application name and shortcut, registry paths, a
 * caption and layer names built on txt. Tags is the registry path where each block name maps to
 * its last picked attribute tag. kpath is the path holding the Size value that the row and column
 * prompt reads and writes.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using velbevex.ACIColor;
using Autodesk.AutoCAD.EditorInput;
using static lorlaVik.Regs;
using static lorlaVik.Vars;
using static lorlaVik.Ents;
using Autodesk.AutoCAD.Runtime;

namespace RALNOVAN
{
    internal static class Defs
    {
        /// <summary>
        /// appname can use ShortCut before its declaration because both are compile-time constants.
        /// </summary>
        internal const string appname = "MIVELIA." + ShortCut;
        internal const string txt = appname + ".TXT";
        public static string AppName { get; internal set; } = "Quick Increase Copying";
        public const string ShortCut = "RALNOVAN";
        public static string Tags { get; internal set; } = "MIVELIA\\Common\\RALNOVAN\\RecentTag";
        public const string kpath = "MIVELIA\\Common\\" + ShortCut;
        public const string Caption = "Copy tăng số - MIVELIA";
        /// <summary>
        /// Layer names extend txt. For example, AdLayer is "MIVELIA.RALNOVAN.TXT.AD".
        /// </summary>
        public const string AdLayer = txt + ".AD";
        public const string TxtLayer = txt + ".TEXT";
        public const string DimLayer = txt + ".DIM";
        public const string LineLayer = txt + ".LINE";
        internal static bool vie = true;

        public static List<string> AdStrings = new List<string>()
        {
            "Tạo bởi AutoLISP thật là đơn giản - www.cad-tools.example",
            "AutoLISP Reviewer - http://video.cad-tools.example"
        };
    }
}
