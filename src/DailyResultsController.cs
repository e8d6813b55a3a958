/*
 * Displays the daily results panel. Create places the panel above the screen under Scaler, fills
 * its texts, routes the close button to Close and starts the slide-in. While the panel is open,
 * colliders on objects tagged button are disabled, and CoClose turns them back on before
 * destroying the panel.
 */
using UnityEngine;
using System.Collections;

public class DailyResultsController : MonoBehaviour {

	public tk2dTextMesh headerText;
	public tk2dTextMesh resultText;
	public tk2dTextMesh statsText;
	public tk2dUIItem closeButton;

	public void Create(int players, int won, int lost, System.Collections.Generic.List<string> rankList,string date){
		gameObject.transform.parent = GameObject.Find("Scaler").transform;		
		gameObject.transform.localScale = new Vector3(1,1,1);
		gameObject.transform.localPosition = new Vector3(0,1900,1);
		// The button finds Close by its method name, so renaming Close breaks closing.
		closeButton.sendMessageTarget = gameObject;
		closeButton.SendMessageOnClickMethodName = "Close";
		headerText.text = LanguageManager.GetText("start.dailyheader")+"\n"+date;
		headerText.Commit ();
		string rank = string.Empty;
		// Each entry is split into rank, score and name, so "4,120,x" becomes "4. $120 x". An
		// ellipsis line follows the third entry to separate the podium from the rest.
		for(int i = 0;i<rankList.Count;i++){
			string[] arr = rankList[i].Split(',');
			rank += arr[0]+". $"+arr[1]+" "+arr[2]+"\n";
			if(i == 2){
				rank += "...\n";
			}
		}
		resultText.text = rank;
		resultText.Commit();
		statsText.text = players + " "+LanguageManager.GetText("start.players")+"\n"+
			won + " "+LanguageManager.GetText("start.won")+"\n"+
				lost+ " "+LanguageManager.GetText("start.lost");
		statsText.Commit ();
		StartCoroutine(CoDisplay());
	}

	IEnumerator CoDisplay(){
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject button in buttons){
			button.GetComponent<BoxCollider>().enabled = false;
		}
		GameObject.Find("Sound").GetComponent<audioController>().PlaySound("menuAppear");
		float ratio = (float)Screen.height / (float) Screen.width;
		float maxHeight = 2272;
		// On a 640x1136 screen the ratio is 1.775, which gives yPos -1136. A ratio of 1.5 or less
		// gives -960.
		if(ratio <= 1.5f){
			maxHeight = 1920;
		}
		float yPos = -(maxHeight/2f);
		iTween.MoveTo(gameObject,iTween.Hash("x",0, "y", yPos,"isLocal",true,"easeType","easeOutBounce","time",1.0f));
		yield return new WaitForSeconds(0.4f);
		for(int i = 0; i < 2;i++){
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("UI").transform;
			float x = -300;
			if(i == 1){
				x = 300;
			}
			smokePuff.transform.localPosition = new Vector3(x + Random.Range(-200,200),yPos,1);
			smokePuff.transform.localScale = new Vector3(1,1,1);
			smokePuff.GetComponent<SortingLayerExposed>().order = 95;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
			yield return new WaitForSeconds(0.4f);
		}
	}

	public void Close(){
		StartCoroutine(CoClose());

	}

	IEnumerator CoClose(){
		iTween.MoveTo(gameObject,iTween.Hash("y",1900,"x",0,"isLocal",true,"easeType","easeInBack","time",0.7f));
		// The wait is slightly longer than the 0.7-second tween, so buttons come back only after
		// the panel has left.
		yield return new WaitForSeconds(0.75f);
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject button in buttons){
			button.GetComponent<BoxCollider>().enabled = true;
		}
		Destroy(this.gameObject);
		
	}
}
