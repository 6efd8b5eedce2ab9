namespace ElteVik.Core;

using System;

public static partial class ClassEvents
{
    /// <summary>
    /// Calls each subscriber on its own, so a failing listener is logged under the event's name
    /// and the rest still run.
    /// </summary>
    private static void InvokeSubscribers<T>(T handlers, Action<T> invoke, string eventName) where T : Delegate
    {
        if (handlers == null) return;
        foreach (T handler in handlers.GetInvocationList())
        {
            try { invoke(handler); }
            catch (Exception exception) { ElteVikPlugin.Log.LogError($"{eventName} listener failed: {exception}"); }
        }
    }
}
