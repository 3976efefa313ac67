/*
 * Holds a peer's RLB point total: the static handler finds the peer's representative, stores the
 * points and then notifies OnPeerPointsUpdated subscribers.
 */
using System;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.RLB
{
	public class RLBMissionRepresentative : MissionRepresentativeBase
	{
		public int Points { get; private set; }

		/// <summary>
		/// Invoked after Points changes, with the peer and its new total.
		/// </summary>
		public Action<NetworkCommunicator, int> OnPeerPointsUpdated;

		public void AddRemoveMessageHandlers(GameNetwork.NetworkMessageHandlerRegisterer.RegisterMode mode)
		{
		}

		/// <summary>
		/// Peers whose representative is of another type are ignored.
		/// </summary>
		public static void HandleServerEventRLBPointsUpdate(NetworkCommunicator networkCommunicator, int points)
		{
			RLBMissionRepresentative missionRepresentative = networkCommunicator.GetComponent<MissionRepresentativeBase>() as RLBMissionRepresentative;
			if (missionRepresentative != null)
			{
				missionRepresentative.UpdatePoints(points);
				missionRepresentative.OnPeerPointsUpdated?.Invoke(networkCommunicator, points);
			}
		}

		public void UpdatePoints(int points)
		{
			Points = points;
		}
	}
}
