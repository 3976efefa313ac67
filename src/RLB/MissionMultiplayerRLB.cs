/*
 * Runs the server side of the RLB mode: mission and agent events are passed on to the static RLB
 * helper, while per-player points live on each peer's RLBMissionRepresentative and are pushed to
 * every synchronized client. AfterStart creates both teams, resets the RLB scores and hooks the
 * mission's item and reset events, which OnEndMission unhooks. A player's points drop by one each
 * time one of their agents is built and rise by one for each enemy kill. A newly synchronized
 * client is sent everyone's current points. A side loses when its score is zero or less and it has
 * no active agents, and CheckForMatchEnd and GetWinnerTeam apply the same test in the same order.
 */
using HarmonyLib;
using NetworkMessages.FromClient;
using SwordMusketCommon;
using SwordMusketServer.Transmission;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using static TaleWorlds.MountAndBlade.MissionScoreboardComponent;

namespace SwordMusketServer.RLB
{
    public class MissionMultiplayerRLB : MissionMultiplayerGameModeBase
    {
        /// <summary>
        /// Gold given to each client when it finishes synchronizing, and again whenever it leaves a
        /// real side for another team.
        /// </summary>
        private const int InitialGold = 1500;

        /// <summary>
        /// Points each newly synchronized client starts with; since each spawn costs one point, a
        /// player's first agent takes them to -1.
        /// </summary>
        private const int InitialPoints = 0;

        /// <summary>
        /// Read by IsPosNearFlag; both collections must be assigned before that method is called
        /// for the matching team.
        /// </summary>
        public IEnumerable<GameEntity> _spawnPointsOfAttackers;

        public IEnumerable<GameEntity> _spawnPointsOfDefenders;

        /// <summary>
        /// Cached in OnBehaviorInitialize; setScore and HandleNewClientAfterSynchronized both use
        /// it, so the mission must include a MissionScoreboardComponent.
        /// </summary>
        private MissionScoreboardComponent _missionScoreboardComponent;

        public override void OnAgentMount(Agent agent)
        {
            base.OnAgentMount(agent);
            RLB.OnMount(agent);
        }

        public void OnItemDrop(Agent agent, SpawnedItemEntity item)
        {
            RLB.DroppedItem(agent, item);
        }

        public void OnItemPickUp(Agent agent, SpawnedItemEntity item)
        {
            RLB.PickedUpItem(agent, item);
        }

        public override bool IsGameModeHidingAllAgentVisuals => true;

        public override bool IsGameModeUsingOpposingTeams => true;

        public override void OnAgentBuild(Agent agent, Banner banner)
        {
            base.OnAgentBuild(agent, banner);
            if (agent.MissionPeer != null)
            {
                NetworkCommunicator networkPeer = agent.MissionPeer.GetNetworkPeer();
                // Each built agent of a player costs one point, so the count can go negative; e.g.
                // 0 points and one spawn gives -1, and an enemy kill in OnAgentRemoved brings it
                // back to 0.
                ChangePointsForPeer(networkPeer, networkPeer.GetComponent<RLBMissionRepresentative>().Points - 1);
            }
        }

        public override void OnAgentTeamChanged(Team prevTeam, Team newTeam, Agent agent)
        {
            base.OnAgentTeamChanged(prevTeam, newTeam, agent);
            MissionPeer missionPeer = agent.MissionPeer;
            if (missionPeer != null)
            {
                // Moving an agent to another team restarts its peer's spawn timer from the current
                // time with the configured RLB spawn time.
                missionPeer.SpawnTimer.Reset(Mission.Current.CurrentTime, Config.Get().RLBSpawnTime);
            }
        }

        public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, in Blow blow, in AttackCollisionData attackCollisionData)
        {
            // Only the blow's inflicted damage is passed on, together with both agents.
            RLB.FlaggerTK(affectedAgent, affectorAgent, blow.InflictedDamage);
        }


        public void setScore(Team team, int score)
        {
            // Writes go to the scoreboard, while getScore reads through RLB, so the value read
            // back comes from RLB's own record.
            _missionScoreboardComponent.ChangeTeamScore(team, score);
        }

        public int getScore(Team team)
        {
            return RLB.getScore(team);
        }

        public override MultiplayerGameType GetMissionType()
        {
            // The server reports Captain as its mission type, while the client behavior reports
            // TeamDeathmatch.
            return MultiplayerGameType.Captain;
        }


        public override void OnBehaviorInitialize()
        {
            base.OnBehaviorInitialize();
            _missionScoreboardComponent = base.Mission.GetMissionBehavior<MissionScoreboardComponent>();
        }

        public override void OnPlayerConnectedToServer(NetworkCommunicator networkPeer)
        {
            base.OnPlayerConnectedToServer(networkPeer);
            RLB.initScoreOnce();
        }

        public override void OnPlayerDisconnectedFromServer(NetworkCommunicator networkPeer)
        {
            base.OnPlayerDisconnectedFromServer(networkPeer);
            RLB.OnDisconnect(networkPeer.GetComponent<MissionPeer>());
        }

        public override bool CheckForMatchEnd()
        {
            // The attacker side is tested first: when both sides are at zero score with no active
            // agents, the defenders are the ones given the win. Both tests are skipped while
            // RLB.once is true.
            if (RLB.once == false && Mission.Current.GetMissionBehavior<MissionMultiplayerRLB>().getScore(base.Mission.AttackerTeam) <= 0 && base.Mission.AttackerTeam.ActiveAgents.Count <= 0)
            {
                // The winning side's score is set to 1 through RLB before the end is reported.
                RLB.setScore(base.Mission.DefenderTeam, 1);
                return true;
            }

            if (RLB.once == false && Mission.Current.GetMissionBehavior<MissionMultiplayerRLB>().getScore(base.Mission.DefenderTeam) <= 0 && base.Mission.DefenderTeam.ActiveAgents.Count <= 0)
            {
                RLB.setScore(base.Mission.AttackerTeam, 1);
                return true;
            }

            return false;
        }

        public override void AfterStart()
        {
            base.AfterStart();
            // These three handlers are removed in OnEndMission; keep both lists in step so that no
            // handler outlives the mission.
            Mission.Current.OnMissionReset += OnMissionReset;
            Mission.Current.OnItemDrop += OnItemDrop;
            Mission.Current.OnItemPickUp += OnItemPickUp;

            // Team cultures come from the CultureTeam1 and CultureTeam2 options; team 1 becomes
            // the attacker and team 2 the defender.
            BasicCultureObject sideFaction = MBObjectManager.Instance.GetObject<BasicCultureObject>(MultiplayerOptions.OptionType.CultureTeam1.GetStrValue());
            BasicCultureObject otherSideFaction = MBObjectManager.Instance.GetObject<BasicCultureObject>(MultiplayerOptions.OptionType.CultureTeam2.GetStrValue());
            Banner banner = new Banner(sideFaction.BannerKey, sideFaction.BackgroundColor1, sideFaction.ForegroundColor1);
            // The defender banner uses its culture's second colour pair, while the attacker banner
            // uses the first.
            Banner otherBanner = new Banner(otherSideFaction.BannerKey, otherSideFaction.BackgroundColor2, otherSideFaction.ForegroundColor2);

            Mission.Teams.Add(BattleSideEnum.Attacker, sideFaction.BackgroundColor1, sideFaction.ForegroundColor1, banner, true, false, true);
            Mission.Teams.Add(BattleSideEnum.Defender, otherSideFaction.BackgroundColor2, otherSideFaction.ForegroundColor2, otherBanner, true, false, true);

            // Scores are cleared before ResetStuff, so each new mission starts from 0-0.
            RLB.Team1Score = 0;
            RLB.Team2Score = 0;
            RLB.ResetStuff();
        }

        /// <summary>
        /// A mission reset only calls ResetStuff; unlike AfterStart, it does not clear Team1Score
        /// and Team2Score.
        /// </summary>
        public void OnMissionReset(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RLB.ResetStuff();
        }

        protected override void OnEndMission()
        {
            base.OnEndMission();
            Mission.Current.OnMissionReset -= OnMissionReset;
            Mission.Current.OnItemDrop -= OnItemDrop;
            Mission.Current.OnItemPickUp -= OnItemPickUp;
        }

        protected override void HandleEarlyNewClientAfterLoadingFinished(NetworkCommunicator networkPeer)
        {
            base.HandleEarlyNewClientAfterLoadingFinished(networkPeer);
            // The representative is added here, before HandleNewClientAfterSynchronized runs,
            // because that method reads its points.
            networkPeer.AddComponent<RLBMissionRepresentative>();
        }

        protected override void HandleNewClientAfterSynchronized(NetworkCommunicator networkPeer)
        {
            base.HandleNewClientAfterSynchronized(networkPeer);
            RLB.OnConnect(networkPeer.GetComponent<MissionPeer>());
            // Every new client starts with InitialGold.
            base.ChangeCurrentGoldForPeer(networkPeer.GetComponent<MissionPeer>(), InitialGold);
            // Gold is set on the MissionPeer and also through the client behavior, so the
            // representative's own gold matches it.
            GameModeBaseClient.OnGoldAmountChangedForRepresentative(networkPeer.GetComponent<RLBMissionRepresentative>(), InitialGold);
            // New clients start at InitialPoints, and the amount is broadcast to all synchronized
            // peers.
            ChangePointsForPeer(networkPeer, InitialPoints);

            // Replays every synchronized player's current points to the new client only, so it
            // sees the same totals as clients that connected earlier.
            foreach (MissionScoreboardSide side in _missionScoreboardComponent.Sides)
            {
                if (side != null)
                {
                    foreach (MissionPeer player in side.Players)
                    {
                        if (player.GetNetworkPeer() != null && player.GetNetworkPeer().IsSynchronized)
                        {
                            RLBMissionRepresentative currRepresentative = player.GetNetworkPeer().GetComponent<RLBMissionRepresentative>();
                            TransmissionUtils.sendMessageToClient(networkPeer, TransmissionUtils.RLBPointsUpdateMessage, player.GetNetworkPeer(), currRepresentative.Points);
                        }
                    }
                }
            }
        }

        public void ChangePointsForPeer(NetworkCommunicator networkPeer, int newAmount)
        {
            // Nothing changes for a peer whose connection is inactive: neither the broadcast nor
            // the stored points are updated.
            if (networkPeer.GetComponent<RLBMissionRepresentative>().Peer.Communicator.IsConnectionActive)
            {
                foreach (NetworkCommunicator communicator in GameNetwork.NetworkPeers)
                {
                    if (communicator.IsSynchronized)
                    {
                        // This message type carries another peer's points; the same type is used
                        // when replaying points to a newly synchronized client.
                        TransmissionUtils.sendMessageToClient(communicator, TransmissionUtils.RLBPointsUpdateMessage, networkPeer, newAmount);
                    }
                }
                // The stored points are updated after the broadcast, so later reads of Points see
                // the new value.
                networkPeer.GetComponent<RLBMissionRepresentative>().UpdatePoints(newAmount);
            }
        }

        public override void OnPeerChangedTeam(NetworkCommunicator peer, Team oldTeam, Team newTeam)
        {
            base.OnPeerChangedTeam(peer, oldTeam, newTeam);
            // Gold is reset only on a real change of team away from a side other than None; a
            // first join (null old team) or re-selecting the same team keeps the current gold.
            if (oldTeam != null && oldTeam != newTeam && oldTeam.Side != BattleSideEnum.None)
            {
                base.ChangeCurrentGoldForPeer(peer.GetComponent<MissionPeer>(), InitialGold);
            }
        }


        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            base.OnAgentRemoved(affectedAgent, affectorAgent, agentState, blow);
            // RLB.OnDie runs for every removal, before any check for null agents.
            RLB.OnDie(affectedAgent, affectorAgent);

            if (affectedAgent != null && affectorAgent != null && affectorAgent.MissionPeer != null)
            {
                // Killing a member of one's own team gives no point.
                if (affectedAgent.Team != affectorAgent.Team)
                {
                    NetworkCommunicator networkPeer = affectorAgent.MissionPeer.GetNetworkPeer();
                    ChangePointsForPeer(networkPeer, networkPeer.GetComponent<RLBMissionRepresentative>().Points + 1);
                }
            }
        }

        public override Team GetWinnerTeam()
        {
            if (RLB.once == false && Mission.Current.GetMissionBehavior<MissionMultiplayerRLB>().getScore(base.Mission.AttackerTeam) <= 0 && base.Mission.AttackerTeam.ActiveAgents.Count <= 0)
            {
                return base.Mission.DefenderTeam;
            }
            else if (RLB.once == false && Mission.Current.GetMissionBehavior<MissionMultiplayerRLB>().getScore(base.Mission.DefenderTeam) <= 0 && base.Mission.DefenderTeam.ActiveAgents.Count <= 0)
            {
                return base.Mission.AttackerTeam;
            }
            return null;

        }

        public bool IsPosNearFlag(Vec3 pos, Team team)
        {
            // Any team other than the attacker team, including null, uses the defender spawn
            // points.
            var spawnPoints = (team == Mission.Current.AttackerTeam ? _spawnPointsOfAttackers : _spawnPointsOfDefenders).ToList();

            for (int i = 0; i < spawnPoints.Count; i++)
            {
                // A squared distance below 1000 means within about 31.6 units of a spawn point;
                // e.g. a point 30 units away gives 900 and counts as near.
                if (pos.DistanceSquared(spawnPoints[i].GlobalPosition) < 1000)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
