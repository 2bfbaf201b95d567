/*
 * Shows a tabbed announcement window whose pages come from a JSON file read through SG_HotFix. It
 * uses the Chinese or the international list depending on the build's version type. rInst loads
 * the prefab on first use and applies the file at once. onInit applies it again and destroys the
 * window if the chosen list is switched off; otherwise it registers the window in Glb and builds
 * the tabs. ChangePage switches pages when a tab is pressed, and ui_destroy clears the
 * registration and fires onClose.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Announcement : Ui_Generic_ex
    {
        //——UI——
        [Header("——UI——")]
        [SerializeField]
        UnityEngine.UI.Button _btn;
        [SerializeField]
        GameObject _curSelBtn;
        [SerializeField]
        Text _textTitle;
        [SerializeField]
        Text _textMsg;
        [SerializeField]
        RectTransform _content;
        /// <summary>
        /// Index into both _btns and _btnCfgs for the page currently shown.
        /// </summary>
        private int _curBtnIndex;
        public Action onClose;

        /// <summary>
        /// Reports whether an instance exists without loading one, unlike rInst.
        /// </summary>
        public static bool rHasInst => _inst != null;
        private static Ui_Announcement _inst;
        public static Ui_Announcement rInst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = CommonCode.ResLoader.Load<Ui_Announcement>("ui/Ui_Announcement");
                    _inst.HotFixBreakUpCfg();
                }
                return _inst;
            }
        }
        [SerializeField]
        versionType _curVersionType;
        [SerializeField]
        public bool isOpen = true;
        #region 公告cfg
        [Serializable]
        class AnnouncementDataCfg
        {
            public string _btnName;
            public string _title;
            public string _msg;
        }

        /// <summary>
        /// JSON layout of announcement.txt: one page list and one open flag per region.
        /// </summary>
        [Serializable]
        class AnnouncementCfg
        {
            public AnnouncementDataCfg[] _cn;
            public AnnouncementDataCfg[] _international;
            public bool _cnIsOpen = true;
            public bool _internationalIsOpen = true;
        }
        /// <summary>
        /// When announcement.txt yields nothing, this serialized list and isOpen stay as set on the
        /// prefab.
        /// </summary>
        [SerializeField]
        AnnouncementDataCfg[] _curCfg;
        #endregion

        public void HotFixBreakUpCfg()
        {
              var str = SG_HotFix.Instance.SynRead("announcement.txt");
            if(str.isNotNull())
            {
                var cfg = CommonCode.JsonRW.loadStr<AnnouncementCfg>(str);
                // Picks _cn and its flag for CN version types, and _international and its flag for
                // any other.
                if(Vals.Inst._versionType.IsCNVersionType())
                {
                    _curCfg = cfg._cn;
                    isOpen = cfg._cnIsOpen;
                }
                else
                {
                    _curCfg = cfg._international;
                    isOpen = cfg._internationalIsOpen;
                }
                _curVersionType = Vals.Inst._versionType._curVersion;
            }
        }
        protected override void onInit()
        {
            HotFixBreakUpCfg();
            // A closed announcement destroys the window before it registers or builds any tabs.
            if (!isOpen)
            {
                CommonCode.Ex_GameObject.safeDestory(gameObject);
                return;
            }
            Glb<Ui_Announcement>.Inst = this;
            Init();
        }

        public override void ui_destroy()
        {
            Glb<Ui_Announcement>.Inst = null;
            // onClose runs after the Glb registration is cleared and before the base teardown.
            onClose?.Invoke();
            base.ui_destroy();
        }

        /// <summary>
        /// Buttons are cloned from the _btn template, and only for entries whose name, title and
        /// message all localize to non-empty text; _btnCfgs keeps each button's entry, so a
        /// skipped entry does not shift tabs against pages. With no entry passing, no page is
        /// shown.
        /// </summary>
        void Init()
        {
            foreach (var btn in _btns)
            {
                CommonCode.Ex_GameObject.safeDestory(btn.gameObject);
            }
            // The template is made active while cloning so the clones start active, and it is
            // hidden again after the loop.
            _btn.gameObject.SetActive(true);
            for (int i = 0; i < _curCfg.Length; i++)
            {
                if (!_curCfg[i]._btnName.local().isNull() && !_curCfg[i]._msg.local().isNull() && !_curCfg[i]._title.local().isNull())
                {
                    var obj = GameObject.Instantiate(_btn, _btn.transform.parent);
                    obj.uiText("Text").textSetLocal(_curCfg[i]._btnName, CommonCode.LangPack.rFontL);
                    _btns.Add(obj);
                    _btnCfgs.Add(_curCfg[i]);
                }
            }
            _btn.gameObject.SetActive(false);
            if (_btns.Count == 0)
            {
                return;
            }
            _curBtnIndex = 0;
            // Init shows the first tab without moving _curSelBtn; only ChangePage moves it onto a
            // tab.
            _curSelBtn.uiText("Text").textSet(_btns[_curBtnIndex].uiText("Text").text);
            _textTitle.textSetLocal(_btnCfgs[_curBtnIndex]._title, CommonCode.LangPack.rFontL);
            _textTitle.MyBestFit();
            _textMsg.textSetLocal(_btnCfgs[_curBtnIndex]._msg, CommonCode.LangPack.rFontS);
            // Content height is the sum of child heights plus spacing between neighbours only.
            // Text children count their preferredHeight and others their sizeDelta.y. Init starts
            // from 50, so children of 100 and 200 with spacing 10 give 360.
            float totalHeight = 50;
            var group = _content.GetComponent<VerticalLayoutGroup>();

            for (int i = 0; i < _content.childCount; i++)
            {
                var rect = _content.GetChild(i) as RectTransform;
                var text = rect.GetComponent<Text>();
                totalHeight += text == null ? rect.sizeDelta.y : text.preferredHeight;
                if (i + 1 < _content.childCount)
                {
                    totalHeight += group.spacing;
                }
            }
            _content.sizeDelta = new Vector2(_content.sizeDelta.x, totalHeight);
        }

        /// <summary>
        /// Parallel lists: ChangePage finds a tab by reference in _btns and reads its page from the
        /// same index of _btnCfgs.
        /// </summary>
        List<UnityEngine.UI.Button> _btns = new List<UnityEngine.UI.Button>();
        List<AnnouncementDataCfg> _btnCfgs = new List<AnnouncementDataCfg>();
        public void ChangePage(UnityEngine.UI.Button btn)
        {
            // A button not in _btns gives -1, and the call then does nothing.
            var index = _btns.IndexOf(btn);
            if (index >= 0)
            {
                _curBtnIndex = index;
                _curSelBtn.transform.position = _btns[_curBtnIndex].transform.position;
                _curSelBtn.uiText("Text").textSet(_btns[_curBtnIndex].uiText("Text").text);
                _textTitle.textSetLocal(_btnCfgs[_curBtnIndex]._title, CommonCode.LangPack.rFontL);
                _textMsg.textSetLocal(_btnCfgs[_curBtnIndex]._msg, CommonCode.LangPack.rFontS);

                // Same height sum as Init, but starting from 0: children of 100 and 200 with
                // spacing 10 give 310.
                float totalHeight = 0;
                var group = _content.GetComponent<VerticalLayoutGroup>();

                for (int i = 0; i < _content.childCount; i++)
                {
                    var rect = _content.GetChild(i) as RectTransform;
                    var text = rect.GetComponent<Text>();
                    totalHeight += text == null ? rect.sizeDelta.y : text.preferredHeight;
                    if (i + 1 < _content.childCount)
                    {
                        totalHeight += group.spacing;
                    }
                }
                _content.sizeDelta = new Vector2(_content.sizeDelta.x, totalHeight);
            }
        }
    }
}
