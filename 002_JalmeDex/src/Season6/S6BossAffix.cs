namespace Season6
{
    /**
     * Boss词缀
     */
    public class S6BossAffix : AS6Affix
    {
    }
}
