/*
 * Runs a held channel that drains mana every frame while a ring around the caster grows toward its
 * full radius, then buffs the roles caught inside it on release. coAction drives the loop. startFx
 * creates the ring and caster effects and resets _includeDict. Each frame, updateFx rescales the
 * ring and adds or drops a marker effect per role as roles enter or leave the current radius, and
 * endFx ends every effect. The roles still held in _includeDict when the loop ends are the ones
 * that get the buff, so endFx, which clears that dictionary, runs only after the buff loop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    //引导攻速Buff
    public class Game_RoleSkill_PressAtkspdUp : Game_RoleSkill_PressBase
    {
        [SerializeField]
        Game_RoleSkill_Property[] _preAddProp;
        [SerializeField]
        RefGameObject _updateFxPfb;
        [SerializeField]
        RefGameObject _releaseFxPfb;
        [SerializeField]
        RefGameObject _addBuff;
        [SerializeField]
        RefGameObject _keepFxPfb;
        [SerializeField]
        string _keepBonePt;
        [SerializeField]
        RefGameObject _includeFxPfb;
        [SerializeField]
        string _bonePt;
        /// <summary>
        /// Roles currently inside the ring, each mapped to the marker effect that follows it;
        /// startFx builds a new instance at the start of every cast.
        /// </summary>
        Dictionary<Game_Role, Game_Fx> _includeDict;
        Game_Fx _updateFx;
        Game_Fx _keepFx;
        public override IEnumerator coAction(Game_Role target)
        {
            openInput();
            _keepAction = true;
            setSkillSpeed(new string[] {_clipEnd});
            //主技能事件
            fireEvts("press", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "press");
            // Fx
            startFx();
            // logic
            float pressTime = Ex.getProp(rRunData, eRoleSkillPropType.pressTime);
            // Charge starts from zero on every cast; rIsFinishCharge in the base class reads this
            // same field.
            _waitTime = 0;
            float currentRadius = 0;
            // The base class clears _keepAction when the key is released, so the loop lasts as
            // long as the press, or until mana for the next frame runs short.
            while (_keepAction)
            {
                // consume mana
                if (isManaOk(Glb.rGameDTime) == false)
                {
                    break;
                }
                costMana(Glb.rGameDTime);
                // change charge
                if (_waitTime < pressTime)
                {
                    // The charge rate is floored at 0.1 so a negative rate never stalls or
                    // reverses charging. Example: _chargeUpRate 0.5 and a 0.02 s frame add 0.03
                    // per frame, so a pressTime of 1.5 fills in 50 frames; a rate of -2 gives
                    // max(-1, 0.1) = 0.1.
                    _waitTime += Glb.rGameDTime * Ex.max(1 + _chargeUpRate, 0.1f);
                    // Mathf.Lerp clamps its fraction to 0..1, so an overshooting final step still
                    // gives exactly the full radius. After charging ends, the radius stays at that
                    // value.
                    currentRadius = Mathf.Lerp(0, Ex.getProp(rRunData, eRoleSkillPropType.radius), _waitTime / pressTime);
                }
                // movement
                move();
                // update fx
                updateFx(currentRadius);
                // wait
                yield return null;
            }
            // generate end fx
            if (_releaseFxPfb.loaded != null)
            {
                // fx
                Game_ExFunc.instFx(getRepFx(_releaseFxPfb).loaded, Game_ExFunc.fitOnTerrain(_role.rTrans.position, float.MinValue), currentRadius);
            }
            // buff add
            for (int i = 0; i < _includeDict.Count; ++i)
            {
                // Example: with 3 entries in the dictionary, every entry other than the caster
                // gets the buff with 2 as the last addBuff argument.
                var buffTag = _addBuff.rResName;
                Game_Role r = _includeDict.ElementAt(i).Key;
                if (r == _role) continue; // ignore role
                // A buff already carrying this tag is removed before the new one is added.
                if (r.hasBuff(buffTag))
                {
                    r.delBuff(buffTag);
                }
                r.addBuff(_addBuff.loaded, _role, this, 0, 0f, true, false, _includeDict.Count - 1);
            }
            //主技能事件
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            // end fx
            endFx();
            // clip
            if (_clipEnd.isNotNull())
            {
                // The end clip is played with event callbacks, and the coroutine waits out its
                // returned duration before the skill is stopped.
                float waitTime = playAniWithEvts(_role, 
                    _clipEnd, target, key =>
                    {
                        switch (key)
                        {
                            case "ji_fang":
                                break;
                            default:
                                break;
                        }
                    });
                yield return new WaitForSeconds(waitTime);
            }
            // stopAction(false) runs only after the end clip, so the base reset and the "end"
            // events follow the animation.
            stopAction(false);
        }

        static IEnumerable _boneList = Const._boneList;

        /// <summary>
        /// Effects are ended here only on cancel, because the normal path in coAction already
        /// called endFx before the end clip.
        /// </summary>
        public override void stopAction(bool isCancel)
        {

            if (isCancel)
            {
                endFx();
            }
            base.stopAction(isCancel);
        }
        //------------------

        void startFx()
        {
            // A fresh dictionary per cast, so roles marked in an earlier cast do not carry over.
            _includeDict = new Dictionary<Game_Role, Game_Fx>();
            if (_updateFxPfb.loaded != null)
            {
                _updateFx = Game_ExFunc.instFx(_updateFxPfb.loaded, _role.rTrans.position).GetComponent<Game_Fx>();
            }
            if (_keepFxPfb.loaded != null)
            {
                _keepFx = Game_ExFunc.instFx(_keepFxPfb.loaded, _role.getBonePos(_keepBonePt)).GetComponent<Game_Fx>();
            }
        }

        void updateFx(float radius)
        {
            // With a dead or missing caster, nothing is updated this frame: the ring, the caster
            // effect and the markers stay where they were.
            if (_role == null || _role.rIsAlive == false)
            {
                return;
            }
            _updateFx.rTrans.localScale = Vector3.one * radius;
            _updateFx.rTrans.position = _role.rTrans.position;
            _keepFx.rTrans.position = _role.getBonePos(_keepBonePt);
            // include list
            if (_includeFxPfb.loaded != null)
            {
                // Queries roles on the caster's own layer within the current radius, which starts
                // at 0 and grows as the skill charges, so roles join the ring as it expands.
                var list = getTargetListByArea(Game_ExFunc.getSelfLayerE(_role), radius, _role.rTrans.position, null);
                // add
                for (int i = 0; i < list.Length; ++i)
                {
                    if (list[i].rIsAlive == false)
                    {
                        continue;
                    }
                    // Only alive roles not yet tracked get a marker, created at their _bonePt
                    // bone, so each role has at most one marker.
                    if(_includeDict != null && !_includeDict.ContainsKey(list[i]))
                    {
                        //diy
                        var diyFx = GameObject.Instantiate(_includeFxPfb.loaded, list[i].getBonePos(_bonePt), Quaternion.identity).GetComponent<Game_Fx>();
                        _includeDict.Add(list[i], diyFx);
                    }
                }
                // remove
                foreach (var pair in _includeDict.ToList())
                {
                    // Distance is measured between terrain-fitted positions. Example: with a
                    // radius of 3, a role 3.2 away is dropped and its marker ended.
                    if (pair.Key == null || pair.Key.rIsAlive == false || Vector3.Distance(Game_ExFunc.fitOnTerrain(pair.Key.rTrans.position, float.MinValue), Game_ExFunc.fitOnTerrain(_role.rTrans.position, float.MinValue)) > radius)
                    {
                        if (pair.Value) {
                            //diy
                            pair.Value.end();
                        }
                        _includeDict.Remove(pair.Key);
                        if (_includeDict.Count == 0)
                        {
                            // Once the last entry is removed, the method returns early; the
                            // position sync below would have nothing to move.
                            return;
                        }
                    }
                }
                // sync pos
                foreach (var pair in _includeDict)
                {
                    // Markers follow the role's root position each frame, not the bone point they
                    // were spawned at.
                    pair.Value.rTrans.position = pair.Key.rTrans.position;
                }
            }
        }

        void endFx()
        {
            if (_updateFx)
            {
                _updateFx.selfEnd();
                _updateFx = null;
            }
            if (_keepFx)
            {
                _keepFx.selfEnd();
                _keepFx = null;
            }
            // Every remaining marker is ended and the dictionary is emptied, so no role is buffed
            // twice by a later cast.
            if(_includeDict.Count > 0)
            {
                foreach (var pair in _includeDict)
                {
                    //diy
                    pair.Value.selfEnd();
                }
                _includeDict.Clear();
            }
        }
    }
}
