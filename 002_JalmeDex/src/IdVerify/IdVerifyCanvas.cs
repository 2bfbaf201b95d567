/*
 * Shows a single identity-verification form and reports back through one callback once the player
 * leaves it. On first use, Show loads the prefab from resources and keeps the instance in a static
 * field; later calls reuse it with a new callback and a cleared tip. The OK button checks the name
 * and the identity number format locally, hides itself while IdVerifySDK.Submit runs, and closes
 * the form only on a SUCCESS result. The visitor button goes through IdVerifySDK.VisitorLogin
 * instead. Both exits take the callback out of the field before running it, so it runs at most
 * once.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace IdVerify
{
    /// <summary>
    /// Form for name and identity number, with a visitor button. It stays open until the server
    /// accepts an identity or the player goes on as a visitor.
    /// </summary>
    public class IdVerifyCanvas : MonoBehaviour
    {
        [SerializeField] InputField _inputName;
        [SerializeField] InputField _inputIdNum;
        [SerializeField] Text _textTip;
        [SerializeField] GameObject _btnOk;

        /// <summary>
        /// The one form instance. rHasInst reads it, and OnDestroy clears it only when the object
        /// being destroyed is this instance.
        /// </summary>
        static IdVerifyCanvas _inst;
        Action _onFinish;

        public static bool rHasInst
        {
            get { return _inst != null; }
        }

        public static void Show(Action onFinish)
        {
            if (_inst == null)
            {
                IdVerifyCanvas pfb = ResLoader.Load<IdVerifyCanvas>("ui/IdVerifyCanvas");
                if (pfb == null)
                {
                    Debug.LogError("IdVerifyCanvas: no prefab at ui/IdVerifyCanvas");
                    return;
                }
                _inst = Instantiate(pfb);
            }
            // A second Show replaces the first caller's callback, so only the latest caller is
            // notified.
            _inst._onFinish = onFinish;
            _inst.setTip("");
        }

        void setTip(string key)
        {
            if (_textTip != null)
            {
                Ex.textSetLocal(_textTip, key, LangPack.rFontS);
            }
        }

        /// <summary>
        /// Mainland identity numbers: 17 digits and a last digit or X.
        /// </summary>
        static bool isIdNum(string idNum)
        {
            // A null string, or one that is not exactly 18 characters long, fails at once.
            if (idNum == null || idNum.Length != 18)
            {
                return false;
            }
            for (int i = 0; i < 17; i++)
            {
                if (!char.IsDigit(idNum[i]))
                {
                    return false;
                }
            }
            char last = char.ToUpperInvariant(idNum[17]);
            return char.IsDigit(last) || last == 'X';
        }

        public void ui_btnOk()
        {
            string userName = _inputName.text.Trim();
            // The number is upper-cased, so a lower-case x passes the last-character check and is
            // submitted as X.
            string idNum = _inputIdNum.text.Trim().ToUpperInvariant();
            if (userName.Length == 0 || !isIdNum(idNum))
            {
                setTip("ui_idVerify_inputError");
                return;
            }
            // Hiding the button blocks repeated submits until the server answers.
            _btnOk.SetActive(false);
            IdVerifySDK.Submit(userName, idNum, (result) =>
            {
                // The form may have been destroyed while the request was pending. Unity's
                // overloaded null check catches that, so the callback never touches destroyed
                // fields.
                if (this == null)
                {
                    return;
                }
                _btnOk.SetActive(true);
                if (result == DataNet.SystemCode.SUCCESS)
                {
                    close();
                }
                else
                {
                    setTip("ui_idVerify_checkFail");
                }
            });
        }

        public void ui_btnVisitor()
        {
            // The callback is detached before the visitor request starts, so it cannot also run
            // from close.
            Action onFinish = _onFinish;
            _onFinish = null;
            IdVerifySDK.VisitorLogin(() =>
            {
                // If the form is already gone, the destroy is skipped but the callback still runs.
                if (this != null)
                {
                    Destroy(gameObject);
                }
                onFinish?.Invoke();
            });
        }

        void close()
        {
            Action onFinish = _onFinish;
            _onFinish = null;
            // Destroy takes effect at the end of the frame, so onFinish runs while the object
            // still exists.
            Destroy(gameObject);
            onFinish?.Invoke();
        }

        void OnDestroy()
        {
            if (_inst == this)
            {
                _inst = null;
            }
        }
    }
}
