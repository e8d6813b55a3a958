/*
 * Asks the engine for a scene load, which applies at frame end.
 */
using UnityEngine;

public class mainController : MonoBehaviour {

	public void LoadLevel(string level){
		Application.LoadLevel(level);
	}
}
