using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// Shows the store price of one product on the Text it sits on. Until the store reports the
    /// price a loading text is shown and the price is asked for again every second while enabled.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class IapBtnPrice : MonoBehaviour
    {
        public string _productID;

        private Coroutine _coWait;

        public string id
        {
            get { return _productID; }
            set
            {
                _productID = value;
                if (isActiveAndEnabled) OnEnable();
            }
        }

        public void OnEnable()
        {
            if (_coWait != null)
            {
                StopCoroutine(_coWait);
                _coWait = null;
            }

            if (!showPrice())
            {
                _coWait = StartCoroutine(coWaitPrice());
            }
        }

        void OnDisable()
        {
            _coWait = null;
        }

        IEnumerator coWaitPrice()
        {
            while (true)
            {
                yield return new WaitForSecondsRealtime(1f);
                if (showPrice()) break;
            }
            _coWait = null;
        }

        // false while the store has no price for the product yet
        bool showPrice()
        {
            var text = GetComponent<Text>();
            if (text == null || _productID.isNull()) return true;

            string price = Purchaser.Instance.getPrice(_productID);
            if (price.isNull())
            {
                text.textSetLocal("ui_btn_iap_getPrice");
                text.MyBestFit();
                return false;
            }

            text.textSet(price);
            text.MyBestFit();
            return true;
        }
    }
}
