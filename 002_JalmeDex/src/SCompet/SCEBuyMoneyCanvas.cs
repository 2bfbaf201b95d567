/*
 * Runs a paused purchase dialog that trades gems for endless-mode money. Show slows time to near
 * zero, disables battle and prices the purchase from today's buy count. The OK handler either
 * sends the player to the shop, reopening this dialog with the same close callback once the shop
 * closes, or pays, credits money, updates the daily buy counter and saves. Close undoes the pause,
 * destroys the object and then runs the stored callback.
 */
using JalmeDex;
using System;
using UnityEngine;

namespace SCompet
{
    [Season2.Path( "Canvas_SCompet/SCEBuyMoneyCanvas", true, true )]
    public class SCEBuyMoneyCanvas : Season2.AComCanvas<SCEBuyMoneyCanvas>
    {
        public UnityEngine.UI.Text desTxt;
        public UnityEngine.UI.Text costTxt;
        /// <summary>
        /// Price fixed when Show runs; the OK handler compares against and deducts this value, so
        /// Show must run again for the price to follow a changed buy count.
        /// </summary>
        DInt _cost;
        Action _onCloseEvent;
        public void Show( Action onCloseEvent )
        {
            _onCloseEvent = onCloseEvent;

            Game_ExFunc.timeScaleSet( 0.0001f );
            ComBattleUtil.EnableBattle( false );
            this.gameObject.SetActive( true );

            int buyTimes = SCData.Data.endlessData.GetTodayBuyMoneyCount();

            _cost = ( DInt )SingletonConfig<SCEndlessConfig>.instance.data.GetBuyMoneyCost( buyTimes );
            costTxt.text = CommonCode.Ex.toKMBStr( ( int )_cost );

            string str = CommonCode.Ex.local( "sc_buyMoney_des" );
            str = string.Format( str, SingletonConfig<SCEndlessConfig>.instance.data._moneyNumPerBuy );
            desTxt.text = str;
        }
        public void UIOkBttClick()
        {
            // Not enough gems: nothing is charged, and once the shop closes this dialog is hidden
            // and Show re-runs to refresh the price and texts.
            if ( Game_SaveLoad.rwGem < _cost )
            {
                Ui_Shop shop = CommonCode.Glb.glbInst( Vals.Inst._ui_refs._uiShop.loaded ).GetComponent<Ui_Shop>();
                CommonCode.Glb<Ui_Shop>.Inst = shop;
                shop.gameObject.SendMessage( "changeTab", 1, SendMessageOptions.DontRequireReceiver );

                if ( CommonCode.Glb<Ui_Battle>.hasInst )
                {
                    CommonCode.Glb<Ui_Battle>.Inst.gameObject.SetActive( false );
                }
                shop.onCloseEvent = () =>
                {
                    gameObject.SetActive( false );
                    Show( _onCloseEvent );
                };
            }
            else
            {
                Game_SaveLoad.rwGem = Game_SaveLoad.rwGem - ( int )_cost;
                SCEndlessDao.AddMoney( SCBattleManager.difficultyMode, ( int )SingletonConfig<SCEndlessConfig>.instance.data._moneyNumPerBuy );
                
                //数据++
                var now = Game_SaveLoad.rDateNow;
                DateTime last = Season2.DateUtil.ParseDateTimeOrZero(SCData.Data.endlessData.lastBuyMoneyTime);

                // The counter is per day: a purchase on a different day than the stored timestamp
                // restarts it at 1, otherwise it grows by one, and GetTodayBuyMoneyCount prices
                // the next purchase from it.
                if ( !Season2.DateUtil.IsSameDay( now, last ) )
                {
                    SCData.Data.endlessData.buyMoneyCount = 1;
                }
                else
                {
                    SCData.Data.endlessData.buyMoneyCount++;
                }

                string str = Season2.DateUtil.FormateDateTime(now);
                SCData.Data.endlessData.lastBuyMoneyTime = str;

                Game_SaveLoad.save();

                Close();
            }
        }
        public void Close()
        {
            // Sets the time scale to exactly 1, not to any value it had before Show.
            Game_ExFunc.timeScaleSet( 1f );
            ComBattleUtil.EnableBattle( true );
            UnityEngine.Object.Destroy( this.gameObject );
            _onCloseEvent?.Invoke();
        }
    }
}
