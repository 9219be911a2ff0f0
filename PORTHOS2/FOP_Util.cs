/*
 * Joins length bytes from start, most significant first, into a uint: 0x01,0x02 gives 258.
 */
using System;

public class FOP_Util
{
    public static uint ReadBigEndian(byte[] data, int start, int length)
    {
        UInt32 val = 0;
        while (length > 0)
        {
            val <<= 8;
            val |= data[start++];
            length--;
        }
        return val;
    }
};
