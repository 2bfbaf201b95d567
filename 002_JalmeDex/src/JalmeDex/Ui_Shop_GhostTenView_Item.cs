/*
 * Lays out and animates one card of the batch reveal. It picks the icon, colours, material and
 * effect for special or normal entities and flies the card to its grid slot. It calls onFinish
 * when its rotation tween ends, which lets the parent view show the next card. Level 6 cards get a
 * longer animation that scales the card and shakes the camera, plus a different sound. Clicking
 * the card opens the single-entity view on _root.
 */
using UnityEngine;
using Season2;
using DG.Tweening;
using UnityEngine.UI;
using System;
using FMODUnity;
using CommonCode;
using Object = UnityEngine.Object;

namespace JalmeDex
{
    public class Ui_Shop_GhostTenView_Item : MonoBehaviour
    {
        [SerializeField] Ui_Shop_GhostPackDesc _root;
        [SerializeField] Image _icon;
        [SerializeField] Image _bg;
        [SerializeField] Text _textLv;
        [SerializeField] Material _material;
        [SerializeField] Material _specialMaterial;
        [SerializeField] GameObject _fx;
        [SerializeField] GameObject _fxSpecial;
        [SerializeField] Color[] _bgColor;
        [SerializeField] Color[] _lvColor;

        [SerializeField] AnimationCurve _ScaleCurve;
        [HideInInspector]
        public CavalierEntity _entity;
        public void Show(CavalierEntity entity, int index,System.Action onFinish)
        {
            _entity = entity;

            
            gameObject.SetActive(true);

            if (entity.special) {
                var special = SingletonConfig<Season2Config>.instance.GetSpecialDesignByName (entity.name);
                _icon.sprite = special.icon;
            } else {
                _icon.sprite = SingletonConfig<Season2Config>.instance.GetGhostIcon(entity.iconIndex, entity.nameSet.mainP);	
            }

            _bg.color = entity.special ? _bgColor [1] : _bgColor [0];
            _textLv.color = entity.special ? _lvColor [1] : _lvColor [0];
            _icon.material = entity.special ? _specialMaterial : _material;
            _fxSpecial.gameObject.SetActive(entity.special);
            _fx.gameObject.SetActive(!entity.special);

            Ex.textSet(_textLv, $"Lv:{entity.lv}");
            _textLv.MyBestFit();
            _icon.SetNativeSize();
            
            var isSuperId = entity.lv == 6;
            
            // Level 6 cards animate over 1 second and all others over 0.2 seconds. Every tween
            // uses SetUpdate(true), so a paused time scale does not stall the sequence.
            var time = isSuperId ? 1f :0.2f;
            //播放音效 动画等等 显示在这
            //需要这里面获取到这次抽取的。然后开始播放动画 播放完后就进行下一个显示
            
            var root = GetComponent<RectTransform>();
            root.DOKill();
            root.anchoredPosition = Vector3.zero;
            var rPos = new Vector3();
            
            var x = 300f;
            var y = 160f;
            
            //根据index 插入到某个位置
            rPos.x = x * ((index % 5))- x *2;
            rPos.y = y - (index / 5) * y * 2;

            // The card starts mirrored through the parent's origin from where it sits, so it
            // travels across to its slot.
            root.localPosition = transform.localPosition*-1;
            // Only this tween's completion releases the parent's wait, so its duration sets the
            // pace of the reveal.
            root.DOLocalRotate(new Vector3(0,0, -Ex.rand(20f)), time).SetEase(Ease.InExpo).OnComplete(()=>
            {
                onFinish?.Invoke();
            }).SetUpdate(true);
            
            
            if (isSuperId)
            {
                
                //播放特殊音效
                
                
                root.DOAnchorPos(rPos, time*0.5f).SetEase(Ease.OutExpo).SetUpdate(true);
                // The scale follows _ScaleCurve towards 0 over the full duration while the move
                // takes half of it; the camera shake fills the second half.
                root.DOScale(0, time).SetEase(_ScaleCurve).SetUpdate(true);

                Ex.delayCallAbsLite(time*0.5f, () =>
                {
                    Camera.main.DOShakePosition(time*0.5f,3,10).SetUpdate(true);
                });

                
                Ex.fmod_play("" , Vals_Audio.Inst["onOpenTen_show_super"]);
            }
            else
            {
                root.DOAnchorPos(rPos, time).SetEase(Ease.InExpo).SetUpdate(true);
                
                Ex.fmod_play("" , Vals_Audio.Inst["onOpenTen_show"]);
            }
        }

        public void ui_btnShow()
        {
            _root.ShowOneView(_entity);
        }
    }
}
