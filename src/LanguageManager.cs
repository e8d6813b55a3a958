using System.Collections.Generic;

/// <summary>
/// The game's texts by key, in English. An unknown key gives the key back, so a missing text shows where it belongs.
/// </summary>
public static class LanguageManager
{
	static readonly Dictionary<string, string> texts = new Dictionary<string, string>{
		{"start.dailyheader", "Daily challenge results"},
		{"start.players", "players"},
		{"start.won", "won"},
		{"start.lost", "lost"},
		{"selection.new", "New"},
		{"selection.best", "Best"},
		{"selection.popular", "Popular"},
		{"selection.search", "Search"},
		{"selection.load", "Loading dungeons..."},
		{"selection.builder", "Build a dungeon of your own and share it"},
		{"selection.builder.button", "Dungeon builder"},
		{"selection.fail", "The dungeons could not be loaded. Check your connection."},
		{"selection.empty", "No dungeons here yet."},
		{"search.toptext", "Enter the ID of a dungeon"},
		{"search.error", "No dungeon has this ID."},
		{"search.fail", "The search failed. Check your connection."},
		{"search.search", "Searching..."},
		{"unlock.dungeonbuilder", "Unlock the full game to play and build dungeons."},
	};

	public static string GetText(string key){
		string text;
		return texts.TryGetValue(key, out text) ? text : key;
	}
}
