/*
 * Panel for the sign-in activity. Each time it is enabled, it records a sign-in on the activity
 * config, shows the activity time and fills the day slots from the config's sign-in list. The day
 * slots call back into ShowAwardPanel after a successful claim. That method builds the reward
 * popup for one day, and HideAwardPanel closes it together with any item description it opened.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SignInActivity : MonoBehaviour
    {
        [SerializeField] Text _textTime;
        [SerializeField] Ui_SignInActivity_Item[] _items;
        [SerializeField] GameObject _awardPanel;
        [SerializeField] Text _awardPanelTitle;
        [SerializeField] GameObject _awardItem;
        /// <summary>
        /// The item description opened from the award popup. It is kept so a second tap replaces it
        /// and closing the popup destroys it.
        /// </summary>
        private Game_Cell _descView;

        void OnEnable()
        {
            Show();
        }

        void OnDisable()
        {
            Game_ExFunc.closeAllDesc();
        }

        public void Show()
        {
            Game_ActivitySignIn mData = Vals_GameActivity.Inst.rSignInCfg;
            // SignIn is called before the slots are drawn, so each slot reads the status after
            // today's sign-in.
            mData.SignIn();
            Ex.textSet(_textTime, mData.GetStrActivityTime(), null);
            
            // All slots are hidden first. A slot stays hidden when the config has no entry at its
            // index, or when the entry is null.
            foreach (var item in _items)
            {
                item.gameObject.SetActive(false);
            }

            for (int i = 0; i < _items.Length; ++i)
            {
                if (i >= mData._signInCfg.Length)
                {
                    break;
                }

                if (mData._signInCfg[i] != null)
                {
                    _items[i].Show(mData._signInCfg[i]);
                }
            }
        }

        public void ShowAwardPanel(SignInCfg data)
        {
            // Open descriptions are closed before the popup is rebuilt, so none stays over it.
            Game_ExFunc.closeAllDesc();
            Ex.textSet(_awardPanelTitle, string.Format(Ex.local("ui_signInActivity_awardPanelTitle"), data._signInDays), null);
            _awardPanelTitle.MyBestFit();
            _awardItem.gameObject.SetActive(true);
            Image icon = _awardItem.uiImage("icon");
            Text num = _awardItem.uiText("num");
            Button itemClickBtn = icon.GetComponent<Button>();
            // The popup icon is reused for every claim. Clearing old listeners stops earlier
            // rewards' description handlers from firing.
            itemClickBtn.onClick.RemoveAllListeners();
            if (data._item.rwType != Game_CompositeItem.eCompositeItem.headPortrait)
            {
                icon.sprite = data._item.GetIcon();
                icon.SetNativeSize();
                // Only plain items get a tap that opens a description. A new tap destroys the
                // previous description before opening the next one.
                if (data._item.rwType == Game_CompositeItem.eCompositeItem.item)
                {
                    icon.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                    itemClickBtn.onClick.AddListener(()=>
                    {
                        if (_descView)
                        {
                            _descView.gameObject.safeDestory();
                        }
                        _descView = Game_ExFunc.popItemDesc(data._item.itemID, "shop");
                    });
                }
                else if(data._item.rwType == Game_CompositeItem.eCompositeItem.gem)
                {
                    icon.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                }
                else
                {
                    icon.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                }
                // The amount is shown through num.max(1).
                Ex.textSet(num, $"x{data._item.num.max(1)}", null);
            }
            else
            {
                // Avatar rewards use the avatar sprite at a fixed 166×166 size and show no amount.
                Vals_HeadPortrait.HeadPortraitData playerHead =
                    Vals_HeadPortrait.Inst.GetData(data._item.itemID);
                if (playerHead == null)
                {
                    // If the avatar id is unknown, this hides the whole sign-in panel (not just
                    // the popup) and returns without opening the popup.
                    gameObject.SetActive(false);
                    return;
                }
                icon.rectTransform.sizeDelta = new Vector2(166f, 166f);
                icon.sprite = playerHead._spriteIcon;
                icon.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
                Ex.textSet(num, "", null);
            }
            _awardPanel.gameObject.SetActive(true);
        }
        
        public void HideAwardPanel()
        {
            if (_descView)
            {
                _descView.gameObject.safeDestory();
            }
            _awardPanel.gameObject.SetActive(false);
        }
    }
}
