/*
 * An icon table asset that maps names to sprites. It is loaded through ResLoader on first access
 * and kept in a static field after that.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    [System.Serializable]
    public class UIIconMap {
        public string name;
        public Sprite sprite;
    }

    [CreateAssetMenu(fileName = "Vals_UIIcon", menuName = "Config/Vals_UIIcon")]
    public class Vals_UIIcon : ScriptableObject
    {
        private static Vals_UIIcon _instance;

        public static Vals_UIIcon instance {
            get {
                if (_instance == null)
                {
                    // If the load returns null, the field stays null, and the next access tries
                    // the load again.
                    _instance = ResLoader.Load<Vals_UIIcon>("Vals_UIIcon");
                }
                return _instance;
            }
        }

        [SerializeField]
        private List<UIIconMap> DictIcon = new List<UIIconMap>();

        /// <summary>
        /// This is a linear search. If names repeat, the first match wins. An unknown name returns
        /// null.
        /// </summary>
        public Sprite GetSprite(string name) {
            return DictIcon.Find((item)=> {return item.name == name;})?.sprite;
        }
    }
}
