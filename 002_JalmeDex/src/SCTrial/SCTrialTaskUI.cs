/*
 * Shows the active tower task in the battle HUD: a label for the task type, a coloured
 * current/total value, the seconds left, and a hold-to-view panel with the task goal and reward.
 * Show must run first, since it stores the tower and the value colour that later updates use.
 * CheckShow keeps the widget visible only while that tower waits for its task to finish.
 * FinishTask plays a success or failure effect and hides the widget after a delay, and opening the
 * detail panel pauses play.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using SCompet;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SCTrial
{
    public class SCTrialTaskUI : MonoBehaviour
    {
        public Text labelTxt;
        public Text valueTxt;
        public GameObject root;
        public GameObject desRoot;
        public Text targetDesTxt;
        public Text rewardDesTxt;
        public Text timeTxt;

        public Color targetLabelColor = Color.green;
        public Color rewardLableColor = Color.yellow;
        public Color nowValueColor = Color.red;
        
        public GameObject finishEffect;
        public GameObject failedEffect;
        
        /// <summary>
        /// Null until Show runs; while it is null, CheckShow hides the widget.
        /// </summary>
        SCTrialTower _tower;
        /// <summary>
        /// Hex value colour cached by Show for ShowTaskValue.
        /// </summary>
        string _valueColorStr;
        
        void Start()
        {
            finishEffect.SetActive(false);
        }

        void OnEnable()
        {
            CheckShow();
        }

        public void CheckShow()
        {
            if (_tower != null && _tower.waitingFinishTask)
            {
                gameObject.SetActive(true);
                finishEffect.SetActive(false);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        
        public void Show(SCTrialTower tower)
        {
            root.SetActive(true);
            _tower = tower;
            // Stops a pending delayed hide from an earlier FinishTask so it cannot hide this new
            // task.
            StopAllCoroutines();
            finishEffect.SetActive(false);
            gameObject.SetActive(true);

            // ToHtmlStringRGBA yields hex digits without a leading '#', so the markup adds one.
            _valueColorStr = ColorUtility.ToHtmlStringRGBA(nowValueColor);
            
            // Task types not listed here keep the previous label text.
            switch (_tower.taskType)
            {
                case SCTrialTaskType.ContinueKill:
                    labelTxt.text = Ex.local("scTrail_label_continueKill");
                    break;
                case SCTrialTaskType.TotalKill:
                    labelTxt.text = Ex.local("scTrail_label_totalKill");
                    break;
                case SCTrialTaskType.Hurt:
                    labelTxt.text = Ex.local("scTrail_label_hurt");
                    break;
                case SCTrialTaskType.KillBosss:
                    labelTxt.text = Ex.local("scTrail_label_killBoss");
                    break;
            }

            var level = Game_Level.rwInst as Game_Level_SC_Trial;
            desRoot.SetActive(false);
            
            string taskDes = _tower.GetTaskDesLocal(level.floor);
            string label = Ex.local("scTrail_label_target");
            string labelColorStr = ColorUtility.ToHtmlStringRGBA(targetLabelColor);
            // Rich-text colour tags tint only the label, not the description after it.
            targetDesTxt.text = "<color=#"+labelColorStr +">"+label+"</color>" + taskDes;
            
            GameObject loaded = SingletonConfig<SCTrialConfig>.instance.affixSet.towerAffixes[_tower.affixIndex].loaded;
            string rewardDes = null;
            
            // Reward text comes from the first match in the order tower affix, buff, skill; with
            // no match, rewardDes stays null and adds nothing to the string.
            ASCTAffix towerAffix = loaded.GetComponent<ASCTAffix>();
            if (towerAffix != null)
            {
                rewardDes = Ex.local(towerAffix.rDesc);
            }
            else
            {
                Game_RoleBuff roleBuff = loaded.GetComponent<Game_RoleBuff>();
                if (roleBuff != null)
                {
                    rewardDes = Ex.local(roleBuff.rDesc);
                }
                else
                {
                    Game_RoleSkill roleSkill = loaded.GetComponent<Game_RoleSkill>();
                    if (roleSkill != null)
                    {
                        rewardDes = Ex.local(roleSkill.rDesc);
                    }
                }
            }

            string label2 = Ex.local("scTrail_label_reward");
            string labelColor2Str = ColorUtility.ToHtmlStringRGBA(rewardLableColor);
            rewardDesTxt.text = "<color=#"+labelColor2Str +">"+label2+"</color>" + rewardDes;
        }

        public void ShowTaskLeftTime(float leftTime)
        {
            // The cast truncates, so 4.9 shows "4s".
            int v = (int) leftTime;
            timeTxt.text = v + "s";
        }

        public void ShowTaskValue(string nowValue, string totalValue)
        {
            // Example: "3" and "10" give the 3 in the value colour followed by "/10".
            string v = "<color=#" + _valueColorStr + ">" + nowValue + "</color>/" + totalValue; 
            valueTxt.text = v;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void ShowDesRoot(bool value)
        {
            desRoot.SetActive(value);
            
            if (value)
            {
                // Showing the panel pauses play; hiding it restores a time scale of 1 only when
                // the floor affix selection canvas is not showing.
                Time.timeScale = 0.0001f;
            }
            else
            {
                if (!SCTFloorAffixSelCanvas.IsShowing())
                {
                    Time.timeScale = 1;   
                }
            }
        }

        public void FinishTask(bool value)
        {
            root.SetActive(false);
            if (value)
            {
                finishEffect.SetActive(false);
                finishEffect.SetActive(true);
                // WaitForSeconds counts scaled time; the ShowDesRoot(false) below restores a scale
                // of 1 unless the affix selection is showing.
                StartCoroutine(DelayHide(1.5f));
            }
            else
            {
                failedEffect.SetActive(false);
                failedEffect.SetActive(true);
                StartCoroutine(DelayHide(1.5f));
            }
            ShowDesRoot(false);
        }

        IEnumerator DelayHide(float time)
        {
            yield return new WaitForSeconds(time);
            Hide();
        }
    }
}
