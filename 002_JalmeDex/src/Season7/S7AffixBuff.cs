/*
 * Applies one buff or skill per battle round to the player or the opposing role, as buffType
 * selects. The prefab for each round comes from buffs, clamped to the last slot. For the player,
 * the applied name is stored in _oldKey so it can be removed at the start of the next round and at
 * battle end. Nothing is tracked or removed for the opposing role.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season7
{
    public class S7AffixBuff : AS7Affix
    {
        public RefGameObject[] buffs = new RefGameObject[5];
        public S7AffixBuffType buffType;
        private string _oldKey;

        /// <summary>
        /// A prefab carrying Game_RoleBuff is added as a buff after any buff of the same name is
        /// deleted. Any other prefab is treated as a skill keyed by its own name: the one-argument
        /// SetPassiveOrSPSkill call is made first, then the two-argument call.
        /// </summary>
        private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj)
        {
            if (buffObj.GetComponent<Game_RoleBuff>() != null)
            {
                role.delBuff(buffObj.name);
                return role.addBuff(buffObj, role);
            }
            var skillName = buffObj.name;
            var key = skillName;
            role.SetPassiveOrSPSkill(key);
            return role.SetPassiveOrSPSkill(key, skillName);
        }
        
        /// <summary>
        /// Makes both the buff deletion and the one-argument skill call with the same name, because
        /// the name alone does not show which kind was added.
        /// </summary>
        private void RemoveSkillOrBuff(Game_Role role 
            , string skillName)
        {
            role.delBuff(skillName);
            var key = skillName;
            role.SetPassiveOrSPSkill(key);
        }
        
        public override void BeforeBattle(int roundIndex)
        {
            base.BeforeBattle(roundIndex);
            if (buffType == S7AffixBuffType.None)
            {
                return;
            }
            
            //先去除上一次的
            if (!string.IsNullOrEmpty(_oldKey) && buffType == S7AffixBuffType.Player)
            {
                var oldPlayer = Game_Level.rwInst.rPlayer;
                if (oldPlayer != null && oldPlayer.rIsAlive)
                {
                    RemoveSkillOrBuff(oldPlayer,_oldKey);
                }
            }

            // _oldKey is cleared here even when the removal above was skipped because the player
            // was missing or dead.
            _oldKey = null;
            var buffGo = GetBattleBuff(roundIndex);
            if (buffGo==null)
            {
                return;
            }
            
            switch (buffType)
            {
                case S7AffixBuffType.VsRole:
                {
                    var vsRole = ((Game_Level_S7)Game_Level.rwInst).rVsRole;
                    if (vsRole != null && vsRole.rIsAlive)
                    {
                        AddSkillOrBuff(vsRole,buffGo);
                    }
                    break;
                }
                case S7AffixBuffType.Player:
                {
                    var player = Game_Level.rwInst.rPlayer;
                    if (player != null && player.rIsAlive)
                    {
                        AddSkillOrBuff(player,buffGo);
                        // Only grants to the player are remembered; a buff given to the opposing
                        // role is left in place.
                        _oldKey = buffGo.name;
                    }
                    break;
                }
            }


        }

        /// <summary>
        /// _oldKey is cleared only when the removal actually runs; with a dead player it stays set
        /// until the next BeforeBattle.
        /// </summary>
        public override void OnBattleEnd()
        {
            base.OnBattleEnd();
            //去除player身上的残留
            if (!string.IsNullOrEmpty(_oldKey) && buffType == S7AffixBuffType.Player)
            {
                var oldPlayer = Game_Level.rwInst.rPlayer;
                if (oldPlayer != null && oldPlayer.rIsAlive)
                {
                    RemoveSkillOrBuff(oldPlayer,_oldKey);
                    _oldKey = null;
                }
            }
        }

        /// <summary>
        /// Clamps the round to the last slot, so with five slots rounds 4 and 9 both use buffs[4].
        /// An empty array or an empty slot returns null, and no buff is applied that round.
        /// </summary>
        GameObject GetBattleBuff(int roundIndex)
        {
            if (buffs.Length == 0)
            {
                return null;
            }
            if (roundIndex > buffs.Length - 1)
            {
                roundIndex = buffs.Length-1;
            }

            var refBuff = buffs[roundIndex];
            if (refBuff != null)
            {
                return refBuff.loaded;
            }
            return null;
        }
    }
}
