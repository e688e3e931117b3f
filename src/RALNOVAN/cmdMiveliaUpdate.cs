/*
 * Defines QICUPDATE, which asks the updater to check for a new version right away.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using MiveliaUpd = MIVELIA.Updater.MiveliaUpdater;

namespace RALNOVAN
{
    public class cmdMiveliaUpdate
    {
        [CommandMethod("QICUPDATE")]
        public void cmd_CheckUpdate()
        {
            MiveliaUpd.CheckNow();
        }
    }
}
