// The engine's part: builds the two scenes in code, with the objects the scripts look up or are given, as the engine
// would load them; runs the stand-in engine's frame loop; reads typed commands and prints the screen.
using System;
using System.Linq;
using UnityEngine;

public static class Host
{
	/// <summary>Frames run at the most after a load or a command (100 s of the engine's clock).</summary>
	const int MaxFrames = 3000;

	public static void Main(string[] args)
	{
		Register();
		Application.LoadLevel(args.Length > 0 ? args[0] : "StartScene");
		Settle();
		PrintScreen();
		for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
		{
			Execute(line.Trim());
			Settle();
			PrintScreen();
		}
	}

	public static void Register()
	{
		Application.levels["StartScene"] = StartScene;
		Application.levels["DungeonSelection"] = DungeonSelection;
	}

	/// <summary>"click NAME" clicks the active object of that name; "type TEXT" types into the active text input.</summary>
	public static void Execute(string line)
	{
		if (line.StartsWith("click "))
			GameObject.Find(line.Substring(6))?.GetComponent<tk2dUIItem>()?.Click();
		else if (line.StartsWith("type "))
			Engine.All().Select(g => g.GetComponent<tk2dUITextInput>()).FirstOrDefault(input => input != null && input.gameObject.activeInHierarchy)?.Text = line.Substring(5);
		else
			Console.WriteLine("commands: click NAME, type TEXT, quit");
	}

	/// <summary>Runs frames until nothing waits any more.</summary>
	public static void Settle()
	{
		for (int i = 0; Engine.Busy && i < MaxFrames; i++) Engine.Frame();
	}

	static void PrintScreen()
	{
		Console.WriteLine("== " + Application.loadedLevelName);
		foreach (GameObject g in Engine.All().Where(g => g.activeInHierarchy))
		{
			tk2dTextMesh mesh = g.GetComponent<tk2dTextMesh>();
			if (mesh != null && mesh.shown != "") Console.WriteLine(g.name + ": " + mesh.shown.TrimEnd('\n').Replace("\n", " | "));
		}
	}

	static GameObject Make(string name, GameObject parent, params Type[] components)
	{
		var g = new GameObject(name);
		if (parent != null) g.transform.parent = parent.transform;
		foreach (Type type in components) g.AddComponent(type);
		return g;
	}

	/// <summary>Every scene has these: the anchor, the UI, the sounds and the level loader.</summary>
	static GameObject Common()
	{
		GameObject scaler = Make("Scaler", null);
		Make("UI", scaler);
		Make("Sound", null, typeof(AudioSource), typeof(audioController)).GetComponent<audioController>().clips = new[] { new AudioClip("menuAppear") };
		Make("MainController", null, typeof(mainController));
		return scaler;
	}

	static void StartScene()
	{
		GameObject scaler = Common();
		Make("soundToggle", scaler, typeof(soundToggle), typeof(tk2dUIItem), typeof(tk2dSprite), typeof(BoxCollider)).tag = "button";
		Make("StartScene", null, typeof(DailyResults), typeof(StartMenu));
	}

	/// <summary>The start menu's part that these scripts need: it asks for the daily results once the scene is loaded.</summary>
	class StartMenu : MonoBehaviour
	{
		void Awake() => GetComponent<DailyResults>().CheckResults();
	}

	static GameObject Tab(string name, GameObject parent)
	{
		GameObject tab = Make(name, parent, typeof(tk2dUIItem), typeof(BoxCollider), typeof(tk2dSlicedSprite));
		tab.tag = "button";
		Make("text", tab, typeof(tk2dTextMesh));
		Make("icon", tab, typeof(tk2dSprite));
		return tab;
	}

	static void DungeonSelection()
	{
		GameObject scaler = Common();
		GameObject ui = scaler.transform.FindChild("UI").gameObject;
		Make("MusicTrader", null, typeof(AudioSource), typeof(sharedAudio));
		Make("Intro", null, typeof(AudioSource), typeof(sharedAudio)).GetComponent<AudioSource>().isPlaying = true;
		GameObject browse = Make("BrowseUI", ui);
		var c = Make("DungeonSelection", null).AddComponent<DungeonSelectionController>();
		c.BrowseUI = browse;
		c.newButton = Tab("new", browse);
		c.bestButton = Tab("best", browse);
		c.playedButton = Tab("popular", browse);
		c.searchButton = Tab("search", browse);
		c.errorText = Make("errorText", browse, typeof(tk2dTextMesh));
		c.scrollUI = Make("scrollUI", browse, typeof(tk2dUIScrollableArea));
		Make("Content", c.scrollUI);
		c.builderUI = Make("builderUI", browse);
		c.builderText = Make("builderText", c.builderUI, typeof(tk2dTextMesh));
		c.builderButton = Make("builderButton", c.builderUI, typeof(tk2dUIItem), typeof(BoxCollider));
		Make("text", c.builderButton, typeof(tk2dTextMesh));
		c.searchUI = Make("searchUI", browse);
		c.searchText = Make("searchText", c.searchUI, typeof(tk2dTextMesh));
		c.searchInput = Make("searchInput", c.searchUI, typeof(tk2dUITextInput));
		c.searchSearchButton = Make("searchSearchButton", c.searchUI, typeof(tk2dUIItem), typeof(BoxCollider));
		c.searchBox = Make("searchBox", c.searchUI);
		c.searchErrorText = Make("searchErrorText", c.searchUI, typeof(tk2dTextMesh));
		c.searchUI.SetActive(false);
		c.DraftUI = Make("DraftUI", ui);
		c.DraftUI.SetActive(false);
		c.closeBtnSelection = Make("closeBtnSelection", ui, typeof(tk2dUIItem), typeof(BoxCollider));
		c.closeBtnDraft = Make("closeBtnDraft", ui, typeof(tk2dUIItem), typeof(BoxCollider));
		c.closeBtnDraft.SetActive(false);
		c.carpetOverlay = Make("carpetOverlay", scaler, typeof(tk2dSpriteAnimator));
		c.carpetAnimation = c.carpetOverlay.GetComponent<tk2dSpriteAnimator>();
	}
}
