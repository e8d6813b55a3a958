/*
 * Runs the dungeon browser screen, where players page through server lists of dungeons, search by
 * ID, and move on to the builder or back to the start scene. Awake points each tk2d button at a
 * method of this object by name, sets the localized labels, plays the carpet intro and fetches the
 * total dungeon count, which then loads the first page of the "new" list. The new, best and
 * popular tabs reset the shared paging state (currentSelection, lastDungeonIndex, y) and go
 * through CoOpenSelection into CoLoadDungeons. That loader adds rows to the scroll content and
 * keeps a load-more row that calls back into it. Search swaps in its own panel, which CoSearch
 * fills, while the builder button and Close pass through an unlock check, carpet transitions or a
 * scene load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class DungeonSelectionController : MonoBehaviour {
	
	public GameObject closeBtnSelection;
	public GameObject closeBtnDraft;

	public GameObject builderButton;
	public GameObject builderText;

	public GameObject scrollUI;

	public GameObject newButton;
	public GameObject bestButton;
	public GameObject playedButton;
	public GameObject searchButton;

	public GameObject builderUI;

	public GameObject searchUI;
	public GameObject searchText;
	public GameObject searchInput;
	public GameObject searchSearchButton;
	public GameObject searchBox;
	public GameObject searchErrorText;
	/// <summary>
	/// Holds the text last read from the search input, and is refreshed on every text change and
	/// again when Search runs.
	/// </summary>
	private string searchString;

	public GameObject DraftUI;
	public GameObject BrowseUI;

	public GameObject carpetOverlay;
	public tk2dSpriteAnimator carpetAnimation;

	public GameObject errorText;

	/// <summary>
	/// Counts the rows added to the current list and is sent as the server's start offset for the
	/// next page; switching tabs resets it to 0.
	/// </summary>
	private int lastDungeonIndex;
	
	private bool hasLoadedAmountOfDungeons = false;
	/// <summary>
	/// Total dungeon count fetched once in CoGetAmountOfDungeons and compared against
	/// lastDungeonIndex for every tab to decide whether a load-more row is shown.
	/// </summary>
	private int amountOfDungeons;

	/// <summary>
	/// Load-more row inside the scroll content, created on the first page that leaves dungeons
	/// unshown and moved below the newest row on later pages.
	/// </summary>
	private GameObject selectionLoad = null;

	/// <summary>
	/// Key of the active list. "new", "best" and "popular" are sent to the server as-is, while
	/// "search" marks the search panel so that in-flight list loads are dropped.
	/// </summary>
	private string currentSelection = "new";

	/// <summary>
	/// Vertical local position of the next list row, starting at -50 and lowered by 320 per row;
	/// the tab handlers reset it to -50.
	/// </summary>
	private int y = -50;

	/// <summary>
	/// The click targets are method names resolved by message, so renaming any of these methods
	/// requires updating its string here as well.
	/// </summary>
	void Awake(){
		closeBtnSelection.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		closeBtnSelection.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";


		builderButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		builderButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "OpenDraft";

		newButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		newButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "OpenNew";

		newButton.transform.FindChild("text").GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.new");
		newButton.transform.FindChild("text").GetComponent<tk2dTextMesh>().Commit();

		bestButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		bestButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "OpenBest";

		bestButton.transform.FindChild("text").GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.best");
		bestButton.transform.FindChild("text").GetComponent<tk2dTextMesh>().Commit();

		playedButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		playedButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "OpenPlayed";

		playedButton.transform.FindChild("text").GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.popular");
		playedButton.transform.FindChild("text").GetComponent<tk2dTextMesh>().Commit();

		searchButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		searchButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "OpenSearch";

		searchButton.transform.FindChild("text").GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.search");
		searchButton.transform.FindChild("text").GetComponent<tk2dTextMesh>().Commit();


		errorText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.load");
		errorText.GetComponent<tk2dTextMesh>().Commit();

		builderText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.builder");
		builderText.GetComponent<tk2dTextMesh>().Commit();

		builderButton.transform.FindChild("text").gameObject.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.builder.button");
		builderButton.transform.FindChild("text").gameObject.GetComponent<tk2dTextMesh>().Commit();

		// Only a successful count fetch starts the first page load, so the list stays on the
		// loading text when the count can't be fetched.
		StartCoroutine(CoGetAmountOfDungeons());
		// After arriving from the trader flow, the trader track restarts from the beginning and
		// fades in while the intro track fades out.
		if(ObscuredPrefs.GetBool("startTrader")){
			GameObject.Find("MusicTrader").GetComponent<AudioSource>().Stop();
			GameObject.Find("MusicTrader").GetComponent<AudioSource>().Play();
			GameObject.Find("MusicTrader").GetComponent<sharedAudio>().FadeIn();
			GameObject.Find("Intro").GetComponent<sharedAudio>().FadeOut();
		}
		// CoUnload waits 1.6 s before clearing "startTrader", and CoRollOutCarpetStart, started
		// below in this same frame, reads the flag before its first yield, so the intro still sees
		// it set.
		StartCoroutine(CoUnload());
		bool isUnlocked = true;
		isUnlocked = ObscuredPrefs.GetBool("androidIsUnlocked");
		// Locked installs get the unlock menu for the builder about 0.8 s after the screen opens,
		// and OpenDraft repeats the same check.
		if(!isUnlocked){
			StartCoroutine(CoOpenUnlockMenu("dungeonbuilder"));
		}
		StartCoroutine(CoRollOutCarpetStart());
	}

	/// <summary>
	/// With the trader flag set, the browse panel stays hidden while the carpet eases to local y
	/// 1042 over 2 s, and it reappears at 1.8 s, just before the roll-out. Without the flag, the
	/// carpet snaps straight to 1042.
	/// </summary>
	IEnumerator CoRollOutCarpetStart(){
		if(ObscuredPrefs.GetBool("startTrader")){
			BrowseUI.SetActive(false);
			yield return new WaitForSeconds(0.2f);
			iTween.MoveTo(carpetOverlay, iTween.Hash("y", 1042,  "islocal",true, "time", 2f,"easetype", iTween.EaseType.easeOutCirc));
			yield return new WaitForSeconds(1.8f);
			BrowseUI.SetActive(true);
		}else{
			carpetOverlay.transform.localPosition = new Vector3(carpetOverlay.transform.localPosition.x,1042,carpetOverlay.transform.localPosition.z);
		}
		StartCoroutine(CoRollOutCarpet());
	}



	/// <summary>
	/// Eases the carpet to local y 195 over 1 s and plays the roll-out animation. When that time is
	/// up it shakes the view, plays a sound, spawns smoke and deactivates the overlay, which
	/// CoRollInCarpet turns on again.
	/// </summary>
	public IEnumerator CoRollOutCarpet(){
		iTween.MoveTo(carpetOverlay, iTween.Hash("y", 195,  "islocal",true, "time", 1f,"easetype", iTween.EaseType.easeOutQuad));
		carpetAnimation.Play("rollOut");
		yield return new WaitForSeconds(1f);
		StartCoroutine(Shake(8f,0.3f));
		GameObject.Find("Sound").GetComponent<audioController>().PlaySound("menuAppear");
		for(int i = 0; i < 2;i++){
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("UI").transform;
			float x = -300;
			if(i == 1) x = 300;
			// The integer Random.Range excludes its maximum, so the left puff lands in x [-600, 0)
			// and the right one in [0, 600).
			smokePuff.transform.localPosition = new Vector3(x + UnityEngine.Random.Range(-300,300),100,-3);
			smokePuff.transform.localScale = new Vector3(1,1,1);
			// A sorting order of 50 makes the puffs draw over the UI they are parented to.
			smokePuff.GetComponent<SortingLayerExposed>().order = 50;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
		}
		carpetOverlay.SetActive(false);
	}

	/// <summary>
	/// Reactivates the overlay and moves it back to local y 1042 in 0.5 s, with a shorter shake
	/// than the roll-out; CoOpenDraft swaps panels behind it.
	/// </summary>
	public IEnumerator CoRollInCarpet(){
		iTween.MoveTo(carpetOverlay, iTween.Hash("y", 1042,  "islocal",true, "time", 0.5f,"easetype", iTween.EaseType.easeInQuad));
		carpetOverlay.SetActive(true);
		carpetAnimation.Play("rollIn");
		yield return new WaitForSeconds(0.5f);
		GameObject.Find("Sound").GetComponent<audioController>().PlaySound("menuAppear");
		StartCoroutine(Shake(8,0.1f));
	}

	/// <summary>
	/// Jitters the "Scaler" object randomly around its starting position. The damper keeps full
	/// strength until 75% of the duration and then falls linearly to zero, so at 87.5% 4·0.875−3 =
	/// 0.5 and the damper is 0.5, giving up to ±4 units at magnitude 8.
	/// </summary>
	IEnumerator Shake (float magnitude,float duration) {
		GameObject scaler = GameObject.Find("Scaler");
		float elapsed = 0f;
		Vector3 originalPos = scaler.transform.localPosition;
		while (elapsed < duration) {
			elapsed += Time.deltaTime;          
			float percentComplete = elapsed / duration;         
			float damper = 1f - Mathf.Clamp(4f * percentComplete - 3f, 0f, 1f);
			float x = UnityEngine.Random.value * 2f - 1f;
			float y = UnityEngine.Random.value * 2f - 1f;
			x *= magnitude * damper;
			y *= magnitude * damper;
			scaler.transform.localPosition = new Vector3(originalPos.x + x, originalPos.y + y, originalPos.z);
			yield return null;
		}
		// Restoring the saved position removes any offset left by the last random frame.
		scaler.transform.localPosition = originalPos;
	}

	/// <summary>
	/// Turns off the colliders of every object tagged "button" so the screen can't be clicked, then
	/// after 0.8 s spawns the unlock menu under "Scaler" at local y 1900. The type is set before
	/// Setup is called.
	/// </summary>
	IEnumerator CoOpenUnlockMenu(string type){
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject button in buttons){
			button.GetComponent<BoxCollider>().enabled = false;
		}
		yield return new WaitForSeconds(0.8f);
		GameObject androidUnlockMenu = Instantiate(Resources.Load("androidUnlockMenu")) as GameObject;
		androidUnlockMenu.transform.parent = GameObject.Find("Scaler").transform;
		androidUnlockMenu.transform.localScale = new Vector3(1,1,1);
		androidUnlockMenu.transform.localPosition = new Vector3(0,1900,1);
		androidUnlockMenu.GetComponent<androidUnlockMenuController>().type = type;
		androidUnlockMenu.GetComponent<androidUnlockMenuController>().Setup();
		yield return null;
	}

	/// <summary>
	/// Clears the trader flag once the intro has had time to read it, then frees assets that are no
	/// longer referenced.
	/// </summary>
	IEnumerator CoUnload(){
		yield return new WaitForSeconds(1.6f);
		ObscuredPrefs.SetBool("startTrader",false);
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Reselecting the active tab does nothing, so rows are not reloaded; after a search
	/// currentSelection is "search", so any tab reloads. OpenBest and OpenPlayed follow the same
	/// pattern.
	/// </summary>
	void OpenNew(){
		if(currentSelection != "new"){
			currentSelection = "new";
			lastDungeonIndex = 0;
			y = -50;
			StartCoroutine(CoOpenSelection());
		}
	}

	void OpenBest(){
		if(currentSelection != "best"){
			currentSelection = "best";
			lastDungeonIndex = 0;
			y = -50;
			StartCoroutine(CoOpenSelection());
		}
	}

	void OpenPlayed(){
		if(currentSelection != "popular"){
			currentSelection = "popular";
			lastDungeonIndex = 0;
			y = -50;
			StartCoroutine(CoOpenSelection());
		}
	}

	/// <summary>
	/// Setting the key to "search" makes any list page still loading drop its answer in
	/// CoLoadDungeons. The input and search button callbacks are wired again on each opening.
	/// </summary>
	void OpenSearch(){
		currentSelection = "search";
		scrollUI.SetActive(false);
		searchUI.SetActive(true);
		builderUI.SetActive(false);

		searchInput.GetComponent<tk2dUITextInput>().SendMessageTarget = this.gameObject;
		searchInput.GetComponent<tk2dUITextInput>().SendMessageOnTextChangeMethodName = "UpdateInputText";

		searchSearchButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		searchSearchButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Search";

		searchText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("search.toptext");
		searchText.GetComponent<tk2dTextMesh>().Commit();

		GameObject[] buttons = new GameObject[]{newButton, playedButton,bestButton,searchButton};
		
		Color32 active = new Color32(255,255,255,255);
		// An alpha of 0 makes the background of an inactive tab invisible, leaving only its tinted
		// text and icon.
		Color32 inactive = new Color32(125,50,50,0);
		Color32 activeText = new Color32(45,32,25,255);
		Color32 inactiveText = new Color32(204,181,90,255);
		
		foreach(GameObject button in buttons){
			if(button != searchButton){
				button.GetComponent<tk2dSlicedSprite>().color = inactive;
				button.transform.FindChild("text").gameObject.GetComponent<tk2dTextMesh>().color = inactiveText;
				// Here a tab may lack an "icon" child, whereas CoOpenSelection expects every tab
				// to have one.
				if(button.transform.FindChild("icon")) button.transform.FindChild("icon").gameObject.GetComponent<tk2dSprite>().color = inactiveText;
			}else{
				button.GetComponent<tk2dSlicedSprite>().color = active;
				button.transform.FindChild("text").gameObject.GetComponent<tk2dTextMesh>().color = activeText;
				if(button.transform.FindChild("icon")) button.transform.FindChild("icon").gameObject.GetComponent<tk2dSprite>().color = activeText;
		
			} 
		}

		
	}

	/// <summary>
	/// Called by the text input on every change.
	/// </summary>
	void UpdateInputText(){
		searchString = searchInput.GetComponent<tk2dUITextInput>().Text;
	}

	/// <summary>
	/// Reads the input again rather than relying on the change callback, and ignores the request
	/// when the text is null or empty.
	/// </summary>
	void Search(){
		searchString = searchInput.GetComponent<tk2dUITextInput>().Text;

		if(!string.IsNullOrEmpty(searchString)){
			print(searchString);
			searchText.GetComponent<tk2dTextMesh>().text = string.Empty;
			searchText.GetComponent<tk2dTextMesh>().Commit();

			// The search button stays disabled until CoSearch reaches any of its outcome branches,
			// each of which turns it back on, so a second search can't start while one is pending.
			searchSearchButton.GetComponent<BoxCollider>().enabled = false;
			searchErrorText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("search.search");
			searchErrorText.GetComponent<tk2dTextMesh>().Commit();
			StartCoroutine(CoSearch());
		}
	}

	/// <summary>
	/// Clears earlier results, checks that the network is reachable and a probe request succeeds,
	/// then queries the server with the escaped search text. Results are laid out in searchBox, and
	/// searchErrorText reports searching, no match ("search.error") or failure ("search.fail").
	/// </summary>
	IEnumerator CoSearch(){
		foreach (Transform child in searchBox.transform) {
			Destroy(child.gameObject);
		}
		bool InternetConnectivity = false;
		// Reachability only reports whether a network route exists, so a real request to a known
		// page confirms that the connection works before the search is sent.
		if(Application.internetReachability == NetworkReachability.NotReachable){
			Debug.Log("no network");
		}else{
			WWW www = new WWW("http://www.google.com");
			yield return www;
			try{
				if(!string.IsNullOrEmpty(www.error)){
					InternetConnectivity = false;
				}else{
					InternetConnectivity = true;
				}
			}catch{
				InternetConnectivity = false;
			}
		}
		if(InternetConnectivity){
			// Escaping keeps spaces or symbols typed by the player from breaking the query string.
			string url = "http://www.dungeon-server.example/CardCrawl/dungeons/search.php?dungeonID=" + WWW.EscapeURL(searchString);

			WWW www = new WWW(url);
			yield return www;
			print(www.text);
			if(www.text != "error" && www.error == null){
				string dungeonJson = www.text;
				print(dungeonJson);

				var dict = Json.Deserialize(dungeonJson) as Dictionary<string, object>;
				
				List <object> dungeonList = new List<object>();
				object allData;
				
				// The answer is expected to be an object whose "dungeons" array holds entries that
				// each carry a "dungeon" array of records. When that key is missing the list stays
				// empty and the no-match text is shown.
				if (dict.TryGetValue ("dungeons", out allData)) {
					dungeonList = (List <object>)allData;
				}
				
				// This local y starts at -90 and hides the list field, so search layout never
				// changes the list's row offset.
				int x = 50;
				int y = -90;
				
				if(dungeonList.Count > 0){
					errorText.GetComponent<tk2dTextMesh>().text = string.Empty;
					errorText.GetComponent<tk2dTextMesh>().Commit();
					
					
					foreach(object key in dungeonList){
						var keyData = (Dictionary<string,object>)key;
						foreach(object dungeonKey in (List <object>)keyData["dungeon"]){
							var dungeonData = (Dictionary<string,object>)dungeonKey;
							
							string ID = (string)dungeonData["ID"];
							string name = (string)dungeonData["name"];
							string creator = (string)dungeonData["creator"];
							string cards = (string)dungeonData["cards"];
							// The numeric fields come back as strings and are read with int.Parse.
							int player = int.Parse((string)dungeonData["player"]);
							int totalcards = int.Parse((string)dungeonData["totalcards"]);
							int rating = int.Parse((string)dungeonData["rating"]);
							int plays = int.Parse((string)dungeonData["plays"]);
							
							
							GameObject selectionItem = Instantiate(Resources.Load("selectionItem")) as GameObject;
							selectionItem.transform.parent = searchBox.transform;
							selectionItem.transform.localPosition = new Vector3(x,y,0);
							selectionItemController itemData = selectionItem.GetComponent<selectionItemController>();
							itemData.ID = ID;
							itemData.dungeonName = name;
							itemData.creator = creator;
							itemData.cards = cards;
							itemData.player = player;
							itemData.totalcards = totalcards;
							itemData.rating = rating;
							itemData.plays = plays;
							itemData.Setup();
							y -= 320;
							// lastDungeonIndex is still advanced here, although the search list
							// does not page; an answer that comes after a list tab was opened
							// leaves that list's index alone.
							if(currentSelection == "search") lastDungeonIndex++;
							
						}
					}
					searchSearchButton.GetComponent<BoxCollider>().enabled = true;
					searchErrorText.GetComponent<tk2dTextMesh>().text = string.Empty;
					searchErrorText.GetComponent<tk2dTextMesh>().Commit();
				}else{
					searchErrorText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("search.error");
					searchErrorText.GetComponent<tk2dTextMesh>().Commit();
					searchSearchButton.GetComponent<BoxCollider>().enabled = true;
				}
			}else{
				searchErrorText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("search.fail");
				searchErrorText.GetComponent<tk2dTextMesh>().Commit();
				searchSearchButton.GetComponent<BoxCollider>().enabled = true;
			}
		}else{
			searchErrorText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("search.fail");
			searchErrorText.GetComponent<tk2dTextMesh>().Commit();
			searchSearchButton.GetComponent<BoxCollider>().enabled = true;
		}
	}

	/// <summary>
	/// Resets the list view for the chosen tab: shows the loading text, swaps panels back from
	/// search, clears search results, scrolls to the top and highlights the active tab. It then
	/// starts CoLoadDungeons and afterwards removes the old rows.
	/// </summary>
	IEnumerator CoOpenSelection(){
		GameObject[] buttons = new GameObject[]{newButton, playedButton,bestButton,searchButton};

		Color32 active = new Color32(255,255,255,255);
		Color32 inactive = new Color32(125,50,50,0);
		Color32 activeText = new Color32(45,32,25,255);
		Color32 inactiveText = new Color32(204,181,90,255);

		errorText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.load");
		errorText.GetComponent<tk2dTextMesh>().Commit();

		scrollUI.SetActive(true);
		searchUI.SetActive(false);
		builderUI.SetActive(true);

		foreach (Transform child in searchBox.transform) {
			Destroy(child.gameObject);
		}
		// Moving Content back to local 0,0 scrolls to the top so the new list starts in view.
		scrollUI.transform.FindChild("Content").transform.localPosition = new Vector3(0,0,scrollUI.transform.FindChild("Content").transform.localPosition.z);

		switch(currentSelection){
			case "new":
				foreach(GameObject button in buttons){
					if(button != newButton){
						button.GetComponent<tk2dSlicedSprite>().color = inactive;
						button.transform.FindChild("text").gameObject.GetComponent<tk2dTextMesh>().color = inactiveText;
						button.transform.FindChild("icon").gameObject.GetComponent<tk2dSprite>().color = inactiveText;
					}else{
						button.GetComponent<tk2dSlicedSprite>().color = active;
						button.transform.FindChild("text").gameObject.GetComponent<tk2dTextMesh>().color = activeText;
						button.transform.FindChild("icon").gameObject.GetComponent<tk2dSprite>().color = activeText;
					} 
				}
				// The loader runs until it is waiting on its request, so it adds no rows before
				// the destroy loop below. That loop therefore removes only the previous tab's
				// rows.
				StartCoroutine(CoLoadDungeons());
				break;
			case "best":
				foreach(GameObject button in buttons){
					if(button != bestButton){
						button.GetComponent<tk2dSlicedSprite>().color = inactive;
						button.transform.FindChild("text").gameObject.GetComponent<tk2dTextMesh>().color = inactiveText;
						button.transform.FindChild("icon").gameObject.GetComponent<tk2dSprite>().color = inactiveText;
					}else{
						button.GetComponent<tk2dSlicedSprite>().color = active;
						button.transform.FindChild("text").gameObject.GetComponent<tk2dTextMesh>().color = activeText;
						button.transform.FindChild("icon").gameObject.GetComponent<tk2dSprite>().color = activeText;
						
					} 
				}
				StartCoroutine(CoLoadDungeons());
				break;
			case "popular":
				foreach(GameObject button in buttons){
					if(button != playedButton){
						button.GetComponent<tk2dSlicedSprite>().color = inactive;
						button.transform.FindChild("text").gameObject.GetComponent<tk2dTextMesh>().color = inactiveText;
						button.transform.FindChild("icon").gameObject.GetComponent<tk2dSprite>().color = inactiveText;
					}else{
						button.GetComponent<tk2dSlicedSprite>().color = active;
						button.transform.FindChild("text").gameObject.GetComponent<tk2dTextMesh>().color = activeText;
						button.transform.FindChild("icon").gameObject.GetComponent<tk2dSprite>().color = activeText;
						
					} 
				}
				StartCoroutine(CoLoadDungeons());
				break;
		}
		// This also destroys the load-more row, after which Unity's overloaded equality reports
		// selectionLoad as null, so CoLoadDungeons creates a new one when needed.
		foreach (Transform child in scrollUI.transform.FindChild("Content")) {

			Destroy(child.gameObject);
		}
		yield return null;
	}


	/// <summary>
	/// Uses the same connectivity probe as CoSearch, then fetches the total dungeon count. On
	/// success it loads the first page of the default "new" list with index 0 and y -50, and on any
	/// failure it shows "selection.fail".
	/// </summary>
	IEnumerator CoGetAmountOfDungeons(){
		bool InternetConnectivity = false;
		if(Application.internetReachability == NetworkReachability.NotReachable){
			Debug.Log("no network");
		}else{
			WWW www = new WWW("http://www.google.com");
			yield return www;
			try{
				if(!string.IsNullOrEmpty(www.error)){
					InternetConnectivity = false;
				}else{
					InternetConnectivity = true;
				}
			}catch{
				InternetConnectivity = false;
			}
		}
		if(InternetConnectivity){
			string url = "http://www.dungeon-server.example/CardCrawl/dungeons/getAmountOfDungeons.php";
			WWW www = new WWW(url);
			yield return www;
			if(www.text != "error" && www.error == null){
				// The body is parsed with int.Parse, so it must be a plain integer.
				amountOfDungeons = int.Parse(www.text);
				StartCoroutine(CoLoadDungeons());
			}else{
				errorText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.fail");
				errorText.GetComponent<tk2dTextMesh>().Commit();
			}
		}else{
			errorText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.fail");
			errorText.GetComponent<tk2dTextMesh>().Commit();
		}
	}

	IEnumerator CoLoadDungeons(){


		// The selection key and row offset are the only paging inputs. An answer that comes back
		// after the tab changed, or after another page was added, is dropped, so no rows of
		// another list and no page twice are added.
		string selection = currentSelection;
		int start = lastDungeonIndex;
		string url = "http://www.dungeon-server.example/CardCrawl/dungeons/getDungeons.php?selection=" + currentSelection + "&start=" + lastDungeonIndex;

		WWW www = new WWW(url);
		yield return www;
		if(selection != currentSelection || start != lastDungeonIndex) yield break;
		if(www.text != "error" && www.error == null){
			string dungeonJson = www.text;
			
			var dict = Json.Deserialize(dungeonJson) as Dictionary<string, object>;
			
			List <object> dungeonList = new List<object>();
			object allData;
			
			// Same payload shape as in CoSearch; without a "dungeons" key the list is empty and
			// "selection.empty" is shown.
			if (dict.TryGetValue ("dungeons", out allData)) {
				dungeonList = (List <object>)allData;
			}
			
			
			
			int x = 50;
			if(dungeonList.Count > 0){
				errorText.GetComponent<tk2dTextMesh>().text = string.Empty;
				errorText.GetComponent<tk2dTextMesh>().Commit();
				
				foreach(object key in dungeonList){
					var keyData = (Dictionary<string,object>)key;
					foreach(object dungeonKey in (List <object>)keyData["dungeon"]){
						var dungeonData = (Dictionary<string,object>)dungeonKey;
						
						string ID = (string)dungeonData["ID"];
						string name = (string)dungeonData["name"];
						string creator = (string)dungeonData["creator"];
						string cards = (string)dungeonData["cards"];
						int player = int.Parse((string)dungeonData["player"]);
						int totalcards = int.Parse((string)dungeonData["totalcards"]);
						int rating = int.Parse((string)dungeonData["rating"]);
						int plays = int.Parse((string)dungeonData["plays"]);
						
						
						// Rows stack down from the shared y offset. A first page of three rows
						// lands at -50, -370 and -690, leaving y at -1010 for the load-more row or
						// the next page.
						GameObject selectionItem = Instantiate(Resources.Load("selectionItem")) as GameObject;
						selectionItem.transform.parent = scrollUI.transform.FindChild("Content").transform;
						selectionItem.transform.localPosition = new Vector3(x,y,0);
						selectionItemController itemData = selectionItem.GetComponent<selectionItemController>();
						itemData.ID = ID;
						itemData.dungeonName = name;
						itemData.creator = creator;
						itemData.cards = cards;
						itemData.player = player;
						itemData.totalcards = totalcards;
						itemData.rating = rating;
						itemData.plays = plays;
						itemData.Setup();
						y -= 320;
						lastDungeonIndex++;
						
					}
				}
				// Example: with amountOfDungeons 25 and 20 rows loaded, 20 < 25 keeps the
				// load-more row, now at the new y. When the index reaches 25 the row is destroyed.
				if(lastDungeonIndex < amountOfDungeons){
					if(selectionLoad == null){
						selectionLoad = Instantiate(Resources.Load("selectionLoad")) as GameObject;
						selectionLoad.transform.parent = scrollUI.transform.FindChild("Content").transform;
						selectionLoad.transform.localPosition = new Vector3(x,y,0);
						selectionLoad.transform.FindChild("loadButton").GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
						selectionLoad.transform.FindChild("loadButton").GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "LoadMore";
					}else{
						selectionLoad.transform.localPosition = new Vector3(x,y,0);
					}
				}else Destroy(selectionLoad);
				// Recomputes the scrollable length after rows are added, so the new rows and the
				// load-more row can be scrolled into view.
				scrollUI.GetComponent<tk2dUIScrollableArea>().CalculateContentLength(40);
			}else{
				// An empty page keeps the existing rows and only replaces the status text.
				errorText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.empty");
				errorText.GetComponent<tk2dTextMesh>().Commit();
			}
		}else{
			errorText.GetComponent<tk2dTextMesh>().text = LanguageManager.GetText("selection.fail");
			errorText.GetComponent<tk2dTextMesh>().Commit();
		}
	}

	/// <summary>
	/// Reuses the current key and index. If it is tapped twice before the first page returns, both
	/// requests carry the same start; once the first adds its rows and raises the index, the second
	/// no longer matches and is discarded.
	/// </summary>
	void LoadMore(){
		StartCoroutine(CoLoadDungeons());
	}

	/// <summary>
	/// Fades out the trader music, clears "startAnimation" and hands the move to "StartScene" to
	/// CoLoadLevel.
	/// </summary>
	void Close() {
		GameObject.Find("MusicTrader").GetComponent<sharedAudio>().FadeOut();
		StartCoroutine(CoLoadLevel("StartScene"));
		ObscuredPrefs.SetBool("startAnimation",false);
	}
	/// <summary>
	/// Applies the same unlock check as Awake: locked installs get the unlock menu and never reach
	/// the builder.
	/// </summary>
	void OpenDraft(){
		bool isUnlocked = true;
		isUnlocked = ObscuredPrefs.GetBool("androidIsUnlocked");
		if(!isUnlocked){
			StartCoroutine(CoOpenUnlockMenu("dungeonbuilder"));
		}else{
			StartCoroutine(CoOpenDraft());
		}
	}

	/// <summary>
	/// The 0.6 s wait outlasts the 0.5 s roll-in, so the switch from the browse panel and close
	/// button to their draft versions happens while the carpet covers the screen.
	/// </summary>
	IEnumerator CoOpenDraft(){
		StartCoroutine(CoRollInCarpet());
		yield return new WaitForSeconds(0.6f);
		BrowseUI.SetActive(false);
		DraftUI.SetActive(true);
		closeBtnSelection.SetActive(false);
		closeBtnDraft.SetActive(true);
		StartCoroutine(CoRollOutCarpet());
	}

	/// <summary>
	/// Disables every "button"-tagged collider to block taps during the change, saves the target
	/// scene name to prefs and flushes it, then asks the "MainController" object to load that
	/// scene.
	/// </summary>
	IEnumerator CoLoadLevel(string level){
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject button in buttons){
			button.GetComponent<BoxCollider>().enabled = false;
		}
		
		ObscuredPrefs.SetString("levelToLoad",level);
		ObscuredPrefs.Save();
		GameObject.Find("MainController").GetComponent<mainController>().LoadLevel(level);
		yield return null;
	}
}
