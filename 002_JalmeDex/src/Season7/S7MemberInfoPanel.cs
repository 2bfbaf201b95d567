/*
 * Shows one gang member's build, read from a JSON role record, in a role panel with an AI-type
 * drop list, and lets the local player save it or go and change it. Show takes the record from
 * S7Data's cache or, failing that, loads it through S7Dao, while ShowByBD takes a record string
 * directly with no member id. setRole and showEmpty drive the loading and empty placeholders,
 * using a call counter so a late delayed step cannot override a newer state. The change button
 * hands control to the battle sub-UI and, through static fields, brings the S7 canvases back when
 * the top bar closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalmeDex;
using DataNet;
using UnityEngine.UI;
using CommonCode;
using Season2;
using Ex = JalmeDex.Ex;
namespace Season7
{
    public class S7MemberInfoPanel : MonoBehaviour
    {
        #region event
        /// <summary>
        /// Invoked after a save succeeds, once the cached build has been patched and the panel
        /// redrawn.
        /// </summary>
        public Action onSaveEvent;
        /// <summary>
        /// Invoked by Hide at once, before the hide animation has finished.
        /// </summary>
        public Action onHideEvent;
        #endregion
        [SerializeField]
        private GameObject[] _emptyRoleHideGos;

        [SerializeField]
        private GameObject _loadingGo;

        [SerializeField]
        private float _delayTime = 0.2f;

        [SerializeField]
        private Text _textLv;
        [SerializeField]
        private Text _textName;

        /// <summary>
        /// Incremented by every setRole call; a delayed placeholder step acts only if its captured
        /// value still equals this, meaning no newer setRole call came in between.
        /// </summary>
        private int _cmdId;

        public Ui_Arena_PanelRole rolePanel;
        public S7AITypeDropList aiTypeDropList;
        public GameObject closeBtt;
        public GameObject changeBtt;
        public GameObject saveBtt;
        public Animator ani;
        /// <summary>
        /// AI type the loaded build had, exposed through oldAiType; nowAiType reads the drop list's
        /// current choice instead.
        /// </summary>
        private SimulateAIType _oldAiType;
        /// <summary>
        /// Static, as is uiMenu, so the stored tab index and menu can be read back by the static
        /// OnTopNavBarHide.
        /// </summary>
        private static int _oldGangPanelIndex;
        private string _userGId;
        private string _spUserName;
        private string _userName;
        private bool _showAiType;
        /// <summary>
        /// Record string given to ShowByBD; Show clears it.
        /// </summary>
        private string _bdData;
        private static Ui_Menu uiMenu;

        public SimulateAIType oldAiType
        {
            get
            {
                return _oldAiType;
            }
        }

        public SimulateAIType nowAiType
        {
            get
            {
                return aiTypeDropList.nowType;
            }
        }

        public bool showCloseBtt { get; set; }

        /// <summary>
        /// Enables the animator only for the show clip and switches it off after one realtime
        /// second. StopAllCoroutines cancels a pending end of an earlier show or hide, so only the
        /// latest timer disables the animator.
        /// </summary>
        private void PlayShowAni()
        {
            ani.enabled = true;
            ani.Play("show");
            StopAllCoroutines();
            StartCoroutine(WaitTime(1, () => {
                ani.enabled = false;
            }));
        }
        private IEnumerator WaitTime(float time, Action onFinish)
        {
            yield return new WaitForSecondsRealtime(time);
            onFinish?.Invoke();
        }
        /// <summary>
        /// Same pattern for the hide clip, with a 0.33 second realtime wait after which onFinish
        /// runs.
        /// </summary>
        private void PlayHideAni(Action onFinish)
        {
            ani.enabled = true;
            ani.Play("hide");
            StopAllCoroutines();
            StartCoroutine(WaitTime(0.33f, () => {
                ani.enabled = false;
                onFinish?.Invoke();
            }));
        }

        /// <summary>
        /// With an animator the object is deactivated after the hide clip; without one it is
        /// deactivated at once.
        /// </summary>
        public void Hide()
        {
            if (ani != null)
            {
                PlayHideAni(() => {
                    gameObject.SetActive(false);
                });
            }
            else
            {
                gameObject.SetActive(false);
            }
            onHideEvent?.Invoke();
        }

        /// <summary>
        /// Shows a build from a raw JSON record rather than a member id. _userGId is cleared, so
        /// sharing does nothing; save and change stay hidden and the drop list is shown with Attack
        /// selected.
        /// </summary>
        public void ShowByBD(string bdData)
        {
            _userGId = null;
            _bdData = bdData;
            closeBtt.SetActive(true);
            if (gameObject.activeSelf == false)
            {
                gameObject.SetActive(true);
                if (ani != null)
                {
                    PlayShowAni();
                }
            }

            _showAiType = false;
            saveBtt.SetActive(false);
            changeBtt.SetActive(false);
            var strongRoleS = JsonRW.loadStr<ArenaRoleInfo>(bdData, false);
            _userName = strongRoleS._roleName;
            rolePanel.exInit(new object[] { strongRoleS });
            aiTypeDropList.gameObject.SetActive(true);
            aiTypeDropList.Show(SimulateAIType.Attack);
            // No loading or empty flag, so both placeholders are cleared right away.
            setRole();
        }

        public void Show(string userGId, bool showAiType = true, bool hasCloseBtt = false)
        {
            // Forwards with no override name, so DoShow picks the name from the save or the member
            // list.
            Show(userGId, null, showAiType, hasCloseBtt);
        }

        public void Show(string userGId, string spUserName, bool showAiType = true, bool hasCloseBtt = false)
        {
            _bdData = null;
            // Kept so Refresh can restore the close button when it runs again after a save.
            showCloseBtt = hasCloseBtt;
            closeBtt.SetActive(hasCloseBtt);
            if (gameObject.activeSelf == false)
            {
                gameObject.SetActive(true);
                if (ani != null)
                {
                    PlayShowAni();
                }
            }

            _userGId = userGId;
            _spUserName = spUserName;
            _showAiType = showAiType;
            Refresh();
        }

        private void Refresh()
        {
            // Unity's overloaded equality makes this true once the component is destroyed, which
            // matters when Refresh runs from the save callback.
            if (this == null)
            {
                return;
            }
            closeBtt.SetActive(showCloseBtt);
            // Save and change are offered only for the local player's own entry, only when that id
            // is in the gang and only outside a battle day.
            if (S7Data.Data.GangContainsMember(_userGId) == false)
            {
                saveBtt.SetActive(false);
                changeBtt.SetActive(false);
            }
            else if (S7Data.Data.myUserGID == _userGId && S7Data.Data.IsBattleDay() == false)
            {
                saveBtt.SetActive(true);
                changeBtt.SetActive(true);
            }
            else
            {
                saveBtt.SetActive(false);
                changeBtt.SetActive(false);
            }

            // The drop list is editable under the same own-entry, non-battle-day rule; membership
            // is not checked here.
            if (S7Data.Data.myUserGID == _userGId && S7Data.Data.IsBattleDay() == false)
            {
                aiTypeDropList.canChangeValue = true;
            }
            else
            {
                aiTypeDropList.canChangeValue = false;
            }
            // Hidden until DoShow decides whether to show it.
            aiTypeDropList.gameObject.SetActive(false);

            // A cached build is drawn at once; otherwise the placeholders are armed and the build
            // is fetched.
            var bdData = S7Data.Data.GetUserBD(_userGId);
            if (bdData != null)
            {
                SimulateAIType aiType = (SimulateAIType)bdData.type;
                _oldAiType = aiType;
                DoShow(bdData.data, aiType, _showAiType);
                setRole();
            }
            else
            {
                // Loading and empty together, each shown only after _delayTime unless this is the
                // first setRole call.
                setRole(true, true);
                S7Dao.LoadUserBD(_userGId, (code) =>
                {
                    if (code == 0)
                    {
                        // On code 0 the build is read back from the S7Data cache rather than taken
                        // from the callback.
                        var bdData = S7Data.Data.GetUserBD(_userGId);
                        SimulateAIType aiType = (SimulateAIType)bdData.type;
                        _oldAiType = aiType;
                        DoShow(bdData.data, aiType, _showAiType);
                        setRole();
                    }
                    else
                    {
                        Ex.showTip(Ex.local("s7_optFailed"));
                        // The loading placeholder is cleared but the empty one stays.
                        setRole(false, true);
                    }
                });
            }
        }

        /// <summary>
        /// Name priority: an explicit _spUserName, then the saved role name when the id is the
        /// local player's, then the friend member list entry, else the name stored in the record.
        /// The chosen name is written into the record before the role panel draws it.
        /// </summary>
        private void DoShow(string bdData,SimulateAIType aiType, bool showAiType)
        {
            var strongRoleS = JsonRW.loadStr<ArenaRoleInfo>(bdData, false);
            _userName = strongRoleS._roleName;
            if (_spUserName != null)
            {
                _userName = _spUserName;
                strongRoleS._roleName = _userName;
            }
            else if (_userGId != null)
            {
                if (_userGId == S7Dao.myUserGID)
                {
                    _userName = Game_SaveLoad.rwRoleName;
                    strongRoleS._roleName = _userName;
                }
                else
                {
                    var memberInfo = S7Data.Data.GetFriendMemberInfoByUserGId(_userGId);
                    if (memberInfo != null)
                    {
                        _userName = memberInfo.gameUserName;
                        strongRoleS._roleName = _userName;
                    }
                }
            }
            rolePanel.exInit(new object[] { strongRoleS });
            aiTypeDropList.gameObject.SetActive(showAiType);
            aiTypeDropList.Show(aiType);
        }

        /// <summary>
        /// The first call (id 1) applies both placeholders at once; later calls that turn one on
        /// delay it by _delayTime, leaving the earlier state on screen meanwhile. Refresh calls
        /// setRole(true, true), making id 2; if the load answers first and calls setRole(), _cmdId
        /// becomes 3, both delayed steps see 2 != 3 and do nothing. Turning a placeholder off
        /// always happens at once.
        /// </summary>
        private void setRole(bool isLoading = false,bool isEmpty = false)
        {
            _cmdId += 1;
            var id = _cmdId;
            if (isEmpty && id > 1)
            {
                Ex.delayCallAbsLite(_delayTime, () =>
                {
                    if (id == _cmdId)
                    {
                        showEmpty(true);
                    }
                });
            }
            else
            {
                showEmpty(isEmpty);
            }
            if (isLoading && id > 1)
            {
                Ex.delayCallAbsLite(_delayTime, () =>
                {
                    if (this == null)
                    {
                        return;
                    }
                    if (id == _cmdId)
                    {
                        Ex_GameObject.to(_loadingGo, true);
                    }
                });
            }
            else
            {
                Ex_GameObject.to(_loadingGo, isLoading);
            }
            
        }

        /// <summary>
        /// When empty, the level and name texts are also set to placeholder values; otherwise the
        /// texts are not touched here.
        /// </summary>
        private void showEmpty(bool isEmpty)
        {
            if (this == null)
            {
                return;
            }
            foreach(var go in _emptyRoleHideGos)
            {
                if (go != null)
                {
                    Ex_GameObject.to(go, !isEmpty);
                }
            }

            if (isEmpty)
            {
                Ex.textSet(_textLv, "Lv 1");
                Ex.textSetLocal(_textName, "nameless");
            }
        }

        /// <summary>
        /// Leaves the S7 screens to open the battle sub-UI. The current gang tab and the global
        /// Ui_Menu are stored in statics, the global is cleared, and OnTopNavBarHide is hooked so
        /// closing the top bar undoes this.
        /// </summary>
        public void UI_ChangeBttClick()
        {
            _oldGangPanelIndex = Season2.AComCanvas<S7GangCanvas>.instance.nowTabIndex;
            if (Glb<Ui_Menu>.hasInst)
            {
                uiMenu = Glb<Ui_Menu>.Inst;
                Glb<Ui_Menu>.Inst = null;
            }
            S7Canvas.instance.Hide();
            Ui_Battle.Inst.ui_btnOpenSubUi();
            Ui_TopNavBar.Inst.onHideEvent = OnTopNavBarHide;
        }
        /// <summary>
        /// Restores the stored Ui_Menu, unhooks itself so it runs only once, and reopens the S7
        /// canvas on the stored tab with the build setting canvas on top.
        /// </summary>
        static void OnTopNavBarHide()
        {
            Glb<Ui_Menu>.Inst = uiMenu;
            uiMenu = null;
            Ui_TopNavBar.Inst.onHideEvent = null;
            S7Canvas.instance.Show(_oldGangPanelIndex);
            AComCanvas<S7BDSetCanvas>.instance.Show();
        }

        /// <summary>
        /// Saves the drop list's AI type as the local player's build; returns early for any other
        /// member or when CheckS2ToSaveBD says no.
        /// </summary>
        public void UI_SaveBttClick()
        {
            if (S7Data.Data.myUserGID != _userGId)
            {
                return;
            }

            if (!S7Dao.CheckS2ToSaveBD())
            {
                return;
            }

            // Two lock requests are made; the lock is not counted, so the one unlock in the
            // callback releases it.
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink);
            // The lambda captures this local, so it sees the value assigned from SaveNowBD's
            // return.
            string bdData = null;
            bdData = S7Dao.SaveNowBD(nowAiType, (result) => {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink);
                if (result == 0)
                {
                    Game_ExFunc.sendGa("s7", new string[] { "aiType", nowAiType.ToString() });
                    var roleName = Game_SaveLoad.rwRoleName;
                    _userName = roleName;
                    var sName = DataNetManager.nowServerName;
                    // Patches the cached entry, when there is one, with the saved record and AI
                    // type before Refresh redraws.
                    var bdEntity = S7Data.Data.GetUserBD(S7Dao.myUserGID);
                    if (bdEntity != null)
                    {
                        bdEntity.data = bdData;
                        bdEntity.type = (int)nowAiType;
                    }
                    Refresh();
                    Ex.showTip(Ex.local("s7_saveBD_success"));
                    onSaveEvent?.Invoke();
                }
                else
                {
                    Debug.Log("保存BD信息失败:" + result);
                    Ex.showTip(Ex.local("s7_optFailed"));
                }
            });
        }

        /// <summary>
        /// Posts a share message for the shown member; nothing is sent without a member id, as
        /// after ShowByBD.
        /// </summary>
        public void UI_ShareBttClick()
        {
            if (_userGId == null)
            {
                return;
            }
            S7ChatDao.SendMsg(S7ChatUtil.CreateShareBD(_userGId, _userName,_bdData));
            Ex.showTip(Ex.local("s7_shareToChat_success"));
        }
    }
}
