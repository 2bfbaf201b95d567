/*
 * Lists club buffs in two groups each time the panel is enabled. The first group is team buffs
 * from occupied buff towers on the shared season map; the second is the personal shop buffs the
 * player has unlocked. Each refresh destroys the rows spawned last time and clones the hidden
 * template rows into their parent, tracking the clones in two lists. The description and icon for
 * a row come from whichever of three buff component types the referenced prefab carries.
 * Activating a personal buff saves the player's data and rebuilds only the personal rows.
 */
using CommonCode;
using JalmeDex;
using Season2;
using Season4;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class ClubBuffPanel : MonoBehaviour
    {
        /// <summary>
        /// Template rows are hidden in Start and cloned for each entry, so every clone shares the
        /// template's parent.
        /// </summary>
        public ClubBuffSelfItem selfPre;
        public ClubBuffTeamItem teamPre;

        /// <summary>
        /// Clones spawned by the last refresh; they are destroyed and the lists emptied before
        /// rebuilding, so rows don't pile up over repeated enables.
        /// </summary>
        private List<ClubBuffSelfItem> _selfs = new List<ClubBuffSelfItem>();
        private List<ClubBuffTeamItem> _teams = new List<ClubBuffTeamItem>();

        void Start()
        {
            selfPre.gameObject.SetActive(false);
            teamPre.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // Rebuilds on every enable, so the rows reflect the data at the moment the panel
            // opens.
            this.Refresh();
        }

        private void ClearSelfs()
        {
            foreach (var item in _selfs)
            {
                // Skips entries whose objects were already destroyed elsewhere, which Unity
                // reports as null.
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            _selfs.Clear();
        }

        private void ClearTeams()
        {
            foreach (var item in _teams)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            _teams.Clear();
        }

        private void Clear()
        {
            this.ClearSelfs();
            this.ClearTeams();
        }

        private void Refresh()
        {
            Clear();
            RefreshTeams();
            RefreshSelfs();
        }

        private void RefreshTeams()
        {
            // With no map data there are no team rows; the earlier Clear has already emptied the
            // list.
            var mapData = Season4Data.Data.global.mapData;
            if (mapData == null)
            {
                return;
            }
            this.ClearTeams();
            foreach (var area in mapData.areas)
            {
                foreach (var p in area.points)
                {
                    // Only occupied buff towers produce a row; other tower types and statuses are
                    // skipped.
                    if (p.towerType == TowerType.Buff && p.status == MapPointStatus.Occupied)
                    {
                        Sprite icon;
                        // Converts the area-local point index into the global index that
                        // GetBuffDes and the config lookups use.
                        var gpIndex = MapData.GetGlobalPosIndex(p.index, area.areaIndex);
                        var des = GetBuffDes(gpIndex, out icon);
                        var item = Instantiate(teamPre, teamPre.transform.parent);
                        item.Show(des, icon);
                        _teams.Add(item);
                    }
                }
            }
        }

        private void RefreshSelfs()
        {
            var self = Season4Data.Data.self;
            if (self == null)
            {
                return;
            }
            this.ClearSelfs();

            var now = Game_SaveLoad.rDateNow;
            // Walks the shop buff slots in order and stops at the first locked one, so no slot
            // after a locked slot is listed even if it is unlocked.
            for (int i = 0; i < SingletonConfig<Season4Config>.instance.shopBuffs.Count; i++)
            {
                if (!Season4Data.Data.IsShopBuffUnlock(i))
                {
                    break;
                }
                try
                {
                    var buffGo = SingletonConfig<Season4Config>.instance.GetShopBuffRef(i).loaded;
                    var sBff = buffGo.GetComponent<AS4SpecialBuff>();
                    string str;
                    bool hasBuff = false;
                    Sprite icon = null;
                    // The description and icon come from the first component found, checked in the
                    // order special buff, role buff, role skill.
                    if (sBff != null)
                    {
                        str = CommonCode.Ex.local(sBff.desc);
                        icon = sBff.icon;
                    }
                    else
                    {
                        var gBff = buffGo.GetComponent<Game_RoleBuff>();
                        if (gBff != null)
                        {
                            str = CommonCode.Ex.local(gBff.rDesc);
                            icon = gBff.uiIcon;
                        }
                        else
                        {
                            var gDeBff = buffGo.GetComponent<Game_RoleSkill>();
                            str = CommonCode.Ex.local(gDeBff.rDesc);
                            icon = gDeBff.rtIcon;
                        }
                    }
                    // Remaining time stays 0 when the player has no buff in this slot or it has
                    // expired; for example, an expiry 90 seconds after now gives 90.
                    float time = 0;
                    var selfBff = self.GetBuff(i);
                    if (selfBff != null)
                    {
                        hasBuff = true;
                        var overTime = DateUtil.ParseDateTimeOrZero(selfBff.expiredTime);
                        if (overTime.Ticks > now.Ticks)
                        {
                            time = (float)(overTime - now).TotalSeconds;
                        }
                    }

                    var item = Instantiate(selfPre, selfPre.transform.parent);
                    // The callback is wired per row, so activation comes back to this panel.
                    item.onActiveClick = this.OnActiveClick;
                    item.Show(i, str, icon, time, hasBuff);
                    _selfs.Add(item);
                }
                catch (Exception e)
                {

                }
            }
        }

        /// <summary>
        /// Activates the shop buff at the row's index, saves the player's data, then rebuilds only
        /// the personal rows so the new expiry shows.
        /// </summary>
        private void OnActiveClick(ClubBuffSelfItem item)
        {
            Season4Dao.ActiveShopSkill(item.index);
            Season4Dao.SaveSelf(false);
            RefreshSelfs();
        }

        /// <summary>
        /// Resolves the config prefab for a global map position. Buff towers use the buff reference
        /// and any other tower uses the debuff reference. The description and icon are then read
        /// with the same component priority as RefreshSelfs.
        /// </summary>
        private string GetBuffDes(int gpIndex, out Sprite icon)
        {
            var mapData = Season4Data.Data.global.mapData;
            var p = mapData.GetPos(gpIndex);
            RefGameObject refGo = null;
            if (p.towerType == TowerType.Buff)
            {
                refGo = SingletonConfig<Season4Config>.instance.GetTowerBuffRef(gpIndex);
            }
            else
            {
                refGo = SingletonConfig<Season4Config>.instance.GetTowerDeBuffRef(gpIndex);
            }
            var go = refGo.loaded;
            var sBff = go.GetComponent<AS4SpecialBuff>();
            if (sBff != null)
            {
                var str = CommonCode.Ex.local(sBff.desc);
                icon = sBff.icon;
                return str;
            }

            var gBff = go.GetComponent<Game_RoleBuff>();
            if (gBff != null)
            {
                var str = CommonCode.Ex.local(gBff.rDesc);
                icon = gBff.uiIcon;
                return str;
            }
            var gDeBff = go.GetComponent<Game_RoleSkill>();
            string sstr = CommonCode.Ex.local(gDeBff.rDesc);
            icon = gDeBff.rtIcon;
            return sstr;
        }
    }
}
