/*
 * Empty base that groups the player skill dept designs under ASkillsDeptDesign.
 */
namespace Season2
{
    public abstract class APlayerSkillsDeptDesign : ASkillsDeptDesign
    {
        
    }
}
