using UnityEngine;
using UnityEngine.UI;

public class SgReader : MonoBehaviour
{
    public Text txt;

    // Start is called before the first frame update
    void Start()
    {
        // Reads and shows the value only on Android; elsewhere the text is left untouched.
        if (Application.platform == RuntimePlatform.Android)
        {
            string sgCode = SpriteRectCheck.GetValue();
            txt.text = "sgCode:" + sgCode;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
