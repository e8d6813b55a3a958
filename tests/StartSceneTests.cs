/*
 * Drives the start scene through the shared host against the server stub. A stored username and ID
 * bring up the daily results popup under Scaler with ranks, stats, a sound and smoke puffs, once
 * per date. Closing it slides it off and re-enables the sound toggle. The toggle saves the sound
 * pref to the prefs file and mutes or unmutes sounds, and buttons behind an open menu ignore
 * clicks.
 */
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class StartSceneTests : GameTest
{
	const string Popup = "dailyResultsMenu(Clone)";

	/// <summary>
	/// Sound starts on so the popup's menuAppear clip is recorded as played.
	/// </summary>
	static void StoreWinner()
	{
		ObscuredPrefs.SetString("username", "ed");
		ObscuredPrefs.SetString("ID", "p5");
		ObscuredPrefs.SetBool("sound", true);
	}

	[Fact]
	public void ResultsPopupShowsYesterdaysRanksAndStatsToAWinner()
	{
		StoreWinner();
		Load("StartScene");

		GameObject popup = Find(Popup);
		Assert.Same(Find("Scaler").transform, popup.transform.parent);
		Assert.Equal(-1136, popup.transform.localPosition.y);
		Assert.Equal(T("start.dailyheader") + "\n13.12.2026", Text("header"));
		Assert.Equal("1. $980 Ann\n2. $870 Bo\n3. $860 Cy\n...\n4. $720 Di\n5. $650 Ed\n6. $430 Flo\n", Text("result"));
		Assert.Equal("7 players\n4 won\n3 lost", Text("stats"));
		Assert.False(Find("soundToggle").GetComponent<BoxCollider>().enabled);
		Assert.Equal("menuAppear", Audio("Sound").lastPlayed.name);
		Assert.Equal(2, Count("smokePuffFx(Clone)"));
	}

	[Fact]
	public void ResultsPopupShowsOncePerDateAndOnlyToAStoredWinner()
	{
		Load("StartScene");
		Assert.Null(Find(Popup));

		ObscuredPrefs.SetString("username", "ed");
		Load("StartScene");
		Assert.Null(Find(Popup));

		// The popup needs both name and ID, and a second load on the same date shows nothing.
		ObscuredPrefs.SetString("ID", "p5");
		Load("StartScene");
		Assert.NotNull(Find(Popup));
		Load("StartScene");
		Assert.Null(Find(Popup));

		ObscuredPrefs.DeleteAll();
		ObscuredPrefs.SetString("username", "flo");
		ObscuredPrefs.SetString("ID", "p6");
		Load("StartScene");
		Assert.Null(Find(Popup));
	}

	[Fact]
	public void CloseSlidesThePopupUpAndFreesTheButtons()
	{
		StoreWinner();
		Load("StartScene");
		GameObject popup = Find(Popup);

		// Executed without settling so frames can be stepped one at a time, keeping the last
		// position seen before the popup is destroyed, capped at 100 frames.
		Host.Execute("click closeButton");
		float lastY = 0;
		for (int i = 0; popup && i < 100; i++)
		{
			lastY = popup.transform.localPosition.y;
			Engine.Frame();
		}

		Assert.False(popup);
		Assert.Equal(1900, lastY);
		Assert.True(Find("soundToggle").GetComponent<BoxCollider>().enabled);
	}

	[Fact]
	public void SoundToggleFlipsTheSavedPrefAndTheSounds()
	{
		Load("StartScene");
		tk2dSprite sprite = Find("soundToggle").GetComponent<tk2dSprite>();
		audioController sounds = Find("Sound").GetComponent<audioController>();
		// With empty prefs sound is off, shown as 0.3 alpha against 1 when on.
		Assert.Equal(0.3f, sprite.color.a);

		Click("soundToggle");
		Assert.True(ObscuredPrefs.GetBool("sound"));
		Assert.Equal(1f, sprite.color.a);
		Assert.Contains("\"sound\":\"True\"", File.ReadAllText(ObscuredPrefs.FilePath));
		sounds.PlaySound("menuAppear");
		Assert.Equal("menuAppear", Audio("Sound").lastPlayed.name);

		Click("soundToggle");
		Assert.False(ObscuredPrefs.GetBool("sound"));
		Assert.Equal(0.3f, sprite.color.a);
		// Cleared so the null check proves a muted play records nothing.
		Audio("Sound").lastPlayed = null;
		sounds.PlaySound("menuAppear");
		Assert.Null(Audio("Sound").lastPlayed);
	}

	[Fact]
	public void ClicksBehindAnOpenMenuDoNothing()
	{
		StoreWinner();
		Load("StartScene");
		Click("soundToggle");
		// StoreWinner already set sound on, so it staying on shows the click behind the popup was
		// ignored.
		Assert.True(ObscuredPrefs.GetBool("sound"));

		ObscuredPrefs.DeleteAll();
		Load("DungeonSelection");
		Click("best");
		Assert.Equal(new[] { "112", "111" }, Rows("Content")[..2]);
		Assert.False(Find("best").GetComponent<BoxCollider>().enabled);
	}
}
