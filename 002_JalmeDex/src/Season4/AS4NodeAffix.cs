/*
 * Base MonoBehaviour for season-four map node affixes. Its virtual hooks return neutral defaults:
 * no map data, no battle buff and zero additions, so a subclass overrides only the effects it
 * applies. The Cal*Add hooks return an amount added to the value passed in, not a new total. Every
 * subclass here that overrides OnCreateMapData also returns true from NeedCreateMapData.
 */
using JalmeDex;
using UnityEngine;
namespace Season4
{
    public abstract class AS4NodeAffix : MonoBehaviour
    {
        [SerializeField]
        private string _gameName;
        [SerializeField]
        [Multiline]
        private string _desc;
        [SerializeField]
        private Sprite _icon;

        public string rGameName
        {
            get
            {
                // An empty or null _gameName falls back to the GameObject name, so an unconfigured
                // affix still has a label.
                if (string.IsNullOrEmpty(_gameName))
                    return name;
                return _gameName;
            }
        }

        public string rDesc
        {
            get
            {
                // Falls back to the object's name plus "_des", so an object named X yields
                // "X_des".
                if (string.IsNullOrEmpty(_desc))
                    return name + "_des";
                return _desc;
            }
        }

        /// <summary>
        /// 图标
        /// </summary>
        public Sprite icon
        {
            get { return _icon; }
        }

        /// <summary>
        /// 是否创建地图数据
        /// </summary>
        public virtual bool NeedCreateMapData()
        {
            return false;
        }

        /// <summary>
        /// 获得战斗Buff
        /// </summary>
        public virtual GameObject GetBattleBuff(int areaIndex, int pIndex, out AffixBuffType buffType, out int mul)
        {
            // A null prefab with mul 0 means no buff; buffType is set only because out parameters
            // must be assigned.
            buffType = AffixBuffType.Mon;
            mul = 0;
            return null;
        }
        

        /// <summary>
        /// 获得体力消耗增加值
        /// </summary>
        public virtual float CalPhyCostAdd(int areaIndex, int pIndex, float nowCost)
        {
            return 0;
        }

        /// <summary>
        /// 获得战功增加
        /// </summary>
        public virtual float CalBattleProgressAdd(int areaIndex, int pIndex, float nowBPValue)
        {
            return 0;
        }

        /// <summary>
        /// 获得战斗奖励增加
        /// </summary>
        public virtual  float CalBattleRewardAdd(int areaIndex, int pIndex, float nowValue)
        {
            return 0;
        }

        /// <summary>
        /// 生成地图数据时，影响地图数据
        /// </summary>
        public virtual void OnCreateMapData(MapData mapData, int areaIndex)
        {
        }
    }
}
