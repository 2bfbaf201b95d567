/*
 * Abstract MonoBehaviour base for Season6 affixes: it holds the name, description, icon and
 * required depth set in the Inspector. It also has two virtual hooks, and by default they give no
 * battle buff (null, Mon, 0) and a value of 0.
 */
using UnityEngine;

namespace Season6
{
    /**
     * 词缀
     */
    public abstract class AS6Affix : MonoBehaviour
    {
        [SerializeField] private string _gameName;
        [SerializeField,Multiline] private string _desc;
        [SerializeField] private Sprite _icon;

        [Header("需求深度")]
        public int requiredDepth;
        /// <summary>
        /// A null or empty _gameName falls back to the GameObject name, and rDesc falls back the
        /// same way to that name plus "_des".
        /// </summary>
        public string rGameName => string.IsNullOrEmpty(_gameName)?name:_gameName;
        public string rDesc => string.IsNullOrEmpty(_desc)?name+"_des":_desc;
        public Sprite icon => _icon;

        public virtual GameObject GetBattleBuff(Vector2Int pos,out S6AffixBuffType buffType,out int mul)
        {
            buffType = S6AffixBuffType.Mon;
            mul = 0;
            return null;
        }

        public virtual float GetValue()
        {
            return 0f;
        }
    }
}
