using CommonCode;

namespace Season
{
    /// <summary>
    /// The season rank reward window opened from the rank list. It registers as the global
    /// instance while it lives, so the rank list can close it when it hides.
    /// </summary>
    public class Ui_SeasonReward : Ui_Generic_ex
    {
        protected override void onInit()
        {
            base.onInit();
            Glb<Ui_SeasonReward>.Inst = this;
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            Glb<Ui_SeasonReward>.Inst = null;
        }
    }
}
