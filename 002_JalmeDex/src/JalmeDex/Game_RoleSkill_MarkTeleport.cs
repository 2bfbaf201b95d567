/*
 * Runs a two-step teleport skill for a role. With a mark clip set, one cast plays the mark clip
 * and, from its event callback, drops a mark effect ahead of the role and records the grid beneath
 * it. The next cast, finding the mark, resets the cooldown, spends mana, moves the role onto the
 * mark at the trigger event and ends the mark. Without a mark clip, one cast computes the
 * destination at the trigger event and moves there only if its grid exists and is not blocked.
 * Update ends the mark whenever its recorded grid is no longer usable. Either path then clears the
 * AI target and fires the end event.
 */
using CommonCode;
using Spine;
using System.Collections;
using UnityEngine;
using YooAsset;

namespace JalmeDex
{
public class Game_RoleSkill_MarkTeleport : Game_RoleSkill
{

    ///--------
    [HeaderAttribute("------")]
    [UnityEngine.SerializeField]
    protected  string           _clipName;
    [UnityEngine.SerializeField]
    protected string            _clipMark;              ///_标记
    [UnityEngine.SerializeField]
    protected string            _triggerEvt;            ///_关键帧触发
    [UnityEngine.SerializeField]
    protected  RefGameObject     _markFxPfb;             ///_标记特效
    [UnityEngine.SerializeField]
    protected  RefGameObject     _fxFrom;                ///_离开出现
    [UnityEngine.SerializeField]
    protected RefGameObject _fxTo;                    ///_到达出现

    /// -runtime-
    private Game_Fx           _markFx;                ///_标记FX
    /// <summary>
    /// Grid under the mark, checked every frame in Update so the mark vanishes if that ground goes
    /// away.
    /// </summary>
    private Game_TileMap_Grid _markGrid;
    /// <summary>
    /// Used only in the no-mark path, holding the destination computed at the trigger event.
    /// </summary>
    private Vector3               _markPos;               ///_标记的位置

    public override void init(Game_Role role)
    {
        base.init(role);
        // The role's cell registration here is undone in unInit, which also ends any standing
        // mark.
        _role.addCell(this);
    }

    public override void unInit()
    {
        base.unInit();
        _role.removeCell(this);
        if (_markFx != null)
        {
            _markFx.end();
        }
    }

    protected void Update()
    {
        updateCd();

        // The mark is ended when no grid was found, when a bridge grid has lost its bridge, or
        // when a non-bridge grid no longer belongs to a map.
        if(_markGrid == null)
        {
        if (_markFx != null)
        {
            _markFx.end();
            _markFx = null;
            return;
        }
        }else if (_markGrid.rIsBridge)
        {
            if (_markGrid.rwBridge == null)
            {
                if (_markFx != null)
                {
                    _markFx.end();
                    _markFx = null;
                    return;
                }
            }
        }else if(_markGrid.rMap == null)
        {
            if (_markFx != null)
            {
                _markFx.end();
                _markFx = null;
                return;
            }
        }
    }

    public override bool isActionSkill()
    {
        return true;
    }

    public override bool canUse()
    {
        // Cooldown and mana are checked even for the marking cast, though that cast spends
        // neither.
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
        if (!isKeyDown)
        {
            return false;
        }
        if (!_role.action(this))
        {
            return false;
        }
        return true;
    }


	private void setSkillSpd()
	{
		// Skill duration is rebuilt from the mark and teleport clip lengths before the skill speed
		// is derived from it.
		resetSkillDuration();
		addAniDurInSkillDur(_role,_clipMark);
		addAniDurInSkillDur(_role,_clipName);
		calculateSkillSpd();
	}
	
    public override IEnumerator coAction(Game_Role target)
    {
		setSkillSpd();
		
        fireEvts("run", _role, target, this);///—执行事件
        _role.notify("msg_on_skillEvt", _role, target, this, "run");
        /// 标记阶段
        if (Ex.isNotNull(_clipMark))
        {
            /// 标记指定位置
            if (_markFx == null)
            {
                var duration = playAniWithEvts(_role, _clipMark, null, (key) =>
                {
                    // The mark goes actionMove units along the facing: with actionMove 3, facing
                    // (1,0,0) from (2,0,0), it lands at (5,0,0) unless that spot fails
                    // checkStandPosValid.
                    var pos = _role.rTrans.position + _role.rwDir * Ex.getProp(rRunData, eRoleSkillPropType.actionMove, true);
                    if (!Game_ExFunc.checkStandPosValid(pos))
                    {
                        // An invalid spot is replaced by findLineBlockedPos along the line from
                        // the role to it.
                        pos = Game_ExFunc.findLineBlockedPos(_role.rTrans.position, pos);
                    }
                    _markFx = GameObject.Instantiate(_markFxPfb.loaded, pos, Quaternion.identity).GetComponent<Game_Fx>();
                    // This can be null if no stand grid lies there, and Update then ends the mark
                    // on its next frame.
                    _markGrid = Game_TileMap.getStandGrid(pos);

                });
                yield return new WaitForSeconds(duration);
            }
            else
            {
                // Cooldown and mana are charged only on the cast that teleports to an existing
                // mark.
                cdReset(true);
                /// 消耗MP
                costMana();
                /// 假身替身出现
                /// 瞬间移动闪烁
                fireEvts("fakeBody", _role, target, this);     
                var duration = playAniWithEvts(_role, _clipName, null, (key) =>
                {
                    // Only the configured trigger event moves the role; other events of the clip
                    // are ignored.
                    if (key != _triggerEvt)
                    {
                        return;
                    }
                    ///----Fx-----
                    ///离开_离开出现特效---
                    if (_fxFrom.loaded != null)
                    {
                        var fxFrom = GameObject.Instantiate(_fxFrom.loaded, _role.rTrans.position, Quaternion.identity).GetComponent<Game_Fx>();
                        fxFrom.setDir(_role.rwDir);
                    }
                    ///_到达出现特效---
                    if (_fxTo.loaded != null)
                    {
                        // The arrival effect and the new position both read the mark's transform,
                        // so this must run before the mark is ended below.
                        var from = GameObject.Instantiate(_fxTo.loaded, _markFx.rTrans.position, Quaternion.identity).GetComponent<Game_Fx>();
                        from.setDir(_role.rwDir);
                    }
                    _role.rTrans.position = _markFx.rTrans.position;
                    _role.notify("msg_on_teleportEnd", _role, null, this);

                    // Clearing _markFx makes the next cast place a fresh mark.
                    _markFx.end();
                    _markFx = null;
                });
                yield return new WaitForSeconds(duration);
            }
        }
        else
        {
            cdReset(true);
            /// 消耗MP
            costMana();
            /// 假身替身出现
            /// 瞬间移动闪烁
            fireEvts("fakeBody", _role, target, this);
            var duration = playAniWithEvts(_role, _clipName, null, (key) =>
            {
                if (key != _triggerEvt)
                {
                    return;
                }
                // The destination uses the role's position and facing at the trigger event, not at
                // cast start.
                _markPos = _role.rTrans.position + _role.rwDir * Ex.getProp(rRunData, eRoleSkillPropType.actionMove, true);
                if (!Game_ExFunc.checkStandPosValid(_markPos))
                {
                    _markPos = Game_ExFunc.findLineBlockedPos(_role.rTrans.position, _markPos);
                }
                ///----Fx-----
                ///离开_离开出现特效---
                if (_fxFrom.loaded != null)
                {
                    var fxFrom = GameObject.Instantiate(_fxFrom.loaded, _role.rTrans.position, Quaternion.identity).GetComponent<Game_Fx>();
                    fxFrom.setDir(_role.rwDir);
                }
                ///_到达出现特效---
                if (_fxTo.loaded != null)
                {
                    var from = GameObject.Instantiate(_fxTo.loaded, _markPos, Quaternion.identity).GetComponent<Game_Fx>();
                    from.setDir(_role.rwDir);
                }


                var grid = Game_TileMap.getStandGrid(_markPos);
                // With no grid or a blocked one, both effects still play but the role stays put
                // and no teleportEnd is sent.
                if (grid != null)
                {
                    if (!Ex.isBlocked(grid))
                    {
                        _role.rTrans.position = _markPos;
                        _role.notify("msg_on_teleportEnd", _role, null, this);
                    }
                }
            });
            yield return new WaitForSeconds(duration);
        }
        if(_role.rAi != null)
        {
            // Passes null to reTarget once either branch finishes.
            _role.rAi.reTarget(null);
        }
        // The end event fires here directly with the target, while stopAction sends it without a
        // target and with the cancel flag.
        fireEvts("end", _role, target, this);
        _role.notify("msg_on_skillEvt", _role, target, this, "end");
    }

    public override void stopAction(bool isCancel)
    {
        fireEvts("end", _role, null, this, isCancel);///—执行事件
        /// 告知外面（道具系统）：技能发动！
        _role.notify("msg_on_skillEvt", _role, null, this, "end");
    }
}
}
