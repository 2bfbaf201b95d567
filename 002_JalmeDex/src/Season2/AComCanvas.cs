/*
 * Base classes for UI canvases kept as one static instance per concrete type T. The instance
 * getter looks for an existing T in the loaded scenes first, and only loads one through
 * PathSingletonLoader when none is found. IsShowing, IsNullInstance and Release read that cache
 * and never create a canvas. AEscComCanvas registers its GameObject with Game_SaveLoad while
 * enabled and passes Hide as the callback. AOutComCanvas offers a pair of calls that pause, and
 * then restore, game time, tweens and music volume.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace Season2
{
    public abstract class AComCanvas<T> : Ui_Generic where T : AComCanvas<T>
    {
        /// <summary>
        /// The field is static per closed generic type, so each concrete T has its own cached slot.
        /// </summary>
        protected static T _instance;
        public static T instance
        {
            get
            {
                // Unity's null comparison also treats a destroyed object as null, so a canvas
                // destroyed elsewhere is looked up again.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (!_instance)
                    {
                        _instance = PathSingletonLoader.Load<T>();
                    }
                }
                return _instance;
            }
        }
        
        
        
        
        public static bool IsShowing()
        {
            if (_instance != null && _instance.gameObject.activeSelf)
            {
                return true;
            }

            return false;
        }

        public static bool IsNullInstance()
        {
            return _instance == null;
        }


        public static void Release()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }
    }

    /// <summary>
    /// 可使用ESC隐藏的Ui
    /// </summary>
    public abstract class AEscComCanvas<T> : AComCanvas<T> where T : AEscComCanvas<T>
    {

        protected virtual void OnEnable()
        {
            JalmeDex.Game_SaveLoad.addUIItem(gameObject, Hide);
        }

        protected virtual void OnDisable()
        {
            JalmeDex.Game_SaveLoad.removeUIItem(gameObject);
        }

        public virtual void Hide()
        {
            ui_destroy();
        }
    }

    /// <summary>
    /// 会影响世界的弹窗，需要挂起的
    /// </summary>
    public abstract class AOutComCanvas<T> : AComCanvas<T> where T : AOutComCanvas<T>
    {
        protected void OnUIOpen()
        {
            JalmeDex.Game_ExFunc.cancelTimeCtrl(false);
            JalmeDex.Game_ExFunc.timeScaleSet(0.0001f);
            JalmeDex.Ex.fmod_volume("bgm", 0.5f);
            DG.Tweening.DOTween.timeScale = 0f;
            JalmeDex.Game_GlbRtData._gStopLootTimeCost = true;
        }

        /// <summary>
        /// This sets fixed values rather than restoring earlier ones, so a single close after two
        /// opens resumes everything.
        /// </summary>
        protected void OnUIClose()
        {
            JalmeDex.Game_ExFunc.cancelTimeCtrl(false);
            JalmeDex.Game_ExFunc.timeScaleSet(1);
            JalmeDex.Ex.fmod_volume("bgm", 1f);
            DG.Tweening.DOTween.timeScale = 1f;
            JalmeDex.Game_GlbRtData._gStopLootTimeCost = false;
        }
    }
}
