/*
 * Shows one level tile of a privilege package as unlocked, buyable or locked, and starts its
 * purchase. Every enabled tile subscribes to a static refresh action, so a completed purchase from
 * any tile refreshes all of them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using TMPro;

namespace JalmeDex
{
    public class Ui_Shop_PrivilegePackageItem : MonoBehaviour
    {
        [SerializeField] PrivilegePackageIapConfig.ePrivilegePackageType _type;
        [SerializeField] int _lv;

        [SerializeField] CustomUiState _uiState;
        [SerializeField] IapBtnPrice _iapCost;
        [SerializeField] Text _textDesc;

        [SerializeField] ui_accumulatedPayCost _accumulatedPayCost;

        /// <summary>
        /// Static, so it is shared by every instance; OnDisable unsubscribes so that disabled tiles
        /// are not refreshed.
        /// </summary>
        static Action _onRefresh;
        public void OnEnable()
        {
            Refresh();

            _onRefresh += Refresh;
        }

        void OnDisable()
        {
            _onRefresh -= Refresh;
        }

        public void Refresh()
        {
            var privilegeLv = PrivilegePackageIapConfig.instance.GetPrivilegeLv(_type);
            var packageData = PrivilegePackageIapConfig.instance.GetPackageData(_type, _lv);
            // Example with owned level 2: tiles 1 and 2 show "unlock", tile 3 shows "buy" with its
            // accumulated-pay cost refreshed, and tile 4 and above show "lock".
            if (privilegeLv >= _lv)
            {
                _uiState.Change("unlock");
            }
            else if (privilegeLv + 1 == _lv)
            {
                _uiState.Change("buy");
                _accumulatedPayCost._iapId = packageData.rIapId;
                _accumulatedPayCost.Refresh();
            }
            else
            {
                _uiState.Change("lock");
            }

            _iapCost.id = packageData.rIapId;
            _iapCost.enabled = true;

            _textDesc.textSetLocal(packageData._langDesc);
            _textDesc.MyBestFit();
        }

        public void BtnBuy()
        {
            PrivilegePackageIapConfig.instance.Purchase(_type, (string iapId) =>
            {
                _onRefresh?.Invoke();
            });
        }
    }
}
