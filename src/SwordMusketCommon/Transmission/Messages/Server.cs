/*
 * Defines the module's server-to-client messages, built the same way as the client-to-server ones
 * and with matching shapes. An int Type leads every message, so one handler can tell message kinds
 * apart before using the payload. The server fills a message through the public constructor. The
 * networking base calls OnWrite to serialize it, and on the client it calls OnRead to fill an
 * instance made with the private constructor. Field order is the contract: each OnRead mirrors its
 * OnWrite line for line, and a single valid flag records whether every read worked.
 */
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Network.Messages;

namespace SwordMusketCommon.Transmission.Messages.Server
{
    // The module's messages that the server sends to a client: a type code and a payload of one shape,
    // each field written to the wire and read back in the same order.

    public sealed class Send1IntToClient : GameNetworkMessage
    {
        /// <summary>
        /// The private constructor leaves Type and Int1 at zero until OnRead assigns them.
        /// </summary>
        private Send1IntToClient()
        {
        }

        /// <summary>
        /// The sending side: new Send1IntToClient(4, 10) writes 4 and then 10.
        /// </summary>
        public Send1IntToClient(int type, int int1)
        {
            Type = type;
            Int1 = int1;
        }

        /// <summary>
        /// The private setters keep the values fixed after construction or reading.
        /// </summary>
        public int Type { get; private set; }

        public int Int1 { get; private set; }

        protected override bool OnRead()
        {
            // valid is shared by reference across the reads. Because the reads do not stop at a
            // failure, a false result means some field, not necessarily the last one, could not be
            // read.
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            Int1 = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            // The write order is Type and then Int1, which is what OnRead expects.
            WriteIntToPacket(Type);
            WriteIntToPacket(Int1);
        }
    }

    /// <summary>
    /// This message has two payload ints. For example, (1, 20, 30) is read back as Type 1, Int1 20
    /// and Int2 30.
    /// </summary>
    public sealed class Send2IntToClient : GameNetworkMessage
    {
        private Send2IntToClient()
        {
        }

        public Send2IntToClient(int type, int int1, int int2)
        {
            Type = type;
            Int1 = int1;
            Int2 = int2;
        }

        public int Type { get; private set; }

        public int Int1 { get; private set; }

        public int Int2 { get; private set; }

        protected override bool OnRead()
        {
            // The three reads run in the same order as the three writes below.
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            Int1 = ReadIntFromPacket(ref valid);
            Int2 = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            // Keep this order in step with OnRead when adding or removing a field.
            WriteIntToPacket(Type);
            WriteIntToPacket(Int1);
            WriteIntToPacket(Int2);
        }
    }

    /// <summary>
    /// Three payload ints follow Type.
    /// </summary>
    public sealed class Send3IntToClient : GameNetworkMessage
    {
        private Send3IntToClient()
        {
        }

        public Send3IntToClient(int type, int int1, int int2, int int3)
        {
            Type = type;
            Int1 = int1;
            Int2 = int2;
            Int3 = int3;
        }

        public int Type { get; private set; }

        public int Int1 { get; private set; }

        public int Int2 { get; private set; }

        public int Int3 { get; private set; }

        protected override bool OnRead()
        {
            // Each of the four reads can clear the flag, and the result reports whether all of
            // them worked.
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            Int1 = ReadIntFromPacket(ref valid);
            Int2 = ReadIntFromPacket(ref valid);
            Int3 = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteIntToPacket(Type);
            WriteIntToPacket(Int1);
            WriteIntToPacket(Int2);
            WriteIntToPacket(Int3);
        }
    }

    /// <summary>
    /// Four payload ints follow Type, making five ints on the wire.
    /// </summary>
    public sealed class Send4IntToClient : GameNetworkMessage
    {
        private Send4IntToClient()
        {
        }

        public Send4IntToClient(int type, int int1, int int2, int int3, int int4)
        {
            Type = type;
            Int1 = int1;
            Int2 = int2;
            Int3 = int3;
            Int4 = int4;
        }

        public int Type { get; private set; }

        public int Int1 { get; private set; }

        public int Int2 { get; private set; }

        public int Int3 { get; private set; }

        public int Int4 { get; private set; }

        protected override bool OnRead()
        {
            // The reads run in the order Type, Int1, Int2, Int3, Int4, the same order in which
            // OnWrite writes them.
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            Int1 = ReadIntFromPacket(ref valid);
            Int2 = ReadIntFromPacket(ref valid);
            Int3 = ReadIntFromPacket(ref valid);
            Int4 = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteIntToPacket(Type);
            WriteIntToPacket(Int1);
            WriteIntToPacket(Int2);
            WriteIntToPacket(Int3);
            WriteIntToPacket(Int4);
        }
    }

    /// <summary>
    /// Five payload ints follow Type, making six ints on the wire.
    /// </summary>
    public sealed class Send5IntToClient : GameNetworkMessage
    {
        private Send5IntToClient()
        {
        }

        public Send5IntToClient(int type, int int1, int int2, int int3, int int4, int int5)
        {
            Type = type;
            Int1 = int1;
            Int2 = int2;
            Int3 = int3;
            Int4 = int4;
            Int5 = int5;
        }

        public int Type { get; private set; }

        public int Int1 { get; private set; }

        public int Int2 { get; private set; }

        public int Int3 { get; private set; }

        public int Int4 { get; private set; }

        public int Int5 { get; private set; }

        protected override bool OnRead()
        {
            // A short packet clears the flag at the first missing int, and the remaining fields
            // keep whatever the reads returned.
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            Int1 = ReadIntFromPacket(ref valid);
            Int2 = ReadIntFromPacket(ref valid);
            Int3 = ReadIntFromPacket(ref valid);
            Int4 = ReadIntFromPacket(ref valid);
            Int5 = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteIntToPacket(Type);
            WriteIntToPacket(Int1);
            WriteIntToPacket(Int2);
            WriteIntToPacket(Int3);
            WriteIntToPacket(Int4);
            WriteIntToPacket(Int5);
        }
    }

    /// <summary>
    /// One string follows Type, through the packet's string reader and writer.
    /// </summary>
    public sealed class Send1StringToClient : GameNetworkMessage
    {
        private Send1StringToClient()
        {
        }

        public Send1StringToClient(int type, string string1)
        {
            Type = type;
            String1 = string1;
        }

        public int Type { get; private set; }

        public string String1 { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            // The string is read after Type, matching OnWrite.
            String1 = ReadStringFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteIntToPacket(Type);
            WriteStringToPacket(String1);
        }
    }

    /// <summary>
    /// Two strings follow Type, with String1 before String2.
    /// </summary>
    public sealed class Send2StringToClient : GameNetworkMessage
    {
        private Send2StringToClient()
        {
        }

        public Send2StringToClient(int type, string string1, string string2)
        {
            Type = type;
            String1 = string1;
            String2 = string2;
        }

        public int Type { get; private set; }

        public string String1 { get; private set; }

        public string String2 { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            // Swapping these two reads without swapping the writes would deliver the strings
            // exchanged, with valid still true.
            String1 = ReadStringFromPacket(ref valid);
            String2 = ReadStringFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteIntToPacket(Type);
            WriteStringToPacket(String1);
            WriteStringToPacket(String2);
        }
    }

    /// <summary>
    /// Here the string comes before the int on the wire.
    /// </summary>
    public sealed class Send1String1IntToClient : GameNetworkMessage
    {
        private Send1String1IntToClient()
        {
        }

        public Send1String1IntToClient(int type, string string1, int int1)
        {
            Type = type;
            String1 = string1;
            Int1 = int1;
        }

        public int Type { get; private set; }

        public string String1 { get; private set; }

        public int Int1 { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            String1 = ReadStringFromPacket(ref valid);
            // Int1 is the last read because OnWrite writes it after String1.
            Int1 = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteIntToPacket(Type);
            WriteStringToPacket(String1);
            WriteIntToPacket(Int1);
        }
    }

    /// <summary>
    /// Two strings are followed by one int, four fields including Type.
    /// </summary>
    public sealed class Send2String1IntToClient : GameNetworkMessage
    {
        private Send2String1IntToClient()
        {
        }

        public Send2String1IntToClient(int type, string string1, string string2, int int1)
        {
            Type = type;
            String1 = string1;
            String2 = string2;
            Int1 = int1;
        }

        public int Type { get; private set; }

        public string String1 { get; private set; }

        public string String2 { get; private set; }

        public int Int1 { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            String1 = ReadStringFromPacket(ref valid);
            String2 = ReadStringFromPacket(ref valid);
            // The int closes the message, as the last write in OnWrite does.
            Int1 = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteIntToPacket(Type);
            WriteStringToPacket(String1);
            WriteStringToPacket(String2);
            WriteIntToPacket(Int1);
        }
    }

    /// <summary>
    /// Sends an agent as a reference, which the client resolves back to an Agent with the matching
    /// read.
    /// </summary>
    public sealed class Send1Agent1IntToClient : GameNetworkMessage
    {
        private Send1Agent1IntToClient()
        {
        }

        public Send1Agent1IntToClient(int type, Agent agent1, int int1)
        {
            Type = type;
            Agent1 = agent1;
            Int1 = int1;
        }

        public int Type { get; private set; }

        public Agent Agent1 { get; private set; }

        public int Int1 { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            // The agent reference sits between Type and Int1, in the same place as in OnWrite.
            Agent1 = ReadAgentReferenceFromPacket(ref valid);
            Int1 = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteIntToPacket(Type);
            WriteAgentReferenceToPacket(Agent1);
            WriteIntToPacket(Int1);
        }
    }

    /// <summary>
    /// Carries a mission object by reference, together with an int.
    /// </summary>
    public sealed class Send1SynchedMissionObject1IntToClient : GameNetworkMessage
    {
        private Send1SynchedMissionObject1IntToClient()
        {
        }

        public Send1SynchedMissionObject1IntToClient(int type, SynchedMissionObject object1, int int1)
        {
            Type = type;
            SynchedMissionObject1 = object1;
            Int1 = int1;
        }

        public int Type { get; private set; }

        public SynchedMissionObject SynchedMissionObject1 { get; private set; }

        public int Int1 { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            // The cast with as turns a referenced object of any other kind into null without
            // clearing valid, so a handler has to allow for a null SynchedMissionObject1.
            SynchedMissionObject1 = ReadMissionObjectReferenceFromPacket(ref valid) as SynchedMissionObject;
            Int1 = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteIntToPacket(Type);
            WriteMissionObjectReferenceToPacket(SynchedMissionObject1);
            WriteIntToPacket(Int1);
        }
    }

    /// <summary>
    /// Carries a peer by reference, together with an int.
    /// </summary>
    public sealed class Send1NetworkPeer1IntToClient : GameNetworkMessage
    {
        private Send1NetworkPeer1IntToClient()
        {
        }

        public Send1NetworkPeer1IntToClient(int type, NetworkCommunicator networkPeer1, int int1)
        {
            Type = type;
            NetworkPeer1 = networkPeer1;
            Int1 = int1;
        }

        public int Type { get; private set; }

        public NetworkCommunicator NetworkPeer1 { get; private set; }

        public int Int1 { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            Type = ReadIntFromPacket(ref valid);
            // The peer reference is resolved to a NetworkCommunicator between the Type and Int1
            // reads, mirroring OnWrite.
            NetworkPeer1 = ReadNetworkPeerReferenceFromPacket(ref valid);
            Int1 = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteIntToPacket(Type);
            WriteNetworkPeerReferenceToPacket(NetworkPeer1);
            WriteIntToPacket(Int1);
        }
    }
}
