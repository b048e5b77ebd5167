/*
 * Opaque fixed-size structs for native interop, where Size sets the marshalled byte count.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _RFLocalDisplayConnection
{
    long data1_;

}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct SquirrelsLicense
{
    long data;
}
