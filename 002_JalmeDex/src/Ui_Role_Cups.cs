/*
 * Fills a profile page of achievements: level, dungeon progress, arena-level icon, season medals,
 * SCompet cups and a newcomer cup. setRoleCups draws from another player's data and setSeltCups
 * from the local save. Both refresh the header, walk every Vals_SeasonAward config, create or
 * reuse one Ui_SeasonCupItem per season and rank kind, and let SetS1Award pick the medal sprite
 * and colours. Medal items are cached in _seasonCupList by season number and isAllRank, so
 * repeated calls reuse them. SCompet cups and the newcomer cup are destroyed and rebuilt on each
 * call under the ScrollRect content.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Ex = JalmeDex.Ex;

public class Ui_Role_Cups : MonoBehaviour
{
    [SerializeField] private Text _levelInfo;
    [SerializeField] private Text _dungeonInfo;
    [SerializeField] private Image _arenaLvIc;
    /// <summary>
    /// SetS1Award reads only two entries: index 0 colours the title for the top tier, and index 1
    /// colours it for every lower tier.
    /// </summary>
    [SerializeField] private Color[] _seasonTextColor;
    /// <summary>
    /// Outline colours picked with the same two-entry tier rule as _seasonTextColor.
    /// </summary>
    [SerializeField] private Color[] _seasonOutlineColor;
    /// <summary>
    /// Hidden template; its clones become the medal entries and the newcomer cup.
    /// </summary>
    [SerializeField] private Ui_SeasonCupItem _seasonCupItem;

    /// <summary>
    /// 历史赛季、新赛季
    /// </summary>
    private int[] _historicalSeasonNum = new int[] { 1, 3 };

    /// <summary>
    /// Receive the award thresholds through SetS1Award's ref parameter when another player's medals
    /// are shown.
    /// </summary>
    private int[] _s1AllRank;
    private int[] _s1SeasonRank;

    /// <summary>
    /// Newcomer cup from the last ShowNewcomerCup call, destroyed before the next one is built.
    /// </summary>
    private GameObject _newcomerCupObj;

    /// <summary>
    /// SCompet cups built by earlier calls; each refresh destroys their game objects before adding
    /// the new set.
    /// </summary>
    private List<SCompet.UISCCup> _scCups = new List<SCompet.UISCCup>();
    /// <summary>
    /// Medal items created so far, looked up by seasonNum and isAllRank so each season and ranking
    /// kind gets at most one item.
    /// </summary>
    private List<Ui_SeasonCupItem> _seasonCupList = new List<Ui_SeasonCupItem>();

    private void OnEnable()
    {
        // Hides the template itself so only the active clones appear in the list.
        if (_seasonCupItem)
        {
            _seasonCupItem.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 赛季勋章
    /// </summary>
    /// <param name="icon"></param>
    /// <param name="spStr"></param>
    /// <param name="rank">赛季排行</param>
    /// <param name="selfRank">本赛季排行</param>
    /// <param name="awardRank">赛季前几的排行数组</param>
    /// <param name="textRank"></param>
    /// <param name="titleText"></param>
    public void SetS1Award(Image icon, Sprite[] spStr, ref int[] rank, int selfRank, int[] awardRank, Text textRank, Text titleText)
    {
        // Writes awardRank back to the caller's ref variable, then scans it as tier thresholds in
        // order.
        rank = awardRank;
        if (selfRank > 0)
        {
            bool over = false;
            // 赛季排名小于第几名则获取对应的奖励图片
            for (int i = 0; i < rank.Length; i++)
            {
                // The first threshold at or above selfRank picks the tier, so thresholds must
                // rise. Example: with awardRank {1, 10, 100} and selfRank 7, i becomes 1, which
                // selects the second sprite and the lower-tier colours.
                if (selfRank <= rank[i])
                {
                    over = true;
                    Ex.textSet(textRank, selfRank.ToString());
                    // Guards against having fewer sprites than thresholds; the rank text is
                    // already set even when the sprite is missing.
                    if (spStr.Length > i)
                    {
                        Sprite sp = spStr[i];
                        icon.sprite = sp;
                        // Native size comes first; the parent then takes the icon's new width and
                        // keeps its own height, so the frame fits the medal.
                        icon.SetNativeSize();
                        ((icon.transform.parent).transform as RectTransform).sizeDelta = new Vector2((icon.transform as RectTransform).sizeDelta.x, ((icon.transform.parent).transform as RectTransform).sizeDelta.y);
                        // Tier 0 uses the first colour pair, and every other tier shares the
                        // second.
                        titleText.color = _seasonTextColor[i > 0 ? 1 : 0];
                        titleText.GetComponent<TextOutline>().OutlineColor = _seasonOutlineColor[i > 0 ? 1 : 0];
                    }
                    else
                        Debug.LogError("勋章图片数量异常！");

                    break;
                }
            }
            // 有获取到奖励排名则显示，否则隐藏
            if (over)
                icon.transform.parent.gameObject.to(true);
            else
                icon.transform.parent.gameObject.to(false);
        }
        else
        {
            // A rank of 0 or below means unranked, so the medal frame is hidden.
            icon.transform.parent.gameObject.to(false);
        }
    }

    /// <summary>
    /// Applies the same tier test as SetS1Award without touching the UI, returning true when
    /// selfRank is positive and at or below any threshold. It decides whether a new item is worth
    /// creating.
    /// </summary>
    private bool ShouldShowAward(int selfRank, int[] awardRank)
    {
        // Returns false for an unranked player or missing thresholds.
        if (selfRank <= 0 || awardRank == null)
            return false;

        for (int i = 0; i < awardRank.Length; i++)
        {
            if (selfRank <= awardRank[i])
                return true;
        }

        return false;
    }
    
    //显示查看其他玩家奖牌信息
    public void setRoleCups(ArenaRoleInfo roleInfo, ArenaRoleInfo_SubDataV2 roleData)
    {
        // Hides every cached medal first, so only the medals SetS1Award shows again for this
        // player reappear.
        foreach (var item in _seasonCupList)
        {
            item.icon.transform.parent.gameObject.SetActive(false);
        }
        
        //观察数据修改
        var lv = roleData._reachLv;
        Ex.textSet(_levelInfo, lv.ToString());
        // The dungeon and arena sections appear only if this player's reached level unlocks them.
        _dungeonInfo.transform.parent.gameObject.to(Check.isDungeonUnlocked(lv));
        _arenaLvIc.transform.parent.gameObject.to(Check.isArenaUnlocked(lv));
        // Falls back to T1 when the player has no dungeon progress string.
        Ex.textSet(_dungeonInfo, roleData._dungeonProc.isNotNull() ? roleData._dungeonProc : "T1");
        _arenaLvIc.sprite = Vals.Inst._arenaLvIcon.getVal(roleInfo._arenaLv, Vals.Inst._arenaLvIcon[0]);
        // Medals are built only when both rank strings and the template are present.
        if (roleData._historicalSeasonData._allRankStr.isNotNull()&&roleData._historicalSeasonData._seasonRankStr.isNotNull()&& _seasonCupItem!=null)
        {
            // Each comma-separated entry lines up by position with config index i, and the rank is
            // the field after the first colon. For example, the entry x:25 yields rank 25.
            string[] roleS33AllRank = roleData._historicalSeasonData._allRankStr.Split(',');
            string[] roleS33SeasonRank = roleData._historicalSeasonData._seasonRankStr.Split(',');
            if(roleS33AllRank.Length > 0 && roleS33SeasonRank.Length > 0){
                // The loop runs over configs, not entries, so configs with no matching entry leave
                // their split arrays null and are skipped.
                for (int i = 0; i < Vals_SeasonAward.Inst.GetDataLeng(); i++)
                {
                    //具体某个赛季中总排名数据
                    string[] splitStr_allRank = null;
                    if (i < roleS33AllRank.Length)
                    {
                        splitStr_allRank = roleS33AllRank[i].Split(':');
                    }
                    //具体某个赛季中新赛季排名数据
                    string[] splitStr_seasonRank = null;
                    if (i < roleS33SeasonRank.Length)
                    {
                        splitStr_seasonRank = roleS33SeasonRank[i].Split(':');
                    }
                    Vals_SeasonAward.seasonAwardData cfg = Vals_SeasonAward.Inst.GetIndexData(i);
                    if (cfg != null)
                    {
                        //总排名
                        if (splitStr_allRank!=null && splitStr_allRank.Length>1)
                        {
                            // Reuses the all-rank item for this season if an earlier call created
                            // one.
                            Ui_SeasonCupItem itemObj = _seasonCupList.Find(val => val.seasonNum == cfg._seasonNum && val.isAllRank == true);
                            if (itemObj == null)
                            {
                                // int.Parse throws on non-numeric text, so the field after the
                                // colon must be an integer.
                                var selfRank = int.Parse(splitStr_allRank[1]);
                                var shouldShowAward = ShouldShowAward(selfRank, cfg._allRank);
                                // Items are created only when the rank earns a medal, but an
                                // existing item is always refreshed, and SetS1Award hides it if
                                // the new rank earns none.
                                if(shouldShowAward){
                                    var item = Object.Instantiate(_seasonCupItem, _seasonCupItem.transform.parent);
                                    item.gameObject.SetActive(true);
                                    item.seasonNum = cfg._seasonNum;
                                    item.isAllRank = true;
                                    _seasonCupList.Add(item);
                                    itemObj = item;
                                }
                            }
                            if (itemObj != null)
                            {
                                // Passes _s1AllRank by ref, so it ends up holding this config's
                                // all-rank thresholds.
                                this.SetS1Award(itemObj.icon, cfg._allRankMedalSP,ref _s1AllRank, int.Parse(splitStr_allRank[1]), cfg._allRank, itemObj.rankText, itemObj.noRankText);
                            }
                        }
                        //赛季排名
                        if (splitStr_seasonRank!=null&&splitStr_seasonRank.Length>1)
                        {
                            // Repeats the steps for the season-ranking medal, kept apart from the
                            // all-rank medal by isAllRank being false.
                            Ui_SeasonCupItem itemObj = _seasonCupList.Find(val => val.seasonNum == cfg._seasonNum && val.isAllRank == false);
                            if (itemObj == null)
                            {
                                var selfRank = int.Parse(splitStr_seasonRank[1]);
                                var shouldShowAward = ShouldShowAward(selfRank, cfg._seasonRank);
                                if(shouldShowAward){
                                    var item = Object.Instantiate(_seasonCupItem, _seasonCupItem.transform.parent);
                                    item.gameObject.SetActive(true);
                                    item.seasonNum = cfg._seasonNum;
                                    item.isAllRank = false;
                                    _seasonCupList.Add(item);
                                    itemObj = item;
                                }
                            }
                            if (itemObj != null)
                            {
                                this.SetS1Award(itemObj.icon, cfg._seasonRankMedalSP, ref _s1SeasonRank, int.Parse(splitStr_seasonRank[1]), cfg._seasonRank, itemObj.rankText, itemObj.noRankText);
                            }
                        }
                    }
                }
            }

        }

        // Destroys the old SCompet cup objects before the new set is created under the scroll
        // content.
        foreach (var item in _scCups)
        {
            if (item != null)
            {
                Object.Destroy(item.gameObject);
            }
        }
        var content = this.GetComponent<ScrollRect>().content;
        // Cups come from the cup list stored in the player's historical season data.
        _scCups.AddRange(SCompet.UISCCup.CreateCups(roleData._historicalSeasonData._scompetCups, content));
        
        // A newcomer cup appears only for a final newcomer rank of 1.
        ShowNewcomerCup(roleData._historicalSeasonData._newcomerRank);
    }
    //选中我的
    public void setSeltCups()
    {
        // Header values come from the local save here instead of from the remote player data that
        // setRoleCups uses.
        Ex.textSet(_levelInfo, Game_SaveLoad.rwEndlessRecordLevel.ToString());
        
        if (!Check.isDungeonUnlocked())
        {
            _dungeonInfo.transform.parent.gameObject.to(false);
        }
        else
        {
            _dungeonInfo.transform.parent.gameObject.to(true);
            Ex.textSet(_dungeonInfo, Vals.Inst.getDungeonProc());
        }
        
        if (!Check.isArenaUnlocked())
        {
            _arenaLvIc.transform.parent.gameObject.to(false);
        }
        else
        {
            _arenaLvIc.transform.parent.gameObject.to(true);
            _arenaLvIc.sprite = Vals.Inst._arenaLvIcon.getVal(Game_SaveLoad.rArenaLv, Vals.Inst._arenaLvIcon[0]);
        }



        // Follows the same per-config medal walk as setRoleCups, but ranks come from Game_SaveLoad
        // by season ID instead of parsed strings, so both medal kinds are checked for every
        // config.
        for (int i = 0; i < Vals_SeasonAward.Inst.GetDataLeng(); i++)
        {
            Vals_SeasonAward.seasonAwardData cfg = Vals_SeasonAward.Inst.GetIndexData(i);
            if (cfg != null)
            {
                Ui_SeasonCupItem itemObj = _seasonCupList.Find(val => val.seasonNum == cfg._seasonNum && val.isAllRank == true);
                if (itemObj == null)
                {
                    var selfRank = Game_SaveLoad.GetSeasonAllRank(cfg._seasonID);
                    var shouldShowAward = ShouldShowAward(selfRank, cfg._allRank);
                    if(shouldShowAward){
                        var item = Object.Instantiate(_seasonCupItem, _seasonCupItem.transform.parent);
                        item.gameObject.SetActive(true);
                        item.seasonNum = cfg._seasonNum;
                        item.isAllRank = true;
                        _seasonCupList.Add(item);
                        itemObj = item;
                    }
                }
                if (itemObj != null)
                {
                    // cfg._allRank is both the ref target and awardRank, so the assignment inside
                    // SetS1Award leaves it unchanged.
                    this.SetS1Award(itemObj.icon, cfg._allRankMedalSP, ref cfg._allRank, Game_SaveLoad.GetSeasonAllRank(cfg._seasonID), cfg._allRank, itemObj.rankText, itemObj.noRankText);
                }
           
                itemObj = _seasonCupList.Find(val => val.seasonNum == cfg._seasonNum && val.isAllRank == false);
                if (itemObj == null)
                {
                    var selfRank = Game_SaveLoad.GetSeasonNewPlayRank(cfg._seasonID);
                    var shouldShowAward = ShouldShowAward(selfRank, cfg._seasonRank);
                    if(shouldShowAward){
                        var item = Object.Instantiate(_seasonCupItem, _seasonCupItem.transform.parent);
                        item.gameObject.SetActive(true);
                        item.seasonNum = cfg._seasonNum;
                        item.isAllRank = false;
                        _seasonCupList.Add(item);
                        itemObj = item;
                    }
                }
                if (itemObj != null)
                {
                    this.SetS1Award(itemObj.icon, cfg._seasonRankMedalSP, ref cfg._seasonRank, Game_SaveLoad.GetSeasonNewPlayRank(cfg._seasonID), cfg._seasonRank, itemObj.rankText, itemObj.noRankText);
                }
            }
        }

        foreach (var item in _scCups)
        {
            if (item != null)
            {
                Object.Destroy(item.gameObject);
            }
        }
        var content = this.GetComponent<ScrollRect>().content;
        
            // Builds one mode,id string per saved cup as the input list for CreateCups.
            List<string> cupList = new List<string>();
            
                foreach (var item in SCompet.SCData.Data.cupList)
                {
                    cupList.Add(string.Format("{0},{1}", item.mode, item.id));
                }
            
        _scCups.AddRange(SCompet.UISCCup.CreateCups(cupList, content));
        
        ShowNewcomerCup(Game_SaveLoad.GetNewcomerRankFinalRank());
    }

    /// <summary>
    /// Rebuilds the newcomer cup from scratch: any previous one is destroyed, and a new one is
    /// cloned into the scroll content only for rank 1.
    /// </summary>
    private void ShowNewcomerCup(int newcomerRank)
    {
        if (_newcomerCupObj != null)
        {
            Object.Destroy(_newcomerCupObj);
            _newcomerCupObj = null;
        }

        // Any rank other than 1, including 0, shows no newcomer cup, and a missing template also
        // skips it.
        if (newcomerRank != 1 || _seasonCupItem == null)
            return;

        var content = this.GetComponent<ScrollRect>().content;
        var item = Object.Instantiate(_seasonCupItem, content);
        item.gameObject.SetActive(true);
        // The item is tagged with season 0 and isAllRank false but is not added to _seasonCupList,
        // so the medal lookups never reuse it.
        item.seasonNum = 0;
        item.isAllRank = false;

        Sprite spr = ResLoader.Load<Sprite>("ui_cup_newcomer_medal");

        // If the sprite fails to load, the template's sprite and size are kept.
        if (spr != null)
        {
            item.icon.sprite = spr;
            item.icon.SetNativeSize();
            (item.icon.transform.parent.transform as RectTransform).sizeDelta = new Vector2((item.icon.transform as RectTransform).sizeDelta.x, (item.icon.transform.parent.transform as RectTransform).sizeDelta.y);
        }

        // The rank text is fixed at 1, since only rank 1 reaches this point.
        Ex.textSet(item.rankText, "1");
        item.icon.transform.parent.gameObject.SetActive(true);

        _newcomerCupObj = item.gameObject;
    }
}
