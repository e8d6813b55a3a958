using UnityEngine;

/// <summary>
/// One row of the dungeon list: holds a dungeon's data and shows its ID, name, creator, rating and plays.
/// </summary>
public class selectionItemController : MonoBehaviour {

	public string ID;
	public string dungeonName;
	public string creator;
	public string cards;
	public int player;
	public int totalcards;
	public int rating;
	public int plays;

	public tk2dTextMesh idText;
	public tk2dTextMesh nameText;
	public tk2dTextMesh creatorText;
	public tk2dTextMesh ratingText;
	public tk2dTextMesh playsText;

	public void Setup(){
		Show(idText, "#"+ID);
		Show(nameText, dungeonName);
		Show(creatorText, creator);
		Show(ratingText, rating.ToString());
		Show(playsText, plays.ToString());
	}

	void Show(tk2dTextMesh mesh, string text){
		mesh.text = text;
		mesh.Commit();
	}
}
