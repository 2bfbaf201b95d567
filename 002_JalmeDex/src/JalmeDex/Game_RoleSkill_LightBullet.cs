/*
 * Runs a charged light-ball action skill for a role. With no form type, use needs a key press and
 * the AI's current target, then hands the skill to the role's action runner, which drives
 * coAction. coAction resets the cooldown and spends mana, then plays an optional start clip.
 * During the charge it shows a direction hint arrow and grows a light ball to _maxScale over
 * _readyTime. It then removes the ball, sets the skill size from the final scale and plays the
 * shoot clip, forwarding its Spine events before finishing through stopAction.
 */
using CommonCode;
using DG.Tweening;
using Spine;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
public class Game_RoleSkill_LightBullet : Game_RoleSkill
{

    ///--------
    [HeaderAttribute("------")]
    [UnityEngine.SerializeField]
    protected string        _clipStart;             ///动作开始
    [UnityEngine.SerializeField]
    protected string        _clipReady;             ///蓄力中动作
    [UnityEngine.SerializeField]
    protected float         _readyTime;             ///蓄力时间
    [UnityEngine.SerializeField]
    private float _maxScale = 3f;
    [UnityEngine.SerializeField]
    protected string        _clipShoot;             ///射击
    [UnityEngine.SerializeField]
    protected RefGameObject _lightBulletPfb;        ///特效—蓄力光球

    ///-audio-
    [HeaderAttribute("-audio-")]
    [UnityEngine.SerializeField]
    protected Game_RoleAudio _sndShout;             ///声音__喊话

    ///--runtime---

    private Game_Fx _hintArrow;
    /// <summary>
    /// Assigned only in the charge phase and cleared after charging or in endFx, so coAction,
    /// stopAction and OnDestroy all see the same ball.
    /// </summary>
    private Game_Fx _lightBullet;

    public override bool isActionSkill()
    {
        return true;
    }

    protected void Update()
    {
        updateCd();
    }

    public override bool canUse()
    {
        // A skill with a form type other than none skips the disable, cooldown and mana checks
        // entirely.
        if (getFormType() != eRoleSkill_FormType.none)
        {
            return true;
        }
        // A disableActionSkill value above 0.5 counts as on and blocks the skill.
        if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
        {
            return false;
        }
        if (!isCdOK())
        {
            return false;
        }
        if (!isManaOk())
        {
            return false;
        }
        return true;
    }

    public override bool use(bool isKeyDown = true, params object[] msgData)
    {
        // Form skills start without a target; otherwise a key release, or no AI target, returns
        // false without acting.
        if (getFormType() != eRoleSkill_FormType.none)
        {
            if (!_role.action(this))
            {
                return false;
            }
            return true;
        }
        else
        {
            if (isKeyDown)
            {
                var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null)
                {
                    return false;
                }
                return _role.action(this, target);
            }
        }
        return false;
    }

    private void OnDestroy()
    {
        // Ends a hint arrow or light ball left over if the component is destroyed mid-cast.
        endFx();
    }

    public override IEnumerator coAction(Game_Role target)
    {
        // Cooldown and mana are taken before any animation, so a cast stopped later still costs
        // them.
        cdReset(true);
        /// 消耗MP
        costMana();
        ///—执行事件—— run
        fireEvts("run", _role, target, this);
        if (target != null)
        {
            _role.faceTo(target);
        }
        /// 开始动作
        if (Ex.isNotNull(_clipStart))
        {
            var aniEntry = _role.changeAni(_clipStart);
            yield return new WaitForSeconds(aniEntry.Animation.Duration);
        }
        /// ready, 蓄力中
        if (Ex.isNotNull(_clipReady))
        {
            /// 方向标识
            var hintArrow = GameObject.Instantiate(Vals.Inst._hintArrow.loaded, _role.rTrans.position, Quaternion.identity);
            _hintArrow = hintArrow.GetComponent<Game_Fx>();
            // Target can be null here when a form-type cast started without one.
            Game_ExFunc.showHintArrow(_hintArrow, _role.rTrans.position, target, _readyTime);
            ///—执行事件—— ready
            fireEvts("ready", _role, target, this);
            /// 光球特效
            var lightBullet = GameObject.Instantiate(_lightBulletPfb.loaded, _role.rAtkPos, Quaternion.identity);
            _lightBullet = lightBullet.GetComponent<Game_Fx>();
            // The ball scales from its prefab scale to _maxScale over exactly the charge time,
            // matching the wait below.
            _lightBullet.transform.DOScale(Vector3.one * _maxScale, _readyTime);

            ///—动作--
            _role.changeAni(_clipReady, true);
            yield return new WaitForSeconds(_readyTime);
        }

        // _lightBullet is only created in the ready phase; if _clipReady is empty it is
        // still null here and there is nothing to clear.
        if (_lightBullet != null)
        {
            // Killing the tween before destroying the ball stops DOTween from driving a removed
            // transform.
            _lightBullet.transform.DOKill();
            _lightBullet.gameObject.safeDestory();
            _lightBullet = null;
        }

        /// 技能半径 增加
        Ex.setProp(rBaseData, eRoleSkillPropType.size, Ex.max(_maxScale - 1, 0));

        /// shoot, action
        if (Ex.isNotNull(_clipShoot))
        {
            var aniEntry = _role.changeAni(_clipShoot);

            aniEntry.Event += (TrackEntry trackEntry, Spine.Event e) =>
            {
                // Event names carry arguments after '#': "hit#2" fires "hit" and passes the whole
                // split array along.
                var evtDesc = e.Data.Name.Split('#');
                var evt = evtDesc[0];
                fireEvts(evt, _role, target, this, evtDesc);///—执行事件
                 /// 告知外面（道具系统）：技能发动！
                 _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };
            yield return new WaitForSeconds(aniEntry.Animation.Duration);
        }
        // Normal completion reuses stopAction with isCancel false, so end handlers can tell it
        // from a cancel.
        stopAction(false);
    }

    public override void stopAction(bool isCancel)
    {
        endFx();
        fireEvts("end", _role, null, this, isCancel);///—执行事件
        /// 告知外面（道具系统）：技能发动！
        _role.notify("msg_on_skillEvt", _role, null, this, "end");
    }

    private void endFx()
    {
        if (_hintArrow != null)
        {
            // Effects that remain are ended through Game_Fx.end rather than destroyed directly.
            _hintArrow.end();
            _hintArrow = null;
        }
        if (_lightBullet != null)
        {
            _lightBullet.transform.DOKill();
            _lightBullet.end();
            _lightBullet = null;
        }
    }
}
}
