/*
 * Single selection frame shared through a static field. ShowAt hides any current frame, spawns a
 * new one from the resource config under the given parent and plays its rc state. Hide plays tc
 * and destroys the frame after a delay, or destroys it at once if it is inactive.
 */
using CommonCode;
using UnityEngine;

namespace Season4
{
    /// <summary>
    /// 选择节点后的旋转框
    /// </summary>
    public class SelectNodeTip : MonoBehaviour
    {
        private static SelectNodeTip _nowTip;

        public Animator ani;

        public static void ShowAt(Vector3 pos, Transform parent)
        {
            if (_nowTip != null)
            {
                _nowTip.Hide();
            }

            _nowTip = Instantiate(SingletonConfig<S4ResConfig>.instance.selectTip, parent);
            _nowTip.transform.position = pos;
            _nowTip.transform.localEulerAngles = SingletonConfig<Season4Config>.instance.uiAngle;
            _nowTip.Show();
        }

        public static void HideTip()
        {
            if (_nowTip != null)
            {
                _nowTip.Hide();
                // Clearing the static field makes the next ShowAt skip hiding, while the old frame
                // finishes its own tc animation.
                _nowTip = null;
            }
        }
        public void Show()
        {
            gameObject.SetActive(true);
            ani.Play("rc");
        }

        public void Hide()
        {
            if (!gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }
            ani.Play("tc");
            this.delayCall(0.5f, () =>
            {
                Destroy(gameObject);
            });
        }
    }
}
