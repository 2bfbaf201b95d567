/*
 * Shows a tower spine at the level's vs birth position while the role is hidden and a flying
 * effect trails it. When the level raises its ready event, the flying effect ends, the tower moves
 * under the role, the hit-point bar is offset and an attachment spine plays. On the role's death
 * both spines switch to their end clips. Game_Level.rwInst must be a Game_Level_S7, since both
 * methods cast it explicitly and such a cast throws on any other type.
 */
using DG.Tweening;
using Season7;
using Spine.Unity;
using UnityEngine;
using CommonCode;
using Rewired;

namespace JalmeDex
{
    /// <summary>
    /// Season7 哨塔
    /// </summary>
    public class Game_RoleSkillEvt_S7_WallTower : MonoBehaviour
    {
        [SerializeField]
        private RefGameObject _startFxPfb;
        [SerializeField]
        private RefGameObject _flyFxPfb;
        [SerializeField]
        private RefGameObject _enterFxPfb;
        [SerializeField]
        private RefGameObject _attachSpine;
        [SerializeField]
        private RefGameObject _towerSpine;
        [SerializeField]
        private string _towerStartClip;
        [SerializeField]
        private string _towerLoopClip;
        [SerializeField]
        private string _towerEndClip;
        [SerializeField]
        private Vector3 _hpOffset;
        [SerializeField]
        private Vector3 _attachAniOffset;

        private Game_Role _role;
        private Game_RoleSkill _skill;
        private SkeletonAnimation _towerAni;
        private SkeletonAnimation _attachAni;
        private Game_Fx _flyFx;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;

            Game_Level_S7 level = (Game_Level_S7)Game_Level.rwInst;
            level.onFinishReadyEvent += onFinishReadyEvent;

            Vector3 birthPos = level.vsRoleBirthPos;
            if (_role)
            {
                if (_startFxPfb.loaded)
                {
                    Game_ExFunc.instFx(_startFxPfb.loaded, _role.rCenterPos);
                }
                if (_flyFxPfb.loaded)
                {
                    // Spawned at the role's local origin as its child, so the effect follows the
                    // role until onFinishReadyEvent ends it.
                    _flyFx = Game_ExFunc.instFx(_flyFxPfb.loaded, Vector3.zero, 1,_role.rTrans).GetComponent<Game_Fx>();
                }
                
                // Alpha 0 and a disabled renderer, with any suit avatar turned off, hide the role
                // so only the tower spine shows.
                _role.rAniComp.SetSpineAlpha(0);
                _role.rAniComp._render.enabled = false;
                if (_role.rAniComp.skinChange != null && _role.rAniComp.skinChange._suitAvatar != null)
                {
                    _role.rAniComp.skinChange._suitAvatar.gameObject.to(false);
                }
                // Both spines are checked before use, since a death can come before the tower is
                // loaded or the attachment is made.
                _role.rEvtManager._onDead += (caster, skill) =>
                {
                    // 播放战亡spine
                    if (_towerAni)
                    {
                        _towerAni.AnimationState.SetAnimation(0, _towerEndClip, false);
                    }
                    if (_attachAni)
                    {
                        _attachAni.AnimationState.SetAnimation(0, "tc", false);
                    }
                };
            }

            if (_towerSpine.loaded)
            {
                _towerAni = Instantiate(_towerSpine.loaded, birthPos, Quaternion.identity).GetComponentInChildren<SkeletonAnimation>();
                // Plays the start clip once, then on its completion switches to the loop clip,
                // repeating.
                _towerAni.AnimationState.SetAnimation(0, _towerStartClip, false).Complete += e =>
                {
                    _towerAni.AnimationState.SetAnimation(0, _towerLoopClip, true);
                };
            }
        }

        private void onFinishReadyEvent()
        {
            Game_Level_S7 level = (Game_Level_S7)Game_Level.rwInst;
            Vector3 birthPos = level.vsRoleBirthPos;
            // Unsubscribes first so the handover runs once per ready event.
            level.onFinishReadyEvent -= onFinishReadyEvent;
            if (_flyFx)
            {
                _flyFx.end();
            }
            if (_enterFxPfb.loaded)
            {
                Game_ExFunc.instFx(_enterFxPfb.loaded, birthPos);
            }

            // Moves the skeleton's parent node under the role and zeroes its local position, so
            // from here on the tower follows the role instead of the birth point.
            _towerAni.transform.parent.parent = _role.rTrans;
            _towerAni.transform.parent.localPosition = Vector3.zero;
            
            // An explicit cast, which throws if rUiStatus is some other type; only a null status
            // skips the offset.
            Ui_3dWorld_Cell cell = (Ui_3dWorld_Cell)_role.rUiStatus;
            if (cell)
            {
                cell.wOffset = _hpOffset;
            }

            if (_attachSpine.loaded)
            {
                // Created under the same node as the tower skeleton, so it follows the role too;
                // it plays "rc" once and then "xh" once, neither looping.
                _attachAni = Instantiate(_attachSpine.loaded, _towerAni.transform.parent).GetComponent<SkeletonAnimation>();
                _attachAni.transform.localPosition = _attachAniOffset;
                _attachAni.AnimationState.SetAnimation(0, "rc", false).Complete += e =>
                {
                    _attachAni.AnimationState.SetAnimation(0, "xh", false);
                };
            }
        }
    }
}
