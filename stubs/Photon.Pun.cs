// Stand-in for the Photon PUN network with one client in the room: an RPC to all reaches only this
// program's own copy of the object.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool IsMasterClient { get; set; }
    }

    public enum RpcTarget { All }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPC : Attribute
    {
    }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>Calls the [PunRPC] method of that name on each component of this view's GameObject.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                var method = FindMethod(behaviour.GetType(), methodName);
                if (method?.GetCustomAttribute<PunRPC>() != null)
                    method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, parameters, null);
            }
        }
    }
}
