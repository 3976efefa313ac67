/*
 * Mission behavior that CommonBehaviourPatch places ahead of the default mission behaviors, tying
 * agent, hit, missile and client-join events to the server's shared features. Each created agent
 * gets a CommonAgentComponent, which is removed again on deletion. Every mission tick drives
 * BleedingAndHealing.BleedingTick. Hits pass through BleedingAndHealing.IsHit, and the result is
 * added to the attacker's CommonPeerComponent total, which CommonMethods then broadcasts. Missile
 * shots and hits are forwarded to AntiFooF. A newly synchronized client gets a
 * CommonPeerComponent, its player ID in chat and the server hotkeys, while late-synchronized
 * clients receive every peer's damage total; most other overrides only call the base.
 */
using System.ComponentModel;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Mission = TaleWorlds.MountAndBlade.Mission;

namespace SwordMusketServer.CommonBehaviourServer
{
    public class CommonBehaviour : MissionNetwork
    {
        /// <summary>
        /// Kept so the handler added in AfterStart can be removed in OnEndMission; it stays null
        /// when no MultiplayerRoundController is found.
        /// </summary>
        private IRoundComponent _roundComponent;

        public override void AfterAddTeam(Team team)
        {
            base.AfterAddTeam(team);
        }

        public override void AfterStart()
        {
            base.AfterStart();
            _roundComponent = null;
            // Any exception from the lookup is swallowed and leaves the field null, so the rest of
            // AfterStart still subscribes the mission events.
            try
            {
                // Only the MultiplayerRoundController type is searched for, even though the field
                // is typed as the IRoundComponent interface.
                _roundComponent = Mission.Current.GetMissionBehavior<MultiplayerRoundController>();
            }
            catch
            {
            }

            // OnEndMission tests the same condition before unsubscribing, so the two checks must
            // stay matched.
            if (GameNetwork.IsServerOrRecorder && _roundComponent != null)
            {
                _roundComponent.OnPostRoundEnded += OnPostRoundEnded;
            }

            // These mission events are subscribed with no condition, and OnEndMission removes the
            // same three handlers.
            Mission.Current.OnMissionReset += OnMissionReset;

            Mission.Current.OnItemDrop += OnItemDrop;
            Mission.Current.OnItemPickUp += OnItemPickUp;
        }

        public void OnPostRoundEnded()
        {
            
        }
        

        public void OnMissionReset(object sender, PropertyChangedEventArgs e)
        {
            
        }
        

        public override void EarlyStart()
        {
            base.EarlyStart();
        }

        public override void OnAddTeam(Team team)
        {
            base.OnAddTeam(team);
        }

        public override void OnAgentAlarmedStateChanged(Agent agent, Agent.AIStateFlag flag)
        {
            base.OnAgentAlarmedStateChanged(agent, flag);
        }

        public override void OnAgentBuild(Agent agent, Banner banner)
        {
            base.OnAgentBuild(agent, banner);
        }

        public override void OnAgentCreated(Agent agent)
        {
            base.OnAgentCreated(agent);
            // Other code reads bleeding, healing and timer state from this component; building it
            // reads Mission.Current.CurrentTime for its timers.
            agent.AddComponent(new CommonAgentComponent(agent));
        }

        public override void OnAgentDeleted(Agent affectedAgent)
        {
            base.OnAgentDeleted(affectedAgent);
            // The component added in OnAgentCreated is looked up and detached after the base
            // handler has run.
            CommonAgentComponent commonAgentComponent = affectedAgent.GetComponent<CommonAgentComponent>();
            affectedAgent.RemoveComponent(commonAgentComponent);
        }

        public override void OnAgentDismount(Agent agent)
        {
            base.OnAgentDismount(agent);
        }

        public override void OnAgentFleeing(Agent affectedAgent)
        {
            base.OnAgentFleeing(affectedAgent);
        }

        public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon,
            in Blow blow, in AttackCollisionData attackCollisionData)
        {
            base.OnAgentHit(affectedAgent, affectorAgent, affectorWeapon, blow, attackCollisionData);
            // IsHit gets the blow's raw inflicted damage and returns the figure that is credited
            // to the attacker below, which may differ from the blow's own value.
            int damage = BleedingAndHealing.IsHit(affectedAgent, affectorAgent, affectorWeapon, blow.InflictedDamage);
            // Damage counts only for player-controlled attackers hitting someone else on another
            // team, and only when it is positive; a hit with no attacker, such as a fall, counts
            // for no one. The MissionPeer must carry a CommonPeerComponent, which is added after
            // client sync.
            if (affectorAgent != null && !affectorAgent.IsAIControlled && affectedAgent != affectorAgent
                                              && affectorAgent.Team != affectedAgent.Team && damage > 0)
            {
                // The total only grows here, and nothing in this class resets it. Example: a
                // stored 120 plus a hit worth 35 becomes 155.
                affectorAgent.MissionPeer.GetComponent<CommonPeerComponent>().damageDealt += damage;
                // The full new total, 155 in that example, is sent rather than the 35 increment;
                // nothing goes out if the attacker's own peer is not synchronized.
                CommonMethods.SendDamageDealtToAll(affectorAgent.MissionPeer.GetNetworkPeer(),
                    affectorAgent.MissionPeer.GetComponent<CommonPeerComponent>().damageDealt);
            }
        }

        public override void OnAgentInteraction(Agent userAgent, Agent agent)
        {
            base.OnAgentInteraction(userAgent, agent);
        }

        public override void OnAgentMount(Agent agent)
        {
            base.OnAgentMount(agent);
        }

        public override void OnAgentPanicked(Agent affectedAgent)
        {
            base.OnAgentPanicked(affectedAgent);
        }

        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState,
            KillingBlow blow)
        {
            base.OnAgentRemoved(affectedAgent, affectorAgent, agentState, blow);
        }

        public override void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position,
            Vec3 velocity,
            Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
        {
            base.OnAgentShootMissile(shooterAgent, weaponIndex, position, velocity, orientation, hasRigidBody,
                forcedMissileIndex);
            // AntiFooF sees every missile shot, AI agents' included, because nothing is filtered
            // before forwarding.
            AntiFooF.OnAgentShootMissile(shooterAgent, weaponIndex, position, velocity, orientation, hasRigidBody,
                forcedMissileIndex);
        }


        public override void OnAgentTeamChanged(Team prevTeam, Team newTeam, Agent agent)
        {
            base.OnAgentTeamChanged(prevTeam, newTeam, agent);
        }

        public override void OnAssignPlayerAsSergeantOfFormation(Agent agent)
        {
            base.OnAssignPlayerAsSergeantOfFormation(agent);
        }

        public override void OnClearScene()
        {
            base.OnClearScene();
        }

        public override void OnCreated()
        {
            base.OnCreated();
        }

        public override void OnEarlyAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState,
            KillingBlow blow)
        {
            base.OnEarlyAgentRemoved(affectedAgent, affectorAgent, agentState, blow);
        }

        public override void OnEntityRemoved(GameEntity entity)
        {
            base.OnEntityRemoved(entity);
        }


        public override void OnFocusGained(Agent agent, IFocusable focusableObject, bool isInteractable)
        {
            base.OnFocusGained(agent, focusableObject, isInteractable);
        }

        public override void OnFocusLost(Agent agent, IFocusable focusableObject)
        {
            base.OnFocusLost(agent, focusableObject);
        }

        public void OnItemDrop(Agent agent, SpawnedItemEntity item)
        {
        }

        public void OnItemPickUp(Agent agent, SpawnedItemEntity item)
        {
        }

        public override void OnMissileCollisionReaction(Mission.MissileCollisionReaction collisionReaction,
            Agent attackerAgent, Agent attachedAgent,
            sbyte attachedBoneIndex)
        {
            base.OnMissileCollisionReaction(collisionReaction, attackerAgent, attachedAgent, attachedBoneIndex);
        }

        public override void OnMissileHit(Agent attacker, Agent victim, bool isCanceled, AttackCollisionData collisionData)
        {
            base.OnMissileHit(attacker, victim, isCanceled, collisionData);
            // Canceled hits are forwarded too; isCanceled is passed through for AntiFooF to
            // handle.
            AntiFooF.OnMissileHit(attacker, victim, isCanceled, collisionData);
        }

        public override void OnMissionStateActivated()
        {
            base.OnMissionStateActivated();
        }

        public override void OnMissionStateDeactivated()
        {
            base.OnMissionStateDeactivated();
        }

        public override void OnMissionModeChange(MissionMode oldMissionMode, bool atStart)
        {
            base.OnMissionModeChange(oldMissionMode, atStart);
        }

        public override void OnMissionScreenPreLoad()
        {
            base.OnMissionScreenPreLoad();
        }

        public override void OnMissionTick(float dt)
        {
            base.OnMissionTick(dt);
            // Bleeding advances once per mission tick, and dt is not passed on to BleedingTick.
            BleedingAndHealing.BleedingTick();
        }

        public override void OnObjectStoppedBeingUsed(Agent userAgent, UsableMissionObject usedObject)
        {
            base.OnObjectStoppedBeingUsed(userAgent, usedObject);
        }

        public override void OnObjectUsed(Agent userAgent, UsableMissionObject usedObject)
        {
            base.OnObjectUsed(userAgent, usedObject);
        }

        public override void OnPreDisplayMissionTick(float dt)
        {
            base.OnPreDisplayMissionTick(dt);
        }

        public override void OnPreMissionTick(float dt)
        {
            base.OnPreMissionTick(dt);
        }

        public override void OnRegisterBlow(Agent attacker, Agent victim, GameEntity realHitEntity, Blow b,
            ref AttackCollisionData collisionData,
            in MissionWeapon attackerWeapon)
        {
            base.OnRegisterBlow(attacker, victim, realHitEntity, b, ref collisionData, attackerWeapon);
        }

        public override void OnScoreHit(Agent affectedAgent, Agent affectorAgent, WeaponComponentData attackerWeapon,
            bool isBlocked, bool isSiegeEngineHit, in Blow blow, in AttackCollisionData collisionData, float damagedHp,
            float hitDistance, float shotDifficulty)
        {
            base.OnScoreHit(affectedAgent, affectorAgent, attackerWeapon, isBlocked, isSiegeEngineHit, blow,
                collisionData, damagedHp, hitDistance, shotDifficulty);
        }

        protected override void OnEndMission()
        {
            base.OnEndMission();
            // Mirrors the AfterStart subscriptions, so Mission.Current must still be set when the
            // mission ends.
            if (GameNetwork.IsServerOrRecorder && _roundComponent != null)
            {
                _roundComponent.OnPostRoundEnded -= OnPostRoundEnded;
            }

            Mission.Current.OnMissionReset -= OnMissionReset;
            Mission.Current.OnItemDrop -= OnItemDrop;
            Mission.Current.OnItemPickUp -= OnItemPickUp;
        }
        protected override void OnAgentControllerChanged(Agent agent, Agent.ControllerType oldController)
        {
            base.OnAgentControllerChanged(agent, oldController);
        }

        protected override void OnObjectDisabled(DestructableComponent destructionComponent)
        {
            base.OnObjectDisabled(destructionComponent);
        }

        public override void OnAfterMissionCreated()
        {
            base.OnAfterMissionCreated();
        }

        public override void OnBehaviorInitialize()
        {
            base.OnBehaviorInitialize();
        }

        public override void OnPlayerConnectedToServer(NetworkCommunicator networkPeer)
        {
            base.OnPlayerConnectedToServer(networkPeer);
        }

        public override void OnPlayerDisconnectedFromServer(NetworkCommunicator networkPeer)
        {
            base.OnPlayerDisconnectedFromServer(networkPeer);
        }

        public override void OnRemoveBehavior()
        {
            base.OnRemoveBehavior();
        }

        protected override void AddRemoveMessageHandlers(GameNetwork.NetworkMessageHandlerRegistererContainer registerer)
        {
            base.AddRemoveMessageHandlers(registerer);
        }

        protected override void HandleEarlyNewClientAfterLoadingFinished(NetworkCommunicator networkPeer)
        {
            base.HandleEarlyNewClientAfterLoadingFinished(networkPeer);
        }

        protected override void HandleEarlyPlayerDisconnect(NetworkCommunicator networkPeer)
        {
            base.HandleEarlyPlayerDisconnect(networkPeer);
        }

        protected override void HandleLateNewClientAfterLoadingFinished(NetworkCommunicator networkPeer)
        {
            base.HandleLateNewClientAfterLoadingFinished(networkPeer);
        }

        protected override void HandleLateNewClientAfterSynchronized(NetworkCommunicator networkPeer)
        {
            base.HandleLateNewClientAfterSynchronized(networkPeer);
            // The client is sent the current total of each synchronized peer with positive damage,
            // itself included; zero totals are skipped.
            CommonMethods.SetAllDamageDealt(networkPeer);
        }

        protected override void HandleNewClientAfterLoadingFinished(NetworkCommunicator networkPeer)
        {
            base.HandleNewClientAfterLoadingFinished(networkPeer);
        }

        protected override void HandleNewClientAfterSynchronized(NetworkCommunicator networkPeer)
        {
            base.HandleNewClientAfterSynchronized(networkPeer);
            // OnAgentHit and SetAllDamageDealt read damageDealt from this component, so it has to
            // exist before this peer deals damage or another client finishes syncing.
            networkPeer.AddComponent<CommonPeerComponent>();
            // The ID goes only to this peer; the colour string is passed to the client as given.
            CommonMethods.SendChatMessageToPeer(networkPeer, "Your PlayerID: " + networkPeer.PlayerConnectionInfo.PlayerID.ToString(), "#FFFFFFFF");
            // Each hotkey is registered with its own message, so an empty hotkey set sends
            // nothing.
            foreach (int key in ServerHotkeys.Hotkeys)
            {
                CommonMethods.RegisterKeyOnClient(networkPeer, key);
            }

        }

        protected override void HandleNewClientConnect(PlayerConnectionInfo clientConnectionInfo)
        {
            base.HandleNewClientConnect(clientConnectionInfo);
        }

        protected override void HandlePlayerDisconnect(NetworkCommunicator networkPeer)
        {
            base.HandlePlayerDisconnect(networkPeer);
        }

        protected override void OnUdpNetworkHandlerClose()
        {
            base.OnUdpNetworkHandlerClose();
        }

        protected override void OnUdpNetworkHandlerTick()
        {
            base.OnUdpNetworkHandlerTick();
        }
    }
}
