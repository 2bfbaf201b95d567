namespace JalmeDex
{
    /// <summary>
    /// Tabs of the shop screen, numbered as Ui_Shop.ui_showTab takes them.
    /// </summary>
    public static class StoreManager
    {
        public enum sTabID
        {
            shop = 0,
            gem = 1,
            card = 2,
            skin = 3,
            gift = 4,
        }
    }
}
