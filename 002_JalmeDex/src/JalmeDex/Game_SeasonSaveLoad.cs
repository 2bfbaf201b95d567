/*
 * Serializable records stored as JSON in the account data: HeadPortraitSave keeps the list of
 * unlocked portrait ids, and SeasonBadgeDatas keeps one season's badge level, a player snapshot
 * and a reward-taken flag. Both types offer Copy to make a separate instance.
 */
using System;
using System.Collections.Generic;


namespace JalmeDex {
  /// <summary>
  /// 【赛季头像存储体】
  /// </summary>
  [Serializable]
  public class HeadPortraitSave {
    public List<string> _headID = new List<string>();

    public string GetHead(string _id) {
      // Returns the stored id when present, or null when absent.
      return _headID.Find((result) => {
        return result == _id;
      });
    }

    public bool AddHead(string _id) {
      // Rejects an id already in the list or one with no Vals_HeadPortrait entry; returns true
      // only when the id is added.
      if (_headID.FindIndex((result) => {
        return result == _id;
      }) >=0) {
        return false;
      }
      if(Vals_HeadPortrait.Inst.GetData(_id) == null) {
        return false;
      }
      _headID.Add(_id);
      return true;
    }

    public void AddFromSave(HeadPortraitSave _save) {
      // Appends every id from the other save not yet present; unlike AddHead, it does no config
      // check.
      for (int i = 0; i < _save._headID.Count;i++) {
        string _id = _save._headID[i];
        if(!_headID.Contains(_id))
          _headID.Add(_id);
      }
    }

    public HeadPortraitSave Copy() {
      HeadPortraitSave _other = new HeadPortraitSave();
      // The new list is separate, so changes to the copy leave this one's list unchanged.
      _other._headID.AddRange(_headID);
      return _other;
    }
  }

  /// <summary>
  /// 【赛季徽章】赛季徽章存储体
  /// </summary>
  [Serializable]
  public class SeasonBadgeDatas {

    /// <summary>
    /// All fields are ints or strings, so the copy shares no mutable state with the original.
    /// </summary>
    public SeasonBadgeDatas Copy() {
      return new SeasonBadgeDatas()
      {
        _season =_season,
        _getlevel =_getlevel,
        _pname =_pname,
        _plevel=_plevel,
        _pexp =_pexp,
        _headid =_headid,
        _isTake =_isTake
      };
    }
    //赛季id
    public int _season;
    //徽章获得解
    public int _getlevel;
    //角色名
    public string _pname;
    //角色等级
    public int _plevel;
    //角色经验
    public int _pexp;
    //当前头像Key
    public string _headid;
    //是否已经完成奖励领取
    public int _isTake;
  }
}
