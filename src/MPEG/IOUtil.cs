/*
 * Byte-level helpers for reading and writing big-endian MP4 data through streams. Read returns its
 * bytes reversed on little-endian hosts, so the Read* integer helpers decode big-endian values
 * with BitConverter. WriteBytes reverses by default, so WriteUInt32 and WriteULong write
 * big-endian. Strings are ASCII and keep file order: ReadString reverses the bytes back, and
 * WriteString turns the reversal off.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public static class IOUtil {
    /// <summary>
    /// Holds one buffer per length, shared by every caller of GetBytesFromPool that asks for that
    /// length.
    /// </summary>
    static Dictionary<int, byte[]> BytesPool = new Dictionary<int, byte[]>();

    /// <summary>バイト配列の結合</summary>
    public static byte[] Append( this byte[] buffer, byte[] newBytes) {
        // Always allocates a new array and leaves the inputs unchanged; the extension form allows
        // chaining.
        return Combine( buffer, newBytes);    
    }

    /// <summary>文字列配列の結合</summary>
    public static string[] Append( this string[] buffer, string[] newStr) {
        return Combine( buffer, newStr);
    }

    /// <summary>
    /// 二つのバイト配列を結合
    /// </summary>
    /// <param name="first">一つ目の配列</param>
    /// <param name="second">後ろに繋げる配列</param>
    /// <returns></returns>
    public static byte[] Combine( byte[] first, byte[] second) {
        // The result holds first, then second; {1,2} and {3} give {1,2,3}.
        var output = new byte[ first.Length + second.Length];                              

        System.Buffer.BlockCopy( first, 0, output, 0, first.Length);   // first[n] → output[n] に格納                                
        System.Buffer.BlockCopy( second, 0, output, first.Length, second.Length);
        return output;
    }

    /// <summary>文字列配列の結合</summary>
    private static string[] Combine( string[] strs1, string[] strs2) {

        // 配列1
        int n1 = strs1.Length;
        // 配列2
        int n2 = strs2.Length;
        // 配列（配列1の長さ+配列2の長さ）
        string[] newStr = new string[n1 + n2];
        // 配列1を配列3へ格納
        Array.Copy( strs1, newStr, n1);
        // 配列2を配列3の配列の最後へ格納
        Array.Copy( strs2, 0, newStr, n1, n2);

        return newStr;
    }
    
    /// <summary>
    /// 文字列をバイト配列へ変換する
    /// </summary>
    /// <param name="str">対象の文字列</param>
    /// <returns>バイト配列</returns>
    public static byte[] StringToBytes( string str) {
        byte[] buffer = Encoding.ASCII.GetBytes( str);
        return buffer;
    }

    /// <summary>
    /// 文字列をバイト配列へ変換する
    /// </summary>
    /// <param name="str">対象の文字列</param>
    /// <returns>バイト配列</returns>
    public static byte[] StringToBytes( string str, Encoding encoding) {
        //文字コードを指定してバイト配列に変換して返す
        return encoding.GetBytes(str);
    }

    /// <summary>
    /// bytes型配列から文字列に変換するメソッド
    /// </summary>
    /// <param name="bytes">バイト配列</param>
    /// <returns>文字列に変換された値</returns>
    public static string BytesToString( byte[] bytes){
        // Reverses the caller's array in place, undoing the reversal that IOUtil.Read applied, so
        // ReadString returns characters in file order.
        if( BitConverter.IsLittleEndian) {
            Array.Reverse( bytes);
        }
        return Encoding.ASCII.GetString( bytes);
    }

    public static void WriteByte( FileStream outs, byte value) {
        IOUtil.WriteBytes( outs, new byte[1] { value});
    }
    
    /// <summary>
    /// UInt型をビッグエンディアンで書き込む
    /// </summary>
    /// <param name="value">書き込むUInt型の値</param>
    public static void WriteUInt32( FileStream outs, uint value) {
        // BitConverter gives host order and WriteBytes reverses it on little-endian hosts, so the
        // value is written big-endian; 1 becomes 00 00 00 01.
        IOUtil.WriteBytes( outs,  BitConverter.GetBytes( value));
    }

    public static void WriteULong( FileStream outs, ulong value) {
        IOUtil.WriteBytes( outs,  BitConverter.GetBytes( value));
    }

    /// <summary>
    /// 文字列への変換を書き込む
    /// </summary>
    /// <param name="value">変換する文字列</param>
    public static void WriteString( FileStream outs, string value, bool reverse = false) {
        // Text is written without reversal, in string order.
        IOUtil.WriteBytes( outs, IOUtil.StringToBytes(value), reverse );
    }
    
    /// <summary>
    /// byte配列を書き込む
    /// </summary>
    /// <param name="bytes">書き込むbytes配列</param>
    public static void WriteBytes( FileStream outs, byte[] bytes, bool reverse = true) {                  

        // The reversal happens in place, so the caller's array is left modified after the call.
        if( reverse == true && BitConverter.IsLittleEndian == true){
            Array.Reverse(bytes);                                   //バイト配列の順序反転                   
        }                                                           //  ↓ここで書き込み
        outs.Write(bytes, 0, bytes.Length);                                         
    }       
       
    public static byte ReadByte( FileStream fs) {
        return IOUtil.Read( fs, 1)[0];
    }

    public static short ReadShort( FileStream fs) {
        // Read has already reversed the bytes, so BitConverter decodes the big-endian field
        // correctly on little-endian hosts.
        return ( BitConverter.ToInt16( IOUtil.Read( fs, 2), 0));
    }

    public static int ReadInt32( FileStream fs) {
        return ( BitConverter.ToInt32( IOUtil.Read( fs, 4), 0));
    }

    /// <summary>
    /// UInt型(符号なしの32ビットの整数)を読み込む
    /// ファイルストリームのbyte型の値をUInt32へ変換し出力
    /// </summary>
    /// <param name="fs">ファイルストリーム</param>
    /// <returns>変換されたUInt型</returns>
    public static uint ReadUInt32(Stream fs) {
        //ファイルストリームのbyte型の値をUInt32へ変換
        return (BitConverter.ToUInt32(IOUtil.Read( fs, 4),0));
    }

    /// <summary>
    /// Decodes big-endian like ReadUInt32, for 8-byte fields such as 64-bit box sizes.
    /// </summary>
    public static ulong ReadUInt64( Stream stream) {
        return (BitConverter.ToUInt64(IOUtil.Read( stream, 8), 0));
    }

    public static double ReadDouble( FileStream fs) {
        return (BitConverter.ToDouble(IOUtil.Read( fs, 8),0));
    }

    public static decimal ReadDemical( FileStream fs) {
        byte[] bytes = IOUtil.Read( fs, 16);
        // The four ints are taken from the 16 bytes after Read has reversed the whole block.
        return new decimal( new int[] { BitConverter.ToInt32( bytes, 0), BitConverter.ToInt32( bytes, 4), BitConverter.ToInt32( bytes, 8), BitConverter.ToInt32( bytes, 12)});
    }

    /// <summary>
    /// ファイルストリームから文字列の読み込み
    /// </summary>
    /// <param name="fs">ファイルストリーム</param>
    /// <param name="len">読み込むバイト数</param>
    /// <returns>バイト配列から変換された文字列​</returns>                  
    public static string ReadString( FileStream fs, int len){
        //文字列へ変換して返す
        return ( BytesToString( IOUtil.Read( fs, len)));                  
    }
   
   /// <summary>
    /// ストリームからバイト配列に値を格納するメソッド​
    /// </summary>
    /// <param name="ms">ストリーム</param>
    /// <param name="len">配列の長さ</param>
    /// <returns>ストリームから格納されたバイト配列​</returns>
    public static byte[] Read( System.IO.Stream ms, int len){
        byte[] bytes = new byte[len];
       
        // ReadExactly either fills all len bytes or throws, so callers never get a partly filled
        // buffer.
        ms.ReadExactly( bytes, 0, len);
        
        // リトルエンディアンを確認
        if( BitConverter.IsLittleEndian) {
            Array.Reverse( bytes);                                //　リトルエンディアン ： 必要なら逆順へ
        }                                                         
        return bytes;                                             
    }

    /// <summary>
    /// プールからバイトを取得
    /// </summary>
    /// <param name="len"></param>
    /// <returns></returns>
    private static byte[] GetBytesFromPool( int len) {
        if ( ! BytesPool.ContainsKey( len)) {
            BytesPool.Add( len, new byte[len]);
        }

        // 値をクリア
        for( int i = 0; i < BytesPool[len].Length; i++) {
            BytesPool[len][i] = 0x00;
        }
        return BytesPool[len];
    }

    /// <summary>
    /// バイト配列から符号なしに変換するメソッド
    /// </summary>
    /// <param name="bytes">バイト配列</param>
    /// <returns>変換した符号なしの値</returns>
    public static uint BytesToUInt32( byte[] bytes) {
        return (BitConverter.ToUInt32( bytes, 0));
    }

    public static ulong BytesToUInt64( byte[] bytes) {
        return (BitConverter.ToUInt64( bytes, 0));
    }

    public static byte[] HexStringToBytes( string hs) {
        // Expects hex groups separated by '%', and empty groups from a leading or doubled '%' are
        // dropped; "%0a%ff" gives {0x0A, 0xFF}.
        string[] arr = hs.Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries);
        byte[] bytes = new byte[ arr.Length];
        for( int i = 0; i < arr.Length; i++) {
            bytes[i] = Convert.ToByte( arr[i], 16);
        }
        return bytes;
    }

    public static byte[] UnFormat( string fmt, byte[] target, int index = 0) {
        
        // An unsupported format or a non-zero index returns null after logging.
        if( fmt != ">I" && fmt != ">i" && fmt != ">Q" && 
            fmt != ">c" && fmt != ">h" && fmt != ">d" && fmt != ">B") {
            Debug.Log( "UnFormat unknown format -> " + fmt);
            return null;
        }

        if( index > 0) {
            Debug.Log( "Unformat target index >0, can't unformat  index=" + index);
            return null;
        }

        // BinaryReader reads little-endian from the start of target, and the result comes back in
        // BitConverter's host order; ">B" widens the byte to a 2-byte short.
        using( MemoryStream ms = new MemoryStream( target)) {
            using( BinaryReader br = new BinaryReader( ms)) {
                if( fmt == ">I") {
                    return BitConverter.GetBytes( br.ReadUInt32());
                }
                if( fmt == ">i") {
                    return BitConverter.GetBytes( br.ReadInt32());
                }
                if( fmt == ">Q") {
                    return BitConverter.GetBytes( br.ReadUInt64());
                }
                if( fmt == ">c") {
                    return BitConverter.GetBytes( br.ReadChar());
                }
                if( fmt == ">h") {
                    return BitConverter.GetBytes( br.ReadInt16());
                }
                if( fmt == ">d") {
                    return BitConverter.GetBytes( br.ReadDouble());
                }
                if( fmt == ">B") {
                    return BitConverter.GetBytes( (short)br.ReadByte());
                }
                return null;
            }
        }
    }

    public static void CopySection( System.IO.Stream input, string targetFile, int length, byte[] buffer) {
        using( Stream output = File.Create( targetFile)) {
            // bytesRead starts at 1 so the loop runs at least once; it ends when length bytes have
            // been copied or Read returns 0. Length 10 with a 4-byte buffer copies 4, 4, then 2
            // bytes. The target file is created or overwritten, and the using block closes it even
            // when an exception is logged and rethrown.
            int bytesRead = 1;
            try {
                for( ; length > 0 && bytesRead > 0; length -= bytesRead) {
                    bytesRead = input.Read( buffer, 0, Math.Min( length, buffer.Length));
                    output.Write( buffer, 0, bytesRead);
                }
            }
            catch( Exception ex) {
                Debug.Log( ex.Message);
                throw;
            }
        }
    }

    public static bool CheckStrInArray<T>( T[] array, T target){
        // Compares with each element's Equals, so string matches are ordinal and case-sensitive.
        bool b = Array.Exists( array, (str)=>{
            return str.Equals(target);
        });
        return b;
    }

    public static FileStream GenFileStream( string filename) {
        FileStream fs = null;
        try {
            // OpenOrCreate keeps an existing file's bytes, so output shorter than the old file
            // leaves the old tail in place. On failure, null is returned.
            fs = new FileStream( filename, FileMode.OpenOrCreate);
        }
        catch( Exception ex) {
            Debug.LogFormat( "gen filestream fail:{0} ", filename);
            Debug.Log( ex.Message);
            if( fs != null) {
                fs.Close();
            }
            return null;
        }
        return fs;
    }

    public static bool CheckFileExt( string filename, string[] targetExt) {
        bool b = false;
        // Takes the text after the last '.', lowercased, or the whole name if it has no '.'.
        // targetExt entries must be lowercase and without the dot, so "Clip.MP4" matches "mp4".
        string sourceExtension = filename.Substring( filename.LastIndexOf( ".") + 1).ToLower();
        foreach( var ext in targetExt) {
            Debug.LogFormat( "CheckFileExt() srcfile Ext:{0}  targetExt:{1} match:{2}", 
                sourceExtension, ext,sourceExtension == ext);
            if( sourceExtension == ext) {
                b = true;
                break;
            }
        }
        return b;
    }

    /// <summary>
    /// 入力された文字列から指定範囲の部分文字列を抽出する
    /// </summary>
    /// <param name="target">対象の文字列</param>
    /// <param name="start">抽出開始地点</param>
    /// <param name="end">抽出終了地点（文字列の長さを超える場合は末尾まで）</param>
    /// <returns>抽出された文字列</returns>
    public static string GetStrChunk( string target, int start, int end = 1024) {

        // end is clamped to the length: a 10-character target with start 2 and the default end
        // returns characters 2 to 9.
        int e = Mathf.Min( end, target.Length);
        return target.Substring( start, e - start);
    }
    // for debug
    public static void PrintStrList( List<string> list, string tag = "") {
        // Each entry is followed by ';', so {"moov","trak"} logs tag + "moov;trak;".
        string str = string.Empty;
        foreach( var el in list) {
            str += el + ";";
        }
        Debug.Log( tag + str);
    }
}
