/*
 * Drives the player's Spine figure on the board. Move slides the rect to a world position, AniAtk
 * lunges a fixed distance toward a target, and RoleDir mirrors the skeleton to face the way it
 * travels. The PlayFx methods switch particle effects and play sound events for buff, debuff, cage
 * and flash states. _isRight holds the current facing, so RoleDir turns the figure only when the
 * facing changes.
 */
using CommonCode;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Ui_GActivity_WheelDiscContest_Player : MonoBehaviour
    {
        [SerializeField] private RectTransform _rect;
        [SerializeField] private SkeletonGraphic _ani;
        [SerializeField] private Ease _moveEase;
        [SerializeField] private AnimationCurve _atkCurve;
        [SerializeField] private SpineSkinData[] _spineSkin;
        [SerializeField] private float _atkLength = 150;
        [SerializeField] private ParticleSystem _fxBuff;
        [SerializeField] private ParticleSystem _fxDebuff;
        [SerializeField] private ParticleSystem _fxStop;
        [SerializeField] private ParticleSystem _fxStopEnd;
        [SerializeField] private ParticleSystem _fxFlash;

        private void OnEnable()
        {
            // Every effect starts hidden and the skeleton starts visible, which undoes a
            // PlayFxFlash(false) that hid it.
            _fxBuff.gameObject.SetActive(false);
            _fxDebuff.gameObject.SetActive(false);
            _fxStop.gameObject.SetActive(false);
            _fxStopEnd.gameObject.SetActive(false);
            _fxFlash.gameObject.SetActive(false);
            _ani.gameObject.SetActive(true);
        }

        /// <summary>
        /// True while the skeleton is unrotated. RoleDir compares against it so that it turns only
        /// when the facing changes.
        /// </summary>
        private bool _isRight = true; 

        //攻击动画 位置/目标位置/攻击后返回用时
        public void AniAtk(Vector3 pos, float time)
        {
            // Only the direction to the target is used, and the rect moves _atkLength along it
            // whatever the distance. For example, from the origin toward (300,400,0) with a length
            // of 150, it goes to (90,120,0). A target at the same spot gives a zero vector, so the
            // rect does not move. Whether it comes back depends on the shape of _atkCurve.
            var nor = pos - transform.position;
            var oriPos = transform.position;
            var newPos = nor.normalized * _atkLength + oriPos;
            _rect.DOKill();
            _rect.DOMove(newPos, time)
                .SetUpdate(true)
                .SetEase(_atkCurve);
        }

        public void ChangeSkin(eWheelDiscContestUiSkin skinType)
        {
            // If the lookup finds no entry for the requested type it gives null, and the current
            // skin stays.
            var skin = _spineSkin.find(val => val._skinType == skinType);
            if (skin == null)
                return;
            _ani.initialSkinName = skin._skinName;
            // Initialize(true) rebuilds the skeleton so the new initial skin takes effect.
            _ani.Initialize(true);
        }

        public void AniIdle()
        {
            _ani.PlayAnimation("idle", true);
        }

        public void AniBuff(bool isBuff)
        {
            // Plays the one-shot buff or debuff animation and passes AniIdle as its follow-up.
            if (isBuff)
                _ani.PlayAnimation("buff", false,AniIdle);
            else
                _ani.PlayAnimation("debuff", false,AniIdle);
        }

        //角色方向 可选是否确认就不修改方向
        public bool RoleDir(Vector3 pos, Vector3 curPos,bool isTween = false, float tweenTime = 0, bool isCheckY = true)
        {
            // The test for right (posX > 0 or posY > 0) runs first. With posX at -5 and posY at 3
            // that test already matches, so the figure faces right. With isCheckY false, posY
            // stays 0 and only x decides. The method returns false when the figure already faces
            // the needed way. It returns true after a turn, and also when both differences are
            // zero.
            var posX = pos.x - curPos.x;
            var posY = 0f;
            if (isCheckY)
                posY = pos.y - curPos.y;
            if (!isTween)
            {
                if (posX > 0 || posY > 0)
                {
                    if (_isRight)
                        return false;
                    _ani.transform.localEulerAngles = new Vector3(0, 0, 0);
                    _isRight = true;
                }
                else if (posX < 0 || posY < 0)
                {
                    if (!_isRight)
                        return false;
                    // A Y rotation of -180 mirrors the skeleton, and 0 restores it.
                    _ani.transform.localEulerAngles = new Vector3(0, -180, 0);
                    _isRight = false;
                }
            }
            else
            {
                if (posX > 0 || posY > 0)
                {
                    if (_isRight)
                        return false;
                    // The new facing is recorded at once, before the rotation finishes, so a quick
                    // second call already sees the target facing.
                    _ani.transform.DOKill();
                    _ani.transform.DOLocalRotate(new Vector3(0, 0, 0), tweenTime)
                        .SetUpdate(true);
                    _isRight = true;
                }
                else if (posX < 0 || posY < 0)
                {
                    if (!_isRight)
                        return false;
                    _ani.transform.DOKill();
                    _ani.transform.DOLocalRotate(new Vector3(0, -180, 0), tweenTime)
                        .SetUpdate(true);
                    _isRight = false;
                }
            }

            return true;
        }

        //移动 位置/是否需要动画/动画时间
        public void Move(Vector3 pos, bool isTween = false, float tweenTime = 0)
        {
            var dir = pos - _rect.transform.position;
            if (isTween)
            {
                // The sound and the move animation play only for the tweened slide. The instant
                // path only sets the position.
                Ex.fmod_eventPlay("", "UI/ui_monopoly_move");
                _ani.PlayAnimation("move", false);
                _rect.DOKill();
                _rect.DOMove(pos, tweenTime)
                    .SetUpdate(true)
                    .SetEase(_moveEase);
            }
            else
            {
                _rect.transform.position = pos;
            }
        }

        public void PlayFxBuff(bool isBuff)
        {
            // Buff and debuff each have their own particle and sound. The matching body animation
            // then follows through AniBuff.
            var fxStatus = isBuff ? _fxBuff : _fxDebuff;
            fxStatus.gameObject.SetActive(true);
            fxStatus.Play();
            if (isBuff)
            {
                Ex.fmod_eventPlay("", "UI/ui_monopoly_normal_buff");
            }
            else
            {
                Ex.fmod_eventPlay("", "UI/ui_monopoly_normal_debuff");
            }

            AniBuff(isBuff);
        }

        public void PlayFxStop(bool isStart)
        {
            if (isStart)
            {
                // The start and end effects are swapped, so only one of the two cage effects is
                // active at a time.
                _fxStopEnd.gameObject.SetActive(false);
                _fxStop.gameObject.SetActive(true);
                Ex.fmod_eventPlay("", "UI/ui_monopoly_cage_start");
            }
            else
            {
                _fxStopEnd.gameObject.SetActive(true);
                _fxStop.gameObject.SetActive(false);
                Ex.fmod_eventPlay("", "UI/ui_monopoly_cage_end");
            }
        }

        public void PlayFxFlash(bool isShowSpine)
        {
            _fxFlash.gameObject.SetActive(true);
            _fxFlash.Play();
            // Passing false hides the skeleton behind the flash, and OnEnable shows it again.
            _ani.gameObject.SetActive(isShowSpine);
        }
    }
}
