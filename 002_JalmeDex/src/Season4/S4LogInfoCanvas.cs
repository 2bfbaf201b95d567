/*
 * Shows the player's log entries as a vertical list in a floating canvas. Each time the canvas is
 * enabled, Refresh destroys the previous rows and clones one S4LogInfoItem per entry in
 * Data.self.log.logs. It stacks the rows downward by each row's measured height and sets the
 * content height to fit.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using static Season4.Season4Data;

namespace Season4
{
    [Season2.Path("Canvas_S4/S4LogInfoCanvas", true, true)]
    public class S4LogInfoCanvas :
        Season2.ARightFloatCanvas<S4LogInfoCanvas>
    {
        public S4LogInfoItem itemPre;
        public RectTransform content;
        public float topPadding = 20f;
        public float bottomPadding = 20f;

        private List<S4LogInfoItem> _nowItems = new List<S4LogInfoItem>();


        void Start()
        {
            // The prefab stays hidden, so only its clones appear in the list.
            itemPre.gameObject.SetActive(false);
        }

        protected override void OnShowCanvas()
        {
            gameObject.SetActive(true);
        }

        protected override void OnHideCanvas()
        {
            gameObject.SetActive(false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Refresh();
        }

        private void Refresh()
        {
            for (int i = 0; i < this._nowItems.Count; i++)
            {
                // A row whose object is already destroyed compares equal to null in Unity and is
                // skipped.
                if (this._nowItems[i] != null)
                {
                    Destroy(this._nowItems[i].gameObject);
                }
            }
            this._nowItems.Clear();

            // Example: topPadding 20, rows 40 and 60 tall and bottomPadding 20 put the rows at y
            // −20 and −60 and make the content 140 tall.
            float nowH = topPadding;
            for (int i = 0; i < Data.self.log.logs.Count; i++)
            {
                var data = Data.self.log.logs[i];
                var ghost = GameObject.Instantiate(itemPre, content);
                ghost.gameObject.SetActive(true);
                // Show must run before height is read, because the row measures itself there.
                ghost.Show(data);
                (ghost.transform as RectTransform).anchoredPosition = new Vector2(0, -nowH);
                nowH += ghost.height;
                this._nowItems.Add(ghost);
            }
            nowH += bottomPadding;

            var size = content.sizeDelta;
            size.y = nowH;
            content.sizeDelta = size;
        }
    }
}
