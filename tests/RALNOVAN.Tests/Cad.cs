using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace RALNOVAN.Tests
{
    /// <summary>
    /// Runs typed input through the AutoCAD stand-in's host with the plug-in loaded once, as NETLOAD
    /// does, and returns the transcript.
    /// </summary>
    static class Cad
    {
        static bool _loaded;
        public static void EnsureLoaded()
        {
            if (_loaded) return;
            _loaded = true;
            Environment.SetEnvironmentVariable("MIVELIA_UPDATES_URL", "http://127.0.0.1:9/manifest.json");
            Environment.SetEnvironmentVariable("MIVELIA_UPDATES_ROOT", Path.Combine(Path.GetTempPath(), "ralnovan-tests-updates"));
            Run(() => Host.Load(typeof(MyPlugin).Assembly), "");
        }

        /// <summary>A fresh drawing, then the lines as the host reads them.</summary>
        public static string Session(string input)
        {
            EnsureLoaded();
            Application.NewDocument();
            return Run(Host.Run, input);
        }

        public static string Run(Action action, string input)
        {
            var outWas = Console.Out;
            var o = new StringWriter();
            Console.SetOut(o);
            Editor.Input = new StringReader(input.Replace("\r", ""));
            try { action(); }
            finally { Console.SetOut(outWas); }
            return o.ToString();
        }

        /// <summary>Only a test's own call marks the App Store entitlement paid.</summary>
        public static void SetStorePaid(bool paid) =>
            typeof(Lics).GetField("mCheckStore", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, paid);

        public static Entity[] ModelSpace()
        {
            var db = HostApplicationServices.WorkingDatabase;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                return ms.Cast<ObjectId>().Select(i => (Entity)tr.GetObject(i, OpenMode.ForRead)).ToArray();
            }
        }

        public static DBText[] Texts() => ModelSpace().OfType<DBText>().OrderBy(t => t.Position.X).ThenBy(t => t.Position.Y).ToArray();
    }
}
