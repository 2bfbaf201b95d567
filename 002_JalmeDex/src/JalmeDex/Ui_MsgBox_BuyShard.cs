using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// Confirms buying a pack of _buyShardCount shards for one dungeon. The price comes from the
    /// dungeon's buy-shard config: the gold prices in turn, then the gem prices.
    /// </summary>
    public class Ui_MsgBox_BuyShard : Ui_Generic_ex
    {
        [SerializeField] private Text _msg;
        [SerializeField] private Text _textCost;
        [SerializeField] private GameObject _iconGold;
        [SerializeField] private GameObject _iconGem;

        private string _dungeonId;
        private buyShardCfg_Sct _cfg;
        private Action _onOk;
        private Action _onOpenShop;

        /// <summary>
        /// onOk runs after the shards were paid for and added; onOpenShop runs when the player is
        /// sent to the shop for lack of gems.
        /// </summary>
        public void initMsg(string dungeonId, Action onOk, Action onOpenShop)
        {
            _dungeonId = dungeonId;
            _onOk = onOk;
            _onOpenShop = onOpenShop;
            var cfgs = Vals.Inst._exVals._buyShardCfgs_Sct;
            _cfg = cfgs.find(val => val._name == dungeonId);
            if (_cfg == null && cfgs.Length > 0)
            {
                _cfg = cfgs[0];
            }
            if (_cfg == null)
            {
                ui_destroy();
                return;
            }

            int count = Vals.Inst._exVals._buyShardCount;
            Ex.textSet(_msg, string.Format(Ex.local("ui_msgBox_msg_buyShard"), count), LangPack.rFontS);
            bool byGold = Game_SaveLoad.rwBuyShardGoldTimes < _cfg._buyShardGoldCost.Length;
            int cost = byGold
                ? (int)_cfg._buyShardGoldCost[Game_SaveLoad.rwBuyShardGoldTimes]
                : (int)_cfg._buyShardGemCost[Mathf.Min(Game_SaveLoad.rwBuyShardGemTimes, _cfg._buyShardGemCost.Length - 1)];
            Ex.textSet(_textCost, cost.ToString(), LangPack.rFontL);
            _iconGold.to(byGold);
            _iconGem.to(!byGold);
        }

        public void ui_btnOk()
        {
            string dungeonId = _dungeonId;
            int count = Vals.Inst._exVals._buyShardCount;
            Action onOk = _onOk;
            Game_ExFunc.purchaseDungeonShard(_cfg, () =>
            {
                Game_SaveLoad.addDungeonShard(dungeonId, count);
                onOk?.Invoke();
            }, _onOpenShop);
            ui_destroy();
        }

        public void ui_btnCancel()
        {
            ui_destroy();
        }
    }
}
