/*
 * Builds the popup menu of management actions for one gang member row and runs the chosen action
 * against the server. S7MemberPanel opens it through Show with the clicked row and sets
 * memberPanel. Show places the menu at the row's option button, picks which buttons are visible
 * from the viewer's and the target's identity, and sizes the menu to match. Each UI_ handler hides
 * the menu, checks the stored row locally, asks for confirmation, then locks the screen for the
 * request. On success it asks memberPanel to reload the member list; on failure it shows a
 * localized tip.
 */
using UnityEngine;

namespace Season7 {
    public class S7MemberOptPanel : MonoBehaviour {
        /// <summary>
        /// Base menu height before any button rows; Show starts its height sum from this value.
        /// </summary>
        public float addH   = 60f;
        /// <summary>
        /// Height added for each visible action button.
        /// </summary>
        public float heightPerBtt = 60f;
        /// <summary>
        /// Gap added between visible buttons; only the master branch adds gaps.
        /// </summary>
        public float space = 20f;
        /// <summary>
        /// Subtracted from half the menu height to give the upward shift limit in Show.
        /// </summary>
        public float offY  = 10f;

        /// <summary>
        /// Set by S7MemberPanel every time it opens this menu; the action callbacks call its
        /// ReloadMembers or Refresh after a server reply.
        /// </summary>
        [System.NonSerialized] public S7MemberPanel memberPanel;

        public Transform   root;
        public RectTransform contentRt;
        public RectTransform shadowRt;
        public GameObject  switchMasterBtt;
        public GameObject  switchAssistantBtt;
        public GameObject  cancelAssistantBtt;
        public GameObject  kickBtt;

        /// <summary>
        /// The row the menu was last opened for; it is kept after Hide and read by every UI_
        /// handler and by their delayed server callbacks.
        /// </summary>
        private S7UIMemberItem _memberItem;
        public S7UIMemberItem nowMemberItem => _memberItem;

        public void Show(S7UIMemberItem memberItem) {
            _memberItem = memberItem;
            this.gameObject.SetActive(true);
            var btt   = memberItem.optBtt;
            var bttW  = btt.transform.position;
            // Converts the option button's world position into the parent's local space, so the
            // menu's origin sits on the button.
            var pos   = this.transform.parent.InverseTransformPoint(bttW);
            this.transform.localPosition = pos;

            //我自己的权限
            float addW = addH;
            var my = S7Data.Data.GetMyMemberInfo();
            if (my.identity == DataNet.GangIdentity.MASTER) {
                // A master viewer always sees switch-master and kick plus exactly one of set or
                // cancel assistant, so both branches count three buttons.
                if (memberItem.memberEntity.identity == DataNet.GangIdentity.ASSISTANTMASTER) {
                    switchMasterBtt.SetActive(true);
                    switchAssistantBtt.SetActive(false);
                    cancelAssistantBtt.SetActive(true);
                    kickBtt.SetActive(true);

                    addW += heightPerBtt * 3; addW += space * 2;
                }
                else {
                    switchMasterBtt.SetActive(true);
                    switchAssistantBtt.SetActive(true);
                    cancelAssistantBtt.SetActive(false);
                    kickBtt.SetActive(true);

                    addW += heightPerBtt * 3; addW += space * 2;
                }
            }
            else if (my.identity == DataNet.GangIdentity.ASSISTANTMASTER) {
                // An assistant viewer only gets kick. A viewer with any other identity matches no
                // branch, so the buttons keep their earlier states and the height stays at addH.
                cancelAssistantBtt.SetActive(false);
                var identity = memberItem.memberEntity.identity;
                switchMasterBtt.SetActive(false);
                switchAssistantBtt.SetActive(false);
                kickBtt.SetActive(true);

                addW += heightPerBtt * 1;
            }

            // Limits the upward shift to half the menu height less offY, floored at zero. For a
            // height of 280 and offY 10 this gives 130.
            float canShow = addW / 2 - offY;
            if (canShow < 0) { canShow = 0; }
            //需向上滚动内容才能显示
            float va = 0;
            // A negative y means the button sits below the parent's origin, so root is raised by
            // -pos.y, capped at canShow. At pos.y = -50 root rises 50; at pos.y = -200 it rises
            // only 130.
            if (pos.y < 0) {
                //需要滚
                va = -pos.y;
                va = Mathf.Min(va, canShow);
            }

            var v = contentRt.sizeDelta;
            v.y = addW;
            contentRt.sizeDelta = v;
            root.localPosition = new Vector3(0, va, 0);
            // The shadow copies the content size only after that size has been set, so both always
            // match.
            shadowRt.sizeDelta = contentRt.sizeDelta;

        }

        public void Hide() {
            this.gameObject.SetActive(false);
        }

        //查看成员信息
        public void UI_ShowDetail() {
            // The player's own row opens the local data view; any other row is looked up by its
            // global id.
            Hide();
            string gid = _memberItem.memberEntity.globlId;
            if (gid == S7Dao.myUserGID) {
                Season2.AComCanvas<S7MemberInfoCanvas>.instance.ShowMyLocalBD(true);
            }
            else {
                Season2.AComCanvas<S7MemberInfoCanvas>.instance.Show(gid, true, true);
            }
        }

        //传位;        
        public void UI_ChangeMaster() {
            // Every action hides the menu first, so it is already closed when the tip or the
            // confirmation box appears.
            Hide();
            if (_memberItem.memberEntity.identity == DataNet.GangIdentity.MASTER) {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_alreadyIsMaster"));
                return;
            }
            // The request runs only after confirmation. The screen lock is released first thing in
            // the reply, so it clears on both success and failure.
            JalmeDex.Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("s7_changeMaster_sure"), "ok", false, () => {
                JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.msgBlink);
                DataNet.GangNetDao.setMemberIdentity(_memberItem.memberEntity.id, DataNet.GangIdentity.MASTER, (code, info) => {
                    JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink);
                    if (code == 0) {
                        // Updates the local entity and the gang's master fields at once;
                        // ReloadMembers then fetches the whole list again.
                        _memberItem.memberEntity.identity = DataNet.GangIdentity.MASTER;
                        S7Data.Data.gangInfo.masterGloblId = _memberItem.memberEntity.globlId;
                        S7Data.Data.gangInfo.masterGUserName = _memberItem.memberEntity.gameUserName;
                        memberPanel.ReloadMembers();
                    }
                    else {
                        Debug.Log("交接会长失败:" + code);
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                    }
                });
            });
        }


        //设置副会长
        public void UI_ChangeAssistant() {
            Hide();
            // Rows that are already assistant or master are rejected locally, with no server call.
            if (_memberItem.memberEntity.identity == DataNet.GangIdentity.ASSISTANTMASTER) {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_alreadyIsAssistant"));
                return;
            }
            if (_memberItem.memberEntity.identity == DataNet.GangIdentity.MASTER) {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_alreadyIsMaster"));
                return;
            }
            JalmeDex.Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("s7_setAssistant_sure"), "ok", false, () => {
                JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.msgBlink);
                DataNet.GangNetDao.setMemberIdentity(_memberItem.memberEntity.id, DataNet.GangIdentity.ASSISTANTMASTER, (code, info) => {
                    JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink);
                    if (code == 0) {
                        memberPanel.ReloadMembers();
                    }
                    else if (code == 10019) {
                        Debug.Log("设置副会长失败:" + code);
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_assistFull"));
                    }
                    else {
                        Debug.Log("设置副会长失败:" + code);
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                    }
                });
            });
        }

        //取消副会长
        public void UI_CancelAssistant() {
            Hide();
            // Returns silently when the target is not an assistant, without showing any tip.
            if (_memberItem.memberEntity.identity != DataNet.GangIdentity.ASSISTANTMASTER) {
                return;
            }
            JalmeDex.Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("s7_cancelAssistant_sure"), "ok", false, () => {
                JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.msgBlink);
                DataNet.GangNetDao.setMemberIdentity(_memberItem.memberEntity.id, DataNet.GangIdentity.MEMBER, (code, info) => {
                    JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink);
                    if (code == 0) {
                        memberPanel.ReloadMembers();
                    } else {
                        Debug.Log("取消副会长失败:" + code);
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                    }
                });
            });
        }

        //踢除成员
        public void UI_Kick() {
            Hide();
            // The local checks run in order, and the first one that fails shows its tip and stops.
            // A friend point of zero or more is treated as in battle.
            if(S7Data.Data.GetFriendUserPoint(_memberItem.memberEntity.globlId) >= 0) {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_cantKick_inBattle"));
                return;
            }
            if (_memberItem.memberEntity.id == S7Data.Data.self.memberId) {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_cantKickSelf"));
                return;
            }
            if(_memberItem.memberEntity.identity == DataNet.GangIdentity.MASTER) {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_cantKickMaster"));
                return;
            }
            JalmeDex.Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("s7_kickMember_sure"), "ok", false, () => {
                JalmeDex.Game_GlbFunc.screenLock("", true, JalmeDex.eScreenLock.msgBlink);
                DataNet.GangNetDao.removeMember(_memberItem.memberEntity.id, (code, info) => {
                    JalmeDex.Game_GlbFunc.screenLock("", false, JalmeDex.eScreenLock.msgBlink);
                    if (code == 0) {
                        memberPanel.ReloadMembers();
                    } else if (code == 10035) {
                        // Code 10035 goes through S7Dao.CheckReload and then redraws with Refresh
                        // instead of fetching the list with ReloadMembers.
                        S7Dao.CheckReload(this, () => {
                            memberPanel.Refresh();
                        });
                    } else if (code == 10036 || code == 10037) {
                        //被踢成员不在帮会中或者有联赛团在帮会中
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_cantKick_inBattleConfig"));
                    } else if (code == 10029) {
                        //不能踢除正在游戏中的玩家
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_cantKick_inBattle"));
                    } else {
                        Debug.Log("踢成员失败:" + code);
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                    }
                });
            });
        }
    }
}
