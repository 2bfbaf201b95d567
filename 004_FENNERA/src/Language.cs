using UnityEngine;
using UnityEngine.Networking;

namespace FENNERA {
    /// <summary>
    /// No explicit values are given, so the declaration order sets each language's integer value;
    /// adding a member anywhere but the end renumbers the ones after it.
    /// </summary>
    public enum Language {
        /// <summary>
        /// English
        /// </summary>
        English,

        /// <summary>
        /// Chinese, Simplified
        /// </summary>
        ChineseSimplified,

        /// <summary>
        /// Chinese, Traditional
        /// </summary>
        ChineseTraditional,

        /// <summary>
        /// Korean
        /// </summary>
        Korean,

        /// <summary>
        /// Japanese
        /// </summary>
        Japanese,

        /// <summary>
        /// French
        /// </summary>
        French,

        /// <summary>
        /// German
        /// </summary>
        German,

        /// <summary>
        /// Italian
        /// </summary>
        Italian,

        /// <summary>
        /// Spanish
        /// </summary>
        Spanish,

        /// <summary>
        /// Portuguese
        /// </summary>
        Portuguese,

        /// <summary>
        /// Thai
        /// </summary>
        Thai,

        /// <summary>
        /// Vietnamese
        /// </summary>
        Vietnamese,

        /// <summary>
        /// Arabic
        /// </summary>
        Arabic,

        /// <summary>
        /// Russian
        /// </summary>
        Russian,

        /// <summary>
        /// Turkish
        /// </summary>
        Turkish,

        /// <summary>
        /// Indonesian
        /// </summary>
        Indonesian
    }
}
