/*
 * A detail box for one skin, showing name, description, icon, equip-type label, quality header and
 * lock state, filled from a slot's _userData save string. One Show overload takes a
 * Ui_SkinChange_Slot and the other a Ui_Skinpack_Slot. The second can give the slot icon a glow
 * material, remembering the old one so CancelLastMat can restore it on Hide or the next pack Show.
 * ui_btnlock flips the lock flag and writes the rebuilt string back into Game_SaveLoad.rSkins. It
 * then refreshes the parent panel and drops the old string from the breakup selection.
 */
using UnityEngine;
using CommonCode;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_SkinChange_explainBox : MonoBehaviour
    {
        public Image mImageSkin;
        public Image mImageShadow;
        public Text mTextName;
        public Text mTextDesc;
        public Text mTextFunctionDesc;
        public Image mLock;
        public Image mUnlcok;
        public Image mBackTitle;
        public Text mNormalTextName;
        public Text mNormalFunctionDesc;
        public GameObject mNormalTopRoot;
        public GameObject mSuitTopRoot;


        /// <summary>
        /// Current save string; it is replaced after each lock toggle so a second toggle searches
        /// for the updated entry.
        /// </summary>
        string _strData;
        Game_ItemSkin_Save _slotSave;
        Game_ItemSkin _slotItem;

        void Start()
        {
        }

        public void Hide()
        {
            CancelLastMat();
            this.gameObject.to(false);
        }

        public void Show(Ui_SkinChange_Slot slots, bool _isHightLight)
        {
            if (slots == null) return;
            this.gameObject.to(true);
            _strData = slots._userData as string;
            // Element 0 is the skin key for getSkinPfb, and element 1 is the save part parsed by
            // loadStr.
            var skinData = _strData.toItemData();
            _slotSave = Game_ItemSkin_Save.loadStr(skinData[1]);
            _slotItem = Ui_SkinChange.getSkinPfb(skinData[0]);
            CommonCode.Ex.textSetLocal(mTextName, _slotItem.rGameName, CommonCode.LangPack.rFontL);
            CommonCode.Ex.textSetLocal(mNormalTextName, _slotItem.rGameName, CommonCode.LangPack.rFontL);
            CommonCode.Ex.textSetLocal(mTextDesc, _slotItem.rDesc, LangPack.rFontS);
            TextBestFitExtention.MyBestFit(mTextDesc);
            mImageSkin.sprite = _slotItem.rIcon;
            mImageShadow.sprite = _slotItem.rIcon;
            SetTypeFunction(_slotItem._EquipType);
            mImageSkin.SetNativeSize();
            mImageShadow.SetNativeSize();
            mLock.gameObject.SetActive(_slotSave._isLocked);
            mUnlcok.gameObject.SetActive(!_slotSave._isLocked);
            // Normal quality shows the normal header and masterwork the suit header; any other
            // quality shows neither.
            mNormalTopRoot.SetActive(_slotItem.Quality == eSkinQuality.normal);
            mSuitTopRoot.SetActive(_slotItem.Quality == eSkinQuality.masterwork);
        }

        /// <summary>
        /// Maps the equip type to a language key; unlisted types leave the key empty for both
        /// labels.
        /// </summary>
        private void SetTypeFunction(eSkinEquipType _skineType)
        {

            string _fuctionLangKey = "";
            switch (_skineType)
            {
                case eSkinEquipType.feet:
                    _fuctionLangKey = "ui_skintype_shoes";
                    break;
                case eSkinEquipType.body:
                    _fuctionLangKey = "ui_skintype_necklace";
                    break;
                case eSkinEquipType.head:
                    _fuctionLangKey = "ui_skintype_ear";
                    break;
                case eSkinEquipType.misc:
                    _fuctionLangKey = "ui_skintype_wing";
                    break;
                default:
                    break;
            }

            CommonCode.Ex.textSetLocal(mTextFunctionDesc, _fuctionLangKey, CommonCode.LangPack.rFontL);
            CommonCode.Ex.textSetLocal(mNormalFunctionDesc, _fuctionLangKey, CommonCode.LangPack.rFontL);

        }
        /// <summary>
        /// Both branches find the current string in rSkins, reparse the save, set the flag and
        /// rebuild the string with updateSaveData. They differ only in the flag value. A found
        /// index is overwritten in place; otherwise the old entry is deleted and the new one added
        /// through the save helpers.
        /// </summary>
        public void ui_btnlock()
        {
            if (_slotSave == null) return;
            string stryData = _strData;
            if (_slotSave._isLocked)
            {
                object[] datas = Game_SaveLoad.rSkins;
                int index = datas.findIndex((val) => val == stryData);
                var skinData = _strData.toItemData();
                _slotSave = Game_ItemSkin_Save.loadStr(skinData[1]);
                _slotSave._isLocked = false;
                string newData = Game_ItemSkin.updateSaveData(stryData, _slotSave);
                if (index < 0)
                {
                    Game_SaveLoad.delSkinItem(stryData);
                    Game_SaveLoad.addSkinItem(newData);
                }
                else
                    Game_SaveLoad.rSkins[index] = newData;
                mLock.gameObject.SetActive(_slotSave._isLocked);
                mUnlcok.gameObject.SetActive(!_slotSave._isLocked);
                _strData = newData;
            }
            else
            {
                object[] datas = Game_SaveLoad.rSkins;
                int index = datas.findIndex((val) => val == stryData);
                var skinData = _strData.toItemData();
                _slotSave = Game_ItemSkin_Save.loadStr(skinData[1]);
                _slotSave._isLocked = true;
                string newData = Game_ItemSkin.updateSaveData(stryData, _slotSave);
                if (index < 0)
                {
                    Game_SaveLoad.delSkinItem(stryData);
                    Game_SaveLoad.addSkinItem(newData);
                }
                else
                    Game_SaveLoad.rSkins[index] = newData;
                mLock.gameObject.SetActive(_slotSave._isLocked);
                mUnlcok.gameObject.SetActive(!_slotSave._isLocked);
                _strData = newData;
            }
            // Runs only when a Ui_SkinChange instance exists. The pre-toggle string is removed
            // from the breakup selection because it no longer matches the stored entry.
            if (Glb<Ui_SkinChange>.hasInst)
            {
                Glb<Ui_SkinChange>.Inst.refresh();
                Glb<Ui_SkinChange>.Inst.mSkinBreakUp.sellList.Remove(stryData);
            }
        }

        /// <summary>
        /// Pack slot whose icon material may currently be swapped for the glow.
        /// </summary>
        private Ui_Skinpack_Slot mLastSlot;
        public void Show(Ui_Skinpack_Slot _slots, bool _isHightLight)
        {
            if (_slots == null) return;
            // Restores the previous slot's material before another slot takes its place.
            if (mLastSlot != null)
            {
                CancelLastMat();
            }
            mLastSlot = _slots;
            this.gameObject.to(true);
            _strData = _slots._userData as string;
            var skinData = _strData.toItemData();
            _slotSave = Game_ItemSkin_Save.loadStr(skinData[1]);
            _slotItem = Ui_SkinChange.getSkinPfb(skinData[0]);
            CommonCode.Ex.textSetLocal(mTextName, _slotItem.rGameName, CommonCode.LangPack.rFontL);
            CommonCode.Ex.textSetLocal(mNormalTextName, _slotItem.rGameName, CommonCode.LangPack.rFontL);
            CommonCode.Ex.textSetLocal(mTextDesc, _slotItem.rDesc, LangPack.rFontS);
            TextBestFitExtention.MyBestFit(mTextDesc);
            mImageSkin.sprite = _slotItem.rIcon;
            mImageShadow.sprite = _slotItem.rIcon;
            mImageSkin.SetNativeSize();
            mImageShadow.SetNativeSize();
            SetTypeFunction(_slotItem._EquipType);
            mNormalTopRoot.SetActive(_slotItem.Quality == eSkinQuality.normal);
            mSuitTopRoot.SetActive(_slotItem.Quality == eSkinQuality.masterwork);
            mLock.gameObject.SetActive(_slotSave._isLocked);
            mUnlcok.gameObject.SetActive(!_slotSave._isLocked);

            if (_isHightLight)
            {
                // The original material is saved first, then the glow is applied and tinted with
                // the slot's quality color through _TintColor.
                m_lastMat = mLastSlot._icon.material;
                Material mat = ResLoader.Load<Material>("uiItemGlow");
                if (mLastSlot._icon.material == mLastSlot._icon.material)
                {
                    mLastSlot._icon.material = mat;
                    mLastSlot._icon.material.SetColor("_TintColor", mLastSlot._qualityColor);
                }
            }
        }
        /// <summary>
        /// Material to put back on mLastSlot's icon.
        /// </summary>
        Material m_lastMat;
        /// <summary>
        /// Restores only when both slot and material are set, then clears both, so repeated calls
        /// do nothing.
        /// </summary>
        private void CancelLastMat()
        {
            if (mLastSlot != null && m_lastMat != null)
                mLastSlot._icon.material = m_lastMat;
            mLastSlot = null;
            m_lastMat = null;
        }
    }
}
