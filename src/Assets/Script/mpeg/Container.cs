/*
 * Parses an MP4 box tree recursively and edits it. GetInstanceFromLoad reads a header; for names
 * outside CONTAINERS_LIST it hands off to Box or Sa3d, and for containers it works out how many
 * non-box bytes precede the children, then LoadMultiple parses the children one after another from
 * the payload start to the box end. A failure anywhere yields null, which propagates up to the
 * root. After Remove or Add, Resize recomputes contentSize bottom-up, and Save writes the header,
 * the padding bytes copied from the input, then each child.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
namespace mpeg{
    public class Container : Box
    {   
        // ===============================
        // cash
        public int padding;
        public List <Box> boxList;
        // ===============================
        
        public static Box GetInstanceFromLoad(FileStream fs, long position, long end)
        {
            fs.Seek(position, SeekOrigin.Begin);
            int headerSize = 8; // 8固定​​
            long size = IOUtil.ReadUInt32(fs); //長さ取得
            string name = IOUtil.ReadString(fs, 4); //文字列取得 
            // Leaf parsers seek back to position themselves, so reading the header here does not
            // disturb them.
            bool isNotContainer = ! IOUtil.CheckStrInArray( Constants.CONTAINERS_LIST, name);

            if( name == Constants.TAG_MP4A && size == 12 ){         // サイズ12のmp4aは中身を持たないので葉として扱う
                isNotContainer = true;
            }
            if (isNotContainer) {
                if (name == Constants.TAG_SA3D) {
                    Debug.Log( "checksa3d return genSa3d");
                    return Sa3d.GetInstanceFromLoad( fs, position, end);
                }
                // bList records the name of each leaf parsed here (sa3d excepted); cList records
                // each container after its children load, so it lists inner containers before
                // outer ones.
                bList.Add( name);
                return Box.GetInstanceFromLoad(fs, position, end);
               
            }
            
            if ( size == 1L){                                                //8バイト
                Debug.Log( "size ==1,resize");
                size = (long) IOUtil.ReadUInt64(fs);            // 64bitへ変換
                headerSize = 16;                                // 64bitサイズ分を含むヘッダー
            }
            if ( size < 8L){
                UnityEngine.Debug.LogFormat("error, invalid size:{0} in container:{1} at:{2}",size, name, position);
                return null;
            }
            if ( position + size > end) {
                UnityEngine.Debug.LogFormat("error, container size excced:{0} pos:{1} size:{2} end:{3}", position + size, position, size, end);
                return null;
            }
            
            //　サンプルの説明は特別な数を持つ「タグ（裸のストリームボックス）」
            //　非公式にはAudioSampleEntryBoxと呼ばれる
            int padding = 0;
            // An stsd payload begins with 4 bytes of version and flags and a 4-byte entry count
            // before its child entries, which gives 8 bytes of padding.
            if ( name == Constants.TAG_STSD){
                padding = 8;
            }
            if ( IOUtil.CheckStrInArray( Constants.SOUND_SAMPLE_DESCRIPTIONS, name)){               //タグチェック
                // Peeks at the 16-bit version 8 bytes into the payload (decoded big-endian by
                // IOUtil), then seeks back so the stream is left at the payload start.
                long pos = fs.Position;
                fs.Seek(pos + 8, SeekOrigin.Begin); // mp4 audio sample description content offset
                short version = IOUtil.ReadShort( fs);                                              //audioのバージョン読込んで​
                fs.Seek(pos, SeekOrigin.Begin);
                // バージョンによって中身の前の余白サイズが変わる
                if ( version == 0) {
                    // The fixed fields before the child boxes grow with the version: 28 bytes for
                    // version 0, 44 for 1 and 64 for 2. Any other version leaves padding at 0
                    // after logging.
                    padding = 28;
                }
                else if ( version == 1){
                    padding = 44;
                }
                else if ( version == 2){
                    padding = 64;
                }
                else {
                    UnityEngine.Debug.LogFormat( "unsupport Sample Description version:{0}", version);
                }
            }

            Container container = new Container();
            container.name = name;
            container.position = position;
            container.headerSize = headerSize;  
            container.contentSize = size - headerSize;
            container.padding = padding;

            // Example: an stsd at 100 with size 200 and an 8-byte header parses its children from
            // 116 up to 300.
            container.boxList = Container.LoadMultiple( fs, position + headerSize + padding, position + size);
            if ( container.boxList == null ) {
                UnityEngine.Debug.LogFormat( "{0}box -> {1} contents null", stackIndent, container.name);
                return null;
            }

            cList.Add(container.name);
            if ( container.name == Constants.TAG_UUID){
                 UnityEngine.Debug.Log( "box.contentSize: "+container.contentSize);
             }                                        
            return container;
        }

        public static List<string> cList = new List<string>();
        public static List<string> bList = new List<string>();
        private static Stack<int> stack = new Stack<int>();
        /// <summary>
        /// Builds one '*' per nesting level for log lines. LoadMultiple pushes the current depth,
        /// so Peek returns 0 at the top level and grows by one per nested call.
        /// </summary>
        private static string stackIndent {
            get {
                string indent = string.Empty;
                for( int i = 0; i < stack.Peek(); i++) {
                    indent += "*";
                }
                return indent;
            }
        }
        public static int cCount;
        public static int bCount;
        public static List<Box> LoadMultiple(FileStream fs, long position = 0, long end = 0)
        {

            // Both return paths pop what was pushed here, which keeps the depth stack balanced
            // through the recursion.
            stack.Push( stack.Count);
            
            var boxList = new List<Box>();
            while( position < end) {
                var box = Container.GetInstanceFromLoad(fs, position, end);

                if( box == null) {
                    UnityEngine.Debug.Log( "error, failed to load box");
                    stack.Pop();
                    return null;
                }
                boxList.Add( box);
                // Each step advances by the box's full parsed size, header included, which moves
                // from sibling to sibling; if position already equals end, an empty list is
                // returned.
                position = box.position + box.GetSize();                                                                                       //1個処理するごとに次のboxの位置へ
            }
            stack.Pop();
            return boxList;                                                                                              
        }

        public void Resize() {

            // Children are resized before their sizes are added, so a change deep in the tree
            // reaches every ancestor; padding 8 with children of 20 and 30 bytes gives contentSize
            // 58. headerSize is left unchanged.
            contentSize = padding;
            foreach( Box box in boxList) {
                if( box is Container) {
                    (box as Container).Resize();
                }
                contentSize += box.GetSize();
            }
            UnityEngine.Debug.LogFormat( "containName:{0} contentSize:{1}", name, contentSize);  
        }

        public void PrintStruct()                                    
        {
        }

        public void Remove( string tag){                            
            // Drops each child named tag at any depth and recomputes contentSize on the way out.
            // The recursive call runs before the child's size is summed, so removals inside it are
            // counted.
            contentSize = padding;
            var newList = new List<Box>();
            foreach( Box box in boxList) {
                if( box.name != tag) {
                    newList.Add( box);
                    if( box is Container) {
                        (box as Container).Remove( tag);
                    }
                    contentSize += box.GetSize();
                }
            }
            boxList = newList;
        }

        public bool Add( Box newBox){

            // Names must be unique within this list, and a duplicate is rejected with false.
            // contentSize is not updated here, so Resize must run before saving.
            foreach( Box box in boxList) {
                if( box.name == newBox.name) {
                    Debug.Log( "error, cannot merge leafs");
                    return false;
                }
            }
            boxList.Add( newBox);
            return true;
        }
        private bool Merge( Container container){

            // Stops at the first rejected box; boxes added before it stay in the list.
            foreach( Box box in container.boxList) {
                if( ! Add( box)) {
                    return false;                                   
                }
            }
            return true;
        }

        public override void Save( FileStream ins, FileStream outs, long delta) {
            if ( this.headerSize == 16) {
                       
                 IOUtil.WriteUInt32( outs, 1);
                 IOUtil.WriteString( outs, this.name);           
                 IOUtil.WriteULong(  outs, (ulong)this.GetSize());
           
            }
            else if ( this.headerSize == 8) {
                IOUtil.WriteUInt32( outs, (uint)this.GetSize());
                IOUtil.WriteString( outs, this.name);
            }

            // The padding bytes (sample-description fields or the stsd count) are copied raw from
            // the input, so they keep their loaded values.
            if ( padding > 0) {
                ins.Seek( GetContentStartPosition(), SeekOrigin.Begin);
                Box.TagCopy(ins, outs, this.padding);
            }

            // Children write themselves in list order, and each receives the same delta for
            // rewriting chunk offsets.
            foreach ( var box in this.boxList){
                box.Save(ins, outs, delta);
            }
        }   
        
        public void TestPrint() {
            UnityEngine.Debug.Log("Container");
        }
    }
} 
