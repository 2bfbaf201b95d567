/*
 * Wakes a sleeping target. It skips a null or dead target, a fake-killed one when _skipFakeDead is
 * set, and one already playing the wake clip. It then clears the target's "skill_mon_sleep"
 * passive, and this happens even when the target has no wake clip and the method returns. When the
 * clip exists, it is played without looping. When it ends, the target becomes visible and
 * damageable, its AI is switched on, and _fireEvt is fired on the skill when that key is set.
 */
using CommonCode;
using Spine;
using UnityEngine;
namespace JalmeDex
{
public class Game_RoleSkillEvt_Wakeup: Game_RoleSkillEvt
{
    [SerializeField] string _wakeupClip = "wakeup";
    [SerializeField] bool _skipFakeDead;
    [SerializeField] string _fireEvt;
    public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
    {
        if (target == null || !target.rIsAlive)
        {
            return;
        }

        if (_skipFakeDead && target.rwFakeKill)
        {
            return;
        }
        if (target.rCurAniName == _wakeupClip)
        {
            return;
        }
        target.setPassiveSkill("skill_mon_sleep", null);// 会打断
        
        if (!target.hasAni(_wakeupClip))
        {
            return;
        }
        // The End handler runs later, when the clip finishes, and works on the target, role and
        // skill captured here.
        target.changeAni(_wakeupClip, false, true).End += (TrackEntry evt) => {
            target.rwStealth = false;
            target.rwIgnoreDamage = false;
            if (target.rAi)
            {
                target.rAi.to(true);
            }

            if (_fireEvt.isNotNull())
            {
                skill.fireEvts(_fireEvt, role, target, skill, exData);
            }
        };
    }
}
}
