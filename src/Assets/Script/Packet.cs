/// <summary>
/// Converts between little-endian byte sequences and 16-, 32- and 64-bit integers, with the first
/// byte as the least significant. Readers take an array and a start offset, and the 64-bit reader
/// is built from two 32-bit reads. Writers return a new array.
/// </summary>
public class Packet
{
    public static short byteArrayToShort_Little( byte[] byt, int nBeginPos) {
        return (short)(( byt[nBeginPos] & 0xff) | (( byt[nBeginPos + 1] & 0xff) << 8));
    }

    public static int byteArrayToInt_Little( byte[] byt, int nBeginPos) {
        // Each byte is masked to 0–255 before shifting, so bytes 01 02 00 00 give 0x0201 = 513.
        return ( byt[nBeginPos] & 0xff)
            | (( byt[nBeginPos + 1] & 0xff) << 8)
            | (( byt[nBeginPos + 2] & 0xff) << 16)
            | (( byt[nBeginPos + 3] & 0xff) << 24);
    }

    public static int byteArrayToInt_Little( byte[] byt) {
        if( byt.Length == 1) {
            return byt[0] & 0xff;
        }
        if( byt.Length == 2) {
            return ( byt[0] & 0xff) | (( byt[1] & 0xff) << 8);
        }
        if( byt.Length == 4) {
            return ( byt[0] & 0xff)
                | (( byt[1] & 0xff) << 8)
                | (( byt[2] & 0xff) << 16)
                | (( byt[3] & 0xff) << 24);
        }
        // Only lengths 1, 2 and 4 are decoded. Any other length, including an empty array, falls
        // through to 0.
        return 0;
    }

    public static long byteArrayToLong_Little( byte[] byt, int nBeginPos) {
        // Casting each half to uint before widening stops a set top bit from sign-extending.
        // Without it, bytes FF FF FF FF in the low half would become -1 and overwrite the high
        // word in the OR.
        long low = (uint) byteArrayToInt_Little( byt, nBeginPos);
        long high = (uint) byteArrayToInt_Little( byt, nBeginPos + 4);
        return low | ( high << 32);
    }

    public static byte[] intToByteArray_Little( int value) {
        uint v = (uint) value;
        return new byte[] { (byte) v, (byte)( v >> 8), (byte)( v >> 16), (byte)( v >> 24) };
    }

    public static byte[] shortToByteArray_Little( short value) {
        ushort v = (ushort) value;
        return new byte[] { (byte) v, (byte)( v >> 8) };
    }
}
