/*
 * Shows one goblin's state on the battle bar. Show stores the role, sets each icon and fills the
 * bar, and then Update calls Refresh every frame. Refresh switches between the dead, danger and
 * safe roots and eases the bar's colour and fill toward the role's live values.
 */
using UnityEngine;
using UnityEngine.UI;
using Season2;

namespace Season6
{
    public class S6BattleBarGoblinUI : MonoBehaviour
    {
        public GameObject safeRoot;
        public GameObject dangerRoot;
        public GameObject deadRoot;
        public GameObject hpRoot;
        public Image hpBar;
        public Color safeColor;
        public Color dangerColor;
        public Vector2 iconSize = new Vector2(65, 65);
        public Image[] iconImgs;

        JalmeDex.Game_Role _goblinRole;

        public void Show(JalmeDex.Game_Role goblinRole)
        {
            _goblinRole = goblinRole;
            foreach (var img in iconImgs)
            {
                img.sprite = goblinRole.uiIcon;
                img.SetNativeSize(iconSize);
            }
            // Starting full lets the per-frame easing in Refresh slide the bar down to the real
            // rate.
            hpBar.fillAmount = 1;
            Refresh();
        }

        void Refresh()
        {
            // A null role is shown as dead, so Refresh can run before Show has been called.
            if (_goblinRole == null || _goblinRole.rIsAlive == false)
            {
                deadRoot.SetActive(true);
                safeRoot.SetActive(false);
                dangerRoot.SetActive(false);
                hpRoot.SetActive(false);
                return;
            }
            deadRoot.SetActive(false);
            var property = _goblinRole.getFData(false);
            var now = JalmeDex.Ex.getProp(property, JalmeDex.eRolePropType.rtHp);
            var max = JalmeDex.Ex.getProp(property, JalmeDex.eRolePropType.hp);
            // Danger means current HP below 20% of max, e.g. 150 of 1000.
            if (now / max < 0.2f)
            {
                dangerRoot.SetActive(true);
                safeRoot.SetActive(false);
                hpBar.color = Color.Lerp(hpBar.color, dangerColor, 0.2f);
            }
            else
            {
                dangerRoot.SetActive(false);
                safeRoot.SetActive(true);
                hpBar.color = Color.Lerp(hpBar.color, safeColor, 0.2f);
            }
            hpRoot.SetActive(true);
            // Each frame closes 20% of the remaining gap, e.g. a fill of 1 moving toward a rate of
            // 0.5 gives 0.9, then 0.82.
            hpBar.fillAmount = Mathf.Lerp(hpBar.fillAmount, _goblinRole._HpRate, 0.2f);
        }

        void Update()
        {
            Refresh();
        }
    }
}
