/*
 * One round marker in the battle overlay, switching between an unfinished and a finished
 * animation. The Animator is enabled for two seconds after each change and is disabled on
 * deactivation. Its state is kept while disabled, so a marker resumes in the last chosen state.
 */
using System.Collections;
using UnityEngine;
namespace Season7
{
    public class S7BattleUIRole : MonoBehaviour
    {
        public Animator ani;
        public GameObject finishRoot;
        public GameObject noFinishRoot;
        public GameObject effect;
        void Start()
        {
            ani.keepAnimatorStateOnDisable = true;
            // A name is already set here only if Show ran before Start; otherwise the unfinished
            // state is used.
            if (_nowAniName == null)
            {
                _nowAniName = "noFinish";
            }
            ani.Play(_nowAniName);
        }
        void OnDisable()
        {
            ani.enabled = false;
            effect.SetActive(false);
        }
        bool _finished;
        string _nowAniName;
        public void Show(bool finished)
        {
            this.gameObject.SetActive(true);
            // A finished marker stays finished, and passing true again does not replay the
            // animation.
            if (_finished && finished)
            {
                return;
            }
            _finished = finished;
            string aniName;
            if (finished)
            {
                aniName = "finished";
            }
            else
            {
                aniName = "noFinish";
            }
            _nowAniName = aniName;
            ani.enabled = true;
            if (this.gameObject.activeInHierarchy)
            {
                ani.Play(aniName);
                StopAllCoroutines();
                StartCoroutine(Wait(2, () =>
                {
                    ani.enabled = false;
                }));
            }
        }
        IEnumerator Wait(float time, System.Action onFinish)
        {
            yield return new WaitForSeconds(time);
            onFinish?.Invoke();
        }
    }
}
