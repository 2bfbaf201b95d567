/*
 * One day slot of the sign-in activity. Show stores the day's config and calls Refresh. Refresh
 * asks the activity for the day's status and picks the received, sign-in or not-yet button from
 * it. It then draws the reward icon and amount by reward type and dims colors once the day has
 * been claimed. BtnSignIn claims the day, grants and saves the reward, redraws and asks the parent
 * panel to show the award popup.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SignInActivity_Item : MonoBehaviour
    {
        [SerializeField] Ui_SignInActivity _root;
        [SerializeField] Image _icon;
        [SerializeField] Text _textDesc;
        [SerializeField] Text _textNum;
        [SerializeField] Text[] _btnDesc;
        /// <summary>
        /// Each color array is indexed 0 for unclaimed and 1 for claimed (status -1).
        /// </summary>
        [SerializeField] Color[] _iconColor;
        [SerializeField] Color[] _textDescColor;
        [SerializeField] Color[] _numColor;
        [SerializeField] GameObject _receivedBtn;
        [SerializeField] GameObject _signInBtn;
        [SerializeField] GameObject _noSignInBtn;

        public Sprite _gold;
        public Sprite _gem;
        public Sprite _coin;
        [HideInInspector] public SignInCfg _data;

        public void Show(SignInCfg data)
        {
            _data = data;
            Refresh();
        }
        
        public void Refresh()
        {
            // Only -1, 1 and 0 map to a button. Any other value leaves all three buttons hidden.
            int status = Vals_GameActivity.Inst.rSignInCfg.IsCanSignIn(_data._signInDays);
            _receivedBtn.gameObject.SetActive(status == -1);
            _signInBtn.gameObject.SetActive(status == 1);
            _noSignInBtn.gameObject.SetActive(status == 0);

            if (_textDesc)
            {
                // The description text is hidden by default and shown only for avatar rewards.
                _textDesc.gameObject.SetActive(false);
            }

            if (_data._item.rwType == Game_CompositeItem.eCompositeItem.gold)
            {
                _icon.sprite = _gold;
                _icon.SetNativeSize();
                _icon.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                Ex.textSet(_textNum, $"x{_data._item.num}", null);
            }
            else if(_data._item.rwType == Game_CompositeItem.eCompositeItem.gem)
            {
                _icon.sprite = _gem;
                _icon.SetNativeSize();
                _icon.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                Ex.textSet(_textNum, $"x{_data._item.num}", null);
            }
            else if(_data._item.rwType == Game_CompositeItem.eCompositeItem.coin)
            {
                _icon.sprite = _coin;
                _icon.SetNativeSize();
                _icon.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                Ex.textSet(_textNum, $"x{_data._item.num}", null);
            }
            else if (_data._item.rwType == Game_CompositeItem.eCompositeItem.item)
            {
                // If the item id has no prefab, the slot hides itself and returns before colors
                // and labels are set.
                Game_Item item = Game_Item.getPfb(_data._item.itemID);
                if (item == null)
                {
                    gameObject.SetActive(false);
                    return;
                }
                _icon.sprite = item.rIcon;
                _icon.SetNativeSize();
                _icon.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                // A single item shows only its localized name. Larger stacks append the amount,
                // for example "name x3".
                if (_data._item.num > 1)
                {
                    Ex.textSet(_textNum, $"{Ex.local(item.rGameName)}x{_data._item.num}", null);
                }
                else
                {
                    Ex.textSet(_textNum, $"{Ex.local(item.rGameName)}", null);
                }
            }
            else if(_data._item.rwType == Game_CompositeItem.eCompositeItem.headPortrait)
            {
                // If the avatar id is unknown, the slot hides itself, the same as for a missing
                // item.
                Vals_HeadPortrait.HeadPortraitData playerHead =
                    Vals_HeadPortrait.Inst.GetData(_data._item.itemID);
                if (playerHead == null)
                {
                    gameObject.SetActive(false);
                    return;
                }
                _icon.rectTransform.sizeDelta = new Vector2(166f, 166f);
                _icon.sprite = playerHead._spriteIcon;
                _icon.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                Ex.textSet(_textNum, "", null);

                Ex.textSetLocal(_textDesc, "ui_limitedHead", null);
                _textDesc.MyBestFit();
                _textDesc.gameObject.SetActive(true);
            }

            _icon.color = (status != -1) ? _iconColor[0] : _iconColor[1];
            if (_textDesc != null)
            {
                _textDesc.color = (status != -1) ? _textDescColor[0] : _textDescColor[1];
            }

            _textNum.color = (status != -1) ? _numColor[0] : _numColor[1];

            foreach (var item in _btnDesc)
            {
                Ex.textSet(item, string.Format(Ex.local("ui_theDay"), _data._signInDays), null);
                item.MyBestFit();
            }

            _textNum.MyBestFit();
            // Reactivates the slot, because an earlier Refresh may have hidden it after a failed
            // lookup.
            gameObject.SetActive(true);
        }

        public void BtnSignIn()
        {
            // The status is checked again at press time, so a stale button cannot claim a day that
            // is not open.
            int status = Vals_GameActivity.Inst.rSignInCfg.IsCanSignIn(_data._signInDays);
            if (status != 1)
            {
                return;
            }

            // The reward is granted only if the activity accepts the claim. The item is added
            // before saving so the save includes it, and Refresh then shows the received state
            // before the popup opens.
            if(Vals_GameActivity.Inst.rSignInCfg.SetSignInData(_data._signInDays))
            {
                Game_CompositeItem.AddItem(_data._item);
                Game_SaveLoad.save(false, null, null);
                Refresh();
                _root.ShowAwardPanel(_data);
            }
        }

        public void ShowItemDesc()
        {
            if (_data._item.rwType == Game_CompositeItem.eCompositeItem.item)
            {
                _data._item.ShowItemDesc("shop");
            }
            else
            {
                _data._item.ShowNotItemDesc();
            }
        }
    }
}
