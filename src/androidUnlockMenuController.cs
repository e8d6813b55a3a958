using UnityEngine;

/// <summary>
/// The menu that asks the player to unlock the full game. It unlocks nothing itself: "androidIsUnlocked" is set by no
/// part of this program.
/// </summary>
public class androidUnlockMenuController : MonoBehaviour {

	public string type;
	public tk2dTextMesh text;

	public void Setup(){
		text.text = LanguageManager.GetText("unlock."+type);
		text.Commit();
		// The caller places the menu at y 1900, above the visible area; it slides down into view.
		iTween.MoveTo(gameObject,iTween.Hash("x",0,"y",0,"isLocal",true,"easeType","easeOutBounce","time",1.0f));
	}
}
