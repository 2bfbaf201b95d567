/*
 * Gives Game_Fx_Light a set of named colour presets in Game_Fx_RepLightColor. On init the effect
 * registers with Game_LightMgr via setExTween, or destroys itself while the manager's lockFrom is
 * set. During its life tween, onUpdate drives the manager's shared light only while this effect is
 * the manager's top light tween. It sets the light's colour, range, intensity and position, the
 * ambient light, and the global shader value _gLightPos. end unregisters from the manager with
 * _endRestoreTime before the normal Game_Fx ending.
 */
using UnityEngine;
using UnityEngine.Rendering;
using DG.Tweening;
using System;
using CommonCode;

namespace JalmeDex
{
    [Serializable]
    public class Game_Fx_RepLightColor
    {
        /// <summary>
        /// Matched against the key passed to setColorType.
        /// </summary>
        public string _key;
        /// <summary>
        /// Ambient alpha acts as a switch (above 0.5) in onUpdate rather than as a colour weight;
        /// the default of 0 leaves the ambient light untouched.
        /// </summary>
        public Color _ambStartColor = new Color(1, 1, 1, 0);
        public Color _ambEndColor = new Color(1, 1, 1, 0);
        public Color _startColor = new Color(1, 1, 1, 1);
        public Color _endColor = new Color(1, 1, 1, 1);
    }

    public class Game_Fx_Light : Game_Fx, ILightExTween
    {
        /// <summary>
        /// Both curves default to a straight 0-to-1 line; range uses _rangeCurve, while colour,
        /// ambient and intensity use _colorCurve.
        /// </summary>
        [SerializeField] AnimationCurve _rangeCurve = new AnimationCurve(new Keyframe(0, 0, 1f, 1f)
                                                                        , new Keyframe(1f, 1f, 1f, 1f));
        [SerializeField] AnimationCurve _colorCurve = new AnimationCurve(new Keyframe(0, 0, 1f, 1f)
                                                                        , new Keyframe(1f, 1f, 1f, 1f));
        [SerializeField] float _endRestoreTime = 0.6f;

        [Header("---light---")]
        [SerializeField] int _lv = 0;
        [SerializeField] Game_Fx_RepLightColor[] _colorList;

        [SerializeField] ValMinMax _range;
        [SerializeField] ValMinMax _power;

        Game_Fx_RepLightColor _curCfgColor;
        string _colorKey;

        //---------------------------------------------------------------------
        protected override void onInit()
        {
            // _colorList needs at least one entry, which is the default preset.
            _curCfgColor = _colorList[0];

            Game_LightMgr inst = Glb<Game_LightMgr>.Inst;
            if (inst.lockFrom != null)
            {
                Destroy(gameObject);
                return;
            }

            inst.setExTween(this, true);
        }

        //---------------------------------------------------------------------
        public void setColorType(string key)
        {
            _colorKey = key;
            
            // With no matching key, the previous preset stays in use.
            var cur = Ex.find<Game_Fx_RepLightColor>(_colorList, val => { return val._key == key; });
            if(cur != null)
            {
                _curCfgColor = cur;
            }
        }

        //---------------------------------------------------------------------
        protected override void life()
        {
            float t = _time;
            if (t > 0)
            {
                _tweenLife = DOTween.To(() => { return 0f; }, val => { onUpdate(val); }, 1f, t).SetEase(Ease.Linear).OnComplete(() =>
                {
                    end();
                });
            }
        }

        //---------------------------------------------------------------------
        public override void end()
        {
            Game_LightMgr inst = Glb<Game_LightMgr>.Inst;
            // While locked, the effect is destroyed directly, skipping both the manager unregister
            // and the pooled return in base.end.
            if (inst != null && inst.lockFrom != null)
            {
                Destroy(gameObject);
                return;
            }

            if (Glb<Game_LightMgr>.hasInst)
            {
                Glb<Game_LightMgr>.Inst.setExTween(this, false, _endRestoreTime);
            }

            base.end();
        }

        //---------------------------------------------------------------------
        public int getLv()
        {
            return _lv;
        }

        public void kill()
        {
            end();
        }

        //---------------------------------------------------------------------
        protected override void onUpdate(float tweenRate)
        {
            base.onUpdate(tweenRate);
            Game_LightMgr inst = Glb<Game_LightMgr>.Inst;
            if (inst.lockFrom != null)
            {
                return;
            }

            // Only the manager's top light tween writes to the light; the others keep ticking and
            // still end on time.
            if (this != inst.getTopLightTween())
            {
                return;
            }

            float tr = _colorCurve.Evaluate(tweenRate);

            // 场景灯跟随受击光
            inst.rLight.color = Color.Lerp(_curCfgColor._startColor, _curCfgColor._endColor, tr);
            // If the end ambient is enabled, blend start to end. Otherwise, if the start ambient
            // is enabled, blend from start toward the manager's current ambient. If neither is
            // enabled, leave the ambient as it is.
            if (_curCfgColor._ambEndColor.a > 0.5f)
            {
                RenderSettings.ambientLight = Color.Lerp(_curCfgColor._ambStartColor, _curCfgColor._ambEndColor, tr);
            }
            else if(_curCfgColor._ambStartColor.a > 0.5f)
            {
                RenderSettings.ambientLight = Color.Lerp(_curCfgColor._ambStartColor, inst.rCurAmbColor, tr);
            }

            // Example: range 2..8 with the curve at 0.5 gives 5.
            inst.rLight.range = Mathf.Lerp(_range._min, _range._max, _rangeCurve.Evaluate(tweenRate));
            inst.rLight.intensity = Mathf.Lerp(_power._min, _power._max, tr);

            // The shared light follows this effect's position, and that position is also published
            // to shaders.
            inst.rLightTrans.position = _trans.position;
            Shader.SetGlobalVector("_gLightPos", inst.rLightTrans.position);
        }
    }
}
