/*
 * Shows the info panel for one map node. Show decodes the node code that S6Data stores at the
 * given grid position, shows the ore panel for ore nodes or the no-dig panel otherwise, and fills
 * pitAreaName from the resource config. The position, the path flag and an optional close callback
 * are kept so the buttons can act on the same node later. Closing runs the callback. The ready
 * button closes this panel and opens S6ReadyCanvas. Battle and sweep pass the stored position on
 * to other canvases.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using JalmeDex;
using Object = UnityEngine.Object;
using Ex = CommonCode.Ex;
using Season2;

namespace Season6
{
    [Path("Canvas_S6/S6ComNodeInfoCanvas", true, true)]
    public class S6ComNodeInfoCanvas : ARightFloatCanvas<S6ComNodeInfoCanvas>
    {
        public S6NoDigInfoPanel noDigPanel;
        public S6OreInfoPanel orePanel;
        public Text textBtnSweep;
        [Tooltip("测试用")]
        public string pitAreaName;



        /// <summary>
        /// Grid position of the node last passed to Show; the battle, ready and sweep buttons all
        /// use it.
        /// </summary>
        Vector2Int _pos;
        bool _validPath;
        Action _onCloseClick;
        public static void HideIfNotNull()
        {
            if (_instance != null) { _instance.Hide(); }
        }
        public static void DestroyIfNotNull()
        {
            if (_instance != null)
            {
                Object.Destroy(_instance.gameObject);
                // Clears the static reference along with destroying the object.
                _instance = null;
            }
        }

        protected override void OnHideCanvas()
        {
            gameObject.SetActive(false);
        }

        public void Show(Vector2Int pos, bool validPath = true, Action onCloseClick = null)
        {
            _pos = pos;
            _validPath = validPath;
            _onCloseClick = onCloseClick;
            gameObject.SetActive(true);

            // Reset first so that a node without a pit area does not keep the previous node's
            // name.
            pitAreaName = "";
            int pitArea;
            int nodeType;
            S6NodeCode.ParseNodeCode(S6Data.Data.floorData[pos], out pitArea, out nodeType);
            if (S6NodeCode.IsOre(nodeType))
            {
                orePanel.Show(pos, validPath);
                noDigPanel.gameObject.SetActive(false);
            }
            else
            {
                noDigPanel.Show(pos, validPath);
                orePanel.gameObject.SetActive(false);
            }
            // A pit-area value of 0 means no pit area; larger values are one-based, so 3 reads
            // config entry 2.
            if (pitArea > 0)
            {
                S6PitArea ruPitArea = SingletonConfig<S6ResConfig>.instance.GetPitArea(pitArea - 1);
                if (ruPitArea != null)
                {
                    pitAreaName = ruPitArea.name;
                }
            }

            SetBtnSweepCount();
        }

        public void SetBtnSweepCount()
        {
            // The label is the localized prefix followed directly by the remaining sweep count
            // from S6Data, then shrunk to fit its box.
            Ex.textSet(textBtnSweep, Ex.local("s6_compensate_leftCount") + S6Data.Data.rwSweepCount);
            TextBestFitExtention.MyBestFit(textBtnSweep);
        }

        public void CloseBttClick()
        {
            // The callback is cleared after it runs, so it fires at most once per Show.
            _onCloseClick?.Invoke();
            _onCloseClick = null;
            Hide();
        }
        public void EnterBattle()
        {
            // Hides without running the close callback, unlike CloseBttClick.
            Hide();
            S6Canvas.instance.Battle(_pos);
        }

        public void UI_ReadyBttClick()
        {
            // Closing first runs any close callback before the ready canvas opens for the same
            // node.
            CloseBttClick();
            S6ReadyCanvas.instance.Show(_pos);
        }

        public void SweepBattle()
        {
            S6MapGridCanvas.instance.SweepBattle(_pos);
        }
    }
}
