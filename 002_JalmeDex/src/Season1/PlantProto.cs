/*
 * Drives one collectible plant slot in the Season 1 UI: it loads a saved growth stage, shows that
 * stage's sprite, and alternates between a countdown and a reap button. Drug components on child
 * objects fire Reality, Youthen and Grow, which change m_eStatus, save it and restart the
 * cooldown. Reap drops items and starts the cooldown again, and SpeedUp sells the remaining time
 * for gems. Every save key comes from m_nIconIndex, so it must be unique per plant. Awake must run
 * first: it finds children by name and wires the events that the other methods rely on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using Season;
using JalmeDex;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace Season1
{
    public class PlantProto:MonoBehaviour
    {
        private Transform m_trfSelf;
        private Image m_imgIcon;
        private Text m_txtTime;
        private Button m_btnGet;
        private Button m_btnSpeedUp;
        private GameObject m_goYoung;
        private GameObject m_goAdult;
        private GameObject m_goOld;
        
        
        private RealityDrug m_realityDrug;
        private YouthenDrug m_youthenAdult;
        private YouthenDrug m_youthenOld;

        private GrowDrug m_growYoung;
        private GrowDrug m_growAdult;

        /// <summary>
        /// One item id per non-Gray stage, read through m_strID.
        /// </summary>
        [SerializeField] private string[] _ids;

        /// <summary>
        /// Cooldown set after each reap or stage change; timeDown counts it down one unit per real
        /// second.
        /// </summary>
        [SerializeField] private long m_reapCD = 20;
        /// <summary>
        /// Index that every save key and localisation key is built from.
        /// </summary>
        [SerializeField, HideInInspector] private int m_nIconIndex = -1;
        
        
        /// <summary>
        /// Picks the item id by the stage's integer value minus one, so _ids must follow the enum
        /// order of the stages. For example, if Young is 1, it reads _ids[0]. When the stage is
        /// Gray there is no id, and the empty string is returned.
        /// </summary>
        private string m_strID=>m_eStatus==ePlantStatus.Gray?string.Empty
            :_ids[(int)m_eStatus-1];
        
        private string m_strName=string.Empty;
        
        /// <summary>
        /// True when the reap button should show rather than the countdown.
        /// </summary>
        private bool m_bReap=true;
        /// <summary>
        /// Number of items dropped per reap.
        /// </summary>
        [SerializeField] private int m_reapCount=5;
        
        private bool m_bSpecial = false;
        public bool IsSpecial
        {
            get => m_bSpecial;
            set => m_bSpecial = value;
        }

        ePlantStatus m_eStatus=ePlantStatus.Gray;

        public ePlantStatus PlantStatus => m_eStatus;
        public long getReapCD => m_reapCD;

        string plantSaveKey=> $"plant{m_nIconIndex}";

        /// <summary>
        /// Maps each grown stage to its sprite object; it is filled in Awake and has no Gray entry.
        /// </summary>
        Dictionary<ePlantStatus, GameObject> m_dicIcon = null;

        public Dictionary<ePlantStatus, GameObject> IconDic
        {
            get
            {
                if (m_dicIcon == null)
                {
                    m_dicIcon = new Dictionary<ePlantStatus, GameObject>();
                }
                return m_dicIcon;
            }
        }

        /// <summary>
        /// Holds the time text and reap button; it falls back to the plant itself when there is no
        /// "Upper" child.
        /// </summary>
        Transform m_trfUpper = null;
        private void Awake()
        {
            m_trfSelf = transform;
            
            m_trfUpper = m_trfSelf.Find("Upper");
            if (m_trfUpper == null)
            {
                m_trfUpper = m_trfSelf;
            }
            
            // All child lookups are by name, so renaming a child in the prefab throws here.
            m_imgIcon = m_trfSelf.Find("Icon").GetComponent<Image>();
            m_txtTime = m_trfUpper.Find("Time").GetComponent<Text>();
            m_btnGet = m_trfUpper.Find("ReapBtn").GetComponent<Button>();
            m_btnSpeedUp = m_txtTime.transform.Find("SpeedUpBtn").GetComponent<Button>();
            m_btnSpeedUp.onClick.RemoveAllListeners();
            m_btnSpeedUp.onClick.AddListener(SpeedUp);
            
            
            m_goYoung = m_imgIcon.transform.Find("Young").gameObject;
            m_goAdult= m_imgIcon.transform.Find("Adult").gameObject;
            m_goOld = m_imgIcon.transform.Find("Old").gameObject;
            m_realityDrug = m_imgIcon.GetComponent<RealityDrug>();
            m_youthenAdult = m_goAdult.GetComponent<YouthenDrug>();
            m_youthenOld = m_goOld.GetComponent<YouthenDrug>();
            m_growYoung = m_goYoung.GetComponent<GrowDrug>();
            m_growAdult = m_goAdult.GetComponent<GrowDrug>();
            
            IconDic.Add(ePlantStatus.Young, m_goYoung);
            IconDic.Add(ePlantStatus.Adult, m_goAdult);
            IconDic.Add(ePlantStatus.Old, m_goOld);

            // These drug events are the only paths to stage changes besides loading from the save.
            m_realityDrug.OnTrigger += Reality;
            m_youthenAdult.OnTrigger += Youthen;
            m_youthenOld.OnTrigger += Youthen;
            m_growYoung.OnTrigger += Grow;
            m_growAdult.OnTrigger += Grow;
            
            m_btnGet.onClick.AddListener(Reap);
            
            // Each stage object is moved under Upper and inserted at Time's current index, which
            // pushes Time after it. The result is the order Young, Adult, Old, Time, so the timer
            // text draws on top.
            m_goYoung.transform.SetParent(m_trfUpper);
            m_goYoung.transform.SetSiblingIndex(m_txtTime.transform.GetSiblingIndex());
            m_goAdult.transform.SetParent(m_trfUpper);
            m_goAdult.transform.SetSiblingIndex(m_txtTime.transform.GetSiblingIndex());
            m_goOld.transform.SetParent(m_trfUpper);
            m_goOld.transform.SetSiblingIndex(m_txtTime.transform.GetSiblingIndex());
            
            // Awake runs before OnEnable, so the saved stage is loaded before OnEnable decides
            // whether to start the countdown.
            refreshState();
        }

        void resetState()
        {
            m_imgIcon.enabled = true;

            foreach (var icon in IconDic.Values)
            {
                icon.to(false);
            }
            m_btnGet.gameObject.to(false);
            m_txtTime.gameObject.to(false);
            m_btnSpeedUp.gameObject.SetActive(false);
            m_eStatus = ePlantStatus.Gray;
            
            // The stage is set to Gray first, so refreshState only shows a stage again if the save
            // still marks the plant as real.
            refreshState();
        }

        void refreshState()
        {
            checkCurStatu();
            if (m_eStatus != ePlantStatus.Gray)
            {
                m_imgIcon.enabled = false;
                IconDic[m_eStatus].to(true);
                refreshReapBtn();
            }
        }

        private void Start()
        {
            setProcessSaveKeys();
        }

        void setProcessSaveKeys()
        {
            m_realityDrug.saveKey = plantSaveKey;
            
            // Passing true includes inactive objects, because the stage objects other than the
            // current one are hidden. They were reparented under Upper in Awake but remain
            // descendants of this object.
            Drug[] drugs = GetComponentsInChildren<YouthenDrug>(true);
            
            foreach (var drug in drugs)
            {
                drug.saveKey = plantSaveKey;
            }

            drugs = GetComponentsInChildren<GrowDrug>(true);
            foreach (var drug in drugs)
            {
                drug.saveKey = plantSaveKey;
            }

            // Only active TranslateDrug and DevelopDrug components are found here.
            drugs = GetComponentsInChildren<TranslateDrug>();
            if (drugs.Length > 1)
            {
                $"翻译内容多余一组，请检查是否正常：{plantSaveKey} = {drugs.Length}".log(Color.red);
            }
            foreach (var drug in drugs)
            {
                var translateDrug = drug as TranslateDrug;
                translateDrug.saveKey = $"{plantSaveKey}_trans";
                translateDrug.setTilteText($"ui_s1_plant_title_{m_nIconIndex}");
                translateDrug.setContentText($"ui_s1_plant_detail_{m_nIconIndex}");
            }

            drugs = GetComponentsInChildren<DevelopDrug>();
            foreach (var drug in drugs)
            {
                // Each note gets its own key from m_noteId, e.g. plant3_h2 for icon 3 and note 2.
                var saveKey = $"{plantSaveKey}_h{(drug as DevelopDrug).m_noteId}";
                drug.saveKey = saveKey;
                (drug as DevelopDrug).setNote($"ui_s1_hideNote_{saveKey}");
            }
            
            
        }

        void checkCurStatu()
        {
            // Unsaved plants stay Gray. A saved plant whose cooldown is still running is marked
            // not ready.
            if (plantSaveKey.isReal())
            {
                getStatu();
                if (m_strID.getTimeLeft()>0)
                {
                    m_bReap = false;
                }
            }
        }

        private void OnEnable()
        {
            // After a season data reset each plant clears itself once. The hasPageReseted check is
            // keyed by its index.
            if (Season.SeasonDataOp.isSeasonDataReset)
            {
                if (!$"Plant{m_nIconIndex}".hasPageReseted())
                {
                    resetState();
                    setProcessSaveKeys();
                }
            }
            
            if (m_eStatus!=ePlantStatus.Gray&&!m_bReap)
            {
                startTimeDown();
            }
        }


        void refreshReapBtn()
        {
            if (m_bReap)
            {
                m_btnGet.gameObject.to(true);
                m_txtTime.gameObject.to(false);
                m_btnSpeedUp.gameObject.SetActive(false);
            }
            else
            {
                m_btnGet.gameObject.to(false);
                m_txtTime.gameObject.to(true);
                m_btnSpeedUp.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Triggered by the RealityDrug on the icon. It marks the plant as real, shows the Adult
        /// stage and saves it.
        /// </summary>
        public void Reality()
        {
            plantSaveKey.setReal();
            m_imgIcon.enabled = false;
            m_eStatus = ePlantStatus.Adult;
            IconDic[m_eStatus].to(true);
            m_txtTime.gameObject.to(true);
            m_btnSpeedUp.gameObject.SetActive(true);
            saveStatu();

            // Snaps the sprite to zero rotation and tweens it back to its authored angle over 0.3
            // s. SetUpdate(true) keeps the tween running while timeScale is 0.
            var angle = IconDic[m_eStatus].transform.localEulerAngles;
            IconDic[m_eStatus].transform.localEulerAngles = Vector3.zero;
            IconDic[m_eStatus].transform.DOLocalRotate(angle, 0.3f).SetEase(Ease.OutQuad).SetUpdate(true);
            
            startTimeDown();
            refreshReapBtn();
        }

        /// <summary>
        /// Steps back one stage and restarts the cooldown, which relies on the stages being
        /// consecutive enum values. A Young plant is left as it is.
        /// </summary>
        public void Youthen()
        {
            if (m_eStatus != ePlantStatus.Young)
            {
                IconDic[m_eStatus].to(false);
                m_eStatus -= 1;
                IconDic[m_eStatus].to(true);
                m_strID.setTimeLeft(m_reapCD);
                m_bReap = false;
            
                startTimeDown();
                saveStatu();
                refreshReapBtn();
            }
        }

        /// <summary>
        /// Mirrors Youthen: it steps forward one stage, and an Old plant is left as it is.
        /// </summary>
        public void Grow()
        {
            if (m_eStatus != ePlantStatus.Old)
            {
                IconDic[m_eStatus].to(false);
                m_eStatus += 1;
                IconDic[m_eStatus].to(true);
                m_strID.setTimeLeft(m_reapCD);
                m_bReap = false;
            
                startTimeDown();
                saveStatu();
                refreshReapBtn();
            }
        }

        public void Reap()
        {
            // The id and position are copied before the loop, so the delayed drops use the stage
            // from the moment of the click.
            var id = m_strID;
            var pos = IconDic[m_eStatus].transform.position;
            for (int i = 0; i < m_reapCount; i++)
            {
                // With the default count of 5, drops fire at 0, 0.1, 0.2, 0.3 and 0.4 s, and only
                // the first one plays the reap effect.
                bool showReapFx = i == 0;
                Ex.delayCallAbsLite(0.1f*i, () =>
                {
                    MagicBookUI.Instance.dropNewItem(id, pos, Vector3.zero,null, true, true,showReapFx);
                });
            }

            
            m_bReap = false;
            m_strID.setTimeLeft(m_reapCD);
            startTimeDown();
            
            refreshReapBtn();
        }

        public void SpeedUp()
        {
            if ("btnSpeedUp".isLocked())
            {
                return;
            }
            var hour=3600;
            // Each partial hour is charged as a full hour. With 5400 s left and a cost C per hour,
            // the whole-hour part gives C and the remainder adds C, for 2C in total. With 7200 s
            // left the cost is exactly 2C.
            ObscuredInt cost= (int) (m_strID.getTimeLeft()/hour
                                                   *(int)Vals_Season.Inst.getS1Data().SpeedUpCost);
            if ((int) m_strID.getTimeLeft() / hour < m_strID.getTimeLeft() / (double) hour)
                cost += (int)Vals_Season.Inst.getS1Data().SpeedUpCost;
            Action onPurchaseOk = () =>
            {
                m_strID.setTimeLeft(0);
                startTimeDown();
                
                Game_SaveLoad.save();
            };
            
            var msg = string.Format(("ui_msgBox_msg_speedUpRefine").local(),cost);
            "ui_msgBox_title_speedUpRefine".popMsgBox(msg, "ok", 
                onOk: () =>
                {
                    // The balance is checked when OK is pressed, not when the box opens.
                    if (Game_SaveLoad.rwGem >= cost)
                    {
                        Game_SaveLoad.rwGem -= cost;
                        Ui_TopNavBar.Inst.showGemGold(-1, -1);
                        onPurchaseOk();
                    }
                    else
                    {
                        "ui_msgBox_title_gemPurchase".popMsgBox("ui_msgBox_msg_lackGem", "ok", true,
                            onOk: () =>
                            {
                                // When gems are short, the lack-gem box's OK runs the interrupt
                                // callback and then opens the shop.
                                Ui_Generic._opOnInterrupt?.Invoke();
                                Glb<Ui_Battle>.Inst.ui_btnShop(1);
                            });
                    }
                });
        }

        /// <summary>
        /// The coroutine is started by name so that StopCoroutine with the same name can end the
        /// previous run. This keeps only one countdown ticking.
        /// </summary>
        void startTimeDown()
        {
            StopCoroutine("timeDown");
            StartCoroutine("timeDown");
        }

        IEnumerator timeDown()
        {
            // The remaining time is read once and then counted down locally, so the on-screen
            // clock is not written back. Restarting the coroutine picks up any change made by
            // setTimeLeft.
            var timeLeft = m_strID.getTimeLeft();
            while (timeLeft>0)
            {
                // Formats the time as hours, minutes and seconds; for example, 3725 s shows as
                // 01:02:05.
                m_txtTime.textSet($"{timeLeft/3600:00}:{timeLeft%3600/60:00}:{timeLeft%60:00}");
                yield return new WaitForSecondsRealtime(1);
                timeLeft--;
            }

            // Reached immediately when no time is left, such as after SpeedUp sets it to 0.
            m_bReap = true;
            refreshReapBtn();
        }

        public void showUpper(bool show)
        {
            // With no Upper child, hiding it would hide the whole plant, so the call is ignored.
            if (m_trfUpper==m_trfSelf)
            {
                return;
            }
            
            m_trfUpper.gameObject.to(show);
        }

        void saveStatu()
        {
            $"plant{m_nIconIndex}_statu".saveS1Data(m_eStatus.ToString());
        }

        void getStatu()
        {
            // A missing or unrecognised saved value resolves to Adult.
            var strStatu = $"plant{m_nIconIndex}_statu".getS1Data(ePlantStatus.Adult.ToString());
            m_eStatus = ePlantStatus.Adult;
            if (strStatu == ePlantStatus.Young.ToString())
            {
                m_eStatus = ePlantStatus.Young;
            }
            else if (strStatu == ePlantStatus.Old.ToString())
            {
                m_eStatus = ePlantStatus.Old;
            }
        }

        /// <summary>
        /// Tilts all three stage sprites around the x axis. The Find fallbacks cover calls made
        /// before Awake has cached the objects and moved them out of Icon.
        /// </summary>
        public void ChangeAngle(float fAngle)
        {
            (m_goYoung != null ? m_goYoung.transform : transform.Find("Icon/Young")).localEulerAngles = new Vector3(fAngle, 0, 0);
            (m_goAdult != null ? m_goAdult.transform : transform.Find("Icon/Adult")).localEulerAngles = new Vector3(fAngle, 0, 0);
            (m_goOld != null ? m_goOld.transform : transform.Find("Icon/Old")).localEulerAngles = new Vector3(fAngle, 0, 0);
        }
        

    }
}
