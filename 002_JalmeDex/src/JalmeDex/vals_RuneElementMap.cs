/*
 * A serialized component holding four Game_ItemRune references, one each for fire, ice, poison and
 * thunder. It is reached through Inst, which loads it from the Vals_RuneElementMap resource on
 * first access and caches it in a static field.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// className: Vals_RuneElementMap
    /// </summary>
    public class Vals_RuneElementMap : MonoBehaviour
    {
        private static Vals_RuneElementMap _buf;

        [SerializeField]
        private Game_ItemRune _fireRune;
        [SerializeField]
        private Game_ItemRune _iceRune;
        [SerializeField]
        private Game_ItemRune _poisonRune;
        [SerializeField]
        private Game_ItemRune _thunderRune;
        public static Vals_RuneElementMap Inst
        {
            get
            {
                if (_buf == null)
                {
                    _buf = ResLoader.Load<Vals_RuneElementMap>("Vals_RuneElementMap");
                }
                return _buf;
            }
        }
    }
}
