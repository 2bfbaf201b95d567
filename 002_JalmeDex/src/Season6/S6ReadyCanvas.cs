/*
 * Lets the player pick which goblins go into battle at a node before the battle starts. Show
 * stores the node position, builds a title from the floor config and the affix bonuses, rebuilds
 * one cell per configured goblin and refreshes the hire counter. The cells call back into
 * OnHireBttClick and OnFireBttClick, which change S6Data's battle list through S6Dao and then
 * refresh the counter and the cell. The hire limit is the floor's goblin count plus
 * GetExtraGoblinCount, never below 1, and RefreshSelCount trims the saved list down to that limit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using JalmeDex;
using Season2;
using Ex = CommonCode.Ex;

namespace Season6
{
    [Path("Canvas_S6/S6ReadyCanvas", true, true)]
    public class S6ReadyCanvas : AComCanvas<S6ReadyCanvas>
    {

        public Canvas[] canvas;
        public Transform panelRoot;
        public S6ReadyCanvasCell cellPre;
        public Text selCountTipTxt;
        public Color selCountColor;
        public S6GoblinPDes leftDesPanel;
        public S6GoblinPDes rightDesPanel;
        public Text titleTipDesTxt;
        public Color extraCountColor;

        List<S6ReadyCanvasCell> _nowCells = new List<S6ReadyCanvasCell>();

        public GameObject validEnterBtt;
        public GameObject invalidEnterBtt;

        Vector2Int _pos;
        /// <summary>
        /// Hire limit computed by RefreshSelCount; OnHireBttClick refuses a hire once the list has
        /// reached it.
        /// </summary>
        int _maxHireCount;
        public override void onAwake_Ex()
        {
            // Every listed canvas gets the main camera as its world camera, and the cell template
            // is hidden so that only clones show.
            foreach (Canvas item in canvas)
            {
                item.worldCamera = Camera.main;
            }
            cellPre.gameObject.SetActive(false);
        }


        // 额外
        int GetExtraGoblinCount()
        {
            // Sums addCount over every S6GoblinBattleCountAffix on the node: the pit area's fixed
            // affix plus each random affix. Example: a fixed +1 and a random -2 give -1; other
            // affix types add nothing.
            int addCount = 0;

            int pitArea;
            int nodeType;
            S6NodeCode.ParseNodeCode(S6Data.Data.floorData[_pos], out pitArea, out nodeType);

            S6AffixPool spaceAffixPool = SingletonConfig<S6ResConfig>.instance.spaceAffixPool;
            S6PitArea restPitArea = null;
            if (pitArea > 0)
            {
                restPitArea = SingletonConfig<S6ResConfig>.instance.GetPitArea(pitArea-1);
                var fixAffix = restPitArea.fixAffix;
                if (fixAffix is S6GoblinBattleCountAffix v)
                {
                    addCount += v.addCount;
                }
            }
            List<int> randAffixes = S6Data.Data.floorData.GetAffixes(_pos);
            for (int i = 0; i < randAffixes.Count; i++)
            {
                var affixCode = randAffixes[i];
                int realAffixIndex = S6NodeCode.GetRealAffixIndex(affixCode);
                // Common affixes come from the space pool. The rest come from the pit area's own
                // pool and are skipped when the node has no pit area.
                if (S6NodeCode.IsComAffix(affixCode))
                {
                    var randAffix = spaceAffixPool.GetAffix(realAffixIndex);
                    if (randAffix is S6GoblinBattleCountAffix v)
                    {
                        addCount += v.addCount;
                    }
                }
                else if (restPitArea!=null)
                {
                    var randAffix = restPitArea.affixPool.GetAffix(realAffixIndex);
                    if (randAffix is S6GoblinBattleCountAffix v)
                    {
                        addCount += v.addCount;
                    }
                }
            }

            return addCount;
        }

        public void Hide()
        {
            GameObject.Destroy(gameObject);
            ui_close();
        }

        public void Show(Vector2Int pos)
        {
            _pos = pos;
            gameObject.SetActive(true);
            leftDesPanel.gameObject.SetActive(false);
            rightDesPanel.gameObject.SetActive(false);
            string titleStr = Ex.local("s6_title_readyDes");
            // Depth shown when no floor entry lies deeper than the current row.
            int depth = (int)SingletonConfig<S6Config>.instance.data.maxDepth;
            S6MapDataLevel floorCfg = null;
            // 根据所在的层数获取对应的小加数量
            for (int i = SingletonConfig<S6Config>.instance.floors.Count - 1; i >= 0; i--)
            {
                var floor = SingletonConfig<S6Config>.instance.floors[i];
                // The scan starts at the last entry. Each entry deeper than the one-based row sets
                // depth, and the first entry at or above that row becomes floorCfg. Example with
                // floors 1, 10 and 20 and pos.y 11: entry 20 sets depth, entry 10 stops the loop,
                // so the title shows 20 with floor 10's goblin count.
                if (floor._floor > pos.y+1)
                {
                    depth = floor._floor;
                }
                else
                {
                    floorCfg = floor;
                    break;
                }
            }
            int extraCount = GetExtraGoblinCount();
            // Keeps the displayed total at least 1, matching the limit in RefreshSelCount.
            // Example: base 3 and extra -5 give extra -2, shown as 3-2.
            if (floorCfg._goblinCount + extraCount <= 0)
            {
                extraCount = 1 - (int)floorCfg._goblinCount;
            }

            // A positive bonus gets a plus sign inside the colour tag, a negative one already
            // carries its minus, and zero shows only the base count.
            if (extraCount > 0)
            {
                string html = UnityEngine.ColorUtility.ToHtmlStringRGBA(extraCountColor);
                titleStr = string.Format(titleStr, depth, string.Format("{0}<color=#{1}>+{2}</color>", floorCfg._goblinCount, html, extraCount));
            }
            else if (extraCount < 0)
            {
                string html = UnityEngine.ColorUtility.ToHtmlStringRGBA(extraCountColor);
                titleStr = string.Format(titleStr, depth, string.Format("{0}<color=#{1}>{2}</color>" , floorCfg._goblinCount, html, extraCount));
            }
            else
            {
                titleStr = string.Format(titleStr, depth, floorCfg._goblinCount);
            }
            titleTipDesTxt.text = titleStr;

            // Cells from an earlier Show are destroyed before the counter refresh and the rebuild.
            foreach (S6ReadyCanvasCell item in _nowCells)
            {
                if (item != null)
                {
                    GameObject.Destroy(item.gameObject);
                }
            }
            _nowCells.Clear();
            RefreshSelCount();

            // 创建N格
            for (int i = 0; i < SingletonConfig<S6Config>.instance.goblins.Count; i++)
            {
                S6ReadyCanvasCell item = GameObject.Instantiate(cellPre, cellPre.transform.parent);
                item.gameObject.SetActive(true);
                item.Show(i);
                item.readyCanvas = this;
                // Each cell reports hire and fire clicks back here, passing itself as the
                // argument.
                item.onFireClickEvent = OnFireBttClick;
                item.onHireClickEvent = OnHireBttClick;
                _nowCells.Add(item);
            }
        }

        private void RefreshSelCount()
        {
            // The limit here comes from GetDateLevel for the zero-based row, not from the floor
            // scan in Show.
            var floorCCfg = SingletonConfig<S6Config>.instance.GetDateLevel(_pos.y);
            int extraCount = GetExtraGoblinCount();
            _maxHireCount = floorCCfg._goblinCount + extraCount;
            _maxHireCount = Mathf.Max(1, _maxHireCount);
            // Trims from the end so the saved list does not exceed the limit. Example: 5 chosen
            // with a limit of 3 removes entries 4 and 3.
            for (int i = S6Data.Data.battleGoblins.Count-1; i >= _maxHireCount; i--)
            {
                S6Data.Data.battleGoblins.RemoveAt(i);
            }
            int hireCount = S6Data.Data.battleGoblins.Count;
            string tipStr = Ex.local("s6_goblin_hireDes");
            string html = UnityEngine.ColorUtility.ToHtmlStringRGBA(selCountColor);
            tipStr = string.Format(tipStr, string.Format("<color=#{0}>{1}/{2}</color>", html, hireCount, _maxHireCount));
            selCountTipTxt.text = tipStr;
            // 沒有出戰的则不显示
            if (hireCount == 0)
            {
                invalidEnterBtt.SetActive(true);
                validEnterBtt.SetActive(false);
            }
            else
            {
                invalidEnterBtt.SetActive(false);
                validEnterBtt.SetActive(true);
            }
        }

        void OnFireBttClick(S6ReadyCanvasCell cell)
        {
            S6Dao.RemoveOneBattleGoblin( cell.goblinIndex);
            RefreshSelCount();
            cell.Refresh();
        }

        void OnHireBttClick(S6ReadyCanvasCell cell)
        {
            // The limit is checked before adding, so this button cannot grow the list past
            // _maxHireCount.
            if (S6Data.Data.battleGoblins.Count >= _maxHireCount)
            {
                JalmeDex.Ex.showTip(Ex.local("s6_tip_maxBattleGoblin"));
                return;
            }
            S6Dao.AddBattleGoblin(cell.goblinIndex);
            RefreshSelCount();
            cell.Refresh();
        }

        public void UI_BattleBttClick()
        {
            Hide();
            S6Canvas.instance.Battle(_pos);
        }

        public void ShowGoblinDes(S6ReadyCanvasCell cell)
        {
            Vector3 p = cell.infoBttPos.transform.position;
            // If the info button lies right of the panel root's origin, the left panel shows;
            // otherwise the right one does. The other panel is hidden.
            if (panelRoot.InverseTransformPoint(p).x > 0)
            {
                leftDesPanel.Show(cell.goblinIndex);
                leftDesPanel.transform.position = p;
                rightDesPanel.Hide();
            }
            else
            {
                rightDesPanel.Show(cell.goblinIndex);
                rightDesPanel.transform.position = p;
                leftDesPanel.Hide();
            }
        }

        public void HideGoblinDes()
        {
            rightDesPanel.Hide();
            leftDesPanel.Hide();
        }
    }
}
