/*
 * Publishes static events for a class change and for an awakening stage becoming available or
 * being completed. Each internal Raise method hands its arguments to InvokeSubscribers together
 * with the event's name.
 */
namespace ElteVik.Core;

using System;
using ElteVik.Models;

/// <summary>Simple Observer events for future base-game or external integrations.</summary>
public static partial class ClassEvents
{
    public static event Action<PlayerClassData> ClassChanged;

    public static event Action<PlayerClassData, ClassStage> AwakeningAvailable;

    public static event Action<PlayerClassData, ClassStage> AwakeningCompleted;

    internal static void RaiseClassChanged(PlayerClassData data)
    {
        InvokeSubscribers(ClassChanged, handler => handler(data), nameof(ClassChanged));
    }
    internal static void RaiseAwakeningAvailable(PlayerClassData data, ClassStage stage)
    {
        InvokeSubscribers(AwakeningAvailable, handler => handler(data, stage), nameof(AwakeningAvailable));
    }
    internal static void RaiseAwakeningCompleted(PlayerClassData data, ClassStage stage)
    {
        InvokeSubscribers(AwakeningCompleted, handler => handler(data, stage), nameof(AwakeningCompleted));
    }
}
