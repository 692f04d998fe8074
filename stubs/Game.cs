/*
 * Stand-in for the game and its network library, as RigLib calls them: rigs, their players and
 * network views, the rig list, the local rig, ropes, and Photon's room and players. The rig's
 * photonView, netView and currentRopeSwing stay non-public, as RigLib reads them by name.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;

public class VRRig : MonoBehaviour
{
    public NetPlayer Creator { get; set; }
    public bool isOfflineVRRig;
    public Renderer mainSkin;
#pragma warning disable CS0169, CS0649
    Photon.Pun.PhotonView photonView;
    NetworkView netView;
    GorillaLocomotion.Gameplay.GorillaRopeSwing currentRopeSwing;
#pragma warning restore CS0169, CS0649
}

public class NetPlayer
{
    readonly Player player;

    NetPlayer(Player player) => this.player = player;

    public Player GetPlayerRef() => player;

    /// <summary>
    /// Each player has one NetPlayer.
    /// </summary>
    public static explicit operator NetPlayer(Player p) => p == null ? null : p.netPlayer ?? (p.netPlayer = new NetPlayer(p));
}

public class NetworkView : MonoBehaviour { }

public class GorillaGameManager
{
    public static GorillaGameManager instance { get; } = new GorillaGameManager();

    public VRRig FindPlayerVRRig(Player player) =>
        GorillaParent.instance.vrrigs.FirstOrDefault(r => r.Creator != null && r.Creator.GetPlayerRef() == player);
}

public class GorillaParent
{
    public static GorillaParent instance { get; } = new GorillaParent();

    public List<VRRig> vrrigs = new List<VRRig>();
}

public class GorillaTagger
{
    public static GorillaTagger Instance { get; } = new GorillaTagger();

    public VRRig offlineVRRig;
}

namespace GorillaLocomotion.Gameplay
{
    public class GorillaRopeSwing : MonoBehaviour { }
}

namespace GorillaNetworking
{
    public class GorillaComputer : MonoBehaviour { }
}

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour { }
}

namespace Photon.Realtime
{
    public class Player
    {
        internal NetPlayer netPlayer;

        public Player(bool isLocal) => IsLocal = isLocal;

        public bool IsLocal { get; }
    }
}

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        public Player Owner { get; set; }
    }

    public static class PhotonNetwork
    {
        public static bool InRoom { get; set; }

        public static Player[] PlayerList { get; set; } = new Player[0];

        public static Player[] PlayerListOthers => PlayerList.Where(p => !p.IsLocal).ToArray();
    }
}
