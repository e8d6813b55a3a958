/*
 * Copies order to the Renderer's sortingOrder only when UpdateOrder runs.
 */
using UnityEngine;

public class SortingLayerExposed : MonoBehaviour {

	public int order;

	public void UpdateOrder(){
		GetComponent<Renderer>().sortingOrder = order;
	}
}
