using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Plays the game's sounds by name, only while the "sound" pref that soundToggle switches is on.
/// </summary>
public class audioController : MonoBehaviour {

	public AudioClip[] clips;

	public void PlaySound(string name){
		if(!ObscuredPrefs.GetBool("sound")) return;
		foreach(AudioClip clip in clips){
			if(clip.name == name) GetComponent<AudioSource>().PlayOneShot(clip);
		}
	}
}
