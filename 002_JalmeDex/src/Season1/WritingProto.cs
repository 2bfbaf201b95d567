/*
 * Links a writing page's translate drug and its hidden-note drugs to save keys built from _textID.
 * Start sets the keys and the title, content and note localization keys, and subscribes reality,
 * which marks the translate key real through SeasonDataOp. After a season data reset, OnEnable
 * reapplies the save keys if this page has not yet been reset.
 */
using UnityEngine;
using CommonCode;
using Season;

namespace Season1
{
    public class WritingProto : MonoBehaviour
    {      
        //基础信息
        [SerializeField] string _textID = string.Empty;

        //翻译系统
        private TranslateDrug _drug;
        void Start()
        {
            _drug = GetComponent<TranslateDrug>();

            if (_drug != null && _textID.isNotNull())
            {
                _drug.saveKey = _textID;
                _drug.OnTrigger += reality;
                _drug.setTilteText("ui_s1_writing_title_" + _textID);
                _drug.setContentText("ui_s1_writing_detail_" + _textID);
            }

            DevelopDrug[] _drugs = GetComponentsInChildren<DevelopDrug>();
            foreach (DevelopDrug drug in _drugs)
            {
                // For example, _textID "a3" and note id 2 give the key "a3_h2" and the note text
                // key "ui_s1_hideNote_a3_h2".
                string saveKey = $"{_textID}_h{drug.m_noteId}";
                drug.saveKey = saveKey;
                drug.setNote("ui_s1_hideNote_"+ saveKey);
            }
        }

        private void OnEnable()
        {
            if (SeasonDataOp.isSeasonDataReset && !SeasonDataOp.hasPageReseted("trans" + _textID))
            {
                // Unity runs OnEnable before Start, so on the first enable _drug is still null and
                // this returns; Start sets the keys instead.
                if (_drug == null)
                {
                    return;
                }

                if (_drug != null && _textID.isNotNull())
                {
                    _drug.saveKey = _textID;
                }

                DevelopDrug[] _drugs = GetComponentsInChildren<DevelopDrug>();
                foreach (DevelopDrug drug in _drugs)
                {
                    string saveKey = $"{_textID}_h{drug.m_noteId}";
                    drug.saveKey = saveKey;
                }
            }
        }

        /// <summary>
        /// Runs when the translate drug triggers and marks its save key as real.
        /// </summary>
        void reality()
        {
            if (_drug != null)
            {
                SeasonDataOp.setReal(_drug.saveKey);
            }
        }
    }
}
