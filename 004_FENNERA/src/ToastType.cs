using UnityEngine;
using UnityEngine.SceneManagement;
using FENNERA;

namespace FENNERA
{
    /// <summary>
    /// Toast type 
    /// </summary>
    public enum ToastType
    {
        /// <summary>
        /// White
        /// </summary>
        White,
        /// <summary>
        /// Black
        /// </summary>
        Black,
    }

}
