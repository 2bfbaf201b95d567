/*
 * Floating "-N" label that destroys itself hideDelay seconds after Show, or as soon as it is
 * disabled while still active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class S4PhyMinusAni : MonoBehaviour
    {
        public float hideDelay = 4f;
        public Text valueTxt;
        bool _active = false;
        
        void OnDisable()
        {
            // _active is cleared before each destroy, so the delayed callback and OnDisable never
            // both destroy the object. The this != null check skips an already destroyed
            // component.
            if (this != null && _active)
            {
                _active = false;
                GameObject.Destroy(gameObject);
            }
        }

        public void Show(int count)
        {
            _active = true;
            valueTxt.text = "-" + count.ToString();
            gameObject.SetActive(true);
            
            CommonCode.Ex.delayCall(this, hideDelay, () =>
            {
                _active = false;
                GameObject.Destroy(gameObject);
            });
        }
    }
}
