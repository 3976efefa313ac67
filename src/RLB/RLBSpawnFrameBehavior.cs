using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.RLB
{
	/// <summary>
	/// Spawns each side at the scene's spawn points of that side, and tells the game mode where
	/// they are, since a banner carrier near them lets his troop spawn beside him.
	/// </summary>
	public class RLBSpawnFrameBehavior : SpawnFrameBehaviorBase
	{
		private List<GameEntity> _spawnPointsOfAttackers;

		private List<GameEntity> _spawnPointsOfDefenders;

		public override void Initialize()
		{
			base.Initialize();
			_spawnPointsOfAttackers = SpawnPointsOfSide(BattleSideEnum.Attacker);
			_spawnPointsOfDefenders = SpawnPointsOfSide(BattleSideEnum.Defender);
			MissionMultiplayerRLB gameMode = Mission.Current.GetMissionBehavior<MissionMultiplayerRLB>();
			gameMode._spawnPointsOfAttackers = _spawnPointsOfAttackers;
			gameMode._spawnPointsOfDefenders = _spawnPointsOfDefenders;
		}

		public override MatrixFrame GetSpawnFrame(Team team, bool hasMount, bool isInitialSpawn)
		{
			return GetRandomSpawnFrame(team.Side == BattleSideEnum.Attacker ? _spawnPointsOfAttackers : _spawnPointsOfDefenders);
		}
	}
}
