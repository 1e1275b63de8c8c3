/*
 * Starting register values for a 16-bit CRC: all zeros, all ones, or 0x1D0F.
 */
using System.Runtime.CompilerServices;

namespace NORDARIX.Modelo
{    
    public enum InitialCrcValue
    {
        Zeros = 0x0000, NonZero1 = 0xffff, NonZero2 = 0x1D0F
    }   
}
