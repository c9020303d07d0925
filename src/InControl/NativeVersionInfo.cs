/*
 * Four unsigned 32-bit version parts, laid out in declaration order with sequential layout so they
 * can be passed to native code.
 */
using System;
using System.Runtime.InteropServices;

namespace InControl
{
    [StructLayout( LayoutKind.Sequential )]
    public struct NativeVersionInfo
    {
        public UInt32 major;
        public UInt32 minor;
        public UInt32 patch;
        public UInt32 build;
    }
}
