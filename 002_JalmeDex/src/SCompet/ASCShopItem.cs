/*
 * Base component for endless-mode shop items. It holds the inspector-set name, description,
 * post-use description and icon. When those texts are empty, it falls back to keys built from the
 * GameObject name. Use, which subclasses override, must call onFinish with a success flag.
 * ShowUseTip pops a localized title and description. IsAtiveNow lets timed items report how much
 * of their effect is left.
 */
using System;
using CommonCode;
using UnityEngine;
using JalmeDex;

namespace SCompet {

    public abstract class ASCShopItem : MonoBehaviour {

        [SerializeField]
        private string _gameName;
        [SerializeField, Multiline]
        private string _desc;
        [SerializeField, Multiline, Header("使用后的描述")]
        private string _useDesc;
        [SerializeField]
        private Sprite _icon;

        /// <summary>
        /// An empty inspector name falls back to the GameObject name, which ShowUseTip then passes
        /// to local as a key.
        /// </summary>
        public string rGameName {
            get {
                if (string.IsNullOrEmpty(_gameName)) {
                    return name;
                }
                else {
                    return _gameName;
                }
            }
        }

        public string rDesc {
            get {
                // For an object named X with no description, this returns the key X_des.
                if (string.IsNullOrEmpty(_desc)) {
                    return name + "_des";
                }
                else {
                    return _desc;
                }
            }
        }

        public string rUseDesc {
            get {
                if (string.IsNullOrEmpty(_useDesc)) {
                    return name + "_useDes";
                }
                else {
                    return _useDesc;
                }
            }
        }

        /// <summary>
        /// Overwrites the inspector text with the localized X_useDes template, with exStr filling
        /// its {0}. Later reads of rUseDesc return this formatted text.
        /// </summary>
        public void setUseDesc(string exStr) {
            _useDesc = string.Format(CommonCode.Ex.local(name + "_useDes"), exStr);
        }

        public Sprite icon => _icon;

        public virtual void Use(Action<bool> onFinish) {
            onFinish?.Invoke(true);
        }

        public void ShowUseTip(string desStr, float time = 2) {
            SCEUseItemPop.Create(string.Format(CommonCode.Ex.local("sc_useItemPopTitle"), CommonCode.Ex.local(rGameName)), desStr, time);
        }

        public void ShowUseTip() {
            ShowUseTip(CommonCode.Ex.local(rUseDesc));
        }

        public virtual bool IsAtiveNow(out float leftTimeP) {
            leftTimeP = 0;
            return false;
        }
    }
}
