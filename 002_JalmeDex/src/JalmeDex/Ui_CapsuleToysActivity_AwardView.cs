/*
 * Presents the prizes of one draw. Show stops leftover coroutines, hides every sub-panel, stores
 * onEnd and picks the single view for one result or the multi view for more. The single view runs
 * a coroutine that plays the egg's "in" then "op", shows the item description and enables OK after
 * 0.5 real seconds. The multi view gives each result a pooled cell that animates on its own and
 * enables OK when it finishes. Hide closes the view and invokes the stored onEnd.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;

namespace JalmeDex
{
    public class Ui_CapsuleToysActivity_AwardView : MonoBehaviour
    {
        [SerializeField]
        GameObject _oneView;
        [SerializeField]
        GameObject _tenView;
        [SerializeField]
        GameObject _showItem;
        [SerializeField]
        Text _showItemName;
        [SerializeField]
        Text _showItemDesc;
        [SerializeField]
        Image _showItemIcon;
        [SerializeField]
        Text _showItemTextNum;
        [SerializeField]
        Ui_CapsuleToysActivity_AwardView_Item _item;
        [SerializeField]
        GameObject _btnOk;
        [SerializeField]
        SkeletonGraphic _aniEgg;

        /// <summary>
        /// Indexed by the result type cast to int, so type 0 uses "black" and type 3 uses "red".
        /// </summary>
        private string[] _skinName = new string[] { "black", "green", "blue", "red" };

        /// <summary>
        /// Cloned cells stay in this list across Show calls and are reused, so the pool only grows.
        /// </summary>
        private List<Ui_CapsuleToysActivity_AwardView_Item> _itemList = new List<Ui_CapsuleToysActivity_AwardView_Item>();

        System.Action _onEnd;

        public void Show(List<Game_ActivityCapsuleToys.ResultData> resultData, System.Action onEnd)
        {
            // Stops a single-result sequence still running from an earlier Show before the panels
            // are reset.
            StopAllCoroutines();
            _oneView.gameObject.SetActive(false);
            _showItem.gameObject.SetActive(false);
            _tenView.gameObject.SetActive(false);

            // The prototype cell stays hidden; only its clones are shown.
            _item.gameObject.SetActive(false);
            gameObject.SetActive(true);
            _onEnd = onEnd;
            // One result takes the single view; two or more take the multi view.
            if (resultData.Count <= 1)
            {
                ShowOne(resultData);
            }
            else
            {
                ShowTen(resultData);
            }
        }

        private void ShowOne(List<Game_ActivityCapsuleToys.ResultData> resultData)
        {
            StartCoroutine(coShowOne(resultData));
        }

        void ShowTen(List<Game_ActivityCapsuleToys.ResultData> resultData)
        {
            _tenView.gameObject.SetActive(true);
            _btnOk.gameObject.SetActive(false);

            foreach (var item in _itemList)
            {
                item.gameObject.SetActive(false);
            }

            for (int i = 0; i < resultData.Count; i++)
            {
                // The pool grows only when needed. For example, a first 10-result draw clones 10
                // cells, and a later 10-result draw reuses them. Cells beyond the current count
                // stay hidden from the loop above.
                if (i >= _itemList.Count)
                {
                    var itemAdd = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(itemAdd);
                }

                // Every cell gets the same callback, so OK appears as soon as the first cell
                // finishes.
                _itemList[i].Show(resultData[i], () =>
                {
                    _btnOk.gameObject.SetActive(true);
                });
            }
        }

        IEnumerator coShowOne(List<Game_ActivityCapsuleToys.ResultData> resultData)
        {
            _btnOk.gameObject.SetActive(false);
            _oneView.gameObject.SetActive(true);

            bool isFinish = false;
            string skin = _skinName[(int)resultData[0].type];
            _aniEgg.Skeleton.SetSkin(skin);
            _aniEgg.gameObject.SetActive(true);
            _aniEgg.PlayAnimation("in",false,()=> { isFinish = true; });
            // PlayAnimation reports completion through the callback, and the loop checks the flag
            // once per frame until it is set.
            while (!isFinish)
            {
                yield return null;
            }
            isFinish = false;

            _aniEgg.PlayAnimation("op", false, () => { isFinish = true; });
            while (!isFinish)
            {
                yield return null;
            }

            _aniEgg.gameObject.SetActive(false);
            ShowDesc(resultData[0].data._item);
            // A real-time wait lets the delay pass even when the game's time scale is near zero.
            yield return new WaitForSecondsRealtime(0.5f);
            _btnOk.gameObject.SetActive(true);
        }

        public void ShowDesc(CompositeItemData data)
        {
            ItemInfo itemInfo = data.GetItemInfo();
            _showItemIcon.sprite = itemInfo._icon;
            _showItemIcon.SetNativeSize();
            _showItemName.textSetLocal(itemInfo._name);
            _showItemName.MyBestFit();
            _showItemTextNum.textSet("x" + data.num.ToString());
            _showItemTextNum.MyBestFit();
            _showItemDesc.textSetLocal(itemInfo._desc);
            _showItemDesc.MyBestFit();
            _showItem.gameObject.SetActive(true);
        }

        /// <summary>
        /// The onEnd stored by Show runs on every Hide. From the activity panel, that refreshes the
        /// prize groups.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            _onEnd?.Invoke();
        }
    }
}
