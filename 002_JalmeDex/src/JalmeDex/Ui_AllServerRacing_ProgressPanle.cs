/*
 * Draws the racing activity's progress track: one flag per configured target spaced along a bar,
 * an award item under each flag, a fill amount, and markers for the current leader and the local
 * player. Show does the work in one pass. It reuses pooled flag and award clones, hiding all of
 * them first and turning back on only as many as the config has targets. SetPlayerInfo places a
 * marker between flags and reads their positions from _qiziList, so it must run after Show has
 * laid out the flags. GetPos is the straight-line interpolation both of them use.
 */
using CommonCode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace JalmeDex
{
    public class Ui_AllServerRacing_ProgressPanle : MonoBehaviour
    {
        [SerializeField]
        GameObject _mineBg;
        [SerializeField]
        GameObject _dungeonBg;
        [SerializeField]
        Transform _barBeginPos;
        [SerializeField]
        Transform _barEndPos;
        [SerializeField]
        GameObject _qizi;
        [SerializeField]
        Sprite[] _qiziSprite;
        [SerializeField]
        Image _bar;
        [SerializeField]
        Ui_AllServerRacing_ProgressPanle_AwardItem _awardItem;
        [SerializeField]
        Transform _selfTrans;
        [SerializeField]
        Transform _no1Trans;
        [SerializeField]
        Text _selfPlayerNameText;
        [SerializeField]
        Text _selfUserIDText;
        [SerializeField]
        Text _selfLevelText;
        [SerializeField]
        Text _no1PlayerNameText;
        [SerializeField]
        Text _no1UserIDText;
        [SerializeField]
        Text _no1LevelText;
        [SerializeField]
        Color[] _no1PlayerNameColor;
        [SerializeField]
        Color[] _no1UserIDColor;

        /// <summary>
        /// These pools grow to the largest target count seen and never shrink. Index i of both
        /// lists belongs to target i, and each award clone is parented to its flag.
        /// </summary>
        List<GameObject> _qiziList = new List<GameObject>();
        List<Ui_AllServerRacing_ProgressPanle_AwardItem> _awardItems = new List<Ui_AllServerRacing_ProgressPanle_AwardItem>();
        /// <summary>
        /// Hides the templates so that only their clones appear on the track.
        /// </summary>
        private void Start()
        {
            _qizi.gameObject.SetActive(false);
            _awardItem.gameObject.SetActive(false);
        }
        public void Show(Game_ActivityAllServerRacing.eAllServerRacingModel model,DataNet.FirstKillEntity[] data)
        {
            foreach (var item in _qiziList)
            {
                item.SetActive(false);
            }
            foreach (var item in _awardItems)
            {
                item.gameObject.SetActive(false);
            }
            _mineBg.gameObject.SetActive(model == Game_ActivityAllServerRacing.eAllServerRacingModel.MineDepth);
            _dungeonBg.gameObject.SetActive(model == Game_ActivityAllServerRacing.eAllServerRacingModel.DungeonsStar);
            // Expects a config entry for this model with at least one target. The last target's
            // value is taken as the full length of the bar.
            var cfg = Vals_GameActivity.Inst.rAllServerRacing._cfg.find(val => val.rModel == model);
            // Stays 0 for any model other than the two handled below.
            int curNum = 0;
            if (model == Game_ActivityAllServerRacing.eAllServerRacingModel.MineDepth)
            {
                curNum = Vals_GameActivity.Inst.rAllServerRacing.GetProgress(Game_ActivityAllServerRacing.eAllServerRacingType.mineDepth);
            }
            else if(model == Game_ActivityAllServerRacing.eAllServerRacingModel.DungeonsStar)
            {
                curNum = Vals_GameActivity.Inst.rAllServerRacing.GetProgress(Game_ActivityAllServerRacing.eAllServerRacingType.dungeonsStar);
            }
            for (int i = 0; i < cfg._data.Length; i++)
            {
                DataNet.FirstKillEntity curData = null;
                if (data != null && data.Length != 0)
                {
                    // A server entry is matched to a target when its maxValue equals the target
                    // value.
                    curData = data.find(val => val.maxValue == cfg._data[i]._target);
                }

                if(_qiziList.Count <= i)
                {
                    _qiziList.Add(GameObject.Instantiate(_qizi, _qizi.transform.parent));
                }
                var image = _qiziList[i].uiImage("qizi");
                _qiziList[i].gameObject.SetActive(true);
                // Sprite choice: with no server entry, index 1 once local progress reaches the
                // target. With an entry, index 1 only when its firstValue equals its maxValue
                // exactly. Otherwise index 0.
                if (curData == null)
                {
                    if (curNum < cfg._data[i]._target)
                    {
                        image.sprite = _qiziSprite[0];
                    }
                    else
                    {
                        image.sprite = _qiziSprite[1];
                    }
                }
                else if(curData.firstValue == curData.maxValue)
                {
                    image.sprite = _qiziSprite[1];
                }
                else
                {
                    image.sprite = _qiziSprite[0];
                }
                // Flags sit at fractions (i + 1)/N along the bar, so the last flag lands on the
                // end. With 4 targets they are placed at 0.25, 0.5, 0.75 and 1.0.
                Vector3 pos = GetPos(_barBeginPos.position, _barEndPos.position, (i + 1) / (float)cfg._data.Length);
                _qiziList[i].transform.position = pos;
                if (_awardItems.Count <= i)
                {
                    // The award item is cloned under its flag so it moves with it, and it is then
                    // anchored at the flag's origin.
                    _awardItems.Add(GameObject.Instantiate(_awardItem, _qiziList[i].transform));
                }
                _awardItems[i].Show(curData, cfg._data[i], model);
                _awardItems[i].gameObject.SetActive(true);
                (_awardItems[i].transform.transform as RectTransform).anchoredPosition = Vector3.zero;
            }

            // The leader is the entry with the highest firstValue. On a tie, the entry whose
            // createTime (parsed with DateTime.Parse) is earlier wins, so equal scores favour
            // whoever reached them first.
            DataNet.FirstKillEntity topOneData = null;
            if (data != null)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    if (topOneData == null)
                    {
                        topOneData = data[i];
                    }
                    else if (topOneData.firstValue < data[i].firstValue)
                    {
                        topOneData = data[i];
                    }
                    else if (topOneData.firstValue == data[i].firstValue)
                    {
                        var topTime = System.DateTime.Parse(topOneData.createTime);
                        var entryTime = System.DateTime.Parse(data[i].createTime);
                        if (topTime > entryTime)
                        {
                            topOneData = data[i];
                        }
                    }
                }
            }
            // The leader marker shows only when the leader is not the local role, and then the bar
            // shows the leader's progress. For example, firstValue 40 against a last target of 100
            // gives 0.4. Otherwise the bar shows local progress.
            if (topOneData != null && topOneData.userId != Game_SaveLoad.rwRoleId_real.ToString())
            {
                _no1Trans.gameObject.SetActive(true);
                var leaderInfo = CommonCode.JsonRW.loadStr<Game_ActivityAllServerRacing.AllServerRacingInfo>(topOneData.killInfo);
                SetPlayerInfo(model,_no1Trans, _no1LevelText, _no1PlayerNameText, _no1UserIDText, topOneData.firstValue, leaderInfo.playerName, topOneData.userId,topOneData.serverName, topOneData.firstValue);
                _bar.fillAmount = topOneData.firstValue / (float)cfg._data[cfg._data.Length - 1]._target;
                // In the colour arrays, element 0 is for the mine model and element 1 is for any
                // other model.
                _no1PlayerNameText.color = model == Game_ActivityAllServerRacing.eAllServerRacingModel.MineDepth ? _no1PlayerNameColor[0] : _no1PlayerNameColor[1];
                _no1UserIDText.color = model == Game_ActivityAllServerRacing.eAllServerRacingModel.MineDepth ? _no1UserIDColor[0] : _no1UserIDColor[1];
            }
            else
            {
                _no1Trans.gameObject.SetActive(false);
                _bar.fillAmount = curNum / (float)cfg._data[cfg._data.Length - 1]._target;
            }
            // The local player's marker appears only when Season.SeasonDataOp.rwIsNewRoleInSeason
            // is true.
            _selfTrans.gameObject.SetActive(Season.SeasonDataOp.rwIsNewRoleInSeason);
            if (Season.SeasonDataOp.rwIsNewRoleInSeason)
            {
                SetPlayerInfo(model, _selfTrans, _selfLevelText, _selfPlayerNameText, _selfUserIDText, curNum, Game_SaveLoad.rwRoleName, Game_SaveLoad.rwRoleId_real.ToString(), Ex_DataNetOp.getServerName(), curNum);
            }
           
        }

        /// <summary>
        /// Moves from beginPos toward endPos by ratio. The ratio is first passed through Ex.min
        /// against 1f, which keeps the result from going past endPos.
        /// </summary>
        public Vector3 GetPos(Vector3 beginPos,Vector3 endPos,float ratio)
        {
            Vector3 offerPos = endPos - beginPos;
            beginPos = beginPos + offerPos * CommonCode.Ex.min(ratio,1f);
            return beginPos;
        }

        /// <summary>
        /// Positions a marker relative to the flags and fills its level, name and ID texts. Both
        /// callers pass the same number as level and value.
        /// </summary>
        public void SetPlayerInfo(Game_ActivityAllServerRacing.eAllServerRacingModel model, Transform rect, Text levelText, Text nameText, Text userIdText, int level,string playerName, string userID, string serverName,int value)
        {
            var cfg = Vals_GameActivity.Inst.rAllServerRacing._cfg.find(val => val.rModel == model);
            int index = 0;
            // Scans from the top target down for the highest target that level reaches. If none is
            // reached, index stays 0.
            for(int i = cfg._data.Length - 1; i >= 0; i--)
            {
                var curCfg = cfg._data[i];
                if(level >= curCfg._target)
                {
                    index = i;
                    break;
                }
            }
            Vector3 endPos = _qiziList[index].transform.position;
            Vector3 startPos = endPos;
            var nextCfg = cfg._data[index];
            var upperCfg = nextCfg;
            float ratio = 1f;
            Vector3 pos = endPos;
            // This branch is taken only when no target is reached. The marker then goes between
            // the bar start and the first flag; for example, 4 against a first target of 10 puts
            // it 40% along.
            if (value < nextCfg._target)
            {
                startPos = _barBeginPos.position;
                endPos = _qiziList[index].transform.position;
                ratio = value / (float)nextCfg._target;
                pos = GetPos(startPos, endPos, ratio);
            }
            else if (index < cfg._data.Length - 1)
            {
                // The marker goes between the reached flag and the next one. Targets 10 and 20
                // with value 15 give a ratio of 0.5, halfway between the two flags. At the last
                // target neither branch runs, and the marker sits on the last flag.
                endPos = _qiziList[index + 1].transform.position;
                upperCfg = cfg._data[index + 1];
                ratio = (value - nextCfg._target) / (float)(upperCfg._target - nextCfg._target);
                pos = GetPos(startPos, endPos, ratio);
            }
            rect.transform.position = pos;
              var levelStr = model == Game_ActivityAllServerRacing.eAllServerRacingModel.MineDepth ? "ui_shop_card_ceng".local() : "ui_stars".local();
            levelText.textSet(string.Format(levelStr, level));
            nameText.textSet(playerName);

               // Subtracting 32 turns an ASCII lowercase first letter into upper case, and a
               // result of 'y' or 'Y' becomes 'S'. This needs a non-empty serverName.
               char serverPreFix = (char)(serverName[0] - 32);
            if (serverPreFix == 'y')
            {
                serverPreFix = 'S';
            }
            else if (serverPreFix == 'Y')
            {
                serverPreFix = 'S';
            }
            // The ID is the prefix, then the last character of the server name, then the user ID.
            // Server "y12" and user "345" give "ID:S2345".
            userIdText.textSet(string.Format("ID:{0}{1}{2}", serverPreFix, serverName[serverName.Length - 1], userID));
        }
    }
}
