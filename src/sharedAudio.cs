using UnityEngine;
using System.Collections;

/// <summary>
/// Fades the music of its AudioSource in from silence or out to silence; a fade out stops the music at the end.
/// </summary>
public class sharedAudio : MonoBehaviour {

	public float fadeTime = 1f;

	public void FadeIn(){
		StartCoroutine(CoFade(0f,1f));
	}

	public void FadeOut(){
		StartCoroutine(CoFade(GetComponent<AudioSource>().volume,0f));
	}

	IEnumerator CoFade(float from, float to){
		AudioSource source = GetComponent<AudioSource>();
		for(float elapsed = 0f; elapsed < fadeTime; elapsed += Time.deltaTime){
			source.volume = from + (to - from) * elapsed / fadeTime;
			yield return null;
		}
		source.volume = to;
		if(to == 0f) source.Stop();
	}
}
