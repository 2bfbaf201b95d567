/*
 * Stops tab and line-break characters from entering the InputField on the same GameObject by
 * filtering each character as it is added.
 */
using UnityEngine;
using UnityEngine.UI; // 必须的


public class LimitInputField :MonoBehaviour
{
    private InputField _inputField;
    void Awake()
    {
        _inputField = transform.GetComponent<InputField>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Without an InputField on this object, the component does nothing.
        if (_inputField == null) return;
        _inputField.onValidateInput += delegate(string input, int charIndex, char addedChar)
        {
            return ValidateChar(addedChar); //回调函数
        };
    }



    //校验输入函数
    private char ValidateChar(char c)
    {
        switch(c)
        {
            case '\n':
            case '\r':
            case '\t':
                // When onValidateInput returns '\0', the InputField drops the character.
                return '\0'; //返回无效值
        }
        return c;
    }
}
