/*
 * Callback interfaces for share results, reporting success with the shared object or failure with
 * an error, and for shortcut installation.
 */
using UnityEngine;

namespace FENNERA
{
    public interface ShareListener
    {
        void OnShareSuccess(string moduleName, ShareObject shareObject);

        void OnShareFail(string moduleName, SGError err);

    }

    public interface ShortcutListener
    {
        void OnInstallShortcutSuccess();
    }
}
