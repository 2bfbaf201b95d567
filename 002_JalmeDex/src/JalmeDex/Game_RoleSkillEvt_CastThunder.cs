/*
 * Drops _castNum strikes at random points around the role, each on its own coroutine. fire plays
 * the hit sound once, picks every point within the skill's radius property and snaps it to the
 * terrain. coCastToPos then waits, spawns the strike effect and damages roles within _radius of
 * the point.
 */
using System.Collections;
using CommonCode;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;


namespace JalmeDex
{
    /// <summary>
    /// 石破天惊：玩家周围放雷 放Num个，每个落在玩家周围随机攻击范围内的随机位置，对落点范围内的目标造成一个伤害盒计算的伤害
    /// </summary>
    public class Game_RoleSkillEvt_CastThunder : Game_RoleSkillEvt
    {
        [SerializeField]
        private RefGameObject _castPfb;//释放的特效
        [SerializeField]
        private float _radius;
        [SerializeField]
        private float _castNum;
        [SerializeField]
        private ValMinMax _castDelay; //释放时间间隔

        [Header("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndHit;

        override public void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            _sndHit.fmod_play(role);
            //抓取范围数据
            float radius = skill.rRunData.getProp(eRoleSkillPropType.radius, true);
            // The loop runs while i is below the float count, so a fractional _castNum rounds up.
            for (int i = 0; i < _castNum; i++)
            {
                Vector3 postion = role.rTrans.position;
                //在圆内取角度
                Vector3 rotateVec = CommonCode.Ex.rotateY(Vector3.right, UnityEngine.Random.Range(-180f, 180f));
                // Distance is 20% to 100% of the radius, so nothing lands near the center; with
                // radius 5 a strike lands 1 to 5 units out.
                rotateVec = rotateVec * UnityEngine.Random.Range(radius * 0.2f, radius);
                postion = postion + rotateVec;
                // 修改位置 取有效的位置
                postion = Game_ExFunc.fitOnTerrain(postion);
                // Only index 1 starts at once; the others wait a random _castDelay value, and
                // because all coroutines start together the delays do not add up.
                StartCoroutine(coCastToPos(i == 1 ? 0 : _castDelay.RandVal, role, skill, postion));
            }
        }
        private IEnumerator coCastToPos(float waitTime, Game_Role role, Game_RoleSkill skill, Vector3 targetPos)
        {
            yield return new WaitForSeconds(waitTime);
            GameObject.Instantiate(skill.getRepFx(_castPfb).loaded, targetPos, Quaternion.identity);
            skill.checkArea(role, _radius, targetPos, null, (hitOne, hitList) =>
            {
                // Damage depends on how many roles the strike caught, and the hit direction runs
                // from the strike point to each victim.
                var damageValue = skill.getOverlapDamage(hitList.Length);
                var hitForward = hitOne.rTrans.position - targetPos;
                Game_RoleSkill.onHit(role, hitOne, skill, damageValue, hitForward);
            });
        }
    }
}
