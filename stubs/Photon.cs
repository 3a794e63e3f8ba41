// Stand-in for Photon PUN: the members the mod calls. An RPC runs at once on the view's GameObject.
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool OfflineMode, IsMasterClient;
        /// <summary>
        /// Local unscaled time here; PUN gives the shared server time.
        /// </summary>
        public static double Time => UnityEngine.Time.unscaledTime;
    }

    public enum RpcTarget { All }
    public class PunRPC : Attribute { }
    public class PhotonView : Component
    {
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (var c in gameObject.Components)
                c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.IsDefined(typeof(PunRPC)))?.Invoke(c, parameters);
        }
    }

    public interface IPunObservable { void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info); }
    public class PhotonStream { }
    public struct PhotonMessageInfo { }
}

// Only so that the mod's usings resolve.
namespace Photon.Realtime { public class Player { } }
namespace ExitGames.Client.Photon { public class Hashtable { } }
