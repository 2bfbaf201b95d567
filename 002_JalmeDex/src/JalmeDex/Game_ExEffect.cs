/*
 * Adds an enchant overlay to UI Images through a singleton loaded on first access. SetEnchant
 * clones a target Image once, gives the clone the material and colour of the SpriteRenderer on
 * _enchant_ui's loaded object, and keeps it keyed by the target. Later calls reuse that clone,
 * passing on the visibility flag and copying the target's current sprite.
 */
using System.Collections.Generic;
using CommonCode;
using Spine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Game_ExEffect : MonoBehaviour
    {
        static Game_ExEffect _exEffect = null;

        public static Game_ExEffect Inst
        {
            get
            {
                if (_exEffect == null)
                {
                    if (_exEffect == null)
                    {
                        // Loaded through ResLoader under "ExEffect" only while no instance is
                        // cached.
                        _exEffect = ResLoader.Load<Game_ExEffect>("ExEffect");
                    }
                    return _exEffect;
                }
                else
                {
                    return _exEffect;
                }
            }
        }

        public RefGameObject _enchant_spine_wep;
        public RefGameObject _enchant_spine_helm;
        public RefGameObject _enchant_spine_armor;
        public RefGameObject _enchant_ui;

        private Material _temp_enchant_Mati = null;

        public Material _rEnchantMaterial
        {
            get
            {
                if (_temp_enchant_Mati == null)
                {
                    // Read once and cached. Because this is sharedMaterial, every clone uses the
                    // same material.
                    _temp_enchant_Mati = _enchant_ui.loaded.GetComponent<SpriteRenderer>().sharedMaterial;
                }

                return _temp_enchant_Mati;
            }
        }

        private Color _temp_enchant_color = Color.clear;
        public Color _rEnchantColor {
            get
            {
                // The cached colour is kept only when its red channel is strictly between 0 and 1.
                // The starting Color.clear has r = 0, and a colour with r = 1 also has it, so both
                // cause a fresh read from the renderer.
                _temp_enchant_color = _temp_enchant_color.r != 0f && _temp_enchant_color.r != 1f ?
                    _temp_enchant_color :
                    _enchant_ui.loaded.GetComponent<SpriteRenderer>().color;
                return _temp_enchant_color;
            }
        }

        private Dictionary<Image, Image> _dic_enchants = new Dictionary<Image, Image>();

        public void SetEnchant(Image target, bool isShow, bool needReSize = false)
        {
            if (_dic_enchants.ContainsKey(target))
            {
                Image image = _dic_enchants[target];
                // The sprite is refreshed only when shown, so the overlay follows sprite changes
                // on the target.
                image.gameObject.to(isShow);
                if (isShow)
                {
                    image.sprite = target.sprite;
                    if (needReSize)
                        image.SetNativeSize();
                }
            }
            else if (isShow)
            {
                // A hide request for a target with no clone does nothing. The clone is placed
                // under the target's parent, so it starts with the target's sprite and size.
                Image enchant = GameObject.Instantiate(target.gameObject, target.transform.parent).GetComponent<Image>();
                enchant.material = _rEnchantMaterial;
                enchant.color = _rEnchantColor;

                if (needReSize)
                    enchant.SetNativeSize();


                _dic_enchants.Add(target, enchant);
            }
        }
    }
}
