// Stand-in for namespaces the game imports but barely uses: UnityEngine.Assertions, UnityEngine.Profiling, UnityEngine.UIElements, Unity.Collections, Unity.Jobs.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) throw new AssertionException(message ?? "Assertion failed"); }
        public static void IsFalse(bool condition, string message = null) => IsTrue(!condition, message);
        public static void IsNotNull(object value, string message = null) => IsTrue(value is Object o ? (bool)o : value != null, message ?? "Value was null");
        public static void AreEqual<T>(T expected, T actual, string message = null) => IsTrue(Equals(expected, actual), message ?? "Values are not equal: " + expected + " != " + actual);
    }
    public class AssertionException : System.Exception { public AssertionException(string message) : base(message) { } }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// Both sample calls have empty bodies, so nothing is recorded, while Unity's profiler
        /// records named samples.
        /// </summary>
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
        public static long GetTotalAllocatedMemoryLong() => System.GC.GetTotalMemory(false);
    }
}

namespace UnityEngine.UIElements
{
    public class VisualElement { }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
}

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }
    public struct JobHandle { public void Complete() { } public bool IsCompleted => true; }
}
