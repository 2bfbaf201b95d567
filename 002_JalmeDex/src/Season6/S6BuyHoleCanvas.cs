/*
 * Popup for buying holes with gold. Show works out the price from today's purchase count, applies
 * a percentage discount while a matching welfare activity runs, and stores the result in _cost.
 * The OK click then checks and deducts gold, adds holeNumPerBuy holes, saves both stores and
 * closes.
 */
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace Season6
{
    [Path("Canvas_S6/S6BuyHoleCanvas", true, true)]
    public class S6BuyHoleCanvas : AComCanvas<S6BuyHoleCanvas>
    {
        public Text costTxt;

        public Text _discountsText;
        /// <summary>
        /// Price shown by Show and charged by UIOkBttClick, so Show has to run before the OK button
        /// is used.
        /// </summary>
        private int _cost;
        public void Show()
        {
            gameObject.SetActive( true );

            var todayBuy = S6Data.Data.GetTodayBuyHoleCount();
            var cost = SingletonConfig<S6Config>.instance.data.GetBuyHoleCost( todayBuy );

            _cost = cost;

            var c = Ex.find<WelfareActivity_Data>(
                    Vals_GameActivity.Inst.rWelfareActivityCfg._data
                    , val =>
                        val.rType == eWelfareActivityType.buyS6HoleGoldDerate );
            bool isActivity = Vals_GameActivity.Inst.rWelfareActivityCfg.rIsStartingActivity && c != null;
            if( isActivity )
            {
                // The activity count is a percent off: 1000 at 20 gives 800, and fractions are
                // truncated by the int cast.
                cost = (int)(cost * (100f - c._count) / 100f);
                _cost = cost;
                Ex.textSet( _discountsText, string.Format( Ex.local( "ui_discounts" ), c._count , "<size=35>", "</size>" ) );
                TextBestFitExtention.MyBestFit( _discountsText );
            }
            // The discount label is visible only while the activity applies.
            _discountsText.gameObject.SetActive( isActivity );
            costTxt.text = cost.toKMBStr();
        }

        public void UIOkBttClick()
        {
            if( Game_SaveLoad.rwGold < _cost )
            {
                JalmeDex.Ex.showTip( Ex.local( "s6_buyHole_noGold" ) );
                return;
            }

            // Gold is taken first, then holes are added, and both save stores are written before
            // the popup closes.
            Game_SaveLoad.rwGold -= _cost;
            S6Dao.BuyHole( (int)SingletonConfig<S6Config>.instance.data.holeNumPerBuy );
            S6Dao.Save( false );
            Game_SaveLoad.save( false );

            Close();
        }

        public void Close()
        {
            GameObject.Destroy( this.gameObject );
        }
    }
}
