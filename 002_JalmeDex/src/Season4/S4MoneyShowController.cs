/*
 * Wraps an S4MoneyShow. LockShow disables that component, so Show can put a fixed amount that
 * Update won't overwrite. playHitEffect clones a hidden template effect under the template's own
 * parent and destroys the clone after 2 seconds.
 */
using UnityEngine;

namespace Season4
{
    public class S4MoneyShowController : MonoBehaviour
    {
        public S4MoneyShow moneyShow;
        public GameObject flyHitEffectPre;

        void Start()
        {
            // The template stays hidden, so only its clones are ever seen.
            flyHitEffectPre.SetActive(false);
        }

        public void LockShow(bool value)
        {
            moneyShow.enabled = !value;
        }

        public void Show(int money)
        {
            moneyShow.countTxt.text = CommonCode.Ex.toKMBStr(money);
        }

        public void playHitEffect()
        {
            var obj = GameObject.Instantiate(flyHitEffectPre, flyHitEffectPre.transform.parent);
            obj.gameObject.SetActive(true);
            CommonCode.Ex.delayCall(this, 2, () =>
            {
                GameObject.Destroy(obj);
            });
        }
    }
}
