/*
 * Defines gang buff components: a base class that supplies a display name and a description,
 * falling back to the object name, and subclasses that hold tuning values. Only S7RoleBuff carries
 * a role level range and a referenced buff prefab, which S7BuffListener applies to the player.
 */
using UnityEngine;

namespace Season7
{
    /// <summary>
    /// 成员角色等级加成
    /// </summary>
    public class S7RoleBuff : AS7GangBuff
    {
        /// <summary>
        /// Inclusive range, with x as the minimum and y as the maximum level, as S7BuffListener
        /// compares it.
        /// </summary>
        [Header("需求的角色等级范围")]
        public Vector2Int roleLvRange = new Vector2Int(0, 50);

        [Header("关联的buff")] public CommonCode.RefGameObject reBuff;
        // 通过角色登录事件加buff
    }

    public abstract class AS7GangBuff : MonoBehaviour
    {
        [SerializeField] private string _gameName;
        [SerializeField, Multiline] private string _desc;

        public string rGameName
        {
            get
            {
                if (string.IsNullOrEmpty(_gameName))
                {
                    // Unity's overloaded == reports a destroyed component as null, and its name
                    // can't be read then, so a fixed text is returned.
                    if (this == null)
                    {
                        return "None Buff";
                    }

                    return this.name;
                }
                return this._gameName;
            }
        }

        public string rDesc
        {
            get
            {
                if (string.IsNullOrEmpty(_desc))
                {
                    if (this == null)
                    {
                        return "None Buff";
                    }
                    // Without a description, the object name plus _des is returned; a buff object
                    // named X gives X_des.
                    return this.name + "_des";
                }
                return this._desc;
            }
        }
    }

    /// <summary>
    /// 掉蓝瓶经验加成
    /// </summary>
    public class S7DropExpBuff : AS7GangBuff
    {
        /// <summary>
        /// The subclasses from here on hold only tuning values (a rate, a count, a time or a cost)
        /// with defaults such as 0.05 and 1.
        /// </summary>
        public float addRate = 0.05f;
    }

    public class S7OffLineDungeonShardBuff : AS7GangBuff
    {
        public float addRate = 0.05f;
    }

    public class S7DailyDungeonShardBuff : AS7GangBuff
    {
        public float addRate = 0.05f;
    }

    public class S7OffLineGoldBuff : AS7GangBuff
    {
        public float addRate = 0.05f;
    }

    public class S7DungeonDropAddBuff : AS7GangBuff
    {
        public int addCount = 1;
    }

    public class S7S3BossItemDropAddBuff : AS7GangBuff
    {
        public int addCount = 1;
    }
    public class S7S3BossTicketDropAddBuff : AS7GangBuff
    {
        public int addCount = 1;
    }

    public class S7S4PhyRpsBuff : AS7GangBuff
    {
        public float minusTime = 1 * 60;
    }
    public class S7S4PhyCostMinusBuff : AS7GangBuff
    {
        public int minusPhy = 1;
    }

    public class S7S6FreeRefreshAffixBuff : AS7GangBuff
    {
    }

    public class S7GhostRefreshBuff : AS7GangBuff
    {
    }

    public class S7S6OreCountAddBuff : AS7GangBuff
    {
        [SerializeField] public float addRate = 0.2f;
    }
}
