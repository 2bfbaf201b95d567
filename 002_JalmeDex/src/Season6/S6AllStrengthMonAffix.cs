namespace Season6
{
    /**
     * 所有怪物强度提高
     */
    public class S6AllStrengthMonAffix : AS6Affix
    {

    }
}
