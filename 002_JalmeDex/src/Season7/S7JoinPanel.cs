/*
 * Lists joinable gangs, either a server page fetched with the two filter toggles or a single gang
 * found by id, and lets the player apply to join one or view it. The last fetched list is kept in
 * _nowGangs, so toggle changes and failed joins can redraw it without another request. Row items
 * are recycled through a pool. Joining saves the attack setup first, then applies, then fetches
 * the player's gang info; if a gang comes back, the panel switches to the gang canvas. Hide
 * normally raises onHideEvent, but after an already-in-a-gang reply it clears the load-info cache
 * time and re-shows S7Canvas with -1.
 */
using System;
using System.Collections;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Season7
{
    public class S7JoinPanel : Ui_Generic_ex
    {
        public Action onHideEvent;
        public S7UIGangItem itemPre;
        public Toggle onlyNotFull;
        public Toggle noVerfiy;
        public InputField searchField;
        public ScrollRect scroll;

        /// <summary>
        /// Rows currently shown; they go back to the pool at the start of every DoRender.
        /// </summary>
        private System.Collections.Generic.List<S7UIGangItem> _nowItems = new System.Collections.Generic.List<S7UIGangItem>();
        /// <summary>
        /// Inactive rows ready for reuse; Release skips items already pooled, so none is handed out
        /// twice.
        /// </summary>
        private System.Collections.Generic.List<S7UIGangItem> _pool = new System.Collections.Generic.List<S7UIGangItem>();
        private System.Collections.Generic.List<DataNet.GangInfoEntity> _nowGangs = null;

        [SerializeField]
        private bool _needRefreshOnHide = false;
        
        private S7UIGangItem GetFromPool()
        {
            S7UIGangItem item;
            if (this._pool.Count > 0)
            {
                item = this._pool[0];
                this._pool.RemoveAt(0);
            }
            else
            {
                // New rows are cloned from the template under its own parent, so they land in the
                // same scroll content.
                item = GameObject.Instantiate(this.itemPre, this.itemPre.transform.parent);
            }
            item.gameObject.SetActive(true);
            return item;
        }

        private void Release(S7UIGangItem item)
        {
            if (!this._pool.Contains(item))
            {
                this._pool.Add(item);
                item.gameObject.SetActive(false);
            }
        }

        private void Start()
        {
            // The template row is hidden so it never appears as a list entry; only clones are
            // shown.
            this.itemPre.gameObject.SetActive(false);
            this.searchField.onEndEdit.AddListener(this.OnEndEditPut);
            this.onlyNotFull.onValueChanged.AddListener(this.OnNotFullFilterValueChanged);
            this.noVerfiy.onValueChanged.AddListener(this.OnNoVerifyFilterValueChanged);
        }

        private void OnNotFullFilterValueChanged(bool value)
        {
            DoRender(_nowGangs);
        }
        private void OnNoVerifyFilterValueChanged(bool value)
        {
            DoRender(_nowGangs);
        }
        private void OnEndEditPut(string value)
        {
            this.Search();
        }

        public void Show()
        {
            this._needRefreshOnHide = false;
            this.gameObject.SetActive(true);
            this.RefreshList();
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
            this.ui_close();
            if (this._needRefreshOnHide)
            {
                S7Data.Data.ClearLoadInfoCacheTime();
                AS7ComCanvas<S7JoinOrCreateCanvas>.HideIfNotNull();
                S7Canvas.instance.Show(-1);
            }
            else
            {
                this.onHideEvent?.Invoke();
            }
        }

        private void OnEnable()
        {
            // Runs on every activation, before Show's RefreshList, so each visit starts with an
            // empty search and both filters off. Once Start has added the listeners, turning a
            // toggle off here also redraws _nowGangs.
            this.searchField.text = "";
            this.onlyNotFull.isOn = false;
            this.noVerfiy.isOn = false;
        }

        public void RefreshList()
        {
            // Stopping first leaves only one refresh waiting on a reply. A stopped one never
            // reaches its unlock, but the new one locks and unlocks the screen itself.
            this.StopAllCoroutines();
            this.StartCoroutine(DoRefreshAll());
        }

        public void Search()
        {
            // Gang ids are whole numbers; text that does not parse shows a tip without sending a
            // request.
            if (!int.TryParse(this.searchField.text, out int gangId))
            {
                Ex.showTip(CommonCode.Ex.local("s7_search_error_gangId"));
                return;
            }

            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
            DataNet.GangNetDao.searchGangById(S7Dao.myUserGID, gangId, (obj) =>
            {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                // A found gang replaces the current list, so filters and later redraws apply to
                // that one gang.
                _nowGangs = new System.Collections.Generic.List<DataNet.GangInfoEntity>() { obj };
                DoRender(_nowGangs);
            }, (code) =>
            {
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                if (code == 10014)
                {
                    Ex.showTip(CommonCode.Ex.local("s7_not_find_gang"));
                }
                else
                {
                    Ex.showTip(CommonCode.Ex.local("s7_searchGangFailed"));
                }
            });
        }

        private IEnumerator DoRefreshAll()
        {
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);

            bool waitWaiting = true;
            // Filter codes sent to the server: 1 for only-not-full, 2 for no-verification, and 0
            // for a filter that is off.
            int filterType = 0;
            if (onlyNotFull.isOn)
            {
                filterType = 1;
            }

            int filterType1 = 0;
            if (noVerfiy.isOn)
            {
                filterType1 = 2;
            }
            DataNet.GangNetDao.getGangList(filterType, filterType1, (list) =>
            {
                waitWaiting = false;
                _nowGangs = list.rows;
                DoRender(_nowGangs);
            }, (code) =>
            {
                waitWaiting = false;
                Ex.showTip(CommonCode.Ex.local("s7_joinListRefreshFailed"));
            });
            
            // Polls once per frame until either callback has run, then releases the screen lock
            // taken above.
            while (waitWaiting)
            {
                yield return null;
            }

            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
        }

        private void DoRender(System.Collections.Generic.List<DataNet.GangInfoEntity> list)
        {
            foreach (var item in this._nowItems)
            {
                this.Release(item);
            }
            this._nowItems.Clear();
            // A null list, as before the first fetch finishes, leaves the list empty.
            if (list == null)
            {
                return;
            }

            var showNotFull = this.onlyNotFull.isOn;
            var noVerifyFlag = noVerfiy.isOn;
            int renderCount = 0;
            foreach (var gang in list)
            {
                // The same filters are applied again locally, so toggling them redraws the cached
                // list without a server call.
                if (showNotFull)
                {
                    if (gang.gangCurNum >= gang.maxLimit)
                    {
                        continue;
                    }
                }

                if (noVerifyFlag)
                {
                    if (gang.enterGangCond != DataNet.EnterGangCondtion.FREEENTER)
                    {
                        continue;
                    }
                }

                var item = this.GetFromPool();
                item.Show(gang);
                // Moving each row to the end keeps row order equal to list order when pooled rows
                // are reused.
                item.transform.SetAsLastSibling();
                this._nowItems.Add(item);
                item.onJoinBttClick = this.OnJoinBttClick;
                item.onViewBttClick = this.OnViewBttClick;
                renderCount++;
                // At most 10 gangs are drawn, counting only those that pass the filters.
                if (renderCount >= 10)
                {
                    break;
                }
            }

            // A value of 1 scrolls the view back to the top.
            this.scroll.verticalNormalizedPosition = 1;
        }

        private void OnJoinBttClick(S7UIGangItem item)
        {
            // Client-side full check, using the counts from the last fetch.
            if (item.gang.gangCurNum >= item.gang.maxLimit)
            {
                Ex.showTip(CommonCode.Ex.local("s7_gangMemberFull"));
                return;
            }
            Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("s7_joinGang_sure"), "ok", false, () =>
            {
                Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
                S7Dao.SaveNowBD(SimulateAIType.Attack, (result) =>
                {
                    if (result != 0)
                    {
                        Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                        Debug.Log("创建公会前保存BD信息失败:" + result);
                        Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                        return;
                    }
                        
                    var userName = Game_SaveLoad.rwRoleName;
                    var serverName = DataNet.DataNetManager.nowServerName;
                    var roleLv = Game_SaveLoad.rwRoleLv;
                    var headIcon = Game_SaveLoad.rwHeadIconId;
                    DataNet.GangNetDao.applyEnterGang(item.gang.gangId, item.gang.gangName, userName, serverName, roleLv, headIcon,
                        code =>
                        {
                            Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                            // Both 0 and 10009 mark the gang as applied and fetch the player's
                            // gang info to see whether the join already took effect.
                            if (code == 0)
                            {
                                item.gang.isApplay = 1;
                                this.RefreshGangInfo();
                            }
                            else
                            {
                                if (code == 10009)
                                {
                                    item.gang.isApplay = 1;
                                    this.RefreshGangInfo();
                                }
                                else if (code == 10032)
                                {
                                    Ex.showTip(CommonCode.Ex.local("s7_gangMemberFull"));
                                }
                                else if (code == 10003)
                                {
                                    Ex.showTip(CommonCode.Ex.local("s7_tip_gangNotExist"));
                                }
                                else if (code == 10034)
                                {
                                    Ex.showTip(CommonCode.Ex.local("s7_cantJoin_inBattle"));
                                }
                                else if (code == 10002)
                                {
                                    Ex.showTip(CommonCode.Ex.local("s7_tip_existGang_cantJoin"));
                                    // Makes Hide re-show S7Canvas instead of raising onHideEvent.
                                    this._needRefreshOnHide = true;
                                }
                                else
                                {
                                    Ex.showTip(CommonCode.Ex.local("s7_joinGangFailed"));
                                }
                            }
                        });
                });
            });
        }

        private void OnViewBttClick(S7UIGangItem item)
        {
            Season2.AComCanvas<S7GangViewCanvas>.instance.Show(item.gang, (result) =>
            {
                // A true result from the view canvas is followed by the same gang-info check a
                // join uses.
                if (result)
                {
                    this.RefreshGangInfo();
                }
            });
        }

        private void RefreshGangInfo()
        {
            Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);

            DataNet.GangNetDao.GetMyGangInfo((code, obj) =>
            {
                Game_GlbFunc.screenLock("", false, eScreenLock.none, "", null);
                // Receiving a gang means the player is now a member: the info is loaded and the
                // gang canvas replaces this panel.
                if (code == 0 && obj != null)
                {
                    S7Data.Data.LoadGangInfo(obj);
                    this.Hide();
                    S7Canvas.instance.ShowGangCanvas();
                }
                else
                {
                    if (code == 10005)
                    {
                        Ex.showTip(CommonCode.Ex.local("s7_joinGang_waitingVerify"));
                    }
                    else
                    {
                        Ex.showTip(CommonCode.Ex.local("s7_getGangInfoFailed"));
                    }
                    // Redraws the cached list so rows reflect fields changed earlier, such as the
                    // isApplay flag set after an application.
                    DoRender(_nowGangs);
                }
            });
        }
    }
}
