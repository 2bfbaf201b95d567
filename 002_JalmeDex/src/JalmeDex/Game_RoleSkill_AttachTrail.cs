/*
 * Runs a passive skill that trails a projectile. On a msg_on_castObj message, use starts a
 * coroutine that follows the projectile carried in the message. Each time the projectile has moved
 * _trailDis, it drops a _trail effect on the terrain under it. banPos holds back drops that crowd
 * recently placed spots, remembering each accepted spot for delayTime seconds. A dropped effect
 * that carries a Game_CastObj is initialised with this role, the message's target and this skill,
 * and it plays _sndHit whenever it hits a role.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using JalmeDex;
using System.Runtime.CompilerServices;
namespace JalmeDex
{
    //-------------------------------------------------------------------------------------
    //某炸弹类技能
    public class Game_RoleSkill_AttachTrail : Game_RoleSkill
    {


        //-------------------------------
        [SerializeField] private float _trailLen = 9;     //拖尾边长，毫无关系，与判定逻辑无关，只与显示的大小有关
        [SerializeField] private float _trailDis = 1;     //间隔

        [SerializeField] private RefGameObject _trail = null;

        [Header("特效重叠回避检测")]
        [SerializeField] private float delayTime = 1f;
        [SerializeField] private int banCount = 2;
        [SerializeField] private float checkRadius;
        [SerializeField] private float banRadius;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit = null;

        /// <summary>
        /// Accepted drop positions. Each one is removed delayTime seconds after it is added.
        /// </summary>
        private List<Vector3> usedPoses = new List<Vector3>();

        //-------------------------------
        //以下命令强制技能立即执行 
        public override object onMsg(params object[] rawData)
        {
            var msg = CommonCode.Ex.getVal<string>(rawData, 0, "msg_generic");

            // msg_on_flyEnd 分支可能会出现脱落的trail，技能放出去的时候，施放者已经死了，没有位置了
            //语义是不应该放出这个技能的，但是如果放出去了，就加在击中位置
            //不出现空挂也可以起到作用
            if (msg.Equals("msg_on_castObj"))
            {
                use(true, rawData);
            }
            return null;
        }

        //此技能能否使用
        public override bool canUse()
        {
            return true;
        }

        //判断此技能是否为主动技能
        public override bool isActionSkill()
        {
            return false;
        }

        /// <summary>
        /// Follows the projectile of the msg_on_castObj message (name, caster, target, skill,
        /// projectile) and drops a _trail piece every _trailDis of its path.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            Game_CastObj fly = CommonCode.Ex.getVal<Game_CastObj>(msgData, 4, null);
            // Nothing starts without a projectile in slot 4 of the message or a loaded _trail
            // prefab.
            if (fly == null || _trail.loaded == null)
                return false;
            StartCoroutine(coTrail(fly, CommonCode.Ex.getVal<Game_Role>(msgData, 2, null)));
            return true;
        }

        System.Collections.IEnumerator coTrail(Game_CastObj fly, Game_Role target)
        {
            Vector3 lastPos = fly.transform.position;
            // Unity's == turns true once the projectile or the role is destroyed, which ends the
            // trail.
            while (fly != null && _role != null)
            {
                Vector3 pos = fly.transform.position;
                // Distance is measured in 3D from the last drop. With _trailDis 1, steps of 0.6
                // and 0.5 drop a piece after the second step, at 1.1 units, and that spot becomes
                // the new reference.
                if ((pos - lastPos).magnitude >= _trailDis)
                {
                    lastPos = pos;
                    dropTrail(Game_ExFunc.fitOnTerrain(pos), target);
                }
                yield return null;
            }
        }

        // 落点被重叠检查拒绝时不放；拖尾若是发射物，则以本技能命中，命中时播放音效
        void dropTrail(Vector3 pos, Game_Role target)
        {
            // A position refused by the overlap check is skipped. The coroutine's reference point
            // has still moved, so the next drop is measured from here.
            if (banPos(pos))
                return;
            GameObject obj = Game_ExFunc.instFx(getRepFx(_trail), pos);
            Game_CastObj cast = obj != null ? obj.GetComponent<Game_CastObj>() : null;
            if (cast == null)
                return;
            // The hit handler is attached before init, and it plays the sound only when an actual
            // role was hit and the caster still exists.
            cast._evtHit += (c, hitPos, hitOne, stackPfb, exDamage) =>
            {
                if (hitOne != null && _role != null)
                    Ex.fmod_play(_sndHit, _role);
            };
            cast.init(_role, target, this);
        }

        #region 重叠检查
        public bool banPos(Vector3 newPos)
        {
            // A checkRadius below 0.01 turns the overlap check off, and in that case positions are
            // not recorded at all.
            if (checkRadius < 0.01f)
                return false;

            var nears = 0;
            foreach (var usedPos in usedPoses)
            {
                //完全一致，也排除
                var dist = (newPos - usedPos).magnitude;
                // Any remembered spot closer than banRadius refuses the new position at once.
                if (dist < banRadius)
                    return true;

                // Spots within checkRadius are counted. With banCount 2, a position that already
                // has two nearby spots is refused, and one with a single neighbour is accepted.
                if (dist < checkRadius)
                {
                    nears++;
                    //几秒内最多放两个，多了不放
                    if (nears >= banCount)
                        return true;
                }
            }

            // Only accepted positions are remembered. Remove takes out the first equal entry after
            // delayTime.
            usedPoses.Add(newPos);
            CommonCode.Ex.delayCallLite(delayTime, () =>
            {
                usedPoses.Remove(newPos);
            });

            return false;
        }
        #endregion
    }
}
