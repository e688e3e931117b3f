/*
 * When AutoCAD loads the plugin it starts the updater and initializes the license proxy, ignoring
 * any initialization exception; on unload it logs the account out and also ignores failures.
 */
using Autodesk.AutoCAD.Runtime;
using MiveliaLicProxy = MIVELIA.License.Client.ManagedWrapper.MiveliaLicenseProxy;

namespace RALNOVAN
{
    public class MyPlugin : IExtensionApplication
    {
        void IExtensionApplication.Initialize()
        {
            MIVELIA.Updater.MiveliaUpdater.Start("RALNOVAN", null, typeof(MyPlugin).Assembly);
            try { MiveliaLicProxy.Initialize("RALNOVAN", null); }
            catch (System.Exception) { }
        }

        void IExtensionApplication.Terminate()
        {
            try { MiveliaLicProxy.AccountLogout("RALNOVAN"); } catch { }
        }
    }
}
