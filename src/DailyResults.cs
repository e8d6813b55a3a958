/*
 * Shows a results menu for the day before the server's current date, at most once per day and only
 * if the player won on that date. CheckResults starts CoCheckTime, which fetches the server time
 * and compares the previous day with the date stored under hasDisplayedDailyResultsForDate. When
 * that stored date is absent or differs, it stores the new date and starts CoDisplayResults, which
 * reads the date back from that preference to build its requests. That coroutine flattens the
 * fetched stats into a rank list for DailyResultsController.Create.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using MiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;

public class DailyResults:MonoBehaviour
{
	public DailyResults ()
	{
	}

	/// <summary>
	/// Both stored values must be non-empty, because the ID is sent with every results request.
	/// </summary>
	public void CheckResults(){
		if(!string.IsNullOrEmpty(ObscuredPrefs.GetString("username")) && !string.IsNullOrEmpty(ObscuredPrefs.GetString("ID"))){
			StartCoroutine(CoCheckTime());
		}
	}

	IEnumerator CoCheckTime(){
		bool InternetConnectivity = true;
		if(InternetConnectivity){
			string url = "http://www.gameservice.example/time";
			WWW serverTimeRequest = new WWW(url);
			yield return serverTimeRequest;
			if(serverTimeRequest.error == null){
				bool error = true;
				// An empty reply gives an empty string here, which fails the digit test and keeps
				// ParseExact from running.
				string firstChar = serverTimeRequest.text.Length > 0 ? serverTimeRequest.text[0].ToString() : string.Empty;
				if(firstChar == "0" || firstChar == "1" || firstChar == "2" || firstChar == "3" || firstChar == "4" ||
					firstChar == "5" || firstChar == "6" || firstChar == "7" || firstChar == "8" || firstChar == "9"
				){
					error = false;
				}
				// Results are only offered while an object named StartScene exists.
				if(error == false && serverTimeRequest.error == null
					&& !string.IsNullOrEmpty(serverTimeRequest.text)
					&& GameObject.Find("StartScene")
				){
					// The reply is read as fourteen digits: day, month, four-digit year, hour,
					// minute and second, with no separators.
					DateTime serverTime = DateTime.ParseExact(serverTimeRequest.text, "ddMMyyyyHHmmss",null);
					DateTime yesterday = serverTime;
					yesterday -= TimeSpan.FromDays(1);
					// The date is stored before CoDisplayResults starts because that coroutine
					// reads its date from this preference. Storing it first also means the same
					// day is not checked again, even if the requests that follow fail.
					if(string.IsNullOrEmpty(ObscuredPrefs.GetString("hasDisplayedDailyResultsForDate"))){
						ObscuredPrefs.SetString("hasDisplayedDailyResultsForDate",yesterday.ToString());
						ObscuredPrefs.Save();
						StartCoroutine(CoDisplayResults());
					}
					else{
						DateTime dateDisplayed = Convert.ToDateTime(ObscuredPrefs.GetString("hasDisplayedDailyResultsForDate"));
						// Only the calendar day is compared, so a later call on the same server
						// day shows nothing.
						if(dateDisplayed.Date != yesterday.Date){
							ObscuredPrefs.SetString("hasDisplayedDailyResultsForDate",yesterday.ToString());
							ObscuredPrefs.Save();
							StartCoroutine(CoDisplayResults());
						}
					}
				}
			}
		}
	}

	IEnumerator CoDisplayResults(){
		DateTime yesterday = Convert.ToDateTime(ObscuredPrefs.GetString("hasDisplayedDailyResultsForDate"));
		string url = "http://gameservice.example/CardCrawl/Daily/CheckIfPlayerWonAtDate.php?"+
			"year="+yesterday.Year+"&month="+yesterday.Month+"&day="+yesterday.Day+"&ID="+ObscuredPrefs.GetString("ID");
		WWW result = new WWW(url);
		yield return result;
		// Only a reply that parses as true leads to the stats request.
		if(result.error == null && bool.Parse(result.text) == true){
			url = "http://gameservice.example/CardCrawl/Daily/GetStatsForDateAndPlayer.php?"+
				"year="+yesterday.Year+"&month="+yesterday.Month+"&day="+yesterday.Day+"&ID="+ObscuredPrefs.GetString("ID");
			WWW json = new WWW(url);
			yield return json;
			if(json.error == null){
				print (json.text);
				Dictionary<string, object> dict = Json.Deserialize(json.text) as Dictionary<string, object>;
				List<object> daily = dict["daily"] as List<object>;
				int players = 0;
				int won = 0;
				int lost = 0;
				// Each entry is rank, score and name joined by commas, the form
				// DailyResultsController.Create splits apart. For example, rank 4, score 120 and
				// name x give "4,120,x".
				List<string> rankList = new List<string>();
				foreach (object dailyData in daily){
					Dictionary<string, object> dailyDataItem = dailyData as Dictionary<string, object>;
					players = int.Parse((string)dailyDataItem["players"]);
					won = int.Parse((string)dailyDataItem["won"]);
					lost = int.Parse((string)dailyDataItem["lost"]);
					List<object> firstDataList = dailyDataItem["first"] as List<object>;
					List<object> secondDataList = dailyDataItem["second"] as List<object>;
					List<object> thirdDataList = dailyDataItem["third"] as List<object>;
					List<object> abovePlayerDataList = dailyDataItem["abovePlayer"] as List<object>;
					List<object> playerDataList = dailyDataItem["player"] as List<object>;
					List<object> belowPlayerDataList = dailyDataItem["belowPlayer"] as List<object>;
					
					// Podium entries carry no rank field, so the fixed ranks 1, 2 and 3 are
					// written in front of them, in that order.
					foreach(object firstData in firstDataList){
						Dictionary<string, object> firstDataItem = firstData as Dictionary<string, object>;
						rankList.Add("1,"+(string)firstDataItem["score"]+","+(string)firstDataItem["name"]);
					}
					foreach(object data in secondDataList){
						Dictionary<string, object> dataItem = data as Dictionary<string, object>;
						rankList.Add("2,"+(string)dataItem["score"]+","+(string)dataItem["name"]);
					}
					foreach(object data in thirdDataList){
						Dictionary<string, object> dataItem = data as Dictionary<string, object>;
						rankList.Add("3,"+(string)dataItem["score"]+","+(string)dataItem["name"]);
					}
					// Entries around the player carry their own rank, and any entry whose rank is
					// the text empty is left out.
					foreach(object data in abovePlayerDataList){
						Dictionary<string, object> dataItem = data as Dictionary<string, object>;
						if((string)dataItem["rank"] != "empty"){
							rankList.Add((string)dataItem["rank"]+","+(string)dataItem["score"]+","+(string)dataItem["name"]);
						}
					}
					foreach(object data in playerDataList){
						Dictionary<string, object> dataItem = data as Dictionary<string, object>;
						if((string)dataItem["rank"] != "empty"){
							rankList.Add((string)dataItem["rank"]+","+(string)dataItem["score"]+","+(string)dataItem["name"]);
						}
					}
					foreach(object data in belowPlayerDataList){
						Dictionary<string, object> dataItem = data as Dictionary<string, object>;
						if((string)dataItem["rank"] != "empty"){
							rankList.Add((string)dataItem["rank"]+","+(string)dataItem["score"]+","+(string)dataItem["name"]);
						}
					}
				}
				GameObject dailyResultsMenu = Instantiate(Resources.Load("dailyResultsMenu")) as GameObject;
				DailyResultsController menu = dailyResultsMenu.GetComponent<DailyResultsController>();
				string date = yesterday.Day+"."+yesterday.Month+"."+yesterday.Year;
				menu.Create(players,won,lost,rankList,date);
			}
		}
	}
}
