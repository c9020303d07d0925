/*
 * Flag values for how a native device connects; USB and Bluetooth are separate bits, and Unknown
 * is zero.
 */
using System;

namespace InControl
{
    [Flags]
    public enum NativeDeviceTransportType : ushort
    {
        Unknown = 0x0000,
        USB = 0x0001,
        Bluetooth = 0x0002
    }
}
