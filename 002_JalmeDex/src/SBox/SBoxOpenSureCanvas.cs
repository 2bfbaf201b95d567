/*
 * A confirmation dialog for taking a box on a given floor. It shows only the matching box visual,
 * writes the title into every name text and shows a description. It also shows the description of
 * the buff or skill on the box's configured buff object. The callback gets true from OnOk and
 * false from Hide. Both close through DoHide, which pairs the OnUIOpen call made in Show with
 * OnUIClose and destroys the dialog.
 */
using System;
using CommonCode;
using DG.Tweening;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace SBox
{
    [Path("Canvas_SBox/SBoxOpenSureCanvas")]
    public class SBoxOpenSureCanvas : AOutComCanvas<SBoxOpenSureCanvas>
    {
        public Text[] nameTxts;
        public Text[] buffTxts;
        public Text desTxt;
        public GameObject[] boxes;
        private Action<bool> _onHide;
        public void Show(int floor, int boxIndex, Action<bool> onHide)
        {
            _onHide = onHide;
            gameObject.SetActive(true);
            var des = SBoxLanguageUtil.GetBoxTakeSureDes(boxIndex, floor);
            desTxt.text = des.local();
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].SetActive(i == boxIndex);
            }
            var title = SBoxLanguageUtil.GetBoxTitle(boxIndex, floor).local();
            foreach (var txt in nameTxts)
            {
                txt.text = title;
            }
            var buffRef = SBoxResConfig.instance.GetBuffRef(floor, boxIndex);
            // Buff texts are hidden when no buff reference is configured or its object is not
            // loaded.
            if (buffRef == null || buffRef.buffRef.loaded == null)
            {
                foreach (var buffTxt in buffTxts)
                {
                    buffTxt.gameObject.SetActive(false);
                }
            }
            else
            {
                var buffObj = buffRef.buffRef.loaded;
                string content = null;
                // A Game_RoleBuff component wins. A Game_RoleSkill is checked only when there is
                // no buff. With neither, content stays null and the buff texts are hidden.
                var buff = buffObj.GetComponent<Game_RoleBuff>();
                if (buff != null)
                {
                    content = buff.rDesc.local();
                }
                else
                {
                    var skill = buffObj.GetComponent<Game_RoleSkill>();
                    if (skill != null)
                    {
                        content = skill.rDesc.local();
                    }
                }
                if (content != null)
                {
                    foreach (var buffTxt in buffTxts)
                    {
                        buffTxt.gameObject.SetActive(true);
                        buffTxt.text = content;
                    }
                }
                else
                {
                    foreach (var buffTxt in buffTxts)
                    {
                        buffTxt.gameObject.SetActive(false);
                        buffTxt.text = content;
                    }
                }
            }
            OnUIOpen();
            SBoxBattleUI.instance.ShowMeetGuide();
        }

        public static void HideIfNotNull()
        {
            // _instance is cleared after Hide destroys the object, so a later call finds no
            // instance.
            if (_instance != null)
            {
                _instance.Hide();    
                _instance = null;
            }
        }

        public void OnOk()
        {
            DoHide();
            _onHide?.Invoke(true);
        }

        private void DoHide()
        {
            OnUIClose();
            Destroy(gameObject);
        }

        /// <summary>
        /// Unlike OnOk, this drops the callback after calling it.
        /// </summary>
        public void Hide()
        {
            DoHide();
            _onHide?.Invoke(false);
            _onHide = null;
        }
    }
}
