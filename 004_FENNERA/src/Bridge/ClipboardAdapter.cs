/*
 * Serves clipboard access from Unity's GUIUtility.systemCopyBuffer, completing synchronously and
 * returning already-resolved promises.
 */
using FENNERA.Executor;
using UnityEngine;

namespace FENNERA.Bridge
{
    internal class ClipboardAdapter : ClipboardExecutor.Handle,Priority
    {
        /// <summary>
        /// Taken from the runtime type, so it reads "ClipboardAdapter" for this class.
        /// </summary>
        public string ModuleName => this.GetType().Name;

        public int Priority => 1;

        public SGPromise<string> GetClipboardData()
        {
            return SGPromise<string>.Resolve(GUIUtility.systemCopyBuffer);
        }

        public SGPromise<bool> SetClipboardData(string content)
        {
            // The write happens immediately, and the promise resolves with true regardless of the
            // outcome.
            GUIUtility.systemCopyBuffer = content;
            return SGPromise<bool>.Resolve(true);
        }
    }
}
