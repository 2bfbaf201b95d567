/*
 * Keeps a UI Text's font in step with the language pack. It registers under a per-instance ID
 * while enabled and applies the pack's large or small font on enable, on Start and whenever
 * OnChangeLangeuage is called.
 */
using CommonCode;
using Shimmer;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Season2 {
    public class LangPack_FontComp : MonoBehaviour
    {
        [SerializeField]
        private bool _useFontL = false;
        [SerializeField]
        private bool _bestFit = false;
        private Text _target = null;
        private long _guid;

        /// <summary>
        /// Fetches the Text lazily, so localize works no matter which Unity callback reaches it
        /// first.
        /// </summary>
        private Text txt
        {
            get
            {
                if(this._target == null)
                {
                    this._target = this.GetComponent<Text>();
                }
                return this._target;
            }
        }

        void Awake()
        {
            //注册id
            _guid = GlobalClientID.GetID();
        }

        void OnEnable()
        {
            LangPack.AddLangPack_FontComp(_guid, this);
            localize();
        }
        void OnDisable()
        {
            LangPack.RemoveLangPack_FontComp(_guid);
        }

        public void OnChangeLangeuage()
        {
            localize();
        }

        void Start()
        {
            localize();
        }
        private void localize()
        {
            if (txt == null)
            {
                return;
            }
            Font targetFont = _useFontL ? LangPack.rFontL : LangPack.rFontS;
            //语言包没有初始化字体等信息
            if (targetFont == null)
            {
                return;
            }
            if (txt.font != targetFont)
            {
                txt.font = targetFont;
            }
            if(_bestFit)
            {
                // Passes _target directly; the txt check above has already filled it.
                TextBestFitExtention.MyBestFit(_target);
            }
        }
    }
}
