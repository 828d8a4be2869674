/*
 * Writes one character into every child UI Text of a title object, and sets that object's scale
 * and the alpha of all those Texts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Scorched.Scenes.Title
{

public class TitleCharacter : MonoBehaviour
{
    private Text[] texts;
    void Awake()
    {
        texts = GetComponentsInChildren<Text>();
    }

    public void SetText(char text)
    {
        // SetText can run before Awake has filled the array, so it gathers the child Texts itself.
        if(texts==null)
            texts = GetComponentsInChildren<Text>();
        
        for(int i=0;i<texts.Length;i++)
        {
            texts[i].text = text.ToString();
        }
    }

    public void SetScale(Vector3 scale)
    {
        transform.localScale = scale;
    }

    public void SetTransparency(byte value)
    {
        for(int i=0;i<texts.Length;i++)
        {
            // Color is a struct, so it is copied, changed and assigned back.
            Color crt = texts[i].color;
            // Maps the byte onto alpha 0–1, so 255 gives 1 and 128 gives about 0.5.
            crt.a = value / 255f;
            texts[i].color = crt;
        }
    }
}
}
