using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.MountAndBlade;
using static SwordMusketCommon.Nations;

namespace SwordMusketCommon
{
	/// <summary>
	/// The troop type of every class of every nation, and the class limits that rest on them.
	/// </summary>
	public static class TroopTypes
	{
		public enum TroopTypesEnum
		{
			Line,
			Light,
			Skirmish,
			Artillery,
			Cavalry,
			Specialist,
			Guard
		}

		/// <summary>
		/// For each nation, the type of each class in the order of its culture's classes. Class 0
		/// is always Line, which no limit holds, and every nation has a Cavalry class.
		/// </summary>
		private static readonly Dictionary<NationsEnum, TroopTypesEnum[]> ClassTypes = new Dictionary<NationsEnum, TroopTypesEnum[]>
		{
			[NationsEnum.Fransa] = new[] { TroopTypesEnum.Line, TroopTypesEnum.Light, TroopTypesEnum.Skirmish, TroopTypesEnum.Artillery, TroopTypesEnum.Cavalry, TroopTypesEnum.Specialist, TroopTypesEnum.Guard },
			[NationsEnum.Britanya] = new[] { TroopTypesEnum.Line, TroopTypesEnum.Skirmish, TroopTypesEnum.Light, TroopTypesEnum.Cavalry, TroopTypesEnum.Artillery, TroopTypesEnum.Guard },
			[NationsEnum.Prusya] = new[] { TroopTypesEnum.Line, TroopTypesEnum.Light, TroopTypesEnum.Cavalry, TroopTypesEnum.Skirmish, TroopTypesEnum.Artillery, TroopTypesEnum.Guard, TroopTypesEnum.Specialist },
			[NationsEnum.Avusturya] = new[] { TroopTypesEnum.Line, TroopTypesEnum.Guard, TroopTypesEnum.Light, TroopTypesEnum.Skirmish, TroopTypesEnum.Cavalry, TroopTypesEnum.Artillery },
			[NationsEnum.Rusya] = new[] { TroopTypesEnum.Line, TroopTypesEnum.Light, TroopTypesEnum.Skirmish, TroopTypesEnum.Cavalry, TroopTypesEnum.Cavalry, TroopTypesEnum.Artillery },
			[NationsEnum.Osmanli] = new[] { TroopTypesEnum.Line, TroopTypesEnum.Skirmish, TroopTypesEnum.Cavalry, TroopTypesEnum.Light, TroopTypesEnum.Specialist, TroopTypesEnum.Artillery }
		};

		/// <summary>
		/// An index past the nation's classes counts as Line.
		/// </summary>
		public static TroopTypesEnum GetTroopTypeByNation(NationsEnum nation, int index)
		{
			return ClassTypes[nation].ElementAtOrDefault(index);
		}

		public static int ReturnFirstClassWithType(TroopTypesEnum type, NationsEnum nation)
		{
			return Array.IndexOf(ClassTypes[nation], type);
		}

		/// <summary>
		/// True while the players of the peer's team who have that type, the peer counted, are at
		/// most total and at most percent per cent of the team. Example: with 50 percent, the
		/// second of a team of two to take the type is refused.
		/// </summary>
		public static bool IsAllowedToTakeClass(NationsEnum nation, MissionPeer peer, TroopTypesEnum type, int total, int percent)
		{
			List<MissionPeer> team = GameNetwork.NetworkPeers.Select(networkPeer => networkPeer.GetComponent<MissionPeer>())
				.Where(missionPeer => missionPeer != null && missionPeer.Team == peer.Team).ToList();
			int count = team.Count(missionPeer => GetTroopTypeByNation(nation, missionPeer.SelectedTroopIndex) == type);
			return count <= total && count * 100 <= percent * team.Count;
		}
	}
}
