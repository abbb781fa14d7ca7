/*
 * Root of a parsed MP4 file. GetInstanceFromLoad parses every top-level box from offset 0 to the
 * end of the file, records the moov, free, first mdat and ftyp boxes, and rejects files that lack
 * a moov or an mdat. Save recomputes sizes, works out how far the first mdat payload moves in the
 * new layout, and writes the top-level boxes with that shift so that chunk offsets still point at
 * the same media data. Unlike Container, it writes no header of its own.
 */
using System;
using System.IO;
using UnityEngine;

namespace mpeg
{
    public class Mp4Container : Container
    {       
        // API--------------------
        public Container moovBox;
        public Box freeBox;
        public Box firstMdatBox;
        public Box ftypBox;
        public long firstMdatPosition;
        //-------------------------
        
        public static Mp4Container GetInstanceFromLoad(FileStream fs)
        {
            // Seeking to the end gives the file length, which bounds the top-level parse.
            fs.Seek( 0, SeekOrigin.End);                    // 末尾へ移動してファイルサイズを取得
            long end = fs.Position;                                                     
            UnityEngine.Debug.LogFormat( "mp4Container () pos:{0} size:{1}", fs.Position, end);
            
            var boxList = Container.LoadMultiple( fs, 0, end);

            Debug.Log("ContainerCount:"+Container.cList.Count);
            IOUtil.PrintStrList( Container.cList, "CList:");

            Debug.Log("boxCount:"+Container.bList.Count);
            IOUtil.PrintStrList( Container.bList, "BList:");
            
            if ( boxList == null || boxList.Count == 0) {
                UnityEngine.Debug.Log( "error, failed to load mp4 file");
                if( boxList != null && boxList.Count == 0) {
                    UnityEngine.Debug.Log( "no box found");
                }
                return null;
            }
            
            var mp4 = new Mp4Container();

            mp4.boxList = boxList;
 
            // 4分類で分けて格納
            foreach( var box in mp4.boxList) {
                if ( box.name == Constants.TAG_MOOV) {
                    mp4.moovBox = box as Container;
                }
                if ( box.name == Constants.TAG_FREE) {
                    mp4.freeBox = box;
                }
                // Only the first mdat is recorded; later ones are ignored here.
                if ( box.name == Constants.TAG_MDAT && mp4.firstMdatBox == null){
                    mp4.firstMdatBox = box;
                }
                if ( box.name == Constants.TAG_FTYP){
                    mp4.ftypBox = box;
                }
            }
                        
            if( mp4.moovBox == null) {
                UnityEngine.Debug.Log( "error, file doesn't contain moov box.");
                return null;
            }
            if( mp4.firstMdatBox == null) {
                UnityEngine.Debug.Log( "error, file doesn't contain firstMdatBox box.");
                return null;
            }

            // Stores where the first mdat's payload starts in the input, which is the reference
            // point for delta in Save.
            mp4.firstMdatPosition = mp4.firstMdatBox.position;
            mp4.firstMdatPosition += mp4.firstMdatBox.headerSize;     //　mdatの中身の開始位置

            // make mp4 contentSize.
            mp4.contentSize = 0;
            foreach ( var box in mp4.boxList) {
                mp4.contentSize += box.GetSize();
            }
            Debug.Log( "mp4Container complete");
            return mp4;
        }

        private void Merge( Box box) {
            UnityEngine.Debug.Log("Mpeg4 containers do not support merging");
        }
    

        private void PrintStructure()
        {
            UnityEngine.Debug.Log( "Mp4 print Structure");
        }

        public void Save( FileStream ins, FileStream outs) {

            // Resize must run first so that GetSize on the boxes before the mdat reflects any
            // edits.
            Resize();                                                                   
            long firstMdatPos = 0;
            // Sums the sizes of the boxes ahead of the first mdat, plus that mdat's header, to get
            // where its payload will start in the output.
            foreach ( var box in boxList){
                if ( box.name == Constants.TAG_MDAT) {
                    firstMdatPos += box.headerSize;
                    break;
                }
                firstMdatPos += box.GetSize();  
            }

            // Example: the payload started at 1000 and a 50-byte box before it was removed, so it
            // now starts at 950 and delta is -50.
            long delta = firstMdatPos - this.firstMdatPosition;             // delta = 差分【新・旧】
            foreach ( var box in boxList) {
                box.Save( ins, outs, delta);                                // exec →saveメソッド
            }
        }

    
    }
} 
