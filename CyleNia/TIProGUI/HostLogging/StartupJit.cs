/*
 * Start runs Prepare once on its own thread. Prepare walks the types of the entry assembly by
 * reflection and asks the runtime to compile each concrete, closed method, then writes the count
 * to the support log. The static _thread field is the only shared state, and once it is set, later
 * Start calls return early.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CyleNia.TIProGUI.HostLogging
{
    /// <summary>
    /// Shortens the start: while the main window is being built, a low-priority background
    /// thread compiles the methods of the program's own assembly ahead of their first call.
    /// A method that cannot be prepared is skipped.
    /// </summary>
    public static class StartupJit
    {
        private static Thread _thread;

        /// <summary>
        /// Starts the warm-up once; later calls do nothing.
        /// </summary>
        public static void Start()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly can be null when managed code is hosted from unmanaged code, and
            // then there is nothing to warm up.
            if (_thread != null || assembly == null)
            {
                return;
            }
            _thread = new Thread(() => Prepare(assembly))
            {
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal,
                Name = "StartupJit"
            };
            _thread.Start();
        }

        private static void Prepare(Assembly assembly)
        {
            int prepared = 0;
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                // The types that loaded are still used; the ones that failed come back as null
                // entries, which the loop below skips.
                types = exception.Types;
            }
            foreach (Type type in types)
            {
                if (type == null || type.IsGenericTypeDefinition || type.IsInterface)
                {
                    continue;
                }
                MethodInfo[] methods;
                try
                {
                    // DeclaredOnly keeps an inherited method from being prepared again for each
                    // derived type.
                    methods = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (MethodInfo method in methods)
                {
                    // Abstract methods have no body, and open generic methods would need type
                    // arguments that this call does not pass.
                    if (method.IsAbstract || method.ContainsGenericParameters)
                    {
                        continue;
                    }
                    try
                    {
                        RuntimeHelpers.PrepareMethod(method.MethodHandle);
                        // Only successful calls are counted, so the log shows prepared methods,
                        // not attempted ones.
                        prepared++;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            SupportUploadLogger.Log("StartupJit - prepared " + prepared + " methods of " + assembly.GetName().Name);
        }
    }
}
