/*
 * Flips a stored "sound" setting each time its tk2d UI item is clicked, showing on as an opaque
 * black sprite and off as a faded one.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
 

public class soundToggle : MonoBehaviour 
{
    private void Awake()
    {
        // Toggle is private, so it is reached only by name through the UI item's click message.
        gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
        gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Toggle";
        if (ObscuredPrefs.GetBool("sound"))
        {
             gameObject.GetComponent<tk2dSprite>().color = new Color(0,0,0,1);
        } else {
             gameObject.GetComponent<tk2dSprite>().color = new Color(0,0,0,0.3f);
         }
    }

    private void Toggle()
    {
        if (ObscuredPrefs.GetBool("sound"))
        {
            ObscuredPrefs.SetBool("sound", false);
            gameObject.GetComponent<tk2dSprite>().color = new Color(0,0,0,0.3f);
        } else {
            ObscuredPrefs.SetBool("sound", true);
            gameObject.GetComponent<tk2dSprite>().color = new Color(0,0,0,1);
        }

        // Writes the changed setting to storage right away.
        ObscuredPrefs.Save();
    }

}
