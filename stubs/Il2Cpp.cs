/*
 * Stand-in for Il2CppInterop and Il2CppSystem: the object base with its native pointer and
 * TryCast, Il2CppType.Of, the Il2CppSystem Type, and the List and Dictionary the game hands out.
 * Pointers are made-up ids; casts are plain managed casts.
 */
namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>A managed wrapper of a game object.</summary>
    public class Il2CppObjectBase
    {
        private static long _pointers;

        protected Il2CppObjectBase() => Pointer = (nint)Interlocked.Increment(ref _pointers);

        public Il2CppObjectBase(nint pointer) => Pointer = pointer;

        /// <summary>The object's native address; one per object.</summary>
        public nint Pointer { get; }

        /// <summary>This object as T, or null when it is not one.</summary>
        public T? TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime
{
    /// <summary>Game types by managed type.</summary>
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new(typeof(T));
    }
}

namespace Il2CppSystem
{
    /// <summary>A game type; equal when it names the same managed type.</summary>
    public sealed record Type(System.Type Managed);
}

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>The game's list.</summary>
    public class List<T> : System.Collections.Generic.List<T>
    {
        public List(System.Collections.Generic.IEnumerable<T> items) : base(items)
        {
        }
    }

    /// <summary>The game's dictionary.</summary>
    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> where TKey : notnull
    {
    }
}
