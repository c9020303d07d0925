/*
 * Options struct with sequential layout, so the order of its fields sets its memory layout when it
 * is passed to native code.
 */
using InControl;
using System;
using System.Runtime.InteropServices;

namespace InControl
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeInputOptions
    {
        public UInt16 updateRate;
        public bool enableXInput;
        public bool preventSleep;
    }
}
