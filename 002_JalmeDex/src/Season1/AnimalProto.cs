/*
 * Shows one animal entry: a gray icon that a RealityDrug reveals, with translation and develop
 * drugs beneath it. Start finds the images, subscribes Reality to the drug trigger and calls
 * resetState. resetState shows the revealed icon once the drug reports IsReality, then gives every
 * child drug save and text keys built from m_nIconIndex.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using JalmeDex;
using Season;

namespace Season1 {
    public class AnimalProto : MonoBehaviour {
        private Transform m_trfSelf;
        //未觉醒状态的灰色图片
        private Image m_imgGrayIcon;
        //觉醒后图片
        private Image m_imgIcon;
        //触发翻开animal剥蚀的 drug 
        private RealityDrug m_realityDrug;
        /// <summary>
        /// Index that every save key and localization key for this entry is built from; left at -1,
        /// the keys become e.g. "animal-1".
        /// </summary>
        [SerializeField, HideInInspector]
        private int m_nIconIndex = -1;
        [SerializeField]
        private string m_strID = string.Empty;

        private void Start() {
            m_trfSelf = transform;
            // The child paths "GrayIcon" and "GrayIcon/Icon" must exist, and the RealityDrug must
            // sit on the GrayIcon object, or these lookups throw.
            m_imgGrayIcon = m_trfSelf.Find("GrayIcon").GetComponent<Image>();
            m_imgIcon = m_trfSelf.Find("GrayIcon/Icon").GetComponent<Image>();
            m_realityDrug = m_imgGrayIcon.GetComponent<RealityDrug>();
            m_realityDrug.OnTrigger += Reality;
            resetState();
        }
        private void resetState() {
            // Guards against a call that arrives before Start has found the drug, such as
            // OnEnable, which Unity runs before Start.
            if (m_realityDrug == null) {
                return;
            }
            if (m_realityDrug.IsReality) {
                m_imgGrayIcon.enabled = false;
                m_imgIcon.gameObject.to(true);
            }
            //设置药水和药丸相关内容的保存
            setProcessSaveKeys();
        }
        private void setProcessSaveKeys() {
            //设置tb trigger drug的保存键值
            m_realityDrug.saveKey = "animal" + m_nIconIndex;
            //设置翻译药水drug内容的保存键值
            var arrTrans = this.GetComponentsInChildren<TranslateDrug>();
            if(arrTrans.Length > 1)
            {
                string.Format("翻译内容多余一组，请检查是否正常：animal{0} = {1}", m_nIconIndex, arrTrans.Length).log(Color.red);
            }
            foreach (var t in arrTrans) {
                t.saveKey = "animal"+ m_nIconIndex + "_trans";
                //自动设置翻译药水的content
                t.setTilteText("ui_s1_animal_title_" + m_nIconIndex);
                t.setContentText("ui_s1_animal_detail_" + m_nIconIndex);
            }
            //设置发展药水和药水丸drug内容的保存键值（char -> notes.word_lib -> @attribute）
            var arrDevs = this.GetComponentsInChildren<DevelopDrug>();
            foreach (var d in arrDevs) {
                // Example: index 3 with a note id of 2 gives save key "animal3_h2" and note text
                // key "ui_s1_hideNote_animal3_h2".
                var key = "animal"+ m_nIconIndex + "_h"+ d.m_noteId;
                d.saveKey = key;
                d.setNote("ui_s1_hideNote_"+ key);
            }
        }
        void OnEnable() {
            // 这个action是为了不创建新的组件和代码而增加的
            if (SeasonDataOp.isSeasonDataReset && !SeasonDataOp.hasPageReseted("Animal" + m_nIconIndex)) {
                resetState();
            }
        }
        public void Reality() {
            m_realityDrug.ResetStatus();
            SingletonUnity<MagicBookUI>.Instance.dropNewItem(m_strID, m_imgIcon.transform.position, Vector3.zero, () => { }, true, true);
        }
        public void AddHideText() {
            // Picks the prefab by the type of the Page found three parents up; the new note is
            // then made this object's first child.
            var objHideNote = Instantiate(ResLoader.Load<GameObject>(transform.parent.parent.parent.GetComponent<Page>().PageType == ePageType.SpecPlant ? "Prefabs/SpecHideNote" : "Prefabs/NormHideNote"), transform);
            var strName = objHideNote.gameObject.name;
            // Strips the last seven characters, which are the "(Clone)" suffix Unity adds to the
            // names of instantiated objects.
            objHideNote.gameObject.name = strName.Substring(0, strName.Length - 7);
            objHideNote.transform.SetAsFirstSibling();
        }
        public void ChangeAngle(float fAngle) {
            transform.Find("GrayIcon/Icon").localEulerAngles = new Vector3(fAngle, 0, 0);
        }
    }
}
