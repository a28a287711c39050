/*
 * Byte-backed slot direction flags; InputOutput combines both, giving value 3.
 */
using System;

[Flags]
public enum SlotType : byte
{
    None = 0,
    Input = 1 << 0,
    Output = 1 << 1,
    InputOutput = Input | Output
}
