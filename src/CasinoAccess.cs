using Jotunn.Managers;
using UnityEngine;

namespace NorvaDor
{
    /// <summary>
    /// Who is an Admin, for the parts of the casino that matter in a shared world.<para/>
    /// The <see cref="CasinoStake"/>s are everyone's money and every player's live games sit in the same bowls, so wiping them or changing the limits has to be someone's to do. A player's own coins are theirs and not asked about.
    /// </summary>
    internal static class CasinoAccess
    {
        /// <summary>
        /// This computer's player is an Admin. Always true on a single player world, where it is nobody else's to do either.
        /// </summary>
        public static bool LocalIsAdmin => SynchronizationManager.Instance != null && SynchronizationManager.Instance.PlayerIsAdmin;

        /// <summary>
        /// The player on a connection is an Admin. Only the server keeps the admin list, so elsewhere only this computer's own player is known to be one.
        /// </summary>
        public static bool PeerIsAdmin(long peer)
        {
            if (peer == ZNet.GetUID())
            {
                return LocalIsAdmin;
            }
            ZNetPeer other = ZNet.instance != null && ZNet.instance.IsServer() ? ZNet.instance.GetPeer(peer) : null;
            return other != null && other.m_socket != null && ZNet.instance.IsAdmin(other.m_socket.GetHostName());
        }

        /// <summary>
        /// The Valheim player id of the player on a connection, 0 if there is none
        /// </summary>
        public static long PlayerIdOfPeer(long peer)
        {
            foreach (Player player in Player.GetAllPlayers())
            {
                ZNetView view = player != null ? player.GetComponent<ZNetView>() : null;
                if (view != null && view.IsValid() && view.GetZDO().GetOwner() == peer)
                {
                    return player.GetPlayerID();
                }
            }
            return 0;
        }
    }
}
