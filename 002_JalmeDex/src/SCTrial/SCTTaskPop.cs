/*
 * Shows a one-shot task banner. Show activates the object, fills in the name and the target-label
 * text plus the description, plays "show", then passes Hide to Ex.fixedDelayCall with 2f. Hide
 * plays "hide" and passes Destroy to a second call with 0.5f, so each popup instance is used only
 * once.
 */
using CommonCode;
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace SCTrial
{
    [Path("Canvas_SCTrial/SCTTaskPop",true)]
    public class SCTTaskPop : AOutComCanvas<SCTTaskPop>
    {
        public Animator ani;
        public Text taskNameTxt;
        public Text taskDesTxt;

        public void Show(string taskName, string taskDes)
        {
            gameObject.SetActive(true);
            taskNameTxt.text = taskName;
            var targetStr = Ex.local("scTrail_label_target");
            taskDesTxt.text = targetStr +taskDes;
            ani.Play("show");
            Ex.fixedDelayCall(this, 2f, () =>
            {
                Hide();
            });
        }

        void Hide()
        {
            ani.Play("hide");
            Ex.fixedDelayCall(this, 0.5f, () =>
            {
                Destroy(gameObject);
            });
        }
    }
}
