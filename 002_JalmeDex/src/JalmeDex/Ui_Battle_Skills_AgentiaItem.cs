/*
 * Draws one consumable item row in the battle item list as a slightly tilted card. Init binds the
 * item data and list index. refresh redraws the count, description, colours and shadow from the
 * selected and auto flags, and can also re-roll position and tilt. The OK button calls UseAgentia,
 * which applies the item's buff to the player, spends one unit, saves, and hides the row when none
 * remain. The auto toggle adds or removes the item's Func in the save's auto list.
 */
using CommonCode;
using Season;
using Season1;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Battle_Skills_AgentiaItem : MonoBehaviour
    {
        [SerializeField]
        Ui_Battle_Skills _root;
        [SerializeField]
        Image _bg;
        [SerializeField]
        Image _icon;
        [SerializeField]
        Text _num;
        [SerializeField]
        Text _desc;
        [SerializeField]
        GameObject btn_ok;

        [SerializeField]
        Color[] _bgColor; // 1普通背景 2选择背景

        [SerializeField]
        Color[] _autoBgColor; //自动背景 1普通 2选择

        [SerializeField]
        Color[] _descColor ; // 1灰 - 普通，2黑，选择
        [SerializeField]
        float _startPosX; // 起始最左位置
        [SerializeField]
        float _selectPosX; // 选择时的最左位置

        /// <summary>
        /// This is the shadow's y when the row is unselected; a selected row drops it a further 20,
        /// to -33.
        /// </summary>
        float _shadowPosY = -13f; // 背面y

        [SerializeField]
        float offPosY; // 物品间的上下偏移

        [SerializeField]
        RectTransform _shadow; // 影子

        [SerializeField]
        GameObject _eff;

        [SerializeField] GameObject _effPlayer;
        [SerializeField] Image _autoIcon;
        [SerializeField] Sprite[] _spAutoIcon;

        public Vector3 rAutoIconPos => _autoIcon.transform.position;

        RectTransform _rect;
        ItemData _data;
        public float OffPosY => offPosY;

        public ItemData Data => _data;
        bool _isSelect;
        bool _isAuto;
        /// <summary>
        /// Only a real change redraws the row and re-rolls its position and tilt; a selected row
        /// becomes the last sibling so it draws over the others.
        /// </summary>
        public bool SetSelect { set 
            {
                if (_isSelect != value)
                {
                    _isSelect = value;
                    refresh(true, true);
                    if (value)
                        this.transform.SetAsLastSibling();
                }
            } }

        int _index;

        // 初始化
        public void Init(ItemData data, int index)
        {
            // Clears any earlier selection first, so a reused row starts unselected.
            SetSelect = false;
            this.transform.SetAsLastSibling();
            _icon.sprite = data.Icon;
            btn_ok.to(false);
            _index = index;
            _isSelect = false;
            _data = data;
            // The auto state comes from the save, keyed by the item's Func.
            _isAuto = Game_SaveLoad.HasAutoAgentia(_data.Func);            
            this.gameObject.to(true);
            refresh();
        }

        public void refresh(bool isResetRot = true, bool isResetPos = true)
        {
            if (_rect == null)
            {
                _rect = this.gameObject.GetComponent<RectTransform>();
            }

            // Index 0 of each sprite and colour array is the normal look; index 1 is the auto or
            // selected look.
            _autoIcon.sprite = _isAuto ? _spAutoIcon[1] : _spAutoIcon[0];
            _num.textSet(SeasonDataOp.getItemNum(_data.ID).ToString());
            _desc.textSetLocal(_data.Desc, LangPack.rFontS);
            if (_isSelect)
            {
                _desc.color = _descColor[1];
                if (!_isAuto)
                {
                    _bg.color = _bgColor[1];
                }
                else
                {
                    _bg.color = _autoBgColor[1];
                }
                Vector2 shadow_posVec = _shadow.anchoredPosition;
                shadow_posVec.y = _shadowPosY - 20f;
                _shadow.anchoredPosition = shadow_posVec;
            }
            else
            {
                _desc.color = _descColor[0];
                if (!_isAuto)
                {
                    _bg.color = _bgColor[0];
                }
                else
                {
                    _bg.color = _autoBgColor[0];
                }
                Vector2 shadow_posVec = _shadow.anchoredPosition;
                shadow_posVec.y = _shadowPosY;
                _shadow.anchoredPosition = shadow_posVec;
            }


            if (isResetPos)
            {
                refreshPos();
            }

            if (isResetRot)
            {
                refreshRot();
            }

            btn_ok.gameObject.to( _isSelect);

        }

        public void refreshPos()
        {
            Vector3 posVec = Vector3.zero;
            // The conditional binds looser than the addition, so only unselected rows get jitter.
            // The integer Random.Range excludes its maximum, so the offset runs from -5 to 4.
            posVec.x = _isSelect ? _selectPosX : _startPosX + UnityEngine.Random.Range(-5, 5);
            // Rows stack by index: index 2 with an offPosY of 60 sits at y 120.
            posVec.y = _index * offPosY;
            _rect.anchoredPosition = posVec;
        }

        public void refreshRot()
        {
            Vector3 rotVec = Vector3.zero;
            // Selected rows tilt between -3 and 2 degrees and others between -2 and 1, again
            // because the integer maximum is excluded.
            rotVec.z = _isSelect ? UnityEngine.Random.Range(-3, 3) : UnityEngine.Random.Range(-2, 2);
            _rect.localEulerAngles = rotVec;

            Vector3 shadow_rotVec;
            if (_isSelect)
            {
                shadow_rotVec = _shadow.localEulerAngles;
                // A selected row's shadow is turned by the opposite angle; an unselected row's
                // shadow is reset to zero.
                shadow_rotVec.z = -rotVec.z;
                _shadow.localEulerAngles = shadow_rotVec;
            }
            else
            {
                shadow_rotVec = _shadow.localEulerAngles;
                shadow_rotVec.z = 0;
                _shadow.localEulerAngles = shadow_rotVec;
            }
        }

        public void ui_btn_Ok()
        {
            UseAgentia();
        }

        public void UseAgentia(bool isPlayerFx =true,bool isUiFx=true)
        {
          
            // num keeps a local count, so the later checks see the stock after this use without
            // reading it again.
            int num = SeasonDataOp.getItemNum(_data.ID);
            // A row with nothing left hides itself and calls the root's ui_btn_ShowAgentia instead
            // of using anything.
            if (SeasonDataOp.getItemNum(_data.ID) <= 0)
            {
                this.gameObject.SetActive(false);
                _root.ui_btn_ShowAgentia();
                return;
            }
            string curFunc = _data.Func;

            // The buff prefab is looked up by the item's Func. A missing prefab or player shows a
            // tip and returns before any stock is spent.
            Game_RoleBuff asset = Game_RoleBuff.getPfb(curFunc);
            if (asset == null)
            {
                Ex.showTip("没找到buff：" + curFunc);
                return;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                Ex.showTip(CommonCode.Ex.local("ui_tip_addbuff_fail"));
                return;
            }

            CommonCode.Ex.log("加buff：" + curFunc, Color.red);
            player.notify("msg_useS1BuffItem", player, player, null, asset);

            var mul = ItemProto.CalBuffEffectMul(_data.ID);
            // The strength multiplier comes from the item ID, and the root's CheckIsAuto runs when
            // the buff ends.
            player.addBuffWithEffectMul(asset.gameObject, player, null,mul,onEndCallBack: _root.CheckIsAuto);

            SeasonDataOp.addItem(_data.ID, -1, true, false); // 效果道具
            // If num is zero after this decrement, the last unit was used, which clears the auto
            // flag on the row and in the save before the save below writes it.
            num--;

            //此处处理自动使用
            if (num <= 0 && Game_SaveLoad.HasAutoAgentia(_data.Func))
            {
                _isAuto = false;
                Game_SaveLoad.RemoveAutoAgentia(_data.Func);
            }

            Game_SaveLoad.save();
            // Redraws the count and colours but keeps the current position and tilt.
            refresh(false, false);
            if (isPlayerFx)
            {
                GameObject obj = GameObject.Instantiate(_effPlayer, Game_Level.rwInst.rPlayer.transform);
                obj.transform.position = Game_Level.rwInst.rPlayer.rTrans.position;
            }

            // An emptied row hides itself and has the root redraw the list; otherwise the UI
            // effect plays on the row.
            if (num <= 0)
            {
                this.gameObject.SetActive(false);
                _root.ui_btn_ShowAgentia();
            }
            else
            {
                if (isUiFx)
                    GameObject.Instantiate(_eff, transform);
            }
            

        }

        public void ui_btnAuto()
        {
            // Flips the auto flag, mirrors it into the save's list by Func, and saves at once.
            _isAuto = !_isAuto;
            if (_isAuto)
            {
                Game_SaveLoad.AddAutoAgentia(_data.Func);
            }
            else
            {
                Game_SaveLoad.RemoveAutoAgentia(_data.Func);
            }

            refresh(false,false);
            Game_SaveLoad.save();
        }

        public void ui_btn_Select()
        {
            // Selection goes through the global Ui_Battle_Skills instance rather than _root.
            Glb<Ui_Battle_Skills>.Inst.BtnSelectAgentia(this);
        }
    }
}
