/*
 * Merges all summons created together by one skill cast into a single enlarged summon. Each summon
 * raises onSummonTogether. The first call for a skill records how many calls to expect and where
 * that summon stood; every later arrival except the last is destroyed, and the last becomes the
 * merged summon. A coroutine lifts the merged summon, scales it by the merge count and tweens it
 * down. When the fall ends, the summon's AI and flags are restored and it receives the overlap
 * buff.
 */
using CommonCode;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RolePerkEvt_OnSummonGenerate_together :MonoBehaviour,IPerkEvt
	{

		[SerializeField]
		private RefGameObject _buffPfb;

        [SerializeField]
        private RefGameObject _disappearFxPfb;
        [SerializeField]
        private RefGameObject _appearFxPfb;

        [SerializeField] private float _scaleOnce = 0.1f;
        [SerializeField] private float _fallTime = 0.3f;


        [SerializeField] private Game_RoleAudio _sndMerge;

        private Game_Role _role;
        private Game_RoleSkill _skill;


        /// <summary>
        /// Per skill, counts how many onSummonTogether calls are still expected before the merge;
        /// the entry is removed when it reaches zero.
        /// </summary>
        private Dictionary<Game_RoleSkill, int> _mergeSkillDicts = new Dictionary<Game_RoleSkill, int>();
        /// <summary>
        /// Shared by all skills; set from the first summon of a cast and read by the merge
        /// coroutine.
        /// </summary>
        private Vector3 _mergePos;
        private Transform _bodyTrans;
        private Vector3 _originalScale;
        private float _stateHeight;
        private IEnumerator _coGenerateBigSummon;
        public void IaddEvt(Game_Role role,Game_RoleSkill skill)
		{
            _role = role;
            _skill = skill;
            _role.rEvtManager._onSummonTogether += evt;
        }

		public void IremoveEvt()
		{
			_role.rEvtManager._onSummonTogether -= evt;
		}
		private void evt(Game_Role summon, Game_RoleSkill skill,int summonPerTotal)
		{
			
            // Dead summons are ignored and do not count down.
            if (summon == null || !summon.rIsAlive) return;
            int amountMax = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summon, true);
            if (amountMax < 2) return;
            // Example: summonPerTotal 3 and repeat 1 give runesRepcount 2 and 6 expected calls;
            // the first five summons are destroyed and the sixth is merged.
            int runesRepcount = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.repeat, true)+1;
            if(summonPerTotal* runesRepcount<2) return;
            if (!_mergeSkillDicts.ContainsKey(skill))
            {
                _mergeSkillDicts.Add(skill, runesRepcount *summonPerTotal);
                // The merged summon later lands at this first summon's ground position, not at its
                // own position.
                _mergePos = summon.rTrans.position.fitOnTerrain();

            }
            if (_mergeSkillDicts.ContainsKey(skill))
            {
                _mergeSkillDicts[skill]--;
                if (_mergeSkillDicts[skill] == 0)
                {
                    // Only one merge runs at a time; if one is already running this summon stays
                    // unmerged, and the count entry is dropped so the next cast starts afresh.
                    if (_coGenerateBigSummon == null)
                    {
                        // The merge count is Ex.min of amountMax and the expected total, so the
                        // skill's summon property caps how much the merged summon grows.
                        _coGenerateBigSummon = coGenerateBigSummon(summon, skill,CommonCode.Ex.min(amountMax, runesRepcount * summonPerTotal));
                        StartCoroutine(_coGenerateBigSummon);
                    }
                    _mergeSkillDicts.Remove(skill);
                }
                else
                {
                    // Each summon before the last is removed here, with a disappear effect.
                    if (_disappearFxPfb.loaded != null)
                    {
                        Game_ExFunc.instFx(_disappearFxPfb.loaded, summon.rTrans.position);
                    }
                    summon.gameObject.safeDestory();
                    Object.DestroyImmediate(summon);
                }
            }
        }

        private IEnumerator coGenerateBigSummon(Game_Role bigSummon, Game_RoleSkill skill,int mergaCount)
        {

            // Kept locally because another cast's first summon can overwrite _mergePos while the
            // loop below waits; it is written back before use.
            Vector3 landPos = _mergePos;
            // Waits frame by frame until the summon's AI exists, since the next steps switch that
            // AI off.
            while (bigSummon.rAi == null)
            {
                yield return null;
            }
            _mergePos = landPos;
            if (_disappearFxPfb.loaded != null)
            {
                Game_ExFunc.instFx(_disappearFxPfb.loaded, bigSummon.rTrans.position);
            }
            bigSummon.actionStop();
            bigSummon.StopAllCoroutines();
            bigSummon.rAi.to(false);
            bigSummon.isMergeRole = true;
            bigSummon.rwStealth = true;
            bigSummon.rwIgnoreDamage = true;
            bigSummon.changeAni(bigSummon.getBaseAni(eAniTypeBase.hitFly));

            Ex.fmod_play(_sndMerge, bigSummon, default(Vector3), null);
            float tempY= _mergePos.y;
            // Lifts the summon 3 units above the landing spot; tempY keeps the ground height that
            // the tween brings it back to.
            _mergePos.y += 3;
            bigSummon.rTrans.position = _mergePos;
            _bodyTrans = bigSummon.transform.Find("body");
            if (_bodyTrans == null)
            {
                _bodyTrans = bigSummon.rTrans;
            }
            _originalScale = _bodyTrans.localScale;
            _stateHeight = bigSummon.rwStateHeight;
            if (_appearFxPfb.loaded != null)
            {
                Game_ExFunc.instFx(_appearFxPfb.loaded, _mergePos);
            }
            // The scale factor is _scaleOnce times the merge count plus one: with the default 0.1
            // and a count of 4, the body grows to 1.4 times its size.
            _bodyTrans.localScale = _originalScale * (_scaleOnce * mergaCount + 1);
            bigSummon.rwStateHeight = _stateHeight * (_scaleOnce * mergaCount + 1);
            int overLap = mergaCount;
            // Read from the perk's own skill, not from the skill that made the summons.
            int power = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.power, true);
            // The coroutine ends right after starting this tween; the callback runs once the fall
            // of _fallTime seconds completes.
            bigSummon.rTrans.DOMoveY(tempY, _fallTime).OnComplete(() =>
            {
                if (bigSummon.rAi != null)
                {
                    bigSummon.rAi.to(true);
                }
                bigSummon.rwStealth = bigSummon.rInitStealth;
                bigSummon.rwIgnoreDamage = bigSummon.rInitIgnoreDamage;
                if (_buffPfb.loaded != null)
                {
                    bigSummon.addBuff(_buffPfb.loaded, _role,
                        _skill, power, 0, true, false, overLap, false, null);
                }
                _role.notify("msg_on_generateSummon", _role, bigSummon, skill);
                // Clearing the handle here, not at the end of the coroutine, keeps later merges
                // blocked until the landing finishes.
                _coGenerateBigSummon = null;
            });

        }

        /// <summary>
        /// Merges by spawning a fresh copy from pfb/role/ plus the summon's name, 4 units ahead of
        /// the summoner. It deletes the original, then plays the same fall and adds the buff with
        /// power 0.
        /// </summary>
        private void GenerateBigSummonNew(Game_Role summon, Game_RoleSkill skill,int mergaCount)
        {
            summon.actionStop();
            if (summon.rAi != null)
            {
                summon.rAi.to(false);
            }
            _mergePos = summon.rwSummoner.rTrans.position + summon.rwSummoner.rwDir * 4.0f;
            _mergePos.y += 3;
            string pfbPath = $"pfb/role/{summon.name}";
            if (_disappearFxPfb.loaded != null)
            {
                Game_ExFunc.instFx(_disappearFxPfb.loaded, summon.rTrans.position);
            }
            Game_Role bigSummon = Game_ExFunc.generateSummon(ResLoader.Load<Game_Role>(pfbPath).gameObject, _mergePos, summon.rwSummoner,skill);
            if (_appearFxPfb.loaded != null)
            {
                Game_ExFunc.instFx(_appearFxPfb.loaded, _mergePos);
            }
            _bodyTrans = bigSummon.transform.Find("body");
            if (_bodyTrans== null)
            {
                _bodyTrans = bigSummon.transform;
            }
            _originalScale = _bodyTrans.localScale;
            _stateHeight = bigSummon.rwStateHeight;
            summon.del();
            bigSummon.rwIgnoreDamage = true;
            bigSummon.rwStealth = true;
            bigSummon.isMergeRole = true;
            _mergePos = _mergePos.fitOnTerrain();
            float tempY = _mergePos.y;
            _bodyTrans.localScale = _originalScale * (_scaleOnce * mergaCount + 1);
            bigSummon.rwStateHeight = _stateHeight * (_scaleOnce * mergaCount + 1);
            int overLap = mergaCount;
            bigSummon.changeAni(bigSummon.getBaseAni(eAniTypeBase.hitFly));
            bigSummon.rTrans.DOMoveY(tempY, _fallTime).OnComplete(() =>
            {
                if (bigSummon.rAi!= null)
                {
                    bigSummon.rAi.to(true);
                }
                bigSummon.rwStealth = bigSummon.rInitStealth;
                bigSummon.rwIgnoreDamage = bigSummon.rInitIgnoreDamage;
                if (_buffPfb.loaded != null)
                {
                    bigSummon.addBuff(_buffPfb.loaded, _role,
                        _skill, 0, 0, true, false, overLap, false, null);
                }
                _role.notify("msg_on_generateSummon", _role, bigSummon, skill);
            });
            Ex.fmod_play(_sndMerge, bigSummon, default(Vector3), null);

        }

    }
}
