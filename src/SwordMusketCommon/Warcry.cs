using System;
using TaleWorlds.MountAndBlade;

namespace SwordMusketCommon
{
	/// <summary>
	/// The voice lines that an agent calls out; clients play the one whose index they are sent.
	/// </summary>
	public static class Warcry
	{
		public const int SoundCount = 5;

		/// <summary>
		/// A random voice line for an active human agent, or -1 when there is none to play.
		/// </summary>
		public static int ReturnRandomSoundCount(Agent agent)
		{
			if (agent == null || agent.IsMount || !agent.IsActive())
			{
				return -1;
			}
			return Random.Shared.Next(SoundCount);
		}
	}
}
