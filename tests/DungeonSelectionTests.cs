/*
 * Drives the DungeonSelection scene that Host builds, through GameTest's helpers, Host.Execute and
 * Host.Settle, and checks the rows, texts, positions, sounds and prefs that result. ObscuredPrefs
 * and Application.internetReachability are static, so each test sets them before loading the
 * scene. Where a test runs Host.Execute without Settle, or steps single frames with Engine.Frame,
 * it is watching a state partway through, before the answers or coroutines have finished.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class DungeonSelectionTests : GameTest
{
	/// <summary>
	/// The twelve dungeon IDs, newest first. The first page shows ten, and the load button appends
	/// the last two.
	/// </summary>
	static readonly string[] Newest = { "112", "111", "110", "109", "108", "107", "106", "105", "104", "103", "102", "101" };

	/// <summary>
	/// The pref goes in before the load; without it the scene opens the unlock menu, as the locked
	/// test shows.
	/// </summary>
	static void OpenUnlocked()
	{
		ObscuredPrefs.SetBool("androidIsUnlocked", true);
		Load("DungeonSelection");
	}

	[Fact]
	public void BrowserOpensWithTheFirstPageOfNewDungeons()
	{
		ObscuredPrefs.SetBool("sound", true);
		OpenUnlocked();

		Assert.Equal(T("selection.popular"), Find("popular").transform.FindChild("text").GetComponent<tk2dTextMesh>().shown);
		Assert.Equal(T("selection.builder"), Text("builderText"));
		Assert.Equal(Newest.Take(10), Rows("Content"));
		// Rows step 320 down from -50: -50, -370, -690.
		Assert.Equal(new[] { -50f, -370f, -690f }, Find("Content").transform.Cast<Transform>().Take(3).Select(t => t.localPosition.y));
		// After ten rows the last sits at -50 - 9*320 = -2930, and the load button one step
		// further down at -3250.
		Assert.Equal(-3250, Find("selectionLoad(Clone)").transform.localPosition.y);
		Assert.Equal("", Text("errorText"));
		// The carpet is inactive, so it is looked up among all objects, active or not.
		GameObject carpet = Engine.All().Single(g => g.name == "carpetOverlay");
		Assert.Equal(195, carpet.transform.localPosition.y);
		Assert.False(carpet.activeSelf);
		Assert.Equal("rollOut", carpet.GetComponent<tk2dSpriteAnimator>().clipName);
		// PlayOneShot only records the clip, and audioController plays nothing unless the sound
		// pref was set above.
		Assert.Equal("menuAppear", Audio("Sound").lastPlayed.name);
		Assert.Equal(2, Count("smokePuffFx(Clone)"));
		Assert.Null(Find("androidUnlockMenu(Clone)"));
	}

	[Fact]
	public void BrowserWithoutNetworkShowsTheFailText()
	{
		Application.internetReachability = NetworkReachability.NotReachable;
		OpenUnlocked();
		Assert.Equal(T("selection.fail"), Text("errorText"));
		Assert.Empty(Rows("Content"));
	}

	[Fact]
	public void LoadMoreAppendsTheLastPageAndRemovesItself()
	{
		OpenUnlocked();
		// With the server stopped, the failed load keeps the ten rows and sets only the fail text;
		// the same button works again once the server is back.
		StopServer();
		Click("loadButton");
		Assert.Equal(T("selection.fail"), Text("errorText"));
		Assert.Equal(Newest.Take(10), Rows("Content"));

		StartServer();
		Click("loadButton");
		Assert.Equal(Newest, Rows("Content"));
		// Twelve rows put the last at -50 - 11*320 = -3570, one step below where the button was.
		Assert.Equal(-3250, Find("Content").transform.Cast<Transform>().Last().localPosition.y + 320);
		Assert.Null(Find("selectionLoad(Clone)"));
	}

	[Fact]
	public void TabsReloadTheListInTheirOrderOnce()
	{
		string[] popular = { "111", "105", "107", "110", "103", "101", "108", "106", "102", "104" };
		OpenUnlocked();
		Click("popular");
		Assert.Equal(popular, Rows("Content"));
		Assert.Equal(-50, Find("Content").transform.Cast<Transform>().First().localPosition.y);
		Assert.Equal(-3250, Find("selectionLoad(Clone)").transform.localPosition.y);
		Assert.Equal(1f, Find("popular").GetComponent<tk2dSlicedSprite>().color.a);
		Assert.Equal(0f, Find("new").GetComponent<tk2dSlicedSprite>().color.a);
		Assert.Equal(new Color32(45, 32, 25, 255), (Color)Find("popular").transform.FindChild("text").GetComponent<tk2dTextMesh>().color);

		// Kill marks a row destroyed and its bool turns false, so a surviving first row shows the
		// second click did not reload.
		Transform first = Find("Content").transform.Cast<Transform>().First();
		Click("popular");
		Assert.True(first);

		Click("best");
		Assert.Equal(new[] { "110", "106", "103" }, Rows("Content")[..3]);

		// Both clicks land before any frame runs, so only the last tab's list may appear.
		Host.Execute("click new");
		Host.Execute("click popular");
		Host.Settle();
		Assert.Equal(popular, Rows("Content"));

		// A search left pending when switching back to the new tab must not disturb its paging.
		Click("search");
		Host.Execute("type 106");
		Host.Execute("click searchSearchButton");
		Host.Execute("click new");
		Host.Settle();
		Click("loadButton");
		Assert.Equal(Newest, Rows("Content"));
	}

	[Fact]
	public void SearchShowsTheDungeonOfAnIdOrWhyNot()
	{
		OpenUnlocked();
		Click("search");
		Assert.Null(Find("scrollUI"));
		Assert.Equal(T("search.toptext"), Text("searchText"));
		BoxCollider button = Find("searchSearchButton").GetComponent<BoxCollider>();

		Click("searchSearchButton");
		Assert.Equal("", Text("searchErrorText"));

		Host.Execute("type 106");
		Host.Execute("click searchSearchButton");
		// Click ignores a disabled collider, so repeated clicks cannot start a second search while
		// one is waiting.
		Assert.False(button.enabled);
		Assert.Equal(T("search.search"), Text("searchErrorText"));
		Host.Settle();
		Assert.Equal(new[] { "106" }, Rows("searchBox"));
		Assert.True(button.enabled);

		Host.Execute("type 999");
		Click("searchSearchButton");
		Assert.Empty(Rows("searchBox"));
		Assert.Equal(T("search.error"), Text("searchErrorText"));

		Application.internetReachability = NetworkReachability.NotReachable;
		Click("searchSearchButton");
		Assert.Equal(T("search.fail"), Text("searchErrorText"));
		Assert.True(button.enabled);
	}

	[Fact]
	public void BuilderButtonSwapsToTheDraftBehindTheCarpet()
	{
		OpenUnlocked();
		Click("builderButton");
		Assert.NotNull(Find("DraftUI"));
		Assert.Null(Find("BrowseUI"));
		Assert.NotNull(Find("closeBtnDraft"));
		Assert.Null(Find("closeBtnSelection"));
		GameObject carpet = Engine.All().Single(g => g.name == "carpetOverlay");
		Assert.Equal(195, carpet.transform.localPosition.y);
		Assert.False(carpet.activeSelf);
	}

	[Fact]
	public void LockedBrowserOpensTheUnlockMenuOnEntryAndFromTheBuilder()
	{
		Load("DungeonSelection");
		GameObject menu = Find("androidUnlockMenu(Clone)");
		Assert.Same(Find("Scaler").transform, menu.transform.parent);
		Assert.Equal(0, menu.transform.localPosition.y);
		Assert.Equal(T("unlock.dungeonbuilder"), menu.transform.FindChild("text").GetComponent<tk2dTextMesh>().shown);
		// Every object tagged "button" has its collider turned off while the menu is up.
		Assert.All(GameObject.FindGameObjectsWithTag("button"), b => Assert.False(b.GetComponent<BoxCollider>().enabled));

		Click("builderButton");
		// The builder opens a second menu, and the unlock pref stays false because nothing sets
		// it.
		Assert.Equal(2, Count("androidUnlockMenu(Clone)"));
		Assert.NotNull(Find("BrowseUI"));
		Assert.False(ObscuredPrefs.GetBool("androidIsUnlocked"));
	}

	[Fact]
	public void CloseFadesTheMusicAndLoadsTheStartScene()
	{
		ObscuredPrefs.SetBool("startAnimation", true);
		OpenUnlocked();
		AudioSource trader = Audio("MusicTrader");

		Host.Execute("click closeBtnSelection");
		Assert.False(Find("new").GetComponent<BoxCollider>().enabled);
		Assert.False(ObscuredPrefs.GetBool("startAnimation"));
		Assert.Equal("StartScene", ObscuredPrefs.GetString("levelToLoad"));
		// One frame is enough for a fade to drop below 1: at 1/30 of a one-second fade the volume
		// reads about 0.967.
		Engine.Frame();
		Assert.True(trader.volume < 1);
		Host.Settle();
		Assert.Equal("StartScene", Application.loadedLevelName);
		Assert.NotNull(Find("StartScene"));
	}

	[Fact]
	public void ArrivalFromTheTraderSwapsTheMusicAndHidesTheListWhileTheCarpetMoves()
	{
		ObscuredPrefs.SetBool("startTrader", true);
		ObscuredPrefs.SetBool("androidIsUnlocked", true);
		// The scene is loaded with a single frame, not settled, so the timed steps of the arrival
		// can be watched.
		Application.LoadLevel("DungeonSelection");
		Engine.Frame();
		AudioSource trader = Audio("MusicTrader"), intro = Audio("Intro");
		Assert.True(trader.isPlaying);

		// Halfway through the one-second fades both volumes sit near 0.5; the range allows for
		// frame rounding.
		Wait(0.5f);
		Assert.True(trader.volume > 0.3f && trader.volume < 0.7f);
		Assert.True(intro.volume > 0.3f && intro.volume < 0.7f);
		Assert.Null(Find("BrowseUI"));
		Wait(1.2f);
		Assert.False(ObscuredPrefs.GetBool("startTrader"));
		Assert.Null(Find("BrowseUI"));

		Host.Settle();
		Assert.NotNull(Find("BrowseUI"));
		// CoFade ends exactly on its target, and the fade to 0 stops the intro.
		Assert.Equal(1, trader.volume);
		Assert.False(intro.isPlaying);
	}
}
