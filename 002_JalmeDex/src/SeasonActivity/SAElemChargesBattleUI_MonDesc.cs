/*
 * Shows a handbook of the special monsters listed in the battle config. The first time the list is
 * enabled, it clones a hidden item template once per handbook entry. Every later enable refills
 * those clones in order. Each item sets localized name and description text, replaces its shield
 * effect, and drives an idle Spine preview using the skeleton and skin taken from the monster's
 * role prefab.
 */
using JalmeDex;
using CommonCode;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SeasonActivity.SABattleConfig_ElemCharges;

namespace SeasonActivity
{
    public class SAElemChargesBattleUI_MonDesc : MonoBehaviour
    {
        [SerializeField] private SAElemChargesBattleUI_MonDesc_Item _item;

        private List<SAElemChargesBattleUI_MonDesc_Item> _items = new List<SAElemChargesBattleUI_MonDesc_Item>();

        private void OnEnable()
        {
            var config = SABattleConfig_ElemCharges.instance;
            var array = config._monHandBook;
            // Clones are built only when the list is empty; later enables reuse them by handbook
            // index, so the handbook must not grow between openings.
            if (_items.Count <= 0)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    var item = GameObject.Instantiate(this._item, _item.transform.parent);
                    // The template is hidden in Awake and its clones start hidden too, so each
                    // clone is switched on here.
                    item.gameObject.SetActive(true);
                    _items.Add(item);
                }
            }
            for (int i = 0; i < array.Length; i++)
            {
                _items[i].Show(array[i]);
            }
        }
        public void Awake()
        {
            // Awake runs before the first OnEnable, so the template is hidden before any clone is
            // made from it.
            _item.gameObject.SetActive(false);
        }
    }

    public class SAElemChargesBattleUI_MonDesc_Item : MonoBehaviour
    {
        [SerializeField] private Text _textName;
        [SerializeField] private Text _textDesc;
        [SerializeField] private SkeletonGraphic _ani;
        private UnityEngine.Object _shieldFxObj;

        /// <summary>
        /// Each call replaces the shield effect under _ani with a new one.
        /// </summary>
        public void Show(SABattleConfig_ElemCharges.SpecialMonDescInfo info)
        {
            _textName.textSetLocal(info._name);
            _textName.MyBestFit();
            _textDesc.textSetLocal(info._desc);
            _textDesc.MyBestFit();

            // When the stored clone is a component, its whole GameObject is destroyed, not just
            // that component.
            if (_shieldFxObj != null)
                Destroy(_shieldFxObj is Component c ? c.gameObject : _shieldFxObj);
            _shieldFxObj = GameObject.Instantiate(info._shieldFx.loaded, _ani.transform);
            var role = info._role.loaded.GetComponent<Game_Role>();
            // The preview borrows the skeleton data and starting skin of the role prefab's
            // animation, so the role prefab must carry a Game_Role with rAni set.
            _ani.skeletonDataAsset = role.rAni.skeletonDataAsset;
            _ani.initialSkinName = role.rAni.initialSkinName;
            _ani.startingLoop = true;
            _ani.startingAnimation = "huxi";
            // Unscaled time keeps the "huxi" loop moving while the panel holds the game at a
            // near-zero time scale, and the disabled raycast stops the preview from catching
            // clicks.
            _ani.unscaledTime = true;
            _ani.raycastTarget = false;
            // Reinitializing with overwrite rebuilds the graphic from the newly assigned skeleton
            // and skin.
            _ani.Initialize(true);
        }
    }
}
