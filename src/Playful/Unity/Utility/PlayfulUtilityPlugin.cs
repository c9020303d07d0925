/*
 * Routes log text to a native plugin's console, filtered by a static level, and can dump memory
 * statistics from the native side or from Unity. The level enum is ordered, so each log method
 * sends its message only when the current level is at or below its own severity. Before sending,
 * messages get a severity prefix, an optional context name in brackets and a trailing newline.
 * Both dump methods are compiled away unless DEV_MODE is defined.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Playful.Unity.Debug;
using UnityEngine;
using UnityEngine.Profiling;

namespace Playful.Unity.Utility
{
    public static class PlayfulUtilityPlugin
    {
        
        public enum NativeLogLevel
        {
            /// <summary>
            /// The order matters because filters compare with &lt;=. Setting None suppresses every
            /// log method, since each method's own level is below None.
            /// </summary>
            Log, Warn, Error, Exception, None
        }
        
        [DllImport( "PlayfulUtilityPlugin" )]
        static extern void NativeConsoleLog( string msg );
        
        [DllImport( "PlayfulUtilityPlugin" )]
        static extern void NativeDumpMemStats();
        
        /// <summary>
        /// Log is the lowest level, so by default every message passes.
        /// </summary>
        private static NativeLogLevel _nativeLogLevel = NativeLogLevel.Log;
        
        public static void SetNativeLogLevel( NativeLogLevel lvl )
        {
            PlayfulUtilityPlugin._nativeLogLevel = lvl;
        }
        
        /// <summary>
        /// This only passes when the level is exactly Log, because Log is the lowest value.
        /// </summary>
        public static void NativeLog( string msg, UnityEngine.Object context = null )
        {
            // level is ascending, filter to lower levels
            if (_nativeLogLevel <= NativeLogLevel.Log)
            {
                NativeConsoleLog( msg, context );
            }
        }

        /// <summary>
        /// This managed overload has the same name as the native import. It adds the context in
        /// brackets when one is given, and always ends the message with a newline before making the
        /// native call.
        /// </summary>
        private static void NativeConsoleLog( string msg, UnityEngine.Object context )
        {
            if (context != null)
                NativeConsoleLog( $"{msg} [{context}]\n" );
            else
                NativeConsoleLog( $"{msg}\n" );
        }

        public static void NativeLogWarning( string msg, UnityEngine.Object context = null )
        {
            if (_nativeLogLevel <= NativeLogLevel.Warn)
            {
                string msgw = $"[Warn] {msg}";
                NativeConsoleLog( msgw, context );
            }
        }

        public static void NativeLogError( string msg, UnityEngine.Object context = null )
        {
            if (_nativeLogLevel <= NativeLogLevel.Error)
            {
                string msgw = $"[ERROR] {msg}";
                NativeConsoleLog( msgw, context );
            }
        }

        public static void NativeLogException( string msg, UnityEngine.Object context = null )
        {
            if (_nativeLogLevel <= NativeLogLevel.Exception)
            {
                string msgw = $"[**EXCEPTION**] {msg}";
                NativeConsoleLog( msgw, context );
            }
        }

        /// <summary>
        /// Because the method is Conditional, calls to it, including the evaluation of their
        /// arguments, are removed from builds without DEV_MODE.
        /// </summary>
        [Conditional( "DEV_MODE" )]
        public static void DumpNativeMemoryStatistics()
        {
            NativeDumpMemStats();
        }

        [Conditional( "DEV_MODE" )]
        public static void DumpUnityMemoryStatistics( string label, bool verbose = false, bool includeCallstack = false )
        {
            string msg = string.Empty;
            if (verbose)
            {
                msg += $"==== BEGIN Unity Reported Memory Stats [{label}] ====\n";
                // Passing true makes the GC try to collect before it reports, so this call can
                // stall the frame.
                msg += $"   GC.GetTotalMemory {System.GC.GetTotalMemory( true )}\n";
                msg += $"   Profiler.GetMonoHeapSizeLong {Profiler.GetMonoHeapSizeLong()}\n";
                msg += $"   Profiler.GetMonoUsedSizeLong {Profiler.GetMonoUsedSizeLong()}\n";
                msg += $"   Profiler.usedHeapSizeLong {Profiler.usedHeapSizeLong}\n";
                msg += $"   Profiler.GetTotalAllocatedMemoryLong() {Profiler.GetTotalAllocatedMemoryLong()}\n";
                msg += $"   Profiler.GetTotalReservedMemoryLong(){Profiler.GetTotalReservedMemoryLong()}\n";
                msg += $"   Profiler.GetTotalUnusedReservedMemoryLong {Profiler.GetTotalUnusedReservedMemoryLong()}\n";
                msg += $"==== END Unity Reported Memory Stats [{label}] ====\n";
            }
            else
            {
                // label per single line
                msg = label;
                // The compact form is the label followed by allocated / reserved / unused-reserved
                // bytes on one line.
                msg += $" {Profiler.GetTotalAllocatedMemoryLong()} / {Profiler.GetTotalReservedMemoryLong()} / {Profiler.GetTotalUnusedReservedMemoryLong()}";
            }

            // With includeCallstack the text is sent through DebugPlayful.LogError instead of the
            // plain Unity log.
            if (includeCallstack)
                DebugPlayful.LogError( msg );
            else
                UnityEngine.Debug.Log( msg );
        }
    }
}
