/*
 * Recolors particle effects by item quality: Init picks the first entry matching the quality, sets
 * each listed effect's main start color to its stored gradient, then plays this system with its
 * children. Unless _isStartPlay is set, Awake pauses the effect, so it stays idle until Init runs.
 */
using CommonCode;
using UnityEngine;

/// <summary>
/// 品质颜色修改特效
/// </summary>
public class Game_Fx_QualityColor : MonoBehaviour
{
    [SerializeField] private bool _isStartPlay;


    [SerializeField] private FxMainStartColorData[] _startColorData;

    private ParticleSystem _thisFx;

    void Awake()
    {
        _thisFx = GetComponent<ParticleSystem>();
        if (!_isStartPlay)
            _thisFx.Pause(true);
    }

    public void Init(JalmeDex.eItemQuality qua)
    {
        // Fetched again in case Init is called before Awake has set it.
        if (_thisFx == null)
            _thisFx = GetComponent<ParticleSystem>();
        
        var colorData = _startColorData.find(val => val._quality == qua);

        // No entry for the quality, or an entry without data, returns before playing, leaving
        // colors and play state unchanged.
        if (colorData == null || colorData._data == null)
            return;

        foreach (var data in colorData._data)
        {
            if (data == null || data._fx == null)
                continue;
            var main = data._fx.main;
            main.startColor = data._color;
        }

        var m = _thisFx.main;
        m.playOnAwake = true;
        _thisFx.Play(true);
    }
    [System.Serializable]
    public class FxMainStartColor
    {
        public ParticleSystem _fx;

        public ParticleSystem.MinMaxGradient _color;

        /// <summary>
        /// Copies the effect's current start color into _color, the reverse of what Init applies,
        /// so the inspector values can be captured from the effect.
        /// </summary>
        public void SaveColor()
        {
            if (_fx != null)
            {
                _color = _fx.main.startColor;
            }
        }
    }

    [System.Serializable]
    public class FxMainStartColorData
    {
        public JalmeDex.eItemQuality _quality;
        public FxMainStartColor[] _data;
        /// <summary>
        /// Captures the current start color of every listed entry whose effect is set.
        /// </summary>
        public void SaveColor()
        {
            foreach (var value in _data)
            {
                if (value._fx != null)
                {
                    value._color = value._fx.main.startColor;
                }
            }
        }
    }
}
