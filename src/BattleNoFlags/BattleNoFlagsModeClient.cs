using SwordMusketServer.RLB;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.BattleNoFlags
{
    /// <summary>
    /// Keeps the gold of the local representative as the RLB client does, for a mode in rounds.
    /// </summary>
    public class BattleNoFlagsModeClient : MissionMultiplayerRLBClient
    {
        public override bool IsGameModeUsingRoundCountdown => true;

        public override MultiplayerGameType GameType => MultiplayerGameType.FlagDomination;
    }
}
