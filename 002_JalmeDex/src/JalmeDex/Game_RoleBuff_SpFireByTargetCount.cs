/*
 * When the buff's time runs out, spawns an area effect at a bone of the buffed role, with a hit
 * count that grows with the number of enemies near the role. It also plays an optional sound
 * through the caster's audio replacement. Exceptions are logged, so a failing fire does not escape
 * the removal callback.
 */
using System;
using CommonCode;
using FMODUnity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuff_SpFireByTargetCount : Game_RoleBuff_Sp
    {
        [SerializeField] private int _baseCnt = 3; //基础命中
        [SerializeField] private int _perCnt = 2; //每基数多出来次数
        [EventRef]
        public string _audio;

        [SerializeField] private RefGameObject _fxPfb;
        [SerializeField] private string _bonePt;
        [SerializeField] private bool _fitOnTerrain;

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive)
        {
        }

        public override void onBeTimeRemoved(Game_RoleBuff buff)
        {
            FireEvent(buff);
        }

        private void FireEvent(Game_RoleBuff buff)
        {
            try
            {
                int cnt = _baseCnt;

                if (_perCnt > 0)
                {
                    Game_Role[] armeis = buff.rCastSkill.getTargetListByArea(
                        Game_ExFunc.getOppositeLayerE(buff.rCaster),
                        (Ex.getProp(buff.rCastSkill.rRunData, eRoleSkillPropType.radius)),
                        buff.rRole.rTrans.position,
                        exCheckCondition: null
                    );
                    // Worked: _baseCnt 3, _perCnt 2 and five enemies in range give 3 + 5/2 = 5
                    // hits, using integer division. A _perCnt of zero or less skips the count and
                    // keeps the base.
                    cnt += armeis.Length / _perCnt;
                }

                // With no loaded prefab it returns before the sound as well.
                if (_fxPfb.loaded == null)
                {
                    return;
                }

                Vector3 point = buff.rRole.getBonePos(_bonePt);
                if (_fitOnTerrain)
                {
                    point = Game_ExFunc.fitOnTerrain(point);
                }

                Game_Fx fx = Game_ExFunc.instFxAOE(
                    pfb: buff.rCastSkill.getRepFx(_fxPfb).loaded,
                    radius: Ex.getProp(buff.rCastSkill.rRunData, eRoleSkillPropType.radius),
                    pos: point
                );

                // The effect prefab needs a Game_CastObj_IntervalHitAreaByPos component; without
                // one this call throws and the catch below logs it.
                fx.GetComponent<Game_CastObj_IntervalHitAreaByPos>().init(
                    caster: buff.rCaster,
                    target: buff.rRole,
                    skill: buff.rCastSkill,
                    prefHitTimes: cnt
                );

                if (!String.IsNullOrEmpty(_audio))
                {
                    if (buff.rCaster)
                    {
                        var audioPath = buff.rCaster.rAniComp.GetAudioReplace(_audio);
                        Ex.fmod_play("", audioPath, default(Vector3), null);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
