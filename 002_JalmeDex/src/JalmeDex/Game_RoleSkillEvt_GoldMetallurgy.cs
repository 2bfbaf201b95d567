/*
 * Repeatedly buffs the caster's summoner. Start launches a coroutine only when the role has a
 * summoner. Each cycle waits _generateInv seconds of game time and plays _clipName. On the clip's
 * "da" event, it flies an effect from the "atk" bone to the summoner and then applies the buff
 * chosen by rwSelectIndex. The cycle repeats by yielding a fresh coroutine, and OnDestroy stops
 * the one held in _coGenerateS1Buff. fire is empty, so skill events do not drive this behaviour.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using CommonCode;
namespace JalmeDex
{
    /// <summary>
    /// 淘金熊添加攻击buff，速度buff和攻击速度buff
    /// </summary>
    public class Game_RoleSkillEvt_GoldMetallurgy : Game_RoleSkillEvt
    {
        /// <summary>
        /// _addBuffPfb, _flyFxPfb and _addBuffFxPfb are read at the same rwSelectIndex, so that
        /// index must be valid for all three arrays.
        /// </summary>
        [SerializeField] RefGameObject[] _addBuffPfb;
        [SerializeField] RefGameObject[] _flyFxPfb;//被添加在骨骼位置的fx
        [SerializeField] RefGameObject[] _addBuffFxPfb;//buff添加发生时的fx
        [SerializeField] AnimationCurve _flySpeedCurve;
        [SerializeField] float _flyHeight;
        [SerializeField] AnimationCurve _flyHeightCurve;
        [SerializeField] float _generateInv = 10;
        [SerializeField] float _flyDuration = 1;
        [SerializeField] string _clipName;

        IEnumerator _coGenerateS1Buff;
        float _generateStep;
        Game_RoleSkill _skill;
        Game_Role _role;
        Game_Role _summoner;

        /// <summary>
        /// Selects which buff, flight effect and add effect to use. It is read each time a buff is
        /// applied.
        /// </summary>
        public int rwSelectIndex{get;set;}

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            if(_role == null)
            {
                return;
            }
            _summoner = _role.rwSummoner;
            if (_summoner == null)
            {
                return;
            }
            if (_coGenerateS1Buff == null)
            {
                StartCoroutine(_coGenerateS1Buff = coGenerateS1Buff());
            }
        }

        private void OnDestroy()
        {
            if (_coGenerateS1Buff != null)
            {
                StopCoroutine(_coGenerateS1Buff);
                _coGenerateS1Buff = null;
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
        }

        void addBuff()
        {
            if (_addBuffFxPfb[rwSelectIndex].loaded)
            {
                // The add effect is parented to the summoner so it moves with it.
                var fx = Game_ExFunc.instFx(_addBuffFxPfb[rwSelectIndex].loaded, _summoner.rCenterPos);
                fx.transform.SetParent(_summoner.rTrans);
            }
            _summoner.addBuff(_addBuffPfb[rwSelectIndex].loaded, _summoner, _skill);
        }

        IEnumerator coGenerateS1Buff()
        {
            if (_summoner == null || (!_summoner.rIsAlive))
            {
                yield break;
            }
            //延迟生成buff
            _generateStep = 0;
            // Accumulates Glb.rGameDTime rather than real time. _generateStep restarts from zero
            // each cycle.
            while (_generateStep < _generateInv)
            {
                _generateStep += Glb.rGameDTime;
                yield return null;
            }
            //播放淘金熊攻击的特效
            _skill.playAniWithEvts(_role, _clipName, null, (evt) =>
            {
                if (evt.Equals("da"))
                {
                    if (_summoner == null || (!_summoner.rIsAlive))
                    {
                        return;
                    }
                    if (_flyFxPfb[rwSelectIndex].loaded)
                    {
                        var fx = Game_ExFunc.instFx(_flyFxPfb[rwSelectIndex].loaded, _role.getBonePos("atk"));
                        var startPos = _role.getBonePos("atk");
                        var endPos = _summoner.rCenterPos;
                        var stateHeight = _summoner.rMisc._stateHeight;
                        // _flySpeedCurve maps progress to the share of the path covered, while y
                        // is replaced by the summoner's _stateHeight plus _flyHeight scaled by
                        // _flyHeightCurve. At val 0.5, with both curves at 0.5, stateHeight 2 and
                        // flyHeight 1, the effect sits halfway across at y 2.5. The end point is
                        // re-read on each update to follow a moving summoner.
                        DOTween.To(() =>
                        {
                            return 0f;
                        }, (val) =>
                        {
                            if (_summoner != null)
                            {
                                endPos = _summoner.rCenterPos;
                                stateHeight = _summoner.rMisc._stateHeight;
                            }
                            var pos = startPos + (endPos - startPos) * _flySpeedCurve.Evaluate(val);
                            pos.y = stateHeight + _flyHeight * _flyHeightCurve.Evaluate(val);
                            fx.transform.position = pos;
                        }, 1, _flyDuration).SetEase(Ease.Linear).OnComplete(() =>
                        {
                            if (fx != null)
                            {
                                Ex_GameObject.safeDestory(fx.gameObject);
                            }
                            if (_summoner != null)
                            {
                                addBuff();
                            }
                        });
                    }
                    else
                    {
                        // Without a loaded flight effect, the buff is applied immediately at the
                        // event.
                        addBuff();
                    }
                }
            }, () =>
            {
                //设置为站立状态
                _role.changeAni(_role.getBaseAni(eAniTypeBase.stand), true, true);
            });

            // playAniWithEvts is not waited on, so the next cycle starts as soon as the clip
            // starts; that cycle runs its own alive check. The field is repointed to the newest
            // cycle.
            yield return _coGenerateS1Buff = coGenerateS1Buff();
        }
    }
}
