/*
 * Minimal canvas: Show activates its object, and Hide destroys it rather than just hiding it.
 */
using Season2;
using UnityEngine;

namespace Season6
{
    [Path("Canvas_S6/S6MineBoosterCanvas", true, true)]
    public class S6MineBoosterCanvas : AComCanvas<S6MineBoosterCanvas>
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            Destroy(this.gameObject);
        }
    }
}
