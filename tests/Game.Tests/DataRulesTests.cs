/*
 * Tests that check rules in the game's plain data and resource files, each one separate from the
 * others. The first test scans the Resources folder's files; the others call the static scene
 * table and flow-site maps or build feat logs and debug configs directly. Only the debug-config
 * test changes shared state, Engine.ResourcesPath, and it puts the old value back before it ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules held by the plain data classes: scene names by index, flow sites, the debug config file and
/// the feat log's summing tree; and the texts the data names.
/// </summary>
public class DataRulesTests
{
	[Fact]
	public void EveryTextIdOfTheRulesAndPrefabsHasATextInEachIncludedLanguage()
	{
		string folder = Engine.ResourcesPath;
		string[] tids = Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories).Concat(Directory.GetFiles(folder, "*.prefab", SearchOption.AllDirectories))
			.SelectMany(f => Regex.Matches(File.ReadAllText(f), @"\bTID_\w+").Select(m => m.Value)).Distinct().ToArray();
		foreach(string language in File.ReadAllLines(Path.Combine(folder, "localization", "included_languages.txt")).Where(l => l.Trim().Length > 0))
		{
			string texts = File.ReadAllText(Path.Combine(folder, "localization", language.Trim() + ".txt"));
			// A text exists when some line of the language file starts with the id followed by
			// "=". Missing ids are reported as "language: id" so a failure names each gap.
			Assert.Empty(tids.Where(t => !Regex.IsMatch(texts, "^" + t + "=", RegexOptions.Multiline)).Select(t => language + ": " + t));
		}
	}

	[Fact]
	public void SceneByIndexGivesTheNameOnlyInsideTheList()
	{
		Assert.Equal("LoadingScene", BuildSettings.GetSceneByIndex(0));
		Assert.Equal("Empty", BuildSettings.GetSceneByIndex(15));
		Assert.Null(BuildSettings.GetSceneByIndex(-1));
		Assert.Null(BuildSettings.GetSceneByIndex(BuildSettings.scenes.Length));
		// Passing false as the second argument gives null even for an index inside the list.
		Assert.Null(BuildSettings.GetSceneByIndex(0, false));
		// Both the folders and everything from the first dot onward are removed, so
		// "x/y/a.b.unity" gives "a".
		Assert.Equal("a", BuildSettings.GetSceneNameFromFullPath("x/y/a.b.unity"));
	}

	[Fact]
	public void FeatLogSumsEveryNodeBelowTheQuery()
	{
		FeatLogData log = new FeatLogData();
		log.LoadData(JSON.Parse("{\"kills\":{\"pvp\":3,\"pve\":{\"legacy\":2,\"boss\":5}},\"rooms\":{\"laser\":4}}"));

		// Totals add up every leaf below the query: kills is 3 + (2 + 5) = 10.
		Assert.Equal(10, log.GetAmount(new string[] { "kills" }));
		Assert.Equal(7, log.GetAmount(new string[] { "kills", "pve" }));
		Assert.Equal(5, log.GetAmount(new string[] { "kills", "pve", "boss" }));
		// "any" matches every key at its level: 10 from kills plus 4 from rooms gives 14.
		Assert.Equal(14, log.GetAmount(new string[] { "any" }));
		Assert.Equal(5, log.GetAmount(new string[] { "any", "pve", "boss" }));
		Assert.Equal(0, log.GetAmount(new string[] { "kills", "missing" }));

		log.SetAmount(new string[] { "kills", "pvp" }, 10);
		// Setting a path that does not exist creates its nodes, so after the reload rooms is 4 + 1
		// = 5 and kills is 10 + 7 = 17.
		log.SetAmount(new string[] { "rooms", "shield", "blue" }, 1);
		FeatLogData reloaded = new FeatLogData();
		reloaded.LoadData(JSON.Parse(log.ToJSON().ToString()));
		Assert.Equal(17, reloaded.GetAmount(new string[] { "kills" }));
		Assert.Equal(5, reloaded.GetAmount(new string[] { "rooms" }));
	}

	[Fact]
	public void FeatLogIgnoresSettingBeforeLoading()
	{
		FeatLogData log = new FeatLogData();
		log.SetAmount(new string[] { "kills" }, 3);
		Assert.Equal(0, log.GetAmount(new string[] { "kills" }));
		// Until LoadData runs there is no tree, so ToJSON gives null.
		Assert.Null(log.ToJSON());
	}

	[Fact]
	public void FlowSitesMapBothWaysAndUnknownsAreNone()
	{
		Assert.Equal("MAP", UserData.EFlowSiteToSku(UserData.EFlowSite.MAP));
		// An enum value with no name of its own maps to "NONE".
		Assert.Equal("NONE", UserData.EFlowSiteToSku((UserData.EFlowSite)9));
		Assert.Equal(UserData.EFlowSite.PVP, UserData.SkuToEFlowSite("PVP"));
		// Sku lookup is case-sensitive, so lower-case text gives NONE.
		Assert.Equal(UserData.EFlowSite.NONE, UserData.SkuToEFlowSite("pvp"));
		Assert.Equal(UserData.EFlowSite.NONE, UserData.SkuToEFlowSite(null));
	}

	[Fact]
	public void DebugConfigFlagsAreInvertedAndDefaultToTrue()
	{
		Assert.True(new ConfigDebug().getDefinitionsFromAssetsLUT());

		string folder = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "debug_config.txt"), "Use Local Definitions:true\nUse Universe Offline:yes\nServer Url:http://127.0.0.1:1\n");
		string shipped = Engine.ResourcesPath;
		Engine.ResourcesPath = folder;
		try
		{
			ConfigDebug config = new ConfigDebug();
			// The flags read inverted: "Use Local Definitions:true" makes this false.
			Assert.False(config.getDefinitionsFromAssetsLUT());
			// A value that is not a bool falls back to true.
			Assert.True(config.UsePersistenceInitialValuesOffline());
			// Without the file every flag keeps its default.
			File.Delete(Path.Combine(folder, "debug_config.txt"));
			Assert.True(new ConfigDebug().getDefinitionsFromAssetsLUT());
		}
		finally
		{
			// Restores the shipped folder so that later tests read the real resources.
			Engine.ResourcesPath = shipped;
		}
	}
}
