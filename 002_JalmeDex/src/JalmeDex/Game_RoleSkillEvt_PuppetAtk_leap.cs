/*
 * Puppet attack that appears in front of a target and then dashes along its attack direction while
 * the clip's events allow, striking on each "da" event. coAtk plays the start clip, then for each
 * repeat plays the attack clip and moves the puppet only between "zou" and "ting" events. The
 * handlers added in playAtkAni set the _startMove and _endPupet flags that the loop polls every
 * frame. searchTarget drops targets standing where a puppet could not stand.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_PuppetAtk_leap : Game_RoleSkillEvt_PuppetAtk
    {
        [SerializeField] private float _speed = 100f;
        /// <summary>
        /// These flags are written by the clip event handlers and polled by coAtk; as instance
        /// fields, they are shared by every puppet of this component.
        /// </summary>
        private bool _startMove;
        private bool _endPupet;

        protected override void searchTarget()
        {
            base.searchTarget();

            // Walks backwards so that RemoveAt does not shift entries not yet checked.
            for (int i = _targetList.Count-1; i >=0; i--)
            {
                if (!Game_ExFunc.checkStandPosValid(_targetList[i].rTrans.position))
                {
                    _targetList.RemoveAt(i);
                }
            }
        }
        
        protected override IEnumerator coAtk(GameObject puppet, Game_Role target)
        {
            _endPupet = false;
            var puppetPos = setPos(target);
            puppet.transform.position = puppetPos;
            var ani = puppet.GetComponent<SkeletonAnimation>();
            setDir(ani,puppetPos,target.rTrans.position);
            Object.Instantiate(_pfbFxSmoke.loaded, puppetPos, Quaternion.identity);
            yield return new WaitForSeconds(playNormalAni(ani,_clipStart));
            // The repeat property counts extra dashes; a value of 0 gives one.
            var repeatTime = Ex.getProp(_skill.rRunData, eRoleSkillPropType.repeat) + 1; 
            while (repeatTime > 0)
            {
                _endPupet = false;
                // aniTime counts down the clip's length in game time, whether or not the puppet is
                // moving.
                var aniTime = playAtkAni(puppet, ani, _clipAtk, target).Animation.Duration;
                while (!_endPupet)
                {
                    if (!_startMove)
                    {
                        aniTime -= Glb.rGameDTime;
                    }
                    else
                    {
                        //计算移动距离
                        float delta = _speed * Glb.rGameDTime;
                        //计算当前目标位置
                        var curPos = puppet.transform.position + _puppetDir * delta;
                        curPos = Game_ExFunc.fitOnTerrain(curPos);
                        // Off valid ground, moveWithWall supplies a slid position and a direction;
                        // a null result ends this dash early, before any "da" event.
                        if (!Game_ExFunc.checkStandPosValid(curPos))
                        {
                            var moveWall = Game_ExFunc.moveWithWall(puppet.transform.position, _puppetDir, delta);
                            if (moveWall == null)
                            {
                                break;
                            }
                            curPos = moveWall.Item1;
                            // The returned direction goes into the caster's rwDir; _puppetDir is
                            // not changed here.
                            _role.rwDir = moveWall.Item2;
                        }
                        puppet.transform.position = curPos;
                        aniTime -= Glb.rGameDTime;
                    }
                    yield return null;
                }
                // Waits out what is left of the clip, never a negative time: a 1.2 s clip whose
                // dash took 0.8 s waits 0.4 s.
                yield return new WaitForSeconds(aniTime.max(0));
                --repeatTime;
            }
            yield return new WaitForSeconds(playNormalAni(ani, _clipEnd));
            finishAtk(puppet);
        }

        protected override Vector3 setPos(Game_Role target)
        {
            var randomAngle = Random.Range(-90f, 90f);
            var puppetRandomDir = Quaternion.Euler(0, randomAngle, 0) * target.rwDir;
            puppetRandomDir.y = 0;
            puppetRandomDir = puppetRandomDir.normalized;
            // Starts at least one unit from the target, or the skill's attack distance if that is
            // larger, in a random direction within ±90° of the target's facing.
            var tempPos = target.rTrans.position + puppetRandomDir * _skill.getAtkDis().max(1f);
            tempPos = Game_ExFunc.findLineBlockedPos(target.rTrans.position, tempPos, 1f);

            return tempPos;
        }
        
        protected override TrackEntry playAtkAni(GameObject puppet, SkeletonAnimation ani, string clipName, Game_Role target)
        {
            var atkEntry = ani.state.SetAnimation(0, clipName, false);
            atkEntry.Event += (trackEntry, e) =>
            {
                // Only the text before any '#' is matched, so "da#2" counts as "da".
                var eventName = e.Data.Name.Split('#')[0];
                switch (eventName)
                {
                    case "zou":
                        _startMove = true;
                        break;
                    case "ting":
                        _startMove = false;
                        break;
                    case "da":
                        _endPupet = true;
                        atkTarget(puppet, target);
                        break;
                }
            };
            
            return atkEntry;
        }
    }
}
