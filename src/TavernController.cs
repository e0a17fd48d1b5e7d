using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controlador de la lï¿½gica del ï¿½Tavernï¿½.
/// </summary>
public class TavernController {
	/// <summary>
	/// Cachï¿½ de las sidemissions que se le ofrecen en la taberna al usuario actual.
	/// </summary>
	private List<Mission> candidateSideMissions;

	public TavernController() {
	}

	/// <summary>
	/// Limpia todas las candidatas.
	/// </summary>
	public void ClearCandidateSideMissions() {
		// Both the shared candidate cache in MissionData and the local cache are reset, so the
		// next GetCandidateSideMissions call asks the flow manager again and, if needed, generates
		// a fresh set.
		MissionData.ClearCandidateSideMissions();
		candidateSideMissions = null;
	}

	/// <summary>
	/// Consigue las misiones que ofrece la taberna actual.
	/// </summary>
	public List<Mission> GetCandidateSideMissions(string _nodeSku, bool _onlyAccumMissions, bool _checkConstraints) {
		// The list is cached after the first call, so later calls ignore the arguments until
		// ClearCandidateSideMissions resets it.
		if (candidateSideMissions == null) {
			candidateSideMissions = InstanceManager.FlowManager.GetCandidateMissionsInTavern();

			// Missions the flow manager has already prepared for this tavern take precedence over
			// generated ones.
			if (candidateSideMissions == null) {
				// Generar nuevas si queremos
				MissionData missionData = MissionData;
				int amountOfMissionsWithDifficultyToOffer = missionData.GetAmountOfMissionsWithDifficultyToOffer(Mission.EDifficulty.Easy);
				int amountOfMissionsWithDifficultyMidToOffer = missionData.GetAmountOfMissionsWithDifficultyToOffer(Mission.EDifficulty.Mid);
				int amountOfMissionsWithDifficultyHardToOffer = missionData.GetAmountOfMissionsWithDifficultyToOffer(Mission.EDifficulty.Hard);
				// One request covers all three difficulties, each with its own amount to offer. If
				// no manager comes back, the result stays null and generation is tried again on
				// the next call.
				MissionManager missionManager = missionData.GetCandidateSideMissionsByDifficulties(amountOfMissionsWithDifficultyToOffer, amountOfMissionsWithDifficultyMidToOffer, amountOfMissionsWithDifficultyHardToOffer, _onlyAccumMissions, _checkConstraints);
				if (missionManager != null) {
					candidateSideMissions = missionManager.GetMissions();
				}
			}
		}

		return candidateSideMissions;
	}

	/// <summary>
	/// Acumula candidatas usando las reglas para el reputation rankings de la faction dada.
	/// </summary>
	private void AccumFactionCandidateSideMissions(string _factionSku, bool _onlyAccumMissions, bool _checkConstraints) {
		UserData myUserData = InstanceManager.MyUserData;
		RulesManager rulesManager = RulesManager.Instance;
		DefinitionsManager defManager = DefinitionsManager.Instance;

		// Buscar las reglas en base a los rankings de la rep de faction de esta secta
		string factionRankingSku = myUserData.GetFactionRepRankingSku(_factionSku);
		DefinitionNode factionRankingNode = null;
		if (!string.IsNullOrEmpty(factionRankingSku)) {
			factionRankingNode = defManager.GetDefinitionFromCategory("reputationRankings", factionRankingSku);
		}
		// Returns early when the faction has no ranking sku or the sku is not defined under
		// "reputationRankings".
		if (factionRankingNode == null) {
			Debug.LogWarning("Invalid ranking sku " + factionRankingSku + " required by faction " + _factionSku);
			return;
		}
		string allowedCombinations = rulesManager.GetAllowedMissionCombinationsByRepRanking(factionRankingNode);
		if (string.IsNullOrEmpty(allowedCombinations)) {
			Debug.LogWarning("Allowed missions empty for reputation ranking sku " + factionRankingSku);
			return;
		}

		MissionData missionData = myUserData.missionData;
		// The rules string is a comma-separated list, and each entry is trimmed before it is
		// mapped to a difficulty.
		string[] combinationsSplit = allowedCombinations.Split(',');
		if (combinationsSplit != null) {
			int length = combinationsSplit.Length;
			List<Mission> missionsToFill = new List<Mission>();
			for (int index = 0; index < length; ++index) {
				string missionCombination = combinationsSplit[index].Trim();
				Mission.EDifficulty difficulty = rulesManager.MissionCombinationToEDifficulty(missionCombination);
				// The buffer is cleared on every entry, so each call accumulates at most one
				// mission for that difficulty, and nothing collected here is kept after the loop.
				missionsToFill.Clear();
				missionData.AccumSideMissionsByEDifficulty(1, difficulty, _onlyAccumMissions, _checkConstraints, missionsToFill);
			}
		}
	}

	/// <summary>
	/// This is read fresh on every access, so it always reflects the current user's mission data.
	/// </summary>
	private MissionData MissionData {
		get { return InstanceManager.MyUserData.missionData; }
	}
}
