/*
 * Base for season affixes. It supplies a name and a description key that fall back to the object's
 * name, and manages one optional effect parented to the main camera. BeforeBattle creates the
 * effect once and keeps it across rounds. OnBattleEnd stops its particles and destroys it from the
 * 1.0f callback, or at once if it has no ParticleSystem, and OnDestroy removes any effect still
 * left. Both subclasses here call these base methods first.
 */
using CommonCode;
using UnityEngine;

namespace Season7
{
    public abstract class AS7Affix : MonoBehaviour
    {
        public string rGameName
        {
            get
            {
                if (string.IsNullOrEmpty(_gameName))
                {
                    return name;
                }
                return _gameName;
            }
        }
        
        /// <summary>
        /// Falls back to the object name plus "_des"; an object named Affix1 gives "Affix1_des".
        /// </summary>
        public string rDesc
        {
            get
            {
                if (string.IsNullOrEmpty(_desc))
                {
                    return name+"_des";
                }
                return _desc;
            }
        }

        public Sprite icon => _icon;

        [SerializeField] private string _gameName;
        [SerializeField, Multiline] private string _desc;
        [SerializeField] private Sprite _icon;
        public Transform fullEffectPre;
        
        protected Transform _fullEffect;

        public virtual void BeforeBattle(int roundIndex)
        {
            if (_fullEffect == null && fullEffectPre != null)
            {
                // Resetting the local transform places the effect exactly at the camera's position
                // and rotation, so it moves with the camera.
                _fullEffect = Instantiate(fullEffectPre,Camera.main.transform);
                _fullEffect.transform.localPosition = Vector3.zero;
                _fullEffect.transform.localRotation = Quaternion.identity;
                _fullEffect.transform.localScale = Vector3.one;
            }
        }
        
        protected virtual void OnDestroy()
        {
            if (_fullEffect != null)
            {
                Destroy(_fullEffect.gameObject);
                _fullEffect = null;
            }
        }

        public virtual void OnBattleEnd()
        {
            if (_fullEffect != null)
            {

                // Stop(true) also stops child systems. The delayed callback checks _fullEffect
                // again because OnDestroy may already have removed it.
                var ps=_fullEffect.GetComponent<ParticleSystem>();
                if (ps != null)
                {
                    ps.Stop(true);
                    Ex.fixedDelayCall(this, 1.0f, () =>
                    {
                        if (_fullEffect != null)
                        {
                            Destroy(_fullEffect.gameObject);
                            _fullEffect = null;
                        }
                    });
                }
                else
                {
                    Destroy(_fullEffect.gameObject);
                    _fullEffect = null;
                }
            }
        }
    }
}
