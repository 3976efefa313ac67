/*
 * Supplies the scoreboard's five columns. Each pairs a header id with one function that formats a
 * player's value and one that formats a bot's value.
 */
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.RLB
{
	public class RLBScoreboardData : IScoreboardData
	{
		public MissionScoreboardComponent.ScoreboardHeader[] GetScoreboardHeaders()
		{
			return new MissionScoreboardComponent.ScoreboardHeader[] 
			{ 
				new MissionScoreboardComponent.ScoreboardHeader("avatar", (MissionPeer missionPeer) => 
				{ 
					// The avatar column yields empty text for players and bots alike.
					return ""; 
				}, (BotData bot) => 
				{ 
					return ""; 
				}), 
				new MissionScoreboardComponent.ScoreboardHeader("name", (MissionPeer missionPeer) => 
				{ 
					return missionPeer.GetComponent<MissionPeer>().DisplayedName; 
				}, (BotData bot) => 
				{ 
					// Every bot shows the same localized label rather than a name of its own.
					return new TextObject("{=hvQSOi79}Bot").ToString(); 
				}), 
				new MissionScoreboardComponent.ScoreboardHeader("kill", (MissionPeer missionPeer) => {
					return missionPeer.KillCount.ToString(); 
				}, (BotData bot) => {
					return bot.KillCount.ToString(); 
				}), 
				new MissionScoreboardComponent.ScoreboardHeader("death", (MissionPeer missionPeer) => {
					return missionPeer.DeathCount.ToString();
				}, (BotData bot) => {
					return bot.DeathCount.ToString(); 
				}), 
				new MissionScoreboardComponent.ScoreboardHeader("score", (MissionPeer missionPeer) => {
					// The score comes from Points on the peer's RLBMissionRepresentative
					// component, while bots always show 0.
					return missionPeer.GetComponent<RLBMissionRepresentative>().Points.ToString();
				}, (BotData bot) => {
					return 0.ToString(); 
				}) 
			};
		}
	}
}
