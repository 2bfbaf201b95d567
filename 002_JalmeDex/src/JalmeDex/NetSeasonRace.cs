/*
 * Keeps the client's season competition state as a lazily created singleton component. It holds
 * the competition list fetched from the server, the competition running now, and a short-lived
 * copy of the player's rank. LoadCompetList starts a fetch once per session and retries every half
 * second of real time until the server reports success. GetCompetList filters the returned list
 * and picks the current competition by server time. GetMyRank uses that competition's id, and uses
 * the id from SCompet.SCData until one is found. ClearData resets everything, including the
 * load-once flag, so the next LoadCompetList fetches again.
 */
namespace JalmeDex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using CodeStage.AntiCheat.ObscuredTypes;
    using CommonCode;
    using DataNet;
    using UnityEngine;

    public class NetSeasonRace:MonoBehaviour
    {
        [Header("排位奖励数量")]
        public ObscuredInt _rankingNumber=100;
        /// <summary>
        /// -1 means no cached rank; GetMyRank serves the cache only when this is zero or above.
        /// </summary>
        private ObscuredInt _curRank=-1;
        /// <summary>
        /// Real-time second of the last successful rank fetch; ClearData sets it far in the past so
        /// the 20 second cache window is over.
        /// </summary>
        private float _lastGetRankTime;

        private static NetSeasonRace _buf;
        /// <summary>
        /// Creates a new GameObject with this component the first time, and again after the old one
        /// is destroyed, because Unity's bool check on a destroyed object is false.
        /// </summary>
        public static NetSeasonRace rInst
        {
            get
            {
                if (!_buf)
                {
                    _buf = new GameObject("NetSeasonRace").AddComponent<NetSeasonRace>();
                }
                return _buf;
            }
        }
        /// <summary>
        /// Reports whether an instance exists without creating one, unlike rInst.
        /// </summary>
        public static bool hasInst
        {
            get
            {
                return _buf;
            }
        }
        public ObscuredInt rRankingNumber{
            get{
                return _rankingNumber;
            }
        }
        private List<SeasonCompetEntity> _raceList;
        private SeasonCompetEntity _curCompet;
        public List<SeasonCompetEntity> rRaceList{get{return _raceList;}}
        public SeasonCompetEntity rCurCompet => _curCompet;
        public SeasonCompetEntity wCurCompet{set{_curCompet=value;}}

        /// <summary>
        /// True only when a current competition is set and its mode string parses as an SCompetMode
        /// value.
        /// </summary>
        public bool CurrentCompetIsValid(){
            if(_curCompet==null){
                return false;
            }
            if(Enum.TryParse(_curCompet.mode, out SCompetMode mode)){
                return true;
            }
            return false;
        }
        public void ClearData(){
            _curCompet=null;
            _raceList=null;
            _curRank=-1;
            _lastGetRankTime=-10000;
            _hasLoadCompet=false;
            Game_SaveLoad.rwSeasonRaceRankLikst=null;
            StopAllCoroutines();
        }
        bool _hasLoadCompet=false;
        /// <summary>
        /// The flag is set before the fetch finishes, so repeated calls start one load even while
        /// retries are still running.
        /// </summary>
        public void LoadCompetList(){
            if(_hasLoadCompet){
                return;
            }
            _hasLoadCompet=true;
            StartCoroutine(DoReLoadCompetList());
        }
        /// <summary>
        /// Waits until GetCompetList reports success or error through code. On error it waits 0.5
        /// real seconds and calls itself again, so it keeps retrying until a fetch succeeds or
        /// ClearData stops the coroutines.
        /// </summary>
        IEnumerator DoReLoadCompetList()
        {
            int code=-1;
           yield return GetCompetList(
                onOK:()=>{
                    code=0;
                },
                onError:()=>{
                    code=1;
                }
            );
            while (code<0)
            {
                yield return null;
            }
            if(code==1){
                yield return new WaitForSecondsRealtime(0.5f);
                yield return DoReLoadCompetList();
            }
        }
        public IEnumerator GetCompetList(System.Action onOK = null,System.Action onError = null)
        {
            // Answers from memory only when both the list and a current competition exist; if the
            // last fetch found no running competition, every call fetches again.
            if(_raceList!=null && _curCompet!=null){
                  onOK?.Invoke();
                  yield break;;
            }   
            bool isFinish = false;
            SeasonCompetDao.GetCompetList(SingletonConfig<SCompet.SCConfig>.instance.competVersion,(result,list)=>{
            if(result==0){
                    _curCompet = null;
                    _raceList = list;
                    DateTime nowTime=new DateTime(Game_SaveLoad.rTimeOnServer);
                    for (int i = 0; i < _raceList.Count; i++)
                    {
                        SeasonCompetEntity entity = _raceList[i];
                        // Banned entries stay in the list but are never filtered by test mode or
                        // chosen as current.
                        if (entity.ban)
                            continue;
                        // Entries whose test flag differs from the configured test mode are
                        // dropped; i is stepped back so the entry that slides into slot i is not
                        // skipped.
                        if(SingletonConfig<SCompet.SCConfig>.instance.data.isTestMode!=entity.test){
                                _raceList.Remove(entity);
                                i--;
                                continue;
                        }
                        // The first entry that qualifies becomes current; later entries are only
                        // filtered.
                        if(_curCompet!=null)
                            continue;
                        DateTime beginTime= DateTime.Parse(entity.beginTime);
                        DateTime endTime= DateTime.Parse(entity.endTime);
                        // Both bounds are strict, so an entry whose begin time equals the server
                        // time is not current yet, and the entry also needs a mode set.
                        if(beginTime<nowTime&&endTime>nowTime&&entity.mode.isNotNull()){
                            _curCompet=entity;
                        }
                    }
                    onOK?.Invoke();
              }
              else{
                onError?.Invoke();
              }
              isFinish=true;
          });
          while (isFinish==false)
          {
              yield return null;
          }
        }
        public void GetMyRank(System.Action<int> onOk = null, System.Action<int> onError = null){
          // A rank fetched within the last 20 real seconds is returned without a request; e.g.
          // fetched at 100 s, a call at 115 s uses the cache and a call at 121 s asks the server.
          if((int)_curRank>=0&&_lastGetRankTime+20>Time.realtimeSinceStartup){
              onOk?.Invoke(_curRank);
              return;
          }
          int competId=SCompet.SCData.Data.competId;
          if(_curCompet!=null){
                competId=_curCompet.id;
          }
            GlobalRankDao.GetMyCompetRank(Game_SaveLoad.rwNetSaveSlot,competId,(code,rank) => {
                if (code == 0){
                  _lastGetRankTime=Time.realtimeSinceStartup;
                  _curRank=rank;
                  onOk?.Invoke(rank);
                }
                else{
                   onError?.Invoke(code);
                }
          });
        }
        /// <summary>
        /// Always asks the server for the given competition and leaves the cached rank untouched.
        /// </summary>
        public void GetMyRank(int competId,System.Action<int> onOk = null, System.Action<int> onError = null){
            GlobalRankDao.GetMyCompetRank(Game_SaveLoad.rwNetSaveSlot,competId,(code,rank) => {
                if (code == 0){
                  onOk?.Invoke(rank);
                }
                else{
                   onError?.Invoke(code);
                }
          });
        }
    }
}
