/*
 * Shows a temporary popup with a title and a description. Create instantiates a prefab that is
 * loaded once and cached in a static field, then fills its texts and plays the show animation.
 * After the given time in unscaled seconds it plays hide and destroys the instance half a second
 * later.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SCompet
{
    public class SCEUseItemPop : MonoBehaviour
    {
        private static SCEUseItemPop _pre;
        private static SCEUseItemPop pre
        {
            get
            {
                if (_pre == null)
                {
                    _pre = CommonCode.ResLoader.Load<SCEUseItemPop>("Canvas_SCompet/SCEUseItemPop");
                }

                return _pre;
            }
        }

        public Animator ani;
        public Text titleTxt;
        public Text desTxt;
        public float showTime = 2f;

        public static void Create(string titleStr, string desStr, float time = 2f)
        {
            var _obj = Instantiate(pre);
            _obj.Show(titleStr, desStr, time);
        }

        void Awake()
        {
            // Binds the canvas to the main camera as soon as the instance exists; the prefab must
            // carry a Canvas component.
            GetComponent<Canvas>().worldCamera = Camera.main;
        }

        void Show(string titleStr, string desStr, float time = 2f)
        {
            gameObject.SetActive(true);
            titleTxt.text = titleStr;
            desTxt.text = desStr;
            showTime = time;
            StartCoroutine(DoShow());
        }

        System.Collections.IEnumerator DoShow()
        {
            ani.Play("show");

            // Realtime waits keep the timing unchanged when Time.timeScale is slowed or set to
            // zero.
            yield return new WaitForSecondsRealtime(showTime);

            ani.Play("hide");
            yield return new WaitForSecondsRealtime(0.5f);
            Destroy(gameObject);
        }
    }
}
