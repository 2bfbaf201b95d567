using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using texts = CommonCode.Ex;

namespace JalmeDex
{
    public class Ui_RebelGift_BoxItem : MonoBehaviour
    {
        [SerializeField] private Ui_RebelGift _root;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _icon2;
        [SerializeField] private Image _title;
        [SerializeField] private Image _genIcon;
        [SerializeField] private Text _textTitle;
        [SerializeField] private float _tweenTime = 0.2f;
        [SerializeField] private AnimationCurve _ScaleCurve = null;
        [SerializeField] Material _mat;
        [SerializeField] private Text _textRare;
        private string _data;
        private Material _matInst;
        private bool _isRare;
        public bool rRare => _isRare;

        private void OnDisable()
        {
            transform.GetComponent<RectTransform>().DOKill(false);
        }

        private void OnDestroy()
        {
            if (_matInst != null)
                Destroy(_matInst);
        }

        public void Init(Sprite icon, Sprite bookIcon, string title, string data,  bool isRare, int qality, int count = -1, float scale = 2, bool isMaterial = true)
        {
            _data = data;
            _isRare = isRare;
            _icon.sprite = icon;
            _icon.SetNativeSize();
            _icon.transform.localScale = new Vector3(scale, scale, scale);

            _icon2.sprite = icon;
            _icon2.SetNativeSize();
            _icon2.transform.localScale = new Vector3(scale, scale, scale);

            if (bookIcon == null)
            {
                _genIcon.gameObject.SetActive(false);
            }
            else
            {
                _genIcon.sprite = bookIcon;
                _genIcon.SetNativeSize();
                _genIcon.gameObject.SetActive(true);
            }

            if (!isMaterial)
            {
                _icon.material = null;
            }
            else
            {
                if (_matInst == null)
                    _matInst = new Material(_mat);
                _icon.material = _matInst;
                _icon.material.SetColor("_TintColor", Vals.Inst._itemQuaColorBright[qality]);
            }

            texts.textSetLocal(_textTitle, title, LangPack.rFontS);
            _textRare.gameObject.SetActive(isRare);
            _textTitle.color = Vals.Inst._itemQuaColorBright[qality];
            _title.color = Vals.Inst._itemQuaColorDark[qality];
            transform.localScale = Vector3.zero;
        }

        public void TweenAni()
        {
            transform.GetComponent<RectTransform>().DOKill(false);
            
            if (!_isRare)
            {
#if RESDEF_IL2CPP|| UNITY_EDITOR
                transform.DOScale(Vector3.one, _tweenTime).SetUpdate(true);
#else
            transform.DOScale(Vector3.one, _tweenTime).SetUpdate(true);
#endif
                Ex.fmod_play("", Vals_Audio.Inst["onRebelGiftOpenItem"]);
            }
            else
            {
                transform.localScale = Vector3.one;
                float tt = _tweenTime * 2;
#if RESDEF_IL2CPP|| UNITY_EDITOR
                transform.DOLocalRotate(new Vector3(0, 0, -20f.rand()), tt).SetEase(Ease.OutQuad).SetUpdate(true);
                transform.DOScale(0, tt).SetEase(_ScaleCurve).SetUpdate(true);
#else
            transform.DOLocalRotate(new Vector3(0, 0, -20f.rand()), tt).SetEase(Ease.OutQuad).SetUpdate(true);
            transform.DOScale(0, tt).SetEase(_ScaleCurve).SetUpdate(true);
#endif
                (tt * 0.5f).delayCallAbsLite(() =>
                {
#if RESDEF_IL2CPP|| UNITY_EDITOR
                    Camera.main.DOShakePosition(50, 3, 10, 90, true).SetUpdate(true);
#else
                Camera.main.DOShakePosition(50,3,10,90,true).SetUpdate(true);
#endif
                });

                Ex.fmod_play("", Vals_Audio.Inst["onRebelGiftOpenRare"]);
            }
        }

        public void ui_btnClick()
        {
            if (_data.isNull())
                return;
            var pre = _root._descView;
            _root._descView = Game_ExFunc.popItemDesc(_data, "shop", null, true, 1);
            if (_root._descView != pre && pre)
                pre.gameObject.safeDestory();
        }
    }
}
