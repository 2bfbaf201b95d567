/*
 * Collects a gang name, description and join condition from the form, then saves the player's
 * current attack setup through S7Dao.SaveNowBD. Only when that save returns 0 does it ask the gang
 * service to create the gang. The screen is locked before the save and every ending path unlocks
 * it; on success the unlock waits until the gang info coroutine finishes, just before switching to
 * the gang canvas. Show preselects the second join toggle, and Hide closes the panel and then
 * raises onHideEvent.
 */
using System;
using System.Collections;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season7
{
    public class S7CreatePanel : Ui_Generic_ex
    {
        public Action onHideEvent;
        public InputField nameField;
        public InputField desField;
        public Toggle[] joinTypes;

        public void Show()
        {
            this.gameObject.SetActive(true);
            // Preselects the second toggle, which UI_CreateBtnClick turns into join type 2.
            joinTypes[1].isOn = true;
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
            this.ui_close();
            this.onHideEvent?.Invoke();
        }

        public void UI_CreateBtnClick()
        {
            string gangName = this.nameField.text;
            gangName = Lang_Sensitive.getSafeStr(gangName);

            if (string.IsNullOrEmpty(gangName))
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_createGangNoName"));
                return;
            }

            // The cap is checked after the sensitive-word pass, so it applies to the filtered
            // name; a 60-character result keeps its first 50.
            if (gangName.Length > 50)
            {
                gangName = gangName.Substring(0, 50);
            }
            
            string des = this.desField.text;
            des = Lang_Sensitive.getSafeStr(des);
    
            // The join type is the 1-based index of the last toggle found on, e.g. only
            // joinTypes[1] on gives 2; with none on it stays 1.
            int type = 1;
            for (int i = 0; i < joinTypes.Length; i++)
            {
                if (this.joinTypes[i].isOn)
                {
                    type = i + 1;
                }
            }
            
            DataNet.EnterGangCondtion joinType = (DataNet.EnterGangCondtion)type;
            // Name and server are read now, while level and head icon are read inside the save
            // callback, after the save has finished.
            var userName = Game_SaveLoad.rwRoleName;
            var serverName = DataNet.DataNetManager.nowServerName;
            
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
            S7Dao.SaveNowBD(SimulateAIType.Attack, (result) =>
            {
                if (result == 0)
                {
                    var roleLv = Game_SaveLoad.rwRoleLv;
                    var headIcon = Game_SaveLoad.rwHeadIconId;
                    DataNet.GangNetDao.createGang(userName, gangName, serverName, joinType, "", des, roleLv, headIcon, code =>
                    {
                        if (code != 0)
                        {
                            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                            if (code == 10001)
                            {
                                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_createGangNameExist"));
                            }
                            else
                            {
                                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_createGangFailed"));
                            }

                            Debug.Log("创建公会失败:" + code);
                            return;
                        }

                        // Inputs are cleared and the cached gang dropped only after creation
                        // succeeds, so a failed attempt keeps what the player typed.
                        this.nameField.text = "";
                        this.desField.text = "";
                        S7Data.Data.ClearGang();
                        this.StartCoroutine(DoLoadGangInfo(() =>
                        {
                            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                            S7Canvas.instance.ShowGangCanvas();
                        }));
                    });
                }
                else
                {
                    Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                    Debug.Log("创建公会前保存BD信息失败:" + result);
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                }
            });
        }

        private IEnumerator DoLoadGangInfo(Action onFinish)
        {
            yield return S7DataLoadListener.LoadGangInfo();
            onFinish?.Invoke();
        }
    }
}
