/*
 * Runs a delayed explosion as a single coroutine. The optional prep animations and active sound
 * start first, and after _activeDelay the object damages opposing roles within the skill radius
 * and spawns a follow-up effect. It then plays the trigger animation and destroys itself when that
 * animation's duration has passed. The delay is counted from when the prep animations are queued,
 * not from when they finish.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;
using Event = Spine.Event;
using Logger = UnityEngine.Logger;

namespace JalmeDex
{
    /// <summary>
    /// 延时爆炸（特效样式目前固定为Spine动画，播放完成时对怪物造成伤害）
    /// </summary>
    public class Game_CastObj_DelayBomb : Game_CastObj
    {
        [SerializeField] protected SkeletonAnimation _ani;   // Spine动画
        [SerializeField, SpineAnimation] protected string _triggerAni;   // 触发攻击的动画名
        [SerializeField, SpineAnimation] private string[] _activeAni;   // 准备动画名（可选）
        [SerializeField] private float _activeDelay;    // 准备时间（动画播放完后经过指定时间才会生效）
        [SerializeField, FMODUnity.EventRef] private string _sndActive;
        [FMODUnity.EventRef] private string _sndbomb;  // 音效（非必填）
        [SerializeField] private RefGameObject _fxPfb;  // 特效预制体（动画播放完成后的后续特效）

        public override void onInit()
        {
            StartCoroutine(coInit());
        }

        private IEnumerator coInit()
        {
            for (int i = 0; i < _activeAni.Length; i++)
            {
                if (_activeAni[i].isNotNull())
                {
                    // The first entry replaces the track and later ones are queued with zero
                    // delay. Only the last entry loops, so with three names the third keeps
                    // playing until the trigger animation replaces it. An empty first entry means
                    // the next name is queued behind whatever is already playing.
                    if (i == 0) _ani.state.SetAnimation(0, _activeAni[i], i + 1 == _activeAni.Length);
                    else _ani.state.AddAnimation(0, _activeAni[i], i + 1 == _activeAni.Length, 0);
                }
            }
            if (_sndActive.isNotNull()) Ex.fmod_play("", _sndActive);

            yield return new WaitForSeconds(_activeDelay);
            
            // Damage lands at the start of the explosion animation, not at its end.
            hitCheck();   // 攻击怪物
            TrackEntry track = _ani.state.SetAnimation(0, _triggerAni, false);  // 爆炸动画
            // Waits the trigger animation's length before destruction.
            yield return new WaitForSeconds(track.Animation.Duration);
            Ex_GameObject.safeDestory(gameObject);
        }

        private void hitCheck()
        {
            if(_caster == null) return;
            float range = _skill.rRunData.getProp(eRoleSkillPropType.radius);
            Game_Role[] _list = _skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(_caster), range, _trans.position);
            if (_list.Length != 0)
            {
                foreach (Game_Role role in _list)
                {
                    // Each role in range is hit at its own hit position through the base onHit.
                    onHit(this, role.rHitPos, role);
                }
            }

            if (_fxPfb.loaded != null)  // 如果设定后续特效
            {
                // The skill may swap the effect prefab. The effect's scale is multiplied by the
                // radius, so a prefab scale of 1 and a radius of 3 give a uniform scale of 3.
                GameObject fx = Object.Instantiate(_skill.getRepFx(_fxPfb).loaded, transform.position, Quaternion.identity);
                float scale = fx.transform.localScale.x * range;
                fx.transform.localScale = Vector3.one * scale;
            }
        }
    }
}
