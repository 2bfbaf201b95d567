/*
 * Static helpers: QuitGame forwards to Application.Quit, and the getRePath extension turns a guid
 * into a resource path through ResourcePathMap.instance.
 */
using JalmeDex;
using UnityEngine;


namespace FENNERA
{
    public static class FENNERACommon
    {
        public static void QuitGame()
        {
            Application.Quit();
        }


        public static string getRePath(this string guid)
        {
            return ResourcePathMap.instance.GuidToPath(guid);
        }
    }
}
