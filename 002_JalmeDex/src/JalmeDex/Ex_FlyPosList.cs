/*
 * Scene-wide registry of UI anchor points for gold, item, shard, loot time and game activity.
 * Other code reaches it through Inst, and each anchor is a RectTransform assigned in the inspector
 * and exposed read-only.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{

    public class Ex_FlyPosList : MonoBehaviour
    {
        public RectTransform rGoldPos { get { return _gold; } }
        public RectTransform rItemPos { get { return _item; } }
        public RectTransform rShardPos { get { return _shard; } }
        
        public RectTransform rLootTimePos { get { return _lootTime; } }

        public RectTransform rGameActivity { get { return _gameActivity; } }
        [SerializeField] private RectTransform _gold;
        [SerializeField] private RectTransform _item;

        [SerializeField] private RectTransform _shard;
        
        [SerializeField]
        RectTransform _lootTime;

        [SerializeField] private RectTransform _gameActivity;


        public static Ex_FlyPosList Inst { get { return Glb<Ex_FlyPosList>.Inst; } }

        /// <summary>
        /// Registers this instance as the global one. Inst reflects it only after this Awake has
        /// run, and a later instance's Awake replaces it.
        /// </summary>
        private void Awake()
        {
            Glb<Ex_FlyPosList>.Inst = this;
        }
    }
}
