/*
 * Animates and shows one prize cell in the multi-result award view. Show stores the result,
 * activates the cell and starts a coroutine. The coroutine plays the egg's "idle" then "op" with a
 * skin chosen by result type, then hides the egg, invokes onEnd and fills in the icon and count.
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
    public class Ui_CapsuleToysActivity_AwardView_Item : MonoBehaviour
    {
        [SerializeField]
        GameObject _item;
        [SerializeField]
        Image _icon;
        [SerializeField]
        Text _textNum;
        [SerializeField]
        SkeletonGraphic _aniEgg;

        /// <summary>
        /// Indexed by the result type cast to int, in the same order as the award view's skin
        /// table.
        /// </summary>
        private string[] _skinName = new string[]{ "black", "green", "blue", "red" };

        private Game_ActivityCapsuleToys.ResultData _resultData;

        public void Show(Game_ActivityCapsuleToys.ResultData resultData, System.Action onEnd)
        {
            _resultData = resultData;
            gameObject.SetActive(true);
            StartCoroutine(coShow(onEnd));
        }

        IEnumerator coShow(System.Action onEnd)
        {
            _item.SetActive(false);
            bool isFinish = false;
            string skin = _skinName[(int)_resultData.type];
            _aniEgg.Skeleton.SetSkin(skin);
            _aniEgg.gameObject.SetActive(true);
            _aniEgg.PlayAnimation("idle", false, () => { isFinish = true; });
            while (!isFinish)
            {
                yield return null;
            }
            isFinish = false;

            _aniEgg.PlayAnimation("op",false, () => { isFinish = true; });
            while (!isFinish)
            {
                yield return null;
            }

            _aniEgg.gameObject.SetActive(false);
            _item.SetActive(true);
            // onEnd fires before the icon and count are filled, but all of it happens in the same
            // frame.
            onEnd?.Invoke();

            ItemInfo itemInfo = _resultData.data._item.GetItemInfo();
            CompositeItemData data = _resultData.data._item;
            _icon.sprite = itemInfo._icon;
            _icon.SetNativeSize();

            RectTransform rt = _icon.transform as RectTransform;
            // Scales the native-size icon so its longer side becomes 128 units. For example,
            // 256x64 gives 0.5, and gold, gem or coin then drop to 0.35.
            float iconSize = 128f / CommonCode.Ex.max(rt.sizeDelta.x, rt.sizeDelta.y);
            if (data.rwType == Game_CompositeItem.eCompositeItem.gold ||
                data.rwType == Game_CompositeItem.eCompositeItem.gem ||
                data.rwType == Game_CompositeItem.eCompositeItem.coin)
            {
                iconSize *= 0.7f;
            }
            rt.localScale = new Vector3(iconSize, iconSize, iconSize);
            // A num of 0 or less shows an empty count instead of "x0".
            _textNum.textSet(_resultData.data._item.num <= 0 ? ""  : "x" + _resultData.data._item.num.ToString());
            _textNum.MyBestFit();
            _item.SetActive(true);
        }
    }
}
