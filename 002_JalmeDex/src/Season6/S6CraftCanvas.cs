/*
 * Crafting window with two tabbed panels and the visual chain for a smelt reward. Show always
 * opens on the smelt tab, and Hide deactivates the window and calls ui_close. OnDisable closes any
 * open item description popups and the ore description canvas whenever the window is turned off.
 */
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace Season6
{
    [Path("Canvas_S6/S6CraftCanvas", true, true)]
    public class S6CraftCanvas : AComCanvas<S6CraftCanvas>
    {
        public float flyEffectDelay = 0.2f;
        public Transform flyToPos;
        public Transform boomPos;

        public GameObject[] tabs;       //未选中的tab物体
        public GameObject[] selectTabs; //选中的物体
        /// <summary>
        /// Parallel to tabs and selectTabs; ShowPanel indexes all three by panels.Length, so the
        /// other two must be at least that long.
        /// </summary>
        public GameObject[] panels;

        public void PlaySmeltGetEffect(Vector3 fromPos)
        {
            // Start effect at once, the flying effect after flyEffectDelay, then the burst at
            // boomPos when the flight reaches its end.
            S6SmeltStartEffect.PlayEffectAtPos( fromPos, flyToPos );
            Ex.fixedDelayCall( this, flyEffectDelay, () => {
                S6SmeltFlyEffectPool.PlayEffectAtPos( fromPos, flyToPos.position, flyToPos, () => {
                    S6SmeltFlyBoomEffect.PlayEffectAtPos( boomPos.position, boomPos );
                } );
            } );
        }

        public void ShowSmeltPanel()
        {
            ShowPanel(0);
        }

        public void ShowTowerPanel()
        {
            ShowPanel(1);
        }
        void ShowPanel(int index)
        {
            for( int i = 0; i < panels.Length; i++ )
            {
                // Exactly one panel and its selected tab are on; every other index shows its
                // unselected tab.
                panels[i].SetActive( i == index );
                tabs[i].SetActive( i != index );
                selectTabs[i].SetActive( i == index );
            }
        }

        //***************************************************
        public static void DestroyIfNotNull()
        {
            // Unlike HideIfNotNull, this destroys the object and clears _instance.
            if( _instance != null )
            {
                GameObject.Destroy( _instance.gameObject );
                _instance = null;
            }
        }

        public static void HideIfNotNull()
        {
            if( _instance != null )
            {
                _instance.Hide();
            }
        }

        public void Show()
        {
            this.gameObject.SetActive( true );
            this.ShowSmeltPanel();
        }

        public void Hide()
        {
            this.gameObject.SetActive( false );
            this.ui_close();
        }

        public void OnCloseBttClick()
        {
            this.Hide();
        }

        private void OnDisable()
        {
            // Unity also calls OnDisable when the object is destroyed, so this cleanup runs in
            // both cases.
            this.gameObject.SetActive( false );
            if( Glb<Ui_Desc_ItemBook>.hasInst )
            {
                Glb<Ui_Desc_ItemBook>.Inst.ui_destroy();
            }
            if( Glb<Ui_Desc_ItemRune>.hasInst )
            {
                Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
            }
            if( Glb<Ui_Desc_ItemEquip>.hasInst )
            {
                Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
            }
            // The references are cleared even when no popup existed.
            Glb<Ui_Desc_ItemBook>.Inst = null;
            Glb<Ui_Desc_ItemRune>.Inst = null;
            Glb<Ui_Desc_ItemEquip>.Inst = null;

            S6OreDesShowCanvas.HideIfNotNull();
        }
    }
}
