// Stand-in for Il2CppInterop's type injection and for the IL2CPP runtime's generic list, as the
// plug-in and the stand-in game use them.
using System;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.Injection
{
    /// <summary>
    /// Keeps the managed types made known to IL2CPP. Unity's AddComponent creates such a type
    /// (one with no parameterless constructor) only once it is registered here.
    /// </summary>
    public static class ClassInjector
    {
        private static readonly HashSet<Type> Registered = new HashSet<Type>();

        public static void RegisterTypeInIl2Cpp<T>() where T : class
        {
            Registered.Add(typeof(T));
        }

        internal static bool IsRegistered(Type type) => Registered.Contains(type);
    }
}

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>The IL2CPP runtime's list, which the game's fields hold.</summary>
    public class List<T> : System.Collections.Generic.List<T>
    {
        public List()
        {
        }

        public List(int capacity) : base(capacity)
        {
        }
    }
}
