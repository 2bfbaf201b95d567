/*
 * Switches the screen to the season-six canvas when clicked. It destroys the dungeon UI if
 * present, deactivates the arena UI, and destroys the Season3 and Season4 canvases. It then hides
 * SeasonUI when it exists and shows S6Canvas.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season6
{
    public class S6TestBtt : MonoBehaviour, IPointerClickHandler
    {
        void Start()
        {

        }

        void Update()
        {

        }

        public void EnterS6Canvas()
        {
            if(Glb<Ui_Dungeon>.Inst!=null)
            {
                Destroy(Glb<Ui_Dungeon>.Inst.gameObject);
            }

            if (Glb<Ui_Arena>.Inst != null)
            {
                Glb<Ui_Arena>.Inst.gameObject.to(false);
            }

            Season3.Season3Canvas.DestroyIfNotNull();
            Season4.Season4Canvas.DestroyIfNotNull();
            if (Glb<Season.SeasonUI>.hasInst)
			{
                Glb<Season.SeasonUI>.Inst.gameObject.SetActive(false);
            }

            S6Canvas.instance.Show();
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            EnterS6Canvas();
        }
    }
}
