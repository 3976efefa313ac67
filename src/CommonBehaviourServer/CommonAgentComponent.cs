/*
 * Per-agent state that CommonBehaviour attaches to each agent it sees created: a ranged-damage
 * flag, voice and surrender timers, and bleeding and healing fields.
 */
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.CommonBehaviourServer
{
    public class CommonAgentComponent : AgentComponent
    {
        public bool RangedDamage = true;
        /// <summary>
        /// Both timers start at the mission time when the component is built, lasting 15 and 5
        /// seconds, so Mission.Current must be set at that moment.
        /// </summary>
        public Timer VoiceTimer = new(Mission.Current.CurrentTime, 15f);
        public Timer SurrenderTimer = new(Mission.Current.CurrentTime, 5f);
        public CommonAgentComponent(Agent agent) : base(agent)
        {
            healed = 0f;
        }

        public bool isBleeding = false;
        public Agent bleedingAttacker;
        public float healed;
    }
}
