/*
 * Hosts the Season 4 club window, a tabbed screen whose panels are switched by index through the
 * four public Show*Panel methods. onInit points every assigned child canvas at the main camera
 * with a plane distance of 1. Show always opens on the info panel and reparents the window under
 * Season4Canvas at its local origin. Hide deactivates the window and then calls ui_close.
 */
using DataNet;
using JalmeDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CommonCode;
using Season2;

namespace Season4
{
    [Path("Canvas_S4/ClubCanvas", true, true)]
    public class ClubCanvas : AComCanvas<ClubCanvas>
    {
        public Canvas[] canvases;
        public GameObject[] tabs;
        public GameObject[] selectTabs;
        public GameObject[] panels;

        protected override void onInit()
        {
            foreach (var c in canvases)
            {
                if (c != null)
                {
                    c.worldCamera = Camera.main;
                    c.planeDistance = 1;
                }
            }
        }
        public void ShowInfoPanel()
        {
            ShowPanel(0);
        }
        public void ShowBuffPanel()
        {
            ShowPanel(1);
        }
        public void ShowChatPanel()
        {
            ShowPanel(2);
        }

        public void ShowLogPanel()
        {
            ShowPanel(3);
        }
        
        /// <summary>
        /// panels, tabs and selectTabs are parallel arrays indexed alike, so tabs and selectTabs
        /// need at least as many entries as panels. For index 2 of four, only panels[2] and
        /// selectTabs[2] are on, while tabs 0, 1 and 3 show. An index that matches no panel hides
        /// every panel and shows every plain tab.
        /// </summary>
        private void ShowPanel(int index)
        {
            for (int i = 0; i < panels.Length; i++)
            {
                panels[i].SetActive(i == index);
                tabs[i].SetActive(i != index);
                selectTabs[i].SetActive(i == index);
            }
        }

        public static void HideIfNotNull()
        {
            if(_instance != null){
                _instance.Hide();
            }
        }

        public void Show()
        {
            ShowInfoPanel();
            this.gameObject.SetActive(true);
            this.transform.SetParent(Season4Canvas.instance.transform);
            this.transform.localPosition = Vector3.zero;
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
            ui_close();
        }

        /// <summary>
        /// Closing returns to the battle map only when a battle is running and it is the map this
        /// player last entered; otherwise the whole Season 4 menu is exited.
        /// </summary>
        public void OnCloseBttClick()
        {
            this.Hide();
            if (Season4Data.Data.IsInBattle() && Season4Data.Data.IsSameToLastMap())
            {
                Season4Canvas.instance.ShowMapCanvas();
            }
            else
            {
                Season4Canvas.instance.ExitMenu();
            }
        }

        private void OnDisable()
        {
            this.gameObject.SetActive(false);
        }
    }
}
