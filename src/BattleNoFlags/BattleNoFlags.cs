/*
 * Runs a round-based battle between an attacker team and a defender team, with no flags to
 * capture. AfterStart builds both teams from the two culture options, and the round checks read
 * them back through Mission.AttackerTeam and Mission.DefenderTeam. CheckForRoundEnd and
 * GetWinnerTeam both rely on IsBeaten. IsBeaten looks at a team's active agents and at the spawn
 * counts that the spawning behavior raises on each MissionPeer.
 */
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace SwordMusketServer.BattleNoFlags
{
    /// <summary>
    /// A battle of two opposing teams in rounds, without flags. A side whose players spawned in
    /// the round and have no active agent left loses the round.
    /// </summary>
    public class BattleNoFlags : MissionMultiplayerGameModeBase
    {
        /// <summary>
        /// The mission type that GetMissionType reports, fixed by whoever constructs the mode.
        /// </summary>
        private readonly MultiplayerGameType _gameType;

        public BattleNoFlags(MultiplayerGameType gameType)
        {
            _gameType = gameType;
        }

        public override bool IsGameModeHidingAllAgentVisuals => true;

        public override bool IsGameModeUsingOpposingTeams => true;

        public override MultiplayerGameType GetMissionType()
        {
            return _gameType;
        }

        public override void AfterStart()
        {
            base.AfterStart();
            BasicCultureObject sideFaction = MBObjectManager.Instance.GetObject<BasicCultureObject>(MultiplayerOptions.OptionType.CultureTeam1.GetStrValue());
            BasicCultureObject otherSideFaction = MBObjectManager.Instance.GetObject<BasicCultureObject>(MultiplayerOptions.OptionType.CultureTeam2.GetStrValue());
            // Attackers take team 1's culture with its first colour pair, and defenders take team
            // 2's culture with its second pair.
            Mission.Teams.Add(BattleSideEnum.Attacker, sideFaction.BackgroundColor1, sideFaction.ForegroundColor1,
                new Banner(sideFaction.BannerKey, sideFaction.BackgroundColor1, sideFaction.ForegroundColor1));
            Mission.Teams.Add(BattleSideEnum.Defender, otherSideFaction.BackgroundColor2, otherSideFaction.ForegroundColor2,
                new Banner(otherSideFaction.BannerKey, otherSideFaction.BackgroundColor2, otherSideFaction.ForegroundColor2));
        }

        public override bool CheckForRoundEnd()
        {
            return IsBeaten(Mission.AttackerTeam) || IsBeaten(Mission.DefenderTeam);
        }

        /// <summary>
        /// When both sides are beaten at once, the defenders win.
        /// </summary>
        public override Team GetWinnerTeam()
        {
            // Attackers are tested first, so a round in which both sides are beaten goes to the
            // defenders. Null means neither side is beaten.
            if (IsBeaten(Mission.AttackerTeam))
            {
                return Mission.DefenderTeam;
            }
            return IsBeaten(Mission.DefenderTeam) ? Mission.AttackerTeam : null;
        }

        private static bool IsBeaten(Team team)
        {
            // Both conditions must hold: the team has zero active agents, and at least one of its
            // peers has SpawnCountThisRound above 0. For example, a team with no agents and one
            // peer at count 1 is beaten. The same team with every peer at 0, or with no peers at
            // all, is not beaten. Peers without a MissionPeer component are ignored.
            return team.ActiveAgents.Count == 0 && GameNetwork.NetworkPeers.Select(peer => peer.GetComponent<MissionPeer>())
                .Any(peer => peer != null && peer.Team == team && peer.SpawnCountThisRound > 0);
        }
    }
}
