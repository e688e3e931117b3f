// Stand-in for the vendor's installer tool MIVELIAUpdater.exe. The plug-in's updater starts it when
// AutoCAD quits with a staged install; it waits for AutoCAD to exit, then puts each staged bundle
// in place of its install folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MIVELIA.Updater;

namespace MIVELIAUpdater
{
    public static class Program
    {
        /// <summary>Usage: MIVELIAUpdater.exe [AutoCAD's process id]. Returns 1 when an install failed.</summary>
        public static int Main(string[] args)
        {
            if (args.Length > 0 && int.TryParse(args[0], out var pid))
                WaitForExit(pid);

            int failed = 0;
            foreach (var p in PendingInstall.LoadAll())
            {
                if (p.State != PendingInstall.StateStaged) continue;
                try
                {
                    Replace(p.Target, p.StagedDir);
                    PendingInstall.Delete(p.AppCode);
                    Console.WriteLine(p.AppCode + " " + p.Version + ": đã cài vào " + p.Target);
                }
                catch (Exception ex)
                {
                    // Kept as error, so the plug-in no longer counts it as queued.
                    p.State = PendingInstall.StateError;
                    p.Error = ex.Message;
                    p.Save();
                    Console.WriteLine(p.AppCode + " " + p.Version + ": lỗi - " + ex.Message);
                    failed++;
                    continue;
                }
                // The download and the staged copy are no longer needed.
                try { Directory.Delete(p.WorkDir, true); } catch { }
            }
            return failed == 0 ? 0 : 1;
        }

        static void WaitForExit(int pid)
        {
            // Polled: under mono Process.WaitForExit returns at once for a process this one didn't start.
            while (true)
            {
                try
                {
                    using (var p = Process.GetProcessById(pid))
                        if (p.HasExited) return;
                }
                catch (ArgumentException) { return; }  // already gone
                Thread.Sleep(250);
            }
        }

        /// <summary>Moves the old folder aside, copies the staged one in its place, and puts the old
        /// one back when the copy fails.</summary>
        static void Replace(string target, string staged)
        {
            if (string.IsNullOrEmpty(target) || string.IsNullOrEmpty(staged) || !Directory.Exists(staged))
                throw new DirectoryNotFoundException("Không tìm thấy bản đã tải: " + staged);

            var old = target + ".old";
            if (Directory.Exists(old)) Directory.Delete(old, true);
            if (Directory.Exists(target)) Directory.Move(target, old);
            try
            {
                CopyDir(staged, target);
            }
            catch
            {
                if (Directory.Exists(target)) Directory.Delete(target, true);
                if (Directory.Exists(old)) Directory.Move(old, target);
                throw;
            }
            if (Directory.Exists(old)) Directory.Delete(old, true);
        }

        static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from))
                File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (var d in Directory.GetDirectories(from))
                CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }
}
