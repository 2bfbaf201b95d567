/*
 * Drives the player's battle HUD: HP, mana, angry, golden angry and thunder-power bars, shield
 * particle effects, and a grid of buff icons. OnComPlayerHPState reads current and maximum values
 * from the player's data and uses its flags to choose which bars show. It sets each main image's
 * fill at once and tweens a matching "hurt" image toward the same value, so the lost part lingers
 * for a moment. Shield-like effects are particle systems whose material "_Progress" is tweened by
 * PlayEffectTween into a per-effect window. Buffs are filtered into three parallel lists that
 * SHNormalGrid renders through RefreshItem. A clicked cell is highlighted until the UITips close
 * action, registered in Init, clears it.
 */
using DG.Tweening;
using CommonCode;
using JalmeDex;
using Shimmer;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIBattlePlayerState : MonoBehaviour
{
    public Transform ComBuffItem;
    public SHNormalGrid SHNormalGrid;

    /// <summary>
    /// Lower and upper ends of the _Progress window for each effect, indexed like _progBarEffect (0
    /// shield, 1 hp shield, 2 golden angry, 3 mana shield). A ratio r maps to min + (max - min) *
    /// r, so index 0 with r = 0.5 gives 0.38 + 0.24 * 0.5 = 0.5.
    /// </summary>
    private List<float> _progBarEffectMin = new List<float> { 0.38f, 0.366f , 0.38f, 0.38f };
    private List<float> _progBarEffectMax = new List<float> { 0.62f, 0.615f, 0.62f, 0.615f };
    [SerializeField] Image _imageHpHurt; //HP受击灰色减血动画
    [SerializeField] Image _imageHpShieldHurt; //HP受击灰色减血动画
    [SerializeField] Image _imageManaHurt; //MP受击灰色减血动画
    [SerializeField] Image _imageAngryHurt;
    [SerializeField] Image _imageGoldenAngryHurt;
    [SerializeField] Image _imageHp; //HP
    [SerializeField] Image _imageMana; //MP
    [SerializeField] Image _imageAngry;
    [SerializeField] Image _imageGoldenAngry;
    [SerializeField] Image _imageThunderPower;
    /// <summary>
    /// Particle effect roots; indices 0 to 3 are read unconditionally in OnComPlayerHPState, so the
    /// list needs at least four entries.
    /// </summary>
    [SerializeField] List<Transform> _progBarEffect;
    private Tweener _tweenerShieldHurt;
    private Tweener _tweenerHpShieldHurt;
    private Tweener _tweenerManaShieldHurt;
    private Tweener _tweenerGoldenAngryHurt;
    /// <summary>
    /// Seconds for the hurt-strip fill tweens.
    /// </summary>
    private float _tweenduration = 0.2f;
    private Tweener _tweenerHpHurt; //HP动画对象
    private Tweener _tweenerManaHurt; //MP动画对象
    private Tweener _tweenerAngryHurt; //Angry动画对象

    private Transform _comMana;
    private Transform _comAngry;
    private Transform _comThunder;
    private Text _txtHpShield;
    private Text _txtShield;
    private Text _txtHp;
    private Text _txtMana;
    private Text _txtBlock;
    private Text _txtNameMana;

    private Transform _com_txt_prop_hpShield;
    private Transform _com_txt_prop_shield;
    private Transform _com_txt_prop_hp;
    private Transform _com_txt_prop_mana;
    private Transform _com_txt_prop_block;

    private Transform _com_img_hp;
    private Transform _com_img_mp;
    private Transform _com_img_fp;

    private StringBuilder _stringBuilder = new StringBuilder();

    /// <summary>
    /// Assigns CloseBuffClickState as the static UITips close action, replacing whatever was there,
    /// so closing tips clears this panel's buff highlight.
    /// </summary>
    public void Init()
    {
        Helper.SetActive(ComBuffItem, false);
        UITips.CloseAction = CloseBuffClickState;
    }
    /// <summary>
    /// Per effect transform, the particle renderer materials found on first use; later calls skip
    /// GetComponentsInChildren, and children added after that first call are not picked up.
    /// </summary>
    private Dictionary<Transform, List<Material>> _dicSetPsProgress = new Dictionary<Transform, List<Material>>();
    /// <summary>
    /// Activates the effect, then writes val into the _Progress float of every cached material
    /// under it.
    /// </summary>
    private void SetPsProgress(Transform tran, float val)
    {
        Helper.SetActive(tran, true);
        List<Material> lsMat;
        if (_dicSetPsProgress.ContainsKey(tran))
        {
            lsMat = _dicSetPsProgress[tran];
        }
        else
        {
            List<Material> lsMat2 = new List<Material>();
            var pss = tran.GetComponentsInChildren<ParticleSystemRenderer>();
            for (int i = 0; i < pss.Length; i++)
            {
                // Renderer.material yields a per-renderer instance, so changing _Progress here
                // touches only this effect's particles.
                lsMat2.Add(pss[i].material);
            }
            _dicSetPsProgress.Add(tran, lsMat2);
            lsMat = lsMat2;
        }

        for (int i = 0; i < lsMat.Count; i++)
        {
            lsMat[i].SetFloat("_Progress", val);
        }
    }

    #region MyRegion

    /// <summary>
    /// Lazily resolves child references under this transform, by name and by position. The txt_prop
    /// children are taken by index, so their order must be hpShield, shield, hp, mana, block.
    /// </summary>
    private void InitData()
    {
        if (_com_txt_prop_hpShield == null)
        {
            var comTxtProp = transform.Find("txt_prop");
            _com_txt_prop_hpShield = comTxtProp.GetChild(0);
            _com_txt_prop_shield = comTxtProp.GetChild(1);
            _com_txt_prop_hp = comTxtProp.GetChild(2);
            _com_txt_prop_mana = comTxtProp.GetChild(3);
            _com_txt_prop_block = comTxtProp.GetChild(4);
            _txtHpShield = _com_txt_prop_hpShield.Find("txt_hpShield").GetComponent<Text>();
            _txtShield = _com_txt_prop_shield.Find("txt_shield").GetComponent<Text>();
            _txtHp = _com_txt_prop_hp.Find("txt_hp").GetComponent<Text>();
            _txtMana = _com_txt_prop_mana.Find("txt_mana").GetComponent<Text>();
            _txtNameMana = _com_txt_prop_mana.Find("name_mana").GetComponent<Text>();
            _txtBlock = _com_txt_prop_block.Find("txt_block").GetComponent<Text>();

            //初始化滑动值初始化
            _imageHpHurt.fillAmount = 1;
            _imageHpShieldHurt.fillAmount = 1;
            _imageManaHurt.fillAmount = 1;
            _imageAngryHurt.fillAmount = 1;
        }

        // Runs on every call, outside the one-time guard, so the golden angry hurt image is always
        // hidden.
        Helper.SetActive(_imageGoldenAngryHurt, false);

        if (_comMana == null)
        {
            _comMana = transform.Find("img_mana");
        }
        if (_comAngry == null)
        {
            _comAngry = transform.Find("img_angry");
        }
        if (_comThunder == null)
        {
            _comThunder = transform.Find("img_thunderPower");
        }
        if (_com_img_hp == null)
        {
            _com_img_hp = transform.Find("img_hp");
        }
        if (_com_img_mp == null)
        {
            _com_img_mp = transform.Find("img_mp");
        }
        if (_com_img_fp == null)
        {
            _com_img_fp = transform.Find("img_fp");
        }
    }

    /// <summary>
    /// Sets both HP images to empty at once and stops the HP, mana and angry tweens so none of them
    /// keeps moving the fills afterward.
    /// </summary>
    public void OnPlayerDie()
    {
        _tweenerHpHurt?.Kill();
        _imageHpHurt.fillAmount = 0f;
        _imageHp.fillAmount = 0f;

        _tweenerManaHurt?.Kill();
        _tweenerAngryHurt?.Kill();

        _tweenerShieldHurt.Kill();
        _tweenerHpShieldHurt.Kill();
        _tweenerManaShieldHurt.Kill();
        _tweenerGoldenAngryHurt.Kill();
    }

    //更新玩家血量
    public void OnComPlayerHPState(bool isShowShield, bool isShowMana, bool isShowAngry, bool isShowManaShield, bool isShowGoldenAngry, bool isShowThunderPower, bool isShowHpShield, bool isShowBlock)
    {
        var rGame = Game_Level.rwInst;
        // With no running game instance the whole panel is hidden and nothing else is updated.
        if (rGame == null)
        {
            Helper.SetActive(this, false);
            return;
        }

        // Must run before any of the text or transform fields below are used.
        InitData();

        var player = rGame.rPlayer;
        // rt-prefixed properties are passed as the current value and the plain ones as the
        // maximum. Negative currents are clamped to zero so fills and texts never go below empty.
        // Golden angry's current is not clamped here; GetPropTxT clamps it only for the text.
        float rhp = player.getFData().getProp(eRolePropType.rtHp);
        if (rhp < 0) rhp = 0;
        float hp = player.getFData().getProp(eRolePropType.hp);

        float rShield = player.getFData().getProp(eRolePropType.rtShield);
        if (rShield < 0) rShield = 0;
        float shield = player.getFData().getProp(eRolePropType.shield);

        float rHpShield = player.getFData().getProp(eRolePropType.rtHpShield);
        if (rHpShield < 0) rHpShield = 0;
        float hpShield = player.getFData().getProp(eRolePropType.hpShield);

        float rmana = player.getFData().getProp(eRolePropType.rtMana);
        if (rmana < 0) rmana = 0;
        float mana = player.getFData().getProp(eRolePropType.mana);

        float rManaShield = player.getFData().getProp(eRolePropType.rtManaShield);
        if (rManaShield < 0) rManaShield = 0;
        float manashield = player.getFData().getProp(eRolePropType.manaShield);

        float rAngry = player.getFData().getProp(eRolePropType.rtAngry);
        if (rAngry < 0) rAngry = 0;
        float angry = player.getFData().getProp(eRolePropType.angry);

        float rBlock = player.getFData().getProp(eRolePropType.rtBlock);
        if (rBlock < 0) rBlock = 0;
        float block = player.getFData().getProp(eRolePropType.block);

        float rGoldenAngry = player.getFData().getProp(eRolePropType.rtGoldenAngry);
        float goldenAngry = player.getFData().getProp(eRolePropType.goldenAngry);

        float rThunderPower = player.getFData().getProp(eRolePropType.rtThunderPower);
        if (rThunderPower < 0) rThunderPower = 0;
        float thunderPower = player.getFData().getProp(eRolePropType.thunderPower);

        Helper.SetActive(_imageMana, isShowMana);
        Helper.SetActive(_imageManaHurt, isShowMana);
        Helper.SetActive(_comMana, isShowMana);
        Helper.SetActive(_com_txt_prop_mana, isShowMana);

        Helper.SetActive(_progBarEffect[1], isShowHpShield);
        Helper.SetActive(_imageHpShieldHurt, isShowHpShield);
        Helper.SetActive(_com_txt_prop_hpShield, isShowHpShield);

        Helper.SetActive(_com_txt_prop_block, isShowBlock);

        Helper.SetActive(_progBarEffect[0], isShowShield);
        Helper.SetActive(_com_txt_prop_shield, isShowShield);
        Helper.SetActive(_progBarEffect[3], isShowManaShield);
        // Mana, angry and golden angry share the mana text row. It is reactivated for either angry
        // kind even when mana is hidden, and the later branches overwrite its label and value.
        if ((!_com_txt_prop_mana.gameObject.activeSelf) && isShowAngry)
        {
            Helper.SetActive(_com_txt_prop_mana, true);
        }
        Helper.SetActive(_imageAngry, isShowAngry);
        Helper.SetActive(_imageAngryHurt, isShowAngry);
        Helper.SetActive(_comAngry, isShowAngry);
        if ((!_com_txt_prop_mana.gameObject.activeSelf) && isShowGoldenAngry)
        {
            Helper.SetActive(_com_txt_prop_mana, true);
        }
        Helper.SetActive(_imageGoldenAngry, isShowGoldenAngry);

        Helper.SetActive(_comThunder, isShowThunderPower);

        // The mp icon is turned on here; the branch at the end swaps it for the fp icon when
        // either angry kind is shown.
        Helper.SetActive(_com_img_mp, true);

        _txtHp.textSet(GetPropTxT(rhp, hp), LangPack.rFontS);
        // Current over maximum, e.g. 300 / 1000 = 0.3. The main image jumps there while the hurt
        // image below slides from its old fill over 0.2 s, showing the lost slice briefly.
        float HpValue = rhp / hp; //当前HP比例
        _imageHp.fillAmount = HpValue;

        //HP的动画
        _tweenerHpHurt?.Kill();
        if (_imageHpHurt != null)
        {
            _tweenerHpHurt = _imageHpHurt.DOFillAmount(HpValue, _tweenduration);
            _tweenerHpHurt.OnComplete(() =>
            {
                _tweenerHpHurt?.Kill();
            });
        }

        if (isShowMana)
        {
            //设置MP的显示
            float ManaValue = rmana / mana; //当前MP比例
            _imageMana.fillAmount = ManaValue;

            //MP的动画
            _tweenerManaHurt?.Kill();
            if (_imageManaHurt != null)
            {
                _tweenerManaHurt = _imageManaHurt.DOFillAmount(ManaValue, _tweenduration);
                _tweenerManaHurt.OnComplete(() =>
                {
                    _tweenerManaHurt?.Kill();
                });
            }

            _txtMana.text = GetPropTxT(rmana, mana);
            Helper.SetActive(_com_img_fp, false);
            _txtNameMana.text = CommonCode.Ex.local("buff_equip_summonMagicBook_restoreMana_name");
        }

        if (isShowShield)
        {
            float val = rShield / shield;
            // Maps the shield ratio into effect 0's window, e.g. 50 of 200 gives 0.25, so end =
            // 0.38 + 0.24 * 0.25 = 0.44.
            float end = (_progBarEffectMax[0] - _progBarEffectMin[0]) * val + _progBarEffectMin[0];
            _tweenerShieldHurt = PlayEffectTween(_tweenerShieldHurt, 0, end);
            _txtShield.textSet(GetPropTxT(rShield, shield), LangPack.rFontS);
        }
        else
        {
            Helper.SetActive(_progBarEffect[0], false);
        }

        if (isShowHpShield)
        {
            float val = rHpShield / hpShield;
            // The same mapping for effect 1, whose window is 0.366 to 0.615.
            float end = (_progBarEffectMax[1] - _progBarEffectMin[1]) * val + _progBarEffectMin[1];
            _tweenerHpShieldHurt = PlayEffectTween(_tweenerHpShieldHurt, 1, end);
            _txtHpShield.textSet(GetPropTxT(rHpShield, hpShield), LangPack.rFontS);
        }
        else
        {
            Helper.SetActive(_progBarEffect[1], false);
        }

        if (isShowManaShield)
        {
            float val = rManaShield / manashield;
            float end = (_progBarEffectMax[3] - _progBarEffectMin[3]) * val + _progBarEffectMin[3];
            _tweenerManaShieldHurt = PlayEffectTween(_tweenerManaShieldHurt, 3, end);
        }

        if (isShowBlock)
        {
            _txtBlock.textSet(GetPropTxT(rBlock, block), LangPack.rFontS);
        }

        if (isShowAngry)
        {
            //设置Angry的显示
            float AngryValue = rAngry / angry; //当前Angry比例
            _imageAngry.fillAmount = AngryValue;

            //Angry的动画
            _tweenerAngryHurt?.Kill();
            if (_imageAngryHurt != null)
            {
                _tweenerAngryHurt = _imageAngryHurt.DOFillAmount(AngryValue, _tweenduration);
                _tweenerAngryHurt.OnComplete(() =>
                {
                    _tweenerAngryHurt?.Kill();
                });
            }
            // Relabels the shared row for angry; if golden angry is also shown, its branch runs
            // later and its values win.
            _txtNameMana.textSetLocal("rune_name_rune_melee_fury", LangPack.rFontS);
            _txtMana.textSet(GetPropTxT(rAngry, angry), LangPack.rFontS);
        }

        if (isShowGoldenAngry)
        {
            //设置GoldenAngry的显示
            float AngryValue = rGoldenAngry / goldenAngry; //当前GoldenAngry比例
            _imageGoldenAngry.fillAmount = AngryValue;

            // Golden angry drives both its image fill and effect 2, using the same ratio mapped
            // into that effect's window.
            float end = (_progBarEffectMax[2] - _progBarEffectMin[2]) * AngryValue + _progBarEffectMin[2];
            _tweenerGoldenAngryHurt = PlayEffectTween(_tweenerGoldenAngryHurt, 2, end);
            _txtNameMana.textSetLocal("rune_name_rune_melee_fury", LangPack.rFontS);
            _txtMana.textSet(GetPropTxT(rGoldenAngry, goldenAngry), LangPack.rFontS);
        }
        else
        {
            Helper.SetActive(_progBarEffect[2], false);
        }

        // The fp icon replaces the mp icon whenever either angry kind is shown; otherwise fp stays
        // hidden and mp stays as set above.
        if (isShowAngry || isShowGoldenAngry)
        {
            Helper.SetActive(_com_img_fp, true);
            Helper.SetActive(_com_img_mp, false);
        }
        else
        {
            Helper.SetActive(_com_img_fp, false);
        }

        if (isShowThunderPower)
        {
            _imageThunderPower.fillAmount = rThunderPower / thunderPower;
        }
    }

    /// <summary>
    /// Last settled _Progress per effect index, starting at 1; each new tween starts from here
    /// instead of the live particle value.
    /// </summary>
    private List<float> _lsCurrEffect = new List<float> { 1, 1, 1, 1 };
    /// <summary>
    /// Tweens a captured local from the effect's last settled progress to end over 0.2 s and pushes
    /// every step into the particle materials. If the passed tweener is still playing, it is
    /// returned unchanged and this end is dropped, so a new target takes effect only on a call
    /// after the running tween finishes. Callers must store the returned tweener for this check to
    /// work.
    /// </summary>
    private Tweener PlayEffectTween(Tweener tweener, int idx, float end)
    {
        var effect = _progBarEffect[idx];
        if (tweener == null || !tweener.IsPlaying())
        {
            float val = _lsCurrEffect[idx];
            tweener = DOTween.To(() => { return val; }, x => val = x, end, 0.2f);
            tweener.OnUpdate(() =>
            {
                SetPsProgress(effect, val);
            });
            tweener.OnComplete(() =>
            {
                // Records the target as settled so the next tween for this index starts from it;
                // the captured tweener then kills itself, so IsPlaying is false on later calls.
                _lsCurrEffect[idx] = end;
                SetPsProgress(effect, end);
                tweener?.Kill();
            });
        }

        return tweener;
    }

    /// <summary>
    /// Clamps both values to zero or more and formats them as "curr/max" through
    /// Helper.ConvertNumberToSuffix. One StringBuilder is shared across calls, and each call
    /// returns a new string.
    /// </summary>
    private string GetPropTxT(float curr, float max)
    {
        if (curr < 0) curr = 0;
        if (max < 0) max = 0;
        _stringBuilder.Clear();
        _stringBuilder.Append(Helper.ConvertNumberToSuffix(curr));
        _stringBuilder.Append("/");
        _stringBuilder.Append(Helper.ConvertNumberToSuffix(max));
        return _stringBuilder.ToString();
    }

    private System.Collections.Generic.Dictionary<Game_RoleBuff, float> _dicAlphaBuff = new System.Collections.Generic.Dictionary<Game_RoleBuff, float>();
    private System.Collections.Generic.List<Game_RoleBuff> _lsBuffs = new System.Collections.Generic.List<Game_RoleBuff>();
    private System.Collections.Generic.List<int> _lsBuffCums = new System.Collections.Generic.List<int>();
    private System.Collections.Generic.List<Sprite> _lsBuffIcons = new System.Collections.Generic.List<Sprite>();
    /// <summary>
    /// The inputs are parallel lists walked up to lsBuffIcon.Count, so lsBuff and lsNum must be at
    /// least that long. Entries with a null icon, or whose IsShowIcon returns false, are dropped.
    /// Survivors keep their order in the three member lists, which RefreshItem and
    /// OnPlayerBuffDisapear index together.
    /// </summary>
    public void OnPlayerBuffState(System.Collections.Generic.List<Game_RoleBuff> lsBuff, System.Collections.Generic.List<int> lsNum, System.Collections.Generic.List<Sprite> lsBuffIcon)
    {
        if (SHNormalGrid == null || lsBuff == null || lsNum == null || lsBuffIcon == null) return;
        _lsBuffs.Clear();
        _lsBuffCums.Clear();
        _lsBuffIcons.Clear();
        for (int i = 0; i < lsBuffIcon.Count; i++)
        {
            var icon = lsBuffIcon[i];
            if (icon == null) continue;
            var buff = lsBuff[i];
            if (buff.IsShowIcon(icon) == false) continue;

            _lsBuffs.Add(buff);
            _lsBuffCums.Add(lsNum[i]);
            _lsBuffIcons.Add(icon);
        }

        SHNormalGrid.Launch(_lsBuffs.Count, (itemIndex, item) =>
        {
            RefreshItem(itemIndex, item);
        });
    }
    /// <summary>
    /// Sends RemoveAllBuffDes and redraws from the stored lists without refiltering. IsShowIcon is
    /// still called for each buff, but its result is ignored.
    /// </summary>
    public void RefreshAllBuff()
    {
        NotifyManager.I.Call(ENotify.RemoveAllBuffDes);

        for (int i = 0; i < _lsBuffIcons.Count; i++)
        {
            var icon = _lsBuffIcons[i];
            if (icon == null) continue;
            var buff = _lsBuffs[i];
            buff.IsShowIcon(icon);
        }
        SHNormalGrid.Launch(_lsBuffs.Count, (itemIndex, item) =>
        {
            RefreshItem(itemIndex, item);
        });
    }

    /// <summary>
    /// -9 means nothing is selected; no grid index can match it, so nothing is highlighted.
    /// </summary>
    private int _idxClick = -9;
    /// <summary>
    /// Stores the selection and relaunches the whole grid, so the new cell gets the highlight
    /// material and every other cell loses it.
    /// </summary>
    private void ClickItem(int itemIndex)
    {
        _idxClick = itemIndex;
        SHNormalGrid.Launch(_lsBuffs.Count, (idx, item) =>
        {
            RefreshItem(idx, item);
        });
    }
    /// <summary>
    /// Binds one grid cell. Child 0 must hold the icon Image, child 1 the count Text, and the cell
    /// needs a UIBattleBuffItem. The click callback captures itemIndex, so it selects the index the
    /// cell had when the grid was launched.
    /// </summary>
    private void RefreshItem(int itemIndex, GameObject item)
    {
        if (item == null || itemIndex < 0 || itemIndex >= _lsBuffs.Count)
        {
            Debug.LogError(" itemIndex  " + itemIndex + " _lsBuffs " + _lsBuffs.Count);
            return;
        }

        var icon = item.transform.GetChild(0).GetComponent<Image>();
        var txt = item.transform.GetChild(1).GetComponent<Text>();

        var buff = _lsBuffs[itemIndex];
        var sprite = _lsBuffIcons[itemIndex];
        item.transform.GetComponent<UIBattleBuffItem>().Init(item, buff, sprite, () =>
         {
             ClickItem(itemIndex);
         }, 30f, 30f);

        if (_idxClick == itemIndex)
        {
            ClickState(icon);
        }
        else
        {
            UnClickState(icon);
        }
        icon.sprite = sprite;

        int num = _lsBuffCums[itemIndex];
        // Counts of 0 or 1 leave the text empty; 3 stacks show "3".
        if (num <= 1)
        {
            txt.textSet("");
        }
        else
        {
            txt.textSet(num.ToString());
        }
    }

    /// <summary>
    /// Builds a buff-to-alpha map from the two parallel lists, skipping buffs that have no alpha at
    /// the same index; a buff listed twice makes Dictionary.Add throw. Each displayed buff found in
    /// the map then has its cell's icon alpha set.
    /// </summary>
    public void OnPlayerBuffDisapear(List<Game_RoleBuff> lsAlphaBuff, List<float> lsAlpha)
    {
        if (lsAlphaBuff.Count == 0 || _lsBuffs == null || _lsBuffs.Count == 0) return;
        _dicAlphaBuff.Clear();
        for (int i = 0; i < lsAlphaBuff.Count; i++)
        {
            var buff = lsAlphaBuff[i];
            if (i < lsAlpha.Count)
            {
                _dicAlphaBuff.Add(buff, lsAlpha[i]);
            }
        }

        for (int i = 0; i < _lsBuffs.Count; i++)
        {
            var buff = _lsBuffs[i];
            if (_dicAlphaBuff.ContainsKey(buff))
            {
                SetBuffAlpha(i, _dicAlphaBuff[buff]);
            }
        }
    }

    #region alpha
    /// <summary>
    /// Changes only the alpha of the icon colour and keeps its RGB. Does nothing if the grid has no
    /// cell at idx.
    /// </summary>
    private void SetBuffAlpha(int idx, float alpha)
    {
        if (SHNormalGrid == null) return;
        var item = SHNormalGrid.GetItemByIdx(idx);
        if (item == null) return;
        var icon = item.transform.GetChild(0).GetComponent<Image>();
        var color = icon.color;
        color.a = alpha;
        icon.color = color;
    }
    #endregion

    #region click
    /// <summary>
    /// Resets the selection and strips the highlight from every existing cell without relaunching
    /// the grid.
    /// </summary>
    public void CloseBuffClickState()
    {
        _idxClick = -9;
        AllUnClickState();
    }
    private void AllUnClickState()
    {
        var lsItem = SHNormalGrid.GetAllItem();
        for (int i = 0; i < lsItem.Count; i++)
        {
            var icon = lsItem[i].transform.GetChild(0).GetComponent<Image>();
            UnClickState(icon);
        }
    }

    /// <summary>
    /// Color.clear marks the tint as not yet fetched. Entry 5 of Vals' bright quality colours is
    /// read once and reused, unless that entry is itself clear.
    /// </summary>
    private Color _colorBuff = Color.clear;
    private void ClickState(Image icon)
    {
        icon.material = ResLoader.Load<Material>("ui_select_buff");
        if (_colorBuff == Color.clear)
        {
            _colorBuff = Vals.Inst._itemQuaColorBright.getVal<Color>(5);
        }
        icon.material.SetColor("_TintColor", _colorBuff);
    }
    private void UnClickState(Image icon)
    {
        // A null material makes the Image fall back to the default UI material, dropping the
        // tinted highlight.
        icon.material = null;
    }
    #endregion

    #endregion
}
