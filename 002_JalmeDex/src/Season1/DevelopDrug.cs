/*
 * A Drug whose cleared state shows a note. Before clearing, the note frame is hidden and a mask
 * image covers it; Clear swaps them and saves the drug's key as revealed. When liquid drips,
 * copies of the mask are placed inside the last two liquid objects so the note stays covered
 * there.
 */
using DG.Tweening;
using CommonCode;
using Season;
using UnityEngine;
using UnityEngine.UI;

namespace Season1
{
    public class DevelopDrug : Drug
    {
        private Image m_imgSelf;
        private Image m_imgNoteMask;
        private GameObject m_goFrame;

        public int m_noteId;

        [SerializeField] private Text m_textNote;

        private bool isAddTaskEvent = false;

        protected override void Awake()
        {
            base.Awake();

            _lockType = eItemType_S1.Develop;

            m_imgSelf = m_trfSelf.GetComponent<Image>();
            m_imgNoteMask = m_trfSelf.Find("Mask").GetComponent<Image>();
            m_goFrame = m_trfSelf.Find("Frame").gameObject;
            // Replaces any serialized value with the Text found under Frame.
            m_textNote = m_goFrame.transform.Find("Text").GetComponent<Text>();

            // The flag keeps TaskEvent from being added to OnTrigger more than once.
            if (!isAddTaskEvent)
            {
                OnTrigger += TaskEvent;
                isAddTaskEvent = true;
            }
        }

        public override void Clear()
        {
            m_imgSelf.enabled = false;
            //让备注呈亮黑状态
            m_imgNoteMask.gameObject.to(false);
            //让备注字体可以显示出来
            m_goFrame.to(true);
            base.Clear();
            // Persists the cleared state under saveKey after the base clear.
            SeasonDataOp.setReal(saveKey);
        }


        public override void ResetStatus()
        {
            // ResetStatus can run before Awake has cached the images; in that case nothing is
            // reset.
            if (m_imgSelf == null)
                return;

            m_imgSelf.enabled = true;
            m_imgNoteMask.gameObject.to(true);
            m_goFrame.to(false);
            base.ResetStatus();
        }
        /// <summary>
        /// 增加 液体漏下去时的 液位线
        /// </summary>
        protected override void ExHandler(int index1 = -1, int index2 = -1)
        {

            if (index1 == -1) index1 = m_listLiquid.Count - 2;
            if (index2 == -1) index2 = m_listLiquid.Count - 1;

            CreateHideNode(LiquidList[LiquidList.Count - 2].transform);
            CreateHideNode(LiquidList[LiquidList.Count - 1].transform);
        }

        private void CreateHideNode(Transform trfParent)
        {
            // The liquid's Mask still clips, but its own graphic is hidden, so only the note-mask
            // copy shows inside the liquid area.
            trfParent.GetComponent<Mask>().showMaskGraphic = false;
            Image note = Instantiate(m_imgNoteMask, trfParent);
            note.transform.position = m_trfSelf.position;
            note.transform.rotation = m_imgNoteMask.transform.rotation;
            var imageColor = note.color;
            imageColor.a = 1f;
            note.color = imageColor;
            var rect = note.rectTransform;
            // Centered anchors plus the original's rect size make the copy match the note mask it
            // stands in for.
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = m_imgNoteMask.rectTransform.rect.size;
        }

        public void TaskEvent()
        {
            
        }
        public void setNote(string note)
        {
            if (m_textNote!=null)
            {
                m_textNote.textSetLocal(note, LangPack.rFontS);
                m_textNote.MyBestFit();
            }
            else
            {
                "没有找到文本".log(Color.red, "");
            }
        }
    }
}
