/*
 * Death panel for the endless mode. Show compares the floor record saved at the start of the run
 * with the current record, to choose between the new-record and the failure art. It shows the best
 * floor and the current floor, plus the destination floor except in Hard mode. The OK button runs
 * the caller's close callback, plays the closing animation, and destroys the panel half a second
 * later.
 */
using CommonCode;
using Season2;
using SCompet;
using JalmeDex;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SCompet
{
    [Path("Canvas_SCompet/SCOnPlayerKilledCanvas", true, true)]
    public class SCOnPlayerKilledCanvas : AComCanvas<SCOnPlayerKilledCanvas>
    {
        [SerializeField]
        private SkeletonGraphic _ani;
        public GameObject okBtt;
        
        public GameObject failFlag;
        public GameObject newRecordFlag;        // 新记录 flag
        public GameObject newRecordDes;
        public GameObject failDes;
        
        public Text maxRecordTxt;
        public Text curFloorTxt;
        public Text endPointTxt;

        private System.Action _onClose;

        public void Show(string casterName, float damageValue, eDamageType damageType, System.Action onClose)
        {
            gameObject.SetActive(true);
            _onClose = onClose;
            var data = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);

            // A current max record above the one at run start means this run set a new record.
            // Equal or lower shows failure.
            if (SCEndlessBHandler.beginMaxFloorRecord < (int)data.maxFloorRecord)
            {
                //刷新纪录了
                newRecordFlag.SetActive(true);
                newRecordDes.SetActive(true);
                failFlag.SetActive(false);
                failDes.SetActive(false);
            }
            else
            {
                newRecordFlag.SetActive(false);
                newRecordDes.SetActive(false);
                failFlag.SetActive(true);
                failDes.SetActive(true);
            }
            Ex.textSet(maxRecordTxt,
                string.Format(Ex.local("ui_endless_floorStart"), (int)data.maxFloorRecord));
            // Hard mode has no fixed end floor, so the destination line is hidden.
            if (SCBattleManager.difficultyMode == SCDifficultyMode.Hard)
            {
                //隐藏掉
                endPointTxt.gameObject.SetActive(false);
            }
            else
            {
                DInt endFloor = SingletonConfig<SCEndlessConfig>.instance.data._normal._maxFloor;
                endPointTxt.gameObject.SetActive(true);
                Ex.textSet(endPointTxt, string.Format(Ex.local("ui_destination"),(int)endFloor), LangPack.rFontL);
            }


            Ex.textSet(curFloorTxt,
                string.Format(Ex.local("ui_endless_floorCur"), SCEndlessBHandler.nowFloor));
        }

        public void Hide()
        {
            Destroy(gameObject);
        }

        public void UI_OkBttClick()
        {
            // Hidden at once so the callback cannot run twice during the closing animation.
            okBtt.SetActive(false);
            //回调
            _onClose?.Invoke();
            
            // Track 0 plays "tc" once without looping.
            _ani.AnimationState.SetAnimation(0,"tc",false);

            //0.5秒再执行函数
            Ex.delayCallAbsLite(0.5f, () => { Hide(); });
        }
    }
}
