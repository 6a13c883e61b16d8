// Stand-in for the Steamworks.NET client API, written from the game's calls: callbacks and call
// results, held in a registry and delivered synchronously inside SteamAPI.RunCallbacks.

using System;
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// A handler for every callback of type T. The registry holds them until SteamAPI.Shutdown,
    /// so one the game lets go of still gets its callbacks here.
    /// </summary>
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate m_Func;

        public Callback(DispatchDelegate func)
        {
            m_Func = func;
            CallbackDispatcher.Register(this);
        }

        internal void Dispatch(T param)
        {
            m_Func(param);
        }
    }

    /// <summary>
    /// A handler for the answer to one asynchronous call. The registry holds each until its answer
    /// has been delivered, so one the game lets go of still gets its answer here.
    /// </summary>
    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private readonly APIDispatchDelegate m_Func;

        public CallResult(APIDispatchDelegate func, SteamAPICall_t hAPICall)
        {
            m_Func = func;
            CallbackDispatcher.Register(this, hAPICall);
        }

        internal void Dispatch(T param, bool bIOFailure)
        {
            m_Func(param, bIOFailure);
        }
    }

    /// <summary>
    /// The registry of handlers and the queue of answers waiting for RunCallbacks.
    /// </summary>
    internal static class CallbackDispatcher
    {
        /// <summary>
        /// Guards the registry, the queue and SteamUserStats' boards: Steam takes calls from any
        /// thread, also while the game thread runs RunCallbacks.
        /// </summary>
        internal static readonly object Sync = new object();
        private static readonly List<object> s_Callbacks = new List<object>();
        private static readonly Dictionary<ulong, object> s_CallResults = new Dictionary<ulong, object>();
        private static readonly List<Action> s_Pending = new List<Action>();
        private static ulong s_LastCall;

        internal static void Register<T>(Callback<T> callback) where T : struct
        {
            lock (Sync)
            {
                s_Callbacks.Add(callback);
            }
        }

        internal static void Register<T>(CallResult<T> callResult, SteamAPICall_t hAPICall) where T : struct
        {
            lock (Sync)
            {
                s_CallResults[hAPICall.m_SteamAPICall] = callResult;
            }
        }

        /// <summary>
        /// Queues a callback for every handler of its type registered when it is delivered.
        /// </summary>
        internal static void Post<T>(T param) where T : struct
        {
            lock (Sync)
            {
                s_Pending.Add(() =>
                {
                    // A copy, so a handler that registers another does not break the loop.
                    object[] callbacks;
                    lock (Sync)
                    {
                        callbacks = s_Callbacks.ToArray();
                    }
                    foreach (object callback in callbacks)
                    {
                        (callback as Callback<T>)?.Dispatch(param);
                    }
                });
            }
        }

        /// <summary>
        /// Queues the answer to a new asynchronous call and returns its handle. The game registers
        /// its CallResult after the call returns, so an answer whose handler is not registered yet
        /// waits for a later RunCallbacks. afterDelivery runs once the answer is out.
        /// </summary>
        internal static SteamAPICall_t PostResult<T>(T param, Action afterDelivery = null) where T : struct
        {
            lock (Sync)
            {
                SteamAPICall_t hAPICall = new SteamAPICall_t(++s_LastCall);
                Action deliver = null;
                deliver = () =>
                {
                    object callResult;
                    lock (Sync)
                    {
                        if (!s_CallResults.Remove(hAPICall.m_SteamAPICall, out callResult))
                        {
                            s_Pending.Add(deliver);
                            return;
                        }
                    }
                    (callResult as CallResult<T>)?.Dispatch(param, false);
                    afterDelivery?.Invoke();
                };
                s_Pending.Add(deliver);
                return hAPICall;
            }
        }

        /// <summary>
        /// Delivers what was queued before this call. Requests made by the handlers are answered
        /// on the next call, as Steam answers them on a later frame, so a handler that keeps
        /// requesting cannot hold the game in here.
        /// </summary>
        internal static void Run()
        {
            Action[] due;
            lock (Sync)
            {
                due = s_Pending.ToArray();
                s_Pending.Clear();
            }
            foreach (Action deliver in due)
            {
                deliver();
            }
        }

        internal static void Clear()
        {
            lock (Sync)
            {
                s_Callbacks.Clear();
                s_CallResults.Clear();
                s_Pending.Clear();
            }
        }
    }
}
