using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    [Season2.Path("Canvas_S4/ToProxyCanvas",true, true)]
    public class ToProxyCanvas : Season2.AComCanvas<ToProxyCanvas>
    {
        public ToProxyPanel panel;
        public GameObject panelRoot;
        public Text topMsgTxt;

        public GameObject topRoot;
        private void Start()
        {
            // Reparented under the season canvas at startup so it draws inside that canvas.
            transform.SetParent(Season4Canvas.instance.transform);
        }

        public void ShowTo(Dictionary<int, List<DataNet.S4ClubProxyEntity>> posProxies,Action onFinish)
        {
            gameObject.SetActive(true);
            topRoot.SetActive(true);
            StartCoroutine(DoShowTo(posProxies,onFinish));
        }
        /// <summary>
        /// Points are handled one at a time. Each waits for the player's answer before the next is
        /// shown.
        /// </summary>
        IEnumerator DoShowTo(Dictionary<int, List<DataNet.S4ClubProxyEntity>> posProxies,Action onFinish)
        {
            foreach(var kv in posProxies)
            {
                yield return DoShowPosTo(kv.Key, kv.Value);
            }
            yield return null;

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows every request for one point together. The player can accept one requester or
        /// refuse them all.
        /// </summary>
        IEnumerator DoShowPosTo(int gpIndex,List<DataNet.S4ClubProxyEntity> list)
        {
            Season4Data.Data.global.mapData.GetPos(gpIndex);
            string des = CommonCode.Ex.local("s4_receive_proxy_des");
            des = des.Replace("${count}", list.Count + "");
            topMsgTxt.text = des;

            bool wait = true;
            bool agree = false;
            // On accept, the selected request is sent as agreed and every other request for the
            // point as refused, so only one helper is accepted per point.
            panel.Show(list,gpIndex, result =>
            {
                wait = false;
                agree = result;
                string uGId = Season4Data.Data.userGId;
                if (result && panel.nowSelectItem != null)
                {
                    int proxyId = panel.nowSelectItem.proxy.id;
                    foreach(var p in list)
                    {
                        DataNet.ClubNetDao.OptProxy(uGId, p.id, p.id == proxyId, result2 =>
                        {
                            if (result2 != 0)
                            {
                                JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_optFailed"));
                            }
                        });
                    }
                    // The point is remembered so later requests for it are refused automatically
                    // in CheckProxies.
                    if (!Season4Data.Data.self.proxyPosList.Contains(gpIndex))
                    {
                        Season4Data.Data.self.proxyPosList.Add(gpIndex);
                    }
                }
                else
                {
                    foreach (var p in list)
                    {
                        DataNet.ClubNetDao.OptProxy(uGId, p.id, false, result2 =>
                        {
                            if (result2 != 0)
                            {
                                JalmeDex.Ex.showTip(CommonCode.Ex.local("s4_optFailed"));
                            }
                        });
                    }
                }
            });
            // Polls each frame until the panel callback clears the flag.
            while (wait)
            {
                yield return null;
            }
            panelRoot.SetActive(false);
            if (agree)
            {
                // Scrolls the map to the node and waits 0.7 s for the move. It then plays the
                // effect and waits 0.5 s before the next point.
                var node = MapRenderer.instance.GetNode(gpIndex);
                if (node != null)
                {
                    MapCanvas.instance.scrollController.MoveToPos(node.transform.position);
                    yield return new WaitForSeconds(0.7f);
                    node.PlayHelpEffect();
                    yield return new WaitForSeconds(0.5f);
                }
            }
            yield return null;
        }

        public void ShowFrom(List<DataNet.S4ClubProxyEntity> list, Action onFinish)
        {
            gameObject.SetActive(true);
            topRoot.SetActive(false);
            panelRoot.SetActive(false);
            StartCoroutine(DoShowFrom(list, onFinish));
        }

        IEnumerator DoShowFrom(List<DataNet.S4ClubProxyEntity> list, Action onFinish)
        {
            foreach (var p in list)
            {
                yield return DoShowPosFrom(p);
            }
            yield return null;

            gameObject.SetActive(false);
            onFinish?.Invoke();
        }

        /// <summary>
        /// Nodes that are not found are skipped without effects.
        /// </summary>
        IEnumerator DoShowPosFrom(DataNet.S4ClubProxyEntity entity)
        {
            int gpIndex = entity.gpIndex;
            Season4Data.Data.global.mapData.GetPos(gpIndex);
            var node = MapRenderer.instance.GetNode(gpIndex);
            if (node != null)
            {

                MapCanvas.instance.scrollController.MoveToPos(node.transform.position);
                yield return new WaitForSeconds(0.7f);
                node.PlayProxyAgreeEffect();
                yield return new WaitForSeconds(0.5f);
            }
            yield return null;
        }
        /// <summary>
        /// Fetches all club help requests and settles them. With no club, on a failed request, or
        /// when the season canvas closed in the meantime, it only calls onFinish.
        /// </summary>
        public static void CheckProxies(Action onFinish)
        {
            if (Season4Data.Data.HasClub())
            {
                DataNet.ClubNetDao.GetAllProxies(Season4Data.Data.userGId, (result, list) =>
                {
                    if (!Season4Canvas.IsActive())
                    {
                        onFinish?.Invoke();
                        return;
                    }

                    if (result == 0)
                    {
                        Season4Data.Data.LoadAllProxies(list);
                        if (list != null && list.Count > 0)
                        {
                            int meId = Season4Data.Data.memberId;
                            bool needSave = false;
                            Dictionary<int, List<DataNet.S4ClubProxyEntity>> posEntities = new Dictionary<int, List<DataNet.S4ClubProxyEntity>>();

                            List<DataNet.S4ClubProxyEntity> agreedPoints = new List<DataNet.S4ClubProxyEntity>();
                            foreach(var p in list)
                            {
                                
                                // Requests the player sent. A newly refused one refunds proxyCost
                                // stamina once. refusedProxies stops the refund from repeating on
                                // the next check.
                                if (p.fromId == meId)//我请求的
                                {
                                    if (p.state == DataNet.ClubProxyStatus.Refuse)
                                    {
                                        if (!Season4Data.Data.self.refusedProxies.Contains(p.id))
                                        {
                                            Season4Data.Data.self.refusedProxies.Add(p.id);
                                            Season4Dao.AddPhy((int)SingletonConfig<Season4Config>.instance.data.proxyCost);
                                            needSave = true;

                                            MapRenderer.instance.GetNode(p.gpIndex).Refresh();
                                        }
                                    }
                                    else if (p.state == DataNet.ClubProxyStatus.Agree)
                                    {
                                        // A newly agreed request is recorded by id, and its point
                                        // is recorded once. Stamina is refunded only on the first
                                        // agree for a point, and only when the area's affix is
                                        // S4HuzhuAffix.
                                        if (!Season4Data.Data.self.agreeProxied.Contains(p.id))
                                        {
                                            Season4Data.Data.self.agreeProxied.Add(p.id);
                                            if(!Season4Data.Data.self.agreeProxiedPoints.Contains(p.gpIndex))
                                            {
                                                Season4Data.Data.self.agreeProxiedPoints.Add(p.gpIndex);
                                                int localIndex;
                                                int areaIndex;
                                                MapData.ChangeGlobalToLocal(p.gpIndex, out localIndex, out areaIndex);
                                                MapAreaData areaData = Season4Data.Data.global.mapData.areas[areaIndex];
                                                AS4NodeAffix affix = SingletonConfig<Season4Config>.instance.affixes.GetAffix(areaData.affix);
                                                if (affix != null && affix is S4HuzhuAffix)
                                                {
                                                    Season4Dao.AddPhy((int)SingletonConfig<Season4Config>.instance.data.proxyCost);
                                                }
                                            }
                                                
                                            needSave = true;
                                            agreedPoints.Add(p);

                                            // The log entry needs the helper's member record. If
                                            // that member is not loaded, no log is written.
                                            var remoteEntity = Season4Data.Data.GetMemberById(p.toId);
                                            if (remoteEntity!=null)
                                            {
                                                var pointData = Season4Data.Data.global.mapData.GetPos(p.gpIndex);
                                                string posName = SingletonConfig<Season4Config>.instance.nodeNames.GetName(p.gpIndex, pointData.type);
                                                S4LogDao.AddProxyLog(S4LogType.ReceiveProxy,remoteEntity.userName, posName);
                                            }
                                        }
                                    }
                                }
                                else if (p.toId == meId)//别人请求我的
                                {
                                    // Requests sent to the player that are still waiting. Points
                                    // already delegated or occupied are refused at once. The rest
                                    // are grouped by point for ShowTo.
                                    if (p.state == DataNet.ClubProxyStatus.None)
                                    {

                                        if (Season4Data.Data.self.proxyPosList.Contains(p.gpIndex))
                                        {//已经委托过的节点自动拒绝
                                            DataNet.ClubNetDao.OptProxy(Season4Data.Data.userGId, p.id, false, null);
                                        }
                                        else if (Season4Data.Data.global.mapData.GetPos(p.gpIndex).status == MapPointStatus.Occupied)
                                        {//自动拒绝被占领的节点
                                            DataNet.ClubNetDao.OptProxy(Season4Data.Data.userGId, p.id, false, null);
                                        }
                                        else
                                        {
                                            List<DataNet.S4ClubProxyEntity> tempList = null;
                                            if (posEntities.ContainsKey(p.gpIndex))
                                            {
                                                tempList = posEntities[p.gpIndex];
                                            }
                                            else
                                            {
                                                tempList = new List<DataNet.S4ClubProxyEntity>();
                                                posEntities[p.gpIndex] = tempList;
                                            }
                                            tempList.Add(p);
                                        }
                                    }
                                }
                            }
                            if (posEntities.Count > 0)
                            {
                                // Agreed nodes are refreshed on both paths, so the map shows new
                                // help whether or not the answer screen opens.
                                foreach(var p in agreedPoints)
                                {
                                    MapRenderer.instance.GetNode(p.gpIndex).Refresh();
                                }
                                ToProxyCanvas.instance.ShowTo(posEntities, onFinish);
                            }
                            else
                            {
                                foreach (var p in agreedPoints)
                                {
                                    MapRenderer.instance.GetNode(p.gpIndex).Refresh();
                                }
                                onFinish?.Invoke();
                            }
                            // A single server save after the loop covers all refunds and recorded
                            // ids from this pass.
                            if (needSave)
                            {
                                Season4Dao.SaveSelfToServer();
                            }
                        }
                        onFinish?.Invoke();
                    }
                    else
                    {
                        onFinish?.Invoke();
                    }
                });
            }
            else
            {
                onFinish?.Invoke();
            }
        }
    }
}
