/*
 * Returns the four bytes of an int with the most significant byte first, whatever the machine
 * order; for example, 1 gives {0, 0, 0, 1}.
 */
using System;

namespace Core.Helpers.Util
{
    public static class EndianConverter
    {
        public static byte[] ToBigEndianBytes(int originalNumberValue)
        {
            byte[] littleEndianBytesArray = BitConverter.GetBytes(originalNumberValue);
            if (!BitConverter.IsLittleEndian)
                return littleEndianBytesArray;
            
            Array.Reverse(littleEndianBytesArray);
            return littleEndianBytesArray;
        }
    }
}
