/*
 * One clickable battle point on the map: its name, defender count, star row and a tower model.
 * Show stores the zero-based index and the side, then calls Refresh. On a battle day Refresh reads
 * friend or enemy data, counts defenders that are not banned, shows stars out of the defender
 * limit and marks the point occupied when the stars reach that limit. On other days it always
 * shows friend counts and hides the stars. A click passes the point to onClickEvent and plays the
 * stronghold click sound.
 */
using DataNet;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Season7
{
    /// <summary>
    /// Bp点
    /// </summary>
    public class S7UIBattlePoint : MonoBehaviour, IPointerClickHandler
    {
        public Action<S7UIBattlePoint> onClickEvent;
        public List<s7UIBattleTower> towerPrefabs = new List<s7UIBattleTower>();
        public int pointIndex { get; private set; }
        public Text nameTxt;
        public Text countTxt;
        public S7UIBPStar star;

        [NonSerialized]
        public float angle;
        public Transform towerRoot;
        public GameObject rayCaster;
        private s7UIBattleTower _nowTower;
        private bool _isFriend;

        public void EnableCaster(bool value)
        {
            rayCaster.SetActive(value);
        }

        /// <summary>
        /// 展示
        /// </summary>
        /// <param name="pointIndex"></param>
        /// <param name="isSelf">是否自己据点</param>
        public void Show(int pointIndex, bool isSelf)
        {
            this.pointIndex = pointIndex;
            _isFriend = isSelf;

            Refresh();
        }
        public void Refresh()
        {
            // The index is zero-based, so point 0 is labelled with the localized text followed by
            // 1.
            nameTxt.text = CommonCode.Ex.local("s7_battlePoint") + (pointIndex + 1).ToString();
            var occupied = false;
            if (S7Data.Data.IsBattleDay())
            {
                var starCount = 0;
                // Stars stay at 0 out of 1 when there is no point data, which hides the star row
                // below.
                var totalStar = 1;
                if (_isFriend)
                {
                    var bInfo = S7Data.Data.GetFriendBPData(pointIndex);
                    if (bInfo != null)
                    {
                        var actEmc = 0;
                        // Only defenders that are not banned count toward the shown number: 3
                        // defenders with 1 banned and a limit of 4 give "2/4".
                        foreach (var def in bInfo.defenseData)
                        {
                            if (S7Data.Data.IsFriendBanByBDID(def.gangMemberBDId) == false)
                            {
                                actEmc++;
                            }
                        }

                        totalStar = bInfo.limitNum;
                        countTxt.text = actEmc.ToString() + "/" + bInfo.limitNum.ToString();
                        starCount = S7Data.Data.GetFriendPointStar(pointIndex);
                    }
                    else
                    {
                        countTxt.text = "0/0";
                    }

                }
                else
                {
                    var bInfo = S7Data.Data.GetEnemyBPData(pointIndex);
                    if (bInfo != null)
                    {
                        var actEmc = 0;
                        foreach (var def in bInfo.defenseData)
                        {
                            if (S7Data.Data.IsEnemyBanByBDID(def.gangMemberBDId) == false)
                            {
                                actEmc++;
                            }
                        }
                        countTxt.text = actEmc.ToString() + "/" + bInfo.limitNum.ToString();
                        totalStar = bInfo.limitNum;
                        starCount = S7Data.Data.GetEnemyPointStar(pointIndex);
                    }
                    else
                    {
                        countTxt.text = "0/0";
                    }
                }

                // Zero stars hides the widget. Otherwise stars are shown out of limitNum, and
                // reaching it, for example 4 of 4, raises the occupied flag.
                if (starCount == 0)
                {
                    star.gameObject.SetActive(false);
                }
                else
                {
                    star.gameObject.SetActive(true);
                    star.Show(starCount, totalStar);
                    if (starCount >= totalStar)
                    {
                        occupied = true;
                    }
                }

            }
            else
            {
                if (star != null)
                {
                    star.gameObject.SetActive(false);
                }
                // Outside battle days the count always comes from friend data, even for an enemy
                // point.
                var bInfo = S7Data.Data.GetFriendBPData(pointIndex);
                if (bInfo != null)
                {
                    var actEmc = 0;
                    foreach (var def in bInfo.defenseData)
                    {
                        if (S7Data.Data.IsFriendBanByBDID(def.gangMemberBDId) == false)
                        {
                            actEmc++;
                        }
                    }
                    countTxt.text = actEmc.ToString() + "/" + bInfo.limitNum.ToString();
                }
                else
                {
                    countTxt.text = "0/0";
                }
            }




            // The tower is built once and reused by later Refresh calls, with the prefab picked
            // cyclically: index 5 with 3 prefabs gives prefab 2. Because it is reused, a later
            // Show with another index keeps the first tower.
            if (_nowTower == null)
            {
                var tower = towerPrefabs[this.pointIndex % towerPrefabs.Count];
                _nowTower = GameObject.Instantiate(tower, towerRoot);
                _nowTower.gameObject.SetActive(true);
                // The transform is reset so the tower sits exactly on towerRoot whatever the
                // prefab's own transform.
                _nowTower.transform.localPosition = Vector3.zero;
                _nowTower.transform.localScale = Vector3.one;
                _nowTower.transform.localRotation = Quaternion.identity;
            }
            _nowTower.ShowAsFriend(_isFriend);
            _nowTower.ShowOccupiedFlag(occupied);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
            JalmeDex.Ex.fmod_play("", "event:/UI/click_Stronghold");
        }

    }
}
