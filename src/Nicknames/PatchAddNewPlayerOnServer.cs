/*
 * Prefix that, when UseNicknames is set, asks GetNicknameEndPoint for a nickname keyed by the
 * connecting player's PlayerId.Id2 and writes it into the connection name before the patched
 * method runs.
 */
using SwordMusketCommon.API;
using SwordMusketCommon.API.Endpoints;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TaleWorlds.MountAndBlade;
using TaleWorlds.PlayerServices;

namespace SwordMusketServer.Nicknames
{
    public class PatchAddNewPlayerOnServer
    {
        public static bool Prefix(
            ref PlayerConnectionInfo playerConnectionInfo,
            ref bool serverPeer,
            ref bool isAdmin)
        {
            // With nicknames disabled the connection info is left untouched.
            if (!Config.Get().UseNicknames) return true;


            PlayerId playerId = playerConnectionInfo.PlayerID;
            String steamId = playerId.Id2.ToString();

            var identityEndpoint = new GetNicknameEndPoint();

            identityEndpoint.SetArgs(new List<Tuple<String, String>>
            {
                Tuple.Create("steam", steamId),
            });
            identityEndpoint.Request();
            // With no response data the player's own name is kept, and either way the prefix
            // returns true, so the original method runs.
            if (identityEndpoint.response.data != null)
            {
                Identity? row = JsonConvert.DeserializeObject<Identity>(identityEndpoint.response.data);
                String name = row.nickname;
                // Because the parameter is passed by ref, the original method sees this nickname
                // in place of the connection name.
                playerConnectionInfo.Name = name;
            }


            return true;
        }
    }
}
