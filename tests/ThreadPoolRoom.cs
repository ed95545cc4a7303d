using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace System.Runtime.CompilerServices
{
    /// <summary>Marks the method the compiler runs when the test assembly loads (net48 lacks the type).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Tests
{
    /// <summary>
    /// Each Robot window keeps two thread-pool workers waiting for good (its disk logger and its alert
    /// processor). The program opens one or two; a test process opens dozens, and once their workers hold
    /// every pool thread, the pool's other work (a new connection's login) waits for the pool to grow,
    /// one thread at a time. The pool starts with room for them.
    /// </summary>
    internal static class ThreadPoolRoom
    {
        [ModuleInitializer]
        internal static void Make()
        {
            ThreadPool.GetMinThreads(out int workers, out int completionPorts);
            ThreadPool.SetMinThreads(Math.Max(workers, 256), completionPorts);
        }
    }
}
