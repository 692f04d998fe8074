/*
 * Maps between a player, their avatar rig and that rig's network views, mostly by reading private
 * rig fields through Harmony's Traverse reflection helper. Player-to-rig lookups go through the
 * game manager, and rig-to-player lookups go through the rig's photon view owner or its Creator.
 * GetValidRigs walks the rig parent's list and returns a shared static list. Rope and cooldown
 * state are read straight from a given rig. GetRandomPlayer picks from Photon's room player lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;
using GorillaLocomotion;
using GorillaLocomotion.Gameplay;
using GorillaNetworking;
using Photon.Realtime;
using Photon.Pun;
using Photon;
using TMPro;

namespace Pelrotro.Libraries
{
    internal class RigLib : MonoBehaviour
    {
        // Any VRRig to Photon View!
        public static PhotonView rig2view(VRRig rig)
        {
            // Traverse reads the non-public field named "photonView" by reflection, so this only
            // works while VRRig keeps a field of exactly that name and type.
            return Traverse.Create(rig).Field("photonView").GetValue<PhotonView>();
        }

        // Any VRRig to NetPlayer!
        public static NetPlayer GetPlayerFromVRRig(VRRig rig)
        {
            return rig.Creator;
        }
        // Any VRRig to NetworkView!
        public static NetworkView GetNetworkViewFromVRRig(VRRig rig)
        {
            return Traverse.Create(rig).Field("netView").GetValue<NetworkView>();
        }

        // Any Player to VRRig!
        public static VRRig GetRigFromPlayer(Player p)
        {
            return GorillaGameManager.instance.FindPlayerVRRig(p);
        }

        // Any VRRig to Photon View!
        public static PhotonView GetPhotonViewFromVRRig(VRRig rig)
        {
            return Traverse.Create(rig).Field("photonView").GetValue<PhotonView>();
        }

        // Any VRRig to Photon View!
        public static PhotonView VRRigToPhotonView(VRRig rig)
        {
            return Traverse.Create(rig).Field("photonView").GetValue<PhotonView>();
        }

        // Any Player to Photon View!
        public static PhotonView GetViewFromPlayer(Player p)
        {
            // Chains the game manager's rig lookup into rig2view, so the player must already have
            // a rig for a view to come back.
            return rig2view(GorillaGameManager.instance.FindPlayerVRRig(p));
        }

        // Gets a list of every other player's VRRig!
        static List<VRRig> validRigs = new List<VRRig>();
        public static List<VRRig> GetValidRigs()
        {
            validRigs.Clear();
            foreach (VRRig rig in GorillaParent.instance.vrrigs)
            {
                // The local offline rig is always skipped, and the middle clause then reduces to
                // PhotonNetwork.InRoom. Outside a room the list comes back empty.
                if (!rig.isOfflineVRRig && (PhotonNetwork.InRoom || rig.isOfflineVRRig) && rig != null)
                {
                    validRigs.Add(rig);
                }
            }
            return validRigs;
        }

        // Gets your offline rig!
        public static VRRig GetOwnVRRig()
        {
            return GorillaTagger.Instance.offlineVRRig;
        }

        // Any Player to VRRig!
        public static VRRig GetVRRigFromPlayer(Player p)
        {
            return GorillaGameManager.instance.FindPlayerVRRig(p);
        }

        // Any VRRig to Photon View!
        public static PhotonView GetViewFromRig(VRRig rig)
        {
            return rig2view(rig);
        }

        // Any VRRig to Player!
        public static Player GetPlayerFromRig(VRRig rig)
        {
            // The player is taken from the PhotonView's Owner, not from the rig's Creator as in
            // GetPlayerFromVRRig.
            return rig2view(rig).Owner;
        }

        public static GorillaRopeSwing GetPlayersRope(VRRig rig)
        {
            // Reads the rig's non-public currentRopeSwing field by name.
            return Traverse.Create(rig).Field("currentRopeSwing").GetValue<GorillaRopeSwing>();
        }

        public static bool battleIsOnCooldown(VRRig rig)
        {
            // Cooldown is inferred only from the skin material's name containing the lowercase
            // substring "hit".
            return rig.mainSkin.material.name.Contains("hit");
        }

        // Any NetPlayer to Player!
        public static Player NetPlayerToPlayer(NetPlayer p)
        {
            return p.GetPlayerRef();
        }

        // Any Player to NetPlayer!
        public static NetPlayer PlayerToNetPlayer(Player p)
        {
            return (NetPlayer)p;
        }

        // Gets a random player, if includeSelf is true, it will include ownself. Do not use in a loop. :>
        public static Player GetRandomPlayer(bool includeSelf)
        {
            if (includeSelf)
            {
                if (PhotonNetwork.PlayerList.Length == 0)
                {
                    return null;
                }
                // The integer overload of Random.Range excludes its maximum, so the index runs
                // from 0 to Length - 1.
                Player p = PhotonNetwork.PlayerList[UnityEngine.Random.Range(0, PhotonNetwork.PlayerList.Length)];
                if (p != null)
                {
                    return p;
                }
                else
                {
                    // A null entry triggers a fresh random pick through recursion rather than a
                    // scan.
                    return GetRandomPlayer(includeSelf);
                }
            }
            else
            {
                // PlayerListOthers leaves out the local player, which is how includeSelf false
                // excludes you.
                if (PhotonNetwork.PlayerListOthers.Length == 0)
                {
                    return null;
                }
                Player p = PhotonNetwork.PlayerListOthers[UnityEngine.Random.Range(0, PhotonNetwork.PlayerListOthers.Length)];
                if (p != null)
                {
                    return p;
                }
                else
                {
                    return GetRandomPlayer(includeSelf);
                }
            }
        }
    }
}
