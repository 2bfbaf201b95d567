/*
 * Lays out a two-part preface text and runs the first-time guide that opens a gift box.
 * InitPreface copies the first Text's style onto the second. It then sizes the second Text from
 * its own preferred height plus one row of the first. On Start, checkGuide takes one of three
 * paths: it grants the gift at once when guides are skipped, stops when the guide is already
 * complete, or starts a coroutine. That coroutine waits for page flipping to end and shows two
 * guide steps, and the second step opens the gift. LangIntPair holds per-language curves that map
 * the screen aspect ratio to layout values.
 */
using CommonCode;
using Season;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;

namespace Season1
{
    public class Preface : MonoBehaviour
    {
        [SerializeField]
        private Text m_txtPreface1;
        [SerializeField]
        private Text m_txtPreface2;

        [SerializeField]
        private Image m_imgSign1;
        [SerializeField]
        private Image m_imgSign2;


        [SerializeField]
        private RectTransform _mask1;
        [SerializeField]
        private int _defaultHeight;
        [SerializeField]
        private LangIntPair[] _langHeight;


        public GameObject m_goFXOpenBox;
        public Transform m_trfFXSealPoint;


		private void Start()
		{
            checkGuide();
        }

		public void InitPreface()
        {
            InitPrefaceText2();
            text2Fit();
        }

        private void InitPrefaceText2()
        {
            // Copying every display setting makes the second text measure and wrap the same way as
            // the first, which text2Fit relies on when it matches their font sizes.
            m_txtPreface2.font = m_txtPreface1.font;
            m_txtPreface2.fontStyle = m_txtPreface1.fontStyle;
            m_txtPreface2.fontSize = m_txtPreface1.fontSize;
            m_txtPreface2.lineSpacing = m_txtPreface1.lineSpacing;
            m_txtPreface2.supportRichText = m_txtPreface1.supportRichText;
            m_txtPreface2.alignment = m_txtPreface1.alignment;
            m_txtPreface2.horizontalOverflow = m_txtPreface1.horizontalOverflow;
            m_txtPreface2.verticalOverflow = m_txtPreface1.verticalOverflow;
            m_txtPreface2.resizeTextForBestFit = m_txtPreface1.resizeTextForBestFit;
            m_txtPreface2.resizeTextMinSize = m_txtPreface1.resizeTextMinSize;
            m_txtPreface2.resizeTextMaxSize = m_txtPreface1.resizeTextMaxSize;
            m_txtPreface2.color = m_txtPreface1.color;
        }

        private void text2Fit()
        {
            // The first text is fitted first so that its final fontSize can be copied to the
            // second.
            m_txtPreface1.MyBestFit();

            Font font = m_txtPreface2.font;
            m_txtPreface2.fontSize = m_txtPreface1.fontSize;

            // preRow is the height of one row of the first text. For example, a preferred height
            // of 300 over 5 rows gives 60, which is added as a spare row to the second text. Its
            // width is fixed at 622. getRowCnt never returns less than 1, so the division is
            // always by at least 1.
            float preRow = m_txtPreface1.preferredHeight / getRowCnt(m_txtPreface1);
            m_txtPreface2.GetComponent<RectTransform>().sizeDelta = new Vector2(622, m_txtPreface2.preferredHeight + preRow);
        }

        private int getRowCnt(Text text)
        {
            // Counting starts at one row, and each newline or width overflow adds one.
            int rows = 1;

            Font font = text.font;
            // Glyphs must be in the font texture before GetCharacterInfo can report their advance.
            font.RequestCharactersInTexture(text.text, text.fontSize, text.fontStyle);
            CharacterInfo info;

            float fWidth = 0f;
            Vector2 size = text.rectTransform.sizeDelta;

            // Characters from '<' to '>' form rich-text tags and add no width.
            char a_char = '<'; 
            char b_char = '>';
            bool isCharA = false;
            float fSpaceWidth = 0f;
            // Chinese text wraps at any character, while other languages wrap only at spaces, one
            // word at a time.
            bool isChinese = LangPack.rwCurLang == langCode.ChineseSimplified.ToString() || LangPack.rwCurLang == langCode.ChineseTraditional.ToString();
            for (int i = 0; i < text.text.Length; ++i)
            {
                font.GetCharacterInfo(text.text[i], out info, text.fontSize);
                if (text.text[i] == a_char)
                {
                    isCharA = true;
                }
                else if (text.text[i] == b_char)
                {
                    isCharA = false;
                }
                else if (!isCharA)
                {
                    if (text.text[i] == '\n')
                    {
                        fWidth = 0f;
                        fSpaceWidth = 0f;
                        rows++;
                        continue;
                    }
                    else if (isChinese)
                    {
                        // Each character's advance is added. When the total passes the rect width,
                        // that character starts a new row and its advance becomes the new row
                        // width. For example, with width 100 and advances of 30, the fourth
                        // character brings the total to 120, so rows becomes 2 and the width
                        // resets to 30.
                        fWidth += info.advance;
                        if (fWidth > size.x)
                        {
                            fWidth = info.advance;
                            rows++;
                        }
                    }
                    else if (text.text[i] == ' ')
                    {
                        // fSpaceWidth holds the width of the word just ended. At a space that word
                        // is added to the line. If the line then reaches the width, the word moves
                        // to a new row. Otherwise the space's own advance is added as well.
                        fWidth += fSpaceWidth;

                        if (fWidth >= size.x)
                        {
                            fWidth = fSpaceWidth;
                            rows++;
                        }
                        else
                            fWidth += info.advance;
                        fSpaceWidth = 0f;
                    }
                    else
                    {
                        fSpaceWidth += info.advance;
                    }
                }
            }
            return rows;
        }



        private void checkGuide()
        {
            // When guides are skipped and this guide isn't done yet, it is marked done and the box
            // opens at once with sound and effect, with no guide steps.
            if (Game_SaveLoad.isSkipGuide && !SeasonDataOp.isGuideComplete("_guide_s1_uncle", false))
            {
                SeasonDataOp.setGuideComplete("_guide_s1_uncle");
                
                JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onUiBossChestOpen"]);
                var fx = Instantiate(m_goFXOpenBox.GetComponent<Ex_ParPlayAbs>(), m_trfFXSealPoint);
                Instantiate(Vals_Season.Inst._uiUncleGift.loaded).GetComponent<Ui_S1_Uncle_Gifts>().initGifts(1);
                return;
            }

            // A completed guide ends here, so only an incomplete one starts the coroutine.
            if (SeasonDataOp.isGuideComplete("_guide_s1_uncle", true))
                return;

            StartCoroutine(guideUncle());
            return;
        }

        private IEnumerator guideUncle()
        {
            // wait flip page
            while (SingletonUnity<MagicBookUI>.Instance.isPageFliping())
                yield return null;

            // If the book is showing a different page than the parent Page, no guide is shown and
            // the guide stays incomplete.
            if (SingletonUnity<MagicBookUI>.Instance.CurPage != transform.parent.GetComponent<Page>().PageNum)
                yield break;

            // The first guide's callback sets isOk, and the loop below polls it each frame, so the
            // second step appears only after the first is answered.
            bool isOk = false;
            // 开盒前指引
            Ui_Guide.showGuide(new GuideInfos("ui_guide_s1_uncle_1")
            {
                posType = GuidePos.RightDown,
                opType = GuideOpType.NoOp,
                onOpSucc = (eventData) =>
                {
                    isOk = true;
                },
            });

            while (!isOk)
                yield return null;

            Ui_Guide.showGuide(new GuideInfos("ui_guide_s1_uncle_3")
            {
                posType = GuidePos.RightDown,
                opType = GuideOpType.NoOp,
                onOpSucc = (eventData) => 
                {
                    // The "_uiUncleGift" lock, taken with 2f, drops repeated taps so that only one
                    // gift window opens.
                    if (CommonCode.Ex.isLocked("_uiUncleGift", 2f))
                        return;

                    // Completion is saved before the gift window is created, in the same order as
                    // the skip path in checkGuide.
                    SeasonDataOp.setGuideComplete("_guide_s1_uncle");
                    JalmeDex.Ex.fmod_play("", Vals_Audio.Inst["onUiBossChestOpen"]);
                    var fx = Instantiate(m_goFXOpenBox.GetComponent<Ex_ParPlayAbs>(), m_trfFXSealPoint);
                    Instantiate(Vals_Season.Inst._uiUncleGift.loaded).GetComponent<Ui_S1_Uncle_Gifts>().initGifts(1, () =>
                    {
                    });
                },
            });
            yield break;
        }
    }

    [System.Serializable]
    public class LangIntPair
    {
        public langCode _langType;
        public float _padVal;
        public float _fsVal;
        public AnimationCurve _curve;
        public AnimationCurve _wCurve;
        public AnimationCurve _lcurve;

        public float _val
        {
            get
            {
                // All three properties map the aspect ratio linearly, with 4:3 at 0 and 19.5:9 at
                // 1, before sampling their curve. For example, 16:9 gives (1.778 - 1.333) / (2.167
                // - 1.333), about 0.533. Ratios outside that range give values below 0 or above 1,
                // and the curve's wrap modes decide the result there.
                float ratio = Screen.width * 1f / Screen.height;
                float miner = 4f / 3f;
                float max = 19.5f / 9f;
                float offset = max - miner;
                float ass = (ratio - miner) / offset;
                // The curve value is scaled by 30 and added to a base of 700, so curve values from
                // 0 to 1 give 700 to 730.
                return _curve.Evaluate(ass) * 30 + 700;
            }
        }

        /// <summary>
        /// 宽度调整
        /// </summary>
        public float _exWidth
        {
            get
            {
                float ratio = Screen.width * 1f / Screen.height;
                float miner = 4f / 3f;
                float max = 19.5f / 9f;
                float offset = max - miner;
                float ass = (ratio - miner) / offset;
                // The width offset is the curve value times 30, with no base added.
                return _wCurve.Evaluate(ass) * 30;
            }
        }

        /// <summary>
        /// 行间距调整
        /// </summary>
        public float _lineSpace
        {
            get
            {
                float ratio = Screen.width * 1f / Screen.height;
                float miner = 4f / 3f;
                float max = 19.5f / 9f;
                float offset = max - miner;
                float ass = (ratio - miner) / offset;
                // This is a line spacing multiplier: 1 plus a tenth of the curve value, so 0 to 1
                // gives 1.0 to 1.1.
                return 1 + _lcurve.Evaluate(ass) * 0.1f;
            }
        }
    }
}
