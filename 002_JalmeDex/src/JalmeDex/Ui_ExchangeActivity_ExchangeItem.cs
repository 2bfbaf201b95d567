/*
 * One row of the exchange list; its button passes the row's config index back to the list.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_ExchangeActivity_ExchangeItem : MonoBehaviour
    {
        public Ui_ExchangeActivity_Exchange _root;
        public Text _textName;
        public Image _icon;
        public Image _consumeIcon;
        public Text _consumeCount;
        public Text _textResidueCount;
        public Text _awardNum;
        public Button _btnExchange;
        /// <summary>
        /// Assigned by Ui_ExchangeActivity_Exchange.Refresh, so it is hidden from the inspector.
        /// </summary>
        [HideInInspector]
        public int _index;

        public void ui_btnOnExchange()
        { _root.OnBtnExchange(_index); }
    }
}
