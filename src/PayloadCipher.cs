/*
 * Scrambles a byte array in place under a three-byte key and returns the same array. Each byte is
 * XORed with key[1], with 3 more than the previous input byte (a length-derived byte for the
 * first), and with a byte from a linear congruential generator.
 */
using Microsoft.Xna.Framework;

static class PayloadCipher
{
    public static byte[] ScrambleBytes(byte[] key, byte[] str)
    {
        byte seedByte1 = key[1];
        int arrayLength = str.Length;
        byte seedByte2 = (byte)(arrayLength + 11 ^ seedByte1 + 7);
        uint v7 = ((uint)key[0] | ((uint)key[2] << 8)) + ((uint)seedByte2 * 8);

        ushort v9 = 0;
        for (int i = 0; i < arrayLength; i++)
        {
            if ((i & 1) == 0)
            {
                v7 = v7 * 214013u + 0x269EC3;
                v9 = (ushort)(v7 >> 16);
            }
            int v11 = v9;
            // Each generator step serves two bytes: a value of 0x1234 gives 0x34 to the even index
            // and 0x12 to the next.
            v9 >>= 8;
            byte v12 = str[i];
            str[i] = (byte)(v12 ^ (byte)seedByte1 ^ ((byte)seedByte2 + 3) ^ (byte)v11);
            seedByte2 = v12;
        }
        return str;
    }
}
