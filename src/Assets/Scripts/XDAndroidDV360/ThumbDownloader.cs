/*
 * Caches thumbnail textures by URL and fetches missing ones in the background. GetTextureFormName
 * returns a cached texture, or else queues the URL and returns the gallery's default icon. The
 * StartDownload coroutine, started in Awake, takes URLs from that queue one at a time, downloads
 * them with WWW, decodes them and stores them in the shared dictionary, where later lookups find
 * them. A static thread holds a matching decode loop over the mDownloader queue. Large decoded
 * textures are cut down to a smaller mip level, and the cache is capped at 50 entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using System.Threading;

public class ThumbDownloader : MonoBehaviour {

	static ThumbDownloader mInstance = null;

	/// <summary>
	/// Textures evicted from here are destroyed, so a reference returned earlier can later point at
	/// a destroyed texture.
	/// </summary>
	static Dictionary<string, Texture2D> mNameToTexture = new Dictionary<string, Texture2D>();

	/// <summary>
	/// auto download proccess
	/// </summary>
	static List<string> mDownloadList = new List<string> ();

	/// <summary>
	/// Thread proccess
	/// </summary>
	static List<Downloader> mDownloader = new List<Downloader> ();

	public struct Downloader{
		public byte[] bytes;
		public string url;
	}

	/// <summary>
	/// When mDownloader is empty it sleeps 50 ms. Otherwise it takes the head entry, runs the same
	/// decode, shrink and cache steps as StartDownload on that entry's bytes, keyed by its url, and
	/// then asks both gallery lists to refresh.
	/// </summary>
	static Thread mDownloadThread = new Thread(()=>{

		while(true){

			if(mDownloader.Count > 0){

				Downloader downloader = mDownloader[0];
				mDownloader.RemoveAt(0);
				
				byte[] bytes = downloader.bytes;
				
				Texture2D tex = null;
				
				if( bytes.Length > 54 && bytes[0] == 0x42 && bytes[1] == 0x4d ){
					
					int width  = bytes[18] | bytes[19] << 8 | bytes[20]<<16 | bytes[21]<<24 ;
					int height = bytes[22]| bytes[23] << 8| bytes[24]<<16 | bytes[25]<<24;
					int pixelSize = bytes[28] / 8;
					
					// rows of 24-bit or 32-bit pixels, each padded to 4 bytes
					byte[] bytesContent = new byte[width*height*pixelSize];
					for(int row = 0; row < height; row++)
						Array.Copy(bytes, 54 + row*((width*pixelSize+3)&~3), bytesContent,row*width*pixelSize,width*pixelSize);
					
					tex = new Texture2D(width,height,pixelSize == 3 ? TextureFormat.RGB24 : TextureFormat.ARGB32,false);
					
					tex.LoadRawTextureData(bytesContent);
					
					Color32[] colors = tex.GetPixels32();
					
					tex.Resize(width,height,TextureFormat.ARGB32,true);
					
					tex.SetPixels32(colors);
					
					tex.Apply(true);
					
				}else{
					tex = new Texture2D(2,2);
					tex.LoadImage(bytes);
				}
				
				
				
				if(tex != null){
					int index = tex.mipmapCount - 7;
					
					
					if(index  > 0){
						
						int width = Mathf.Max(1,tex.width >> index);
						int height = Mathf.Max(1,tex.height >> index);
						
						Texture2D retTex = new Texture2D(width,height,TextureFormat.ARGB32,false);
						
						retTex.SetPixels32 (tex.GetPixels32(index));
						
						retTex.Apply(false,true);
						
						GameObject.Destroy(tex);

						tex = retTex;
					}
					
					mNameToTexture[downloader.url] = tex;
					
					//Max Thumnail cache is  50
					if(mNameToTexture.Count > 50){
						Dictionary<string,Texture2D>.Enumerator enumerator = mNameToTexture.GetEnumerator();
						enumerator.MoveNext();
						KeyValuePair<string,Texture2D> pair = enumerator.Current;
						GameObject.Destroy(pair.Value);
						mNameToTexture.Remove(pair.Key);
						
					}					
				}

				UIController.GetInstance().mMainView.mGalleryView.one.SendMessage("refreshList");
				UIController.GetInstance().mMainView.mGalleryView.two.SendMessage("refreshList");
			}

			if(mDownloader.Count == 0){
				Thread.Sleep(50);
			}
		}
	});
	
	#region public static get Texture2D

	public static ThumbDownloader getInstance(){
		return mInstance;
	}

	#endregion

	#region MonoBehaviour

	/// <summary>
	/// Records the singleton and starts the download coroutine, which loops for as long as this
	/// component runs coroutines.
	/// </summary>
	void Awake(){
		mInstance = this;
		StartCoroutine (StartDownload());
	}
	#endregion

	#region  Tool method

	public Texture2D GetTextureFormName(string url) {

		Texture2D texture = null;

		if(mNameToTexture.TryGetValue(url,out texture))
			return texture;
		
		// Stops a URL that is still waiting in the queue from being added twice; a URL already
		// taken off the queue for download can be queued again.
		if(!mDownloadList.Contains(url))
			mDownloadList.Add(url);
		
		return UIController.GetInstance().mMainView.mGalleryView.default_icon;
	}	
	#endregion

	#region download thread

	static IEnumerator StartDownload(){

		while(true){

			if(mDownloadList.Count > 0){

				string url = mDownloadList[0];

				mDownloadList.RemoveAt(0);


				using(WWW www = new WWW(url)){
					
					yield return www;

					if(string.IsNullOrEmpty(www.error)){


						byte[] bytes = www.bytes;
						
						Texture2D tex = null;
						
						// Data longer than the 54-byte header that starts with the bitmap
						// signature is parsed by hand. Width, height and bits per pixel come from
						// little-endian header fields at 18, 22 and 28, and pixel data is taken to
						// start at byte 54; any other data goes to LoadImage.
						if( bytes.Length > 54 && bytes[0] == 0x42 && bytes[1] == 0x4d ){
							
							int width  = bytes[18] | bytes[19] << 8 | bytes[20]<<16 | bytes[21]<<24 ;
							int height = bytes[22]| bytes[23] << 8| bytes[24]<<16 | bytes[25]<<24;
							int pixelSize = bytes[28] / 8;
							
							// rows of 24-bit or 32-bit pixels, each padded to 4 bytes
							byte[] bytesContent = new byte[width*height*pixelSize];
							// Source rows are padded to a multiple of 4 bytes. For example, width
							// 10 at 3 bytes per pixel is 30 bytes stored as 32, so row r starts at
							// 54 + r*32 and only its 30 pixel bytes are copied.
							for(int row = 0; row < height; row++)
								Array.Copy(bytes, 54 + row*((width*pixelSize+3)&~3), bytesContent,row*width*pixelSize,width*pixelSize);
							
							tex = new Texture2D(width,height,pixelSize == 3 ? TextureFormat.RGB24 : TextureFormat.ARGB32,false);
							
							tex.LoadRawTextureData(bytesContent);
							
							// Pixels are read out before Resize, which leaves the contents
							// undefined, and then written back, so the texture becomes ARGB32 with
							// a mip chain; Apply(true) fills in the lower levels.
							Color32[] colors = tex.GetPixels32();
							
							tex.Resize(width,height,TextureFormat.ARGB32,true);

							tex.SetPixels32(colors);

							tex.Apply(true);

						}else{
							tex = new Texture2D(2,2);
							tex.LoadImage(bytes);
						}
						
						
						
						if(tex != null){
							// Keeps the mip level that lies 7 steps above the smallest. For
							// example, a 1920x1080 texture has 11 levels, so index is 4 and the
							// copy is 120x67; textures with 7 or fewer levels are kept as they
							// are.
							int index = tex.mipmapCount - 7;
							
							
							if(index  > 0){
								
								int width = Mathf.Max(1,tex.width >> index);
								int height = Mathf.Max(1,tex.height >> index);
								
								Texture2D retTex = new Texture2D(width,height,TextureFormat.ARGB32,false);
								
								retTex.SetPixels32 (tex.GetPixels32(index));
								
								// The second argument releases the CPU copy, so this texture can
								// no longer be read with GetPixels.
								retTex.Apply(false,true);
								
								GameObject.Destroy(tex);

								tex = retTex;
							}
							
							// Once the count passes 50, the entry the enumerator yields first is
							// destroyed and removed, so at most 50 remain after each insert.
							mNameToTexture[url] = tex;
							
							//Max Thumnail cache is  50
							if(mNameToTexture.Count > 50){
								Dictionary<string,Texture2D>.Enumerator enumerator = mNameToTexture.GetEnumerator();
								enumerator.MoveNext();
								KeyValuePair<string,Texture2D> pair = enumerator.Current;
								GameObject.Destroy(pair.Value);
								mNameToTexture.Remove(pair.Key);
								
							}					
						}

					}else{
						Debug.LogError("Download error : " + www.error);
					}
				}
			}

			// Waits only when the queue is empty, so queued downloads run back to back.
			if(mDownloadList.Count == 0){
				yield return new WaitForSeconds(0.05f);
			}
		}
	}
	#endregion
}
