/*
 * Holds a per-peer damage total that CommonBehaviour increments and CommonMethods sends to
 * clients.
 */
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.CommonBehaviourServer
{
    public class CommonPeerComponent : TaleWorlds.Core.PeerComponent
    {
        public int damageDealt;
    }
}
