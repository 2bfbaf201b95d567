/*
 * Debug panel for combat values. ShowData snapshots numeric properties of a caster, a target and a
 * skill into float arrays, parallel to the configured property lists. Ui_Test registers itself as
 * a cell on the level's player and keeps up to _length message rows. Once the cap is reached, it
 * recycles the oldest row by moving it to the top. showData fills three columns of "name: value"
 * rows, creating rows on demand. pause only toggles a flag and the button label.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.GameObject;
using static CommonCode.Ex;
using static CommonCode.Ex_GameObject;

namespace JalmeDex
{
    /// <summary>
    /// Snapshot of property values; Ui_Test keeps one for each message row.
    /// </summary>
    public class ShowData
    {
        public float[] _casterData;
        public float[] _targetData;
        public float[] _skillData;

        /// <summary>
        /// Each array is created on first use with the length of its property list and then
        /// overwritten in place. A null role or skill leaves its array untouched, or null if it was
        /// never filled.
        /// </summary>
        public void saveData(Game_Role c, Game_Role t,Game_RoleSkill s, eRolePropType[] roleProp, eRoleSkillPropType[] skillProp)
        {
            if (c != null)
            {
                if (_casterData == null)
                    _casterData = new float[roleProp.Length];
                
                for (int i = 0; i < roleProp.Length; i++)
                {
                    // Index i holds the value of roleProp[i], so showData can pair names and
                    // values by index.
                    _casterData[i] = Ex.getProp(c.getFData(), roleProp[i],c);
                }
            }

            if (t != null)
            {
                if (_targetData == null)
                    _targetData = new float[roleProp.Length];
                for (int i = 0; i < roleProp.Length; i++) 
                {
                    _targetData[i] = Ex.getProp(t.getFData(), roleProp[i],t);
                }
            }

            if (s != null)
            {
                if (_skillData == null)
                    _skillData = new float[skillProp.Length];
                for (int i = 0; i < skillProp.Length; i++)
                {
                    // Skill properties are read from the skill's run data.
                    _skillData[i] = Ex.getProp(s.rRunData, skillProp[i], true);
                }
            }
        }
    }
    public class Ui_Test : Game_Cell
    {
        [SerializeField] private RectTransform _content = null;
        [SerializeField] private GameObject _information = null;
        [SerializeField] private RectTransform _casterContent = null;
        [SerializeField] private RectTransform _targetContent = null;
        [SerializeField] private RectTransform _skillContent = null;
        [SerializeField] Text _pauseText = null;
        [SerializeField] GameObject _msgCell = null;
        [SerializeField] GameObject _propCell = null;
        [SerializeField] eRolePropType[] _rolePropList = null;
        [SerializeField] eRoleSkillPropType[] _skillPropList = null;

        /// <summary>
        /// Maps each message row to its snapshot; the count of entries is the number of rows
        /// created so far.
        /// </summary>
        private Dictionary<GameObject, ShowData> _msgDic = new Dictionary<GameObject, ShowData>();
        private Game_Role _player;
        /// <summary>
        /// Maximum number of message rows before the oldest ones are reused.
        /// </summary>
        private int _length = 10;
        private bool _pause = false;

        private void Start()
        {
            _player = Game_Level.rwInst.rPlayer;
            _player.addCell(this);
            // The templates stay hidden; only their clones are shown.
            CommonCode.Ex_GameObject.to(_msgCell, false);
            CommonCode.Ex_GameObject.to(this._information, false);
            CommonCode.Ex_GameObject.to(this._propCell, false);
            _pause = false;
        }

        private void OnEnable()
        {
            // Registers with the current player every time the component is enabled.
            _player = Game_Level.rwInst.rPlayer;
            _player.addCell(this);
        }

        public void closeInfo()
        {
            CommonCode.Ex_GameObject.to(_information, false);
        }

        public void pause()
        {
            _pause = !_pause;
            // The label names the action the next click will perform.
            _pauseText.text = _pause ? "Continue" : "Pause";
        }

        void showData(ShowData data)
        {
            CommonCode.Ex_GameObject.to(_information, true);
            if (data._casterData != null)
            {
                // Row i shows the name of _rolePropList[i] beside data._casterData[i], so the list
                // must match the one used when the snapshot was saved.
                for (int i = 0; i < _rolePropList.Length; i++)
                {
                    var go = getDataCell(i, _casterContent);
                    var type = this._rolePropList[i];
                    string pName = Vals_PropDesc.Inst.getPropTypeName(type.ToString());
                    CommonCode.Ex.textSet(CommonCode.Ex.uiText(go, "Text"), pName + ": " + data._casterData[i],LangPack.rFontS);
                }
            }
            if (data._targetData != null)
            {
                for(int i = 0; i < _rolePropList.Length; i++)
                {
                    var go = getDataCell(i, _targetContent);
                    var type = this._rolePropList[i];
                    string pName = Vals_PropDesc.Inst.getPropTypeName(type.ToString());
                    CommonCode.Ex.textSet(CommonCode.Ex.uiText(go, "Text"), pName + ": " + data._targetData[i], LangPack.rFontS);
                }
            }
            if (data._skillData != null)
            {
                for (int i = 0; i < this._skillPropList.Length; i++)
                {
                    var go = getDataCell(i, this._skillContent);
                    var type = this._skillPropList[i];
                    string pName = Vals_PropDesc.Inst.getPropTypeName(type.ToString());
                    CommonCode.Ex.textSet(CommonCode.Ex.uiText(go, "Text"), pName + ": " + data._skillData[i], LangPack.rFontS);
                }
            }
        }

        /// <summary>
        /// Reuses the child at index, or clones the property template when there are too few. For
        /// example, with 3 children, index 3 creates a new clone. Indexes are requested upward from
        /// 0, so each clone lands at the requested position.
        /// </summary>
        GameObject getDataCell(int index, RectTransform content)
        {
            GameObject ret = null;
            if (index < content.childCount)
                ret = content.GetChild(index).gameObject;
            else
            {
                var go = Instantiate(this._propCell, content);
                CommonCode.Ex_GameObject.to(go, true);
                ret = go;
            }               
            return ret;
        }

        GameObject getCell()
        {
            GameObject ret = null;
            // At the cap, the last child is moved to the top and reused with its existing
            // snapshot; this is the oldest row, because new rows are inserted first. Below the
            // cap, a new row is cloned at the top and given a fresh snapshot.
            if (this._msgDic.Count == this._length)
            {
                var c = this._content.GetChild(this._content.childCount - 1);
                c.transform.SetAsFirstSibling();
                ret = c.gameObject;
            }
            else
            {
                var go = Instantiate(this._msgCell, this._content);
                CommonCode.Ex_GameObject.to(go, true);
                go.transform.SetAsFirstSibling();
                ret = go;
                _msgDic.Add(ret, new ShowData());
            }
            return ret;
        }
    }
}
