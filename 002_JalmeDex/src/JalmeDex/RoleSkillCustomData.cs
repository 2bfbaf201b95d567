namespace JalmeDex
{
    /// <summary>
    /// Values a skill cell hands to a role's skill manager. _enemyAoe is how many more enemies
    /// the target's area checks take.
    /// </summary>
    public class RoleSkillCustomData
    {
        public int _enemyAoe;
    }
}
