/*
 * Models one MP4 box read from a file: its name, start offset, header length and payload length,
 * plus optional replacement text. GetInstanceFromLoad parses a header at a given offset and checks
 * that the box fits before a limit. Save writes the box back out: it rebuilds the header from
 * GetSize, shifts the chunk offsets in stco and co64 boxes by a delta, and writes replacement
 * contents when present or otherwise copies the payload unchanged. TagCopy reads from wherever the
 * input stream stands, so Save seeks to the payload start before calling it.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
namespace mpeg{
    public class Box
    {
        /// <summary>box名</summary>
        public string name;
        /// <summary>boxの開始位置</summary>
        public long position;
        /// <summary>ヘッダーのサイズ（通常8、64bitサイズの場合16）</summary>
        public int headerSize;
        /// <summary>boxデータのサイズ</summary>
        public long contentSize;
        /// <summary>boxの中身</summary>
        public string contents; 
 
        /// <summary>
        /// Reads a 32-bit big-endian size and a four-character name; a size of 1 means a 64-bit
        /// size follows, which makes the header 16 bytes. It returns null when the box is smaller
        /// than a header or runs past end, and callers treat null as a parse failure. Example: size
        /// 1, then a 64-bit size of 40 at position 100, gives headerSize 16 and contentSize 24, and
        /// is valid only if end is at least 140.
        /// </summary>
        public static Box GetInstanceFromLoad( FileStream fs, long position, long end) {
                                                                                                    
            fs.Seek( position, SeekOrigin.Begin);                                                                      
            int headerSize = 8;                         // size + tag = 8 固定                                                                                
            long size = IOUtil.ReadUInt32( fs);         // Boxのサイズ
            string name = IOUtil.ReadString( fs, 4);    // Boxの名前

            if( size == 1) {                                                                                                                    // 8バイト
                size = (long)IOUtil.ReadUInt64(fs);       // 64bitへ変換                                                                                                      
                headerSize = 16;                                                                                    // 64bitサイズ分を含むヘッダー
            }
            // A size of 0, which in MP4 means the box runs to the end of the file, also fails this
            // check.
            if( size < 8) {
                UnityEngine.Debug.LogFormat( "error, invalid size:{0} in LeafBox:{1} at:{2}", size, name, position);
                return null;
            }
            if( position + size > end) {
                UnityEngine.Debug.LogFormat( "error, leafBox size excced:{0}", position + size);
                return null;
            }

            var box = new Box();
            box.name        = name;
            box.position    = position;
            box.headerSize  = headerSize;
            // contentSize excludes the header, so GetSize later rebuilds the full size as
            // headerSize + contentSize.
            box.contentSize = size - headerSize;
            if ( box.name == Constants.TAG_UUID) {
                Debug.Log( "22222222222222:" + box.contentSize);
            }
            return box;                                           
        }


        /// <summary>
        /// ファイル内の一部分のみを保存するメソッド​
        /// </summary>
        /// <param name="ins"></param>
        /// <param name="outs"></param>
        /// <param name="size"></param>
        public static void TagCopy( FileStream ins, FileStream outs, long size) { 
              
                                                                            
            // Copies exactly size bytes from the input's current position in 64 MiB pieces, so at
            // most one chunk is in memory at a time; 150 MiB is copied as 64, 64 and then 22 MiB.
            int chunkSize = 0x4000000;                          // 64 * 1024 * 1024 = 67108864

            while( size > chunkSize) {
                // IOUtil.Read reverses the bytes on little-endian hosts and WriteBytes reverses
                // them again by default, so the output keeps the input's byte order.
                var bytes = IOUtil.Read( ins, chunkSize);       // chunkSize分を格納
                IOUtil.WriteBytes( outs, bytes);                // 書き込み
                size -= chunkSize;                              // sizeはどんどん減る
            }
            var bytes2 = IOUtil.Read( ins, (int)size);          // 残りのサイズ分を格納
            IOUtil.WriteBytes( outs, bytes2);                   // 書き込み
        }


        /// <summary>moovのstco,co64パラメータを上書きするメソッド​</summary>
        /// <param name="ins"></param>
        /// <param name="outs"></param>
        /// <param name="box"></param>
        /// <param name="mode">ビット形式</param>
        /// <param name="modeLen">サンプルごとに何バイト移動するか</param>
        /// <param name="delta">差分</param>
        public static void IndexCopy( FileStream ins, FileStream outs, Box box, string mode, int modeLen, long delta = 0) {
            // The payload is 4 bytes of version and flags, a 32-bit entry count, then one offset
            // of modeLen bytes per entry. When contents is set, its ASCII bytes are read in place
            // of the payload; otherwise the payload is read straight from the input file.
            Stream source = null;
            if (string.IsNullOrEmpty(box.contents)) {// contentsが空ならファイルから中身を読む
                ins.Seek(box.GetContentStartPosition(), SeekOrigin.Begin);
                source = ins;
            }
            else {
                source = new MemoryStream( Encoding.ASCII.GetBytes( box.contents)); // contentsがあればそれをStreamにして読む
            }

            byte[] bytes = new byte[ 0];
            byte[] toArray = IOUtil.Read( source, 4);

            bytes = IOUtil.Append( bytes, toArray);

            // The count is decoded big-endian, then turned back into big-endian bytes (GetBytes
            // gives little-endian on such hosts and Reverse flips it) before being appended.
            uint cnt = IOUtil.ReadUInt32( source);
            toArray = BitConverter.GetBytes( cnt);
            Array.Reverse( toArray);
            bytes = IOUtil.Append( bytes, toArray);
            long available = string.IsNullOrEmpty(box.contents) ? box.contentSize : box.contents.Length;
            // The declared count is capped at the number of whole entries that fit after the 8
            // leading bytes, so the loop never reads past the payload; a 24-byte stco payload
            // yields at most (24 - 8) / 4 = 4 entries, even if the count says 100.
            long maxEntries = modeLen > 0 ? Math.Max(0L, (available - 8) / modeLen) : 0L;
            long entryCount = Math.Min((long)cnt, maxEntries);
            uint offset32 = 0;
            ulong offset64 = 0;
            for (long index = 0; index < entryCount; ++index) { // エントリ数の分だけfor文

                if ( mode == ">I") {     //stco 
                    byte[] entry = IOUtil.Read(source, modeLen);

                    // Read has already reversed the big-endian entry, so BitConverter returns the
                    // stored offset. The unchecked uint addition wraps, so a delta of -50 lowers
                    // the offset by 50.
                    offset32 = IOUtil.BytesToUInt32(entry);
                    offset32 += (uint)delta;
                    Array.Clear(entry,0,entry.Length);
                    entry = BitConverter.GetBytes(offset32);

                    if (BitConverter.IsLittleEndian) {
                        Array.Reverse(entry);
                    }
                    bytes = IOUtil.Append( bytes, entry);
                }
                else if (mode == ">Q") { //co64 

                    byte[] entry = IOUtil.Read( source, modeLen);
          
                    // Same shift for 64-bit offsets; casting a negative delta to ulong wraps, so
                    // the addition lowers the offset.
                    offset64 = IOUtil.BytesToUInt64( entry);     
                    offset64 += (ulong) delta;
                    Array.Clear(entry,0,entry.Length);
                    entry = BitConverter.GetBytes( offset64);

                    if ( BitConverter.IsLittleEndian) {
                        Array.Reverse( entry);
                    }

                    bytes = IOUtil.Append( bytes, entry);
                }
            }
            // The buffer already holds big-endian bytes, so it is written with reversal turned
            // off.
            IOUtil.WriteBytes( outs, bytes, false);        
        }
        /// <summary>
        /// Thin wrappers that pick the entry width: stco holds 4-byte offsets and co64 holds 8-byte
        /// ones.
        /// </summary>
        public static void StcoCopy( FileStream ins, FileStream outs, Box box, long delta = 0)
        {
             IndexCopy( ins, outs, box, ">I", 4, delta );
        }


        public static void Co64Copy( FileStream ins, FileStream outs, Box box, long delta = 0) {
                        
             IndexCopy( ins, outs, box, ">Q", 8, delta );                   
        }

        /// <summary>
        /// boxの情報を10進数で返すメソッド​
        /// </summary>
        /// <returns>box.sizeの値​</returns>
        public long GetSize() { 
            if ( name == Constants.TAG_UUID) {
                Debug.Log( "UUUUUU:" + this.contentSize);               
            }
            // The size is computed from its parts rather than stored, so after Resize changes
            // contentSize the header that is written reflects the new total.
            long size = headerSize + contentSize;
            return size;
        }

        /// <summary>boxの中身の開始位置を返すメソッド​</summary>
        /// <returns></returns>
        public long GetContentStartPosition() {
            return this.position + headerSize;
        }

        /// <summary>
        /// mp4書き出し時の処理
        /// </summary>
        public virtual void Save( FileStream ins, FileStream outs, long delta) {  
        // The header is rebuilt from GetSize but keeps its original width: a 16-byte header is
        // written as size 1, the name, then the 64-bit size. A header is written only when
        // headerSize is 8 or 16.
        if (this.headerSize == 16) {
                IOUtil.WriteUInt32( outs, 1U);             
                IOUtil.WriteString( outs, this.name);               
                IOUtil.WriteULong(  outs, (ulong) this.GetSize()); 
        }
        else if (this.headerSize == 8) {
                IOUtil.WriteUInt32( outs, (uint) this.GetSize());
                Debug.Log( this.name + ":" + this.GetSize());
                IOUtil.WriteString( outs, this.name);                               
        }

        // Positions the input at the original payload so that TagCopy copies the right bytes;
        // IndexCopy also seeks on its own.
        if ( this.GetContentStartPosition() >= 0L) {
            ins.Seek( this.GetContentStartPosition(), SeekOrigin.Begin);
        }

        if ( this.name == Constants.TAG_STCO) {              // stco が呼ばれて
            Box.StcoCopy(ins, outs, this, delta);           // Box.StcoCopy呼んで index=>index+delta = 差分（新mdat.position - 旧mdat.position）
        }
        else if ( this.name == Constants.TAG_CO64) {
            Box.Co64Copy(ins, outs, this, delta);
            UnityEngine.Debug.Log( "CO64:" + this.name);
        }
        else if (!string.IsNullOrEmpty(this.contents)) {
            if (this.name == Constants.TAG_UUID) {
                // A uuid box is written as the bytes parsed from the '%'-separated hex in
                // SpatMetaUtil.SPHERICAL_UUID_ID, followed by the ASCII contents.
                byte[] array = IOUtil.HexStringToBytes(SpatMetaUtil.SPHERICAL_UUID_ID);
                        array = IOUtil.Append(array, IOUtil.StringToBytes(this.contents));
                IOUtil.WriteBytes( outs, array, false);
            }
            else {
                IOUtil.WriteString( outs, this.contents);
            }
        UnityEngine.Debug.Log(this.name+" "+this.contents);
            
        }
        else {
        Box.TagCopy( ins, outs, this.contentSize);             // 中身をそのままコピー
        }

        }

        
        public void PrintStruct( string indent = ""){
            UnityEngine.Debug.LogFormat( "{0} name:{1} headSize:{2} contentSize:{3} content:{4} getSize():{5}",
                indent, name, headerSize, contentSize, contents, GetSize());
        }



        // ---------------------------------
        // test付属品
        private static FileStream _testOutput;
        /// <summary>
        /// Opens a scratch output stream on first access and reuses it afterwards; if GenFileStream
        /// fails, the field stays null and the next access tries again.
        /// </summary>
        public static FileStream testOutput {
            get {
                if( _testOutput == null) {
                    _testOutput = IOUtil.GenFileStream( "D:/C#");
                }
                return _testOutput;
            }
        }
    }
}
