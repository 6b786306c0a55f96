/*
 * Keeps one lifecycle stage per singleton type in a shared dictionary; each call replaces the
 * stage stored for that type, under a lock on the dictionary itself, so calls from several threads
 * don't overlap.
 */
using System;
using System.Collections.Generic;

namespace Torrimex.Obdatra.SingletonManagement
{
    public enum InstantiationState
    {
        StaticCtorStarted,
        StaticCtorCompleted,
        ShutdownStarted
    }

    /// <summary>
    /// Records how far each singleton has come in its life
    /// </summary>
    public static class SingletonRegistry
    {
        private static readonly Dictionary<Type, InstantiationState> _States = new Dictionary<Type, InstantiationState>();

        public static void SetInstantiationState(Type singletonType, InstantiationState state)
        {
            lock (_States)
            {
                _States[singletonType] = state;
            }
        }
    }
}
