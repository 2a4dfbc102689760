/*
 * Stand-in for Photon (PUN, Realtime and ExitGames' Hashtable), the game's networking, which can't
 * be had here: the room this client is in and whether it is the master client, kept in memory and
 * set by whoever starts or joins a game; rooms keep their custom properties.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        // A missing key reads as null.
        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }
}

namespace Photon.Realtime
{
    public class Room
    {
        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>
        /// Merges the properties into the room's; the call is always accepted here.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (KeyValuePair<object, object> property in propertiesToSet) CustomProperties[property.Key] = property.Value;
            return true;
        }
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static Room CurrentRoom { get; set; }
        public static bool InRoom => CurrentRoom != null;
        public static bool IsMasterClient { get; set; }
    }

    public class PhotonView : UnityEngine.MonoBehaviour
    {
        private static int allocated;

        public int ViewID { get; } = ++allocated;
    }
}
