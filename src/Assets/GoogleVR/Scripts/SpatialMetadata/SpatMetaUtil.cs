/*
 * Reads and writes spherical-video and spatial-audio metadata in MP4/MOV files through the
 * Mp4Container box tree. InjectMetadata checks the extension and loads the tree. It appends a uuid
 * box holding RDF/XML to each video trak. When audio settings are given and at most one sound
 * track exists, it adds an SA3D box to matching sound sample descriptions and saves to the
 * destination stream. ParseMetadata walks the same tree to collect spherical XML per track plus
 * any SA3D box and channel count. Most helpers seek the one shared input FileStream, so each read
 * depends on the seek made just before it.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using mpeg;
using UnityEngine;

public class SpatMetaUtil
{
	/// <summary>
	/// Only these extensions pass CheckFileExt in ParseMetadata and InjectMetadata; any other file
	/// is logged as unknown and skipped.
	/// </summary>
	static string[] MPEG_FILE_EXTENSIONS = new string[]{"mp4","mov"};

	//MPEG4
	public static string SPHERICAL_UUID_ID = "%0xff%0xcc%0x82%0x63%0xf8%0x55%0x4a%0x93%0x88%0x14%0x58%0x7a%0x02%0x52%0x1f%0xdd";

	/// <summary>
	/// Namespace declaration spliced into spherical XML that uses the rdf prefix without declaring
	/// it, on the retry path of ParseSphericalXML.
	/// </summary>
	static string RDF_PREFIX = " xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" ";

	/// <summary>
	/// GenSphericalXML joins header, fixed contents, optional stereo and crop elements, and footer
	/// in that order; the header declares both the rdf and GSpherical namespaces the inner elements
	/// use.
	/// </summary>
	static string SPHERICAL_XML_HEADER = "<?xml version=\"1.0\"?><rdf:SphericalVideo\n" +
		"xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"\n" +
		"xmlns:GSpherical=\"http://ns.google.com/videos/1.0/spherical/\">";
	static string SPHERICAL_XML_CONTENTS = "<GSpherical:Spherical>true</GSpherical:Spherical>" +
		"<GSpherical:Stitched>true</GSpherical:Stitched>" +
		"<GSpherical:StitchingSoftware>Spherical Metadata Tool</GSpherical:StitchingSoftware>" +
		"<GSpherical:ProjectionType>equirectangular</GSpherical:ProjectionType>";
	/// <summary>
	/// Exactly one of the two stereo elements is added, selected by the stereo argument of
	/// GenSphericalXML.
	/// </summary>
	static string SPHERICAL_XML_CONTENTS_TOP_BOTTOM = "<GSpherical:StereoMode>top-bottom</GSpherical:StereoMode>";
	static string SPHERICAL_XML_CONTENTS_LEFT_RIGHT = "<GSpherical:StereoMode>left-right</GSpherical:StereoMode>";
	/// <summary>
	/// Placeholders {0} to {5} take cropped width, cropped height, full width, full height, left
	/// and top, the argument order GenSphericalXML passes to string.Format.
	/// </summary>
	static string SPHERICAL_XML_CONTENTS_CROP_FORMAT = "<GSpherical:CroppedAreaImageWidthPixels>{0}</GSpherical:CroppedAreaImageWidthPixels>" +
		"<GSpherical:CroppedAreaImageHeightPixels>{1}</GSpherical:CroppedAreaImageHeightPixels>" +
		"<GSpherical:FullPanoWidthPixels>{2}</GSpherical:FullPanoWidthPixels>" +
		"<GSpherical:FullPanoHeightPixels>{3}</GSpherical:FullPanoHeightPixels>" +
		"<GSpherical:CroppedAreaLeftPixels>{4}</GSpherical:CroppedAreaLeftPixels>" +
		"<GSpherical:CroppedAreaTopPixels>{5}</GSpherical:CroppedAreaTopPixels>";
	static string SPHERICAL_XML_FOOTER = "</rdf:SphericalVideo>";

	/// <summary>
	/// Local names recognised when parsing; SPHERICAL_TAGS maps each one, with the namespace prefix
	/// prepended, back to the bare name.
	/// </summary>
	private static string[] SPHERICAL_TAGS_LIST = new string[]{
		"Spherical","Stitched","StitchingSoftware","ProjectionType","SourceCount","StereoMode",
		"InitialViewHeadingDegrees","InitialViewPitchDegrees","InitialViewRollDegrees","Timestamp",
		"CroppedAreaImageWidthPixels","CroppedAreaImageHeightPixels","FullPanoWidthPixels",
		"FullPanoHeightPixels","CroppedAreaLeftPixels","CroppedAreaTopPixels"};

	//Spatial Audio
	public static Dictionary<string, object> SPATIAL_AUDIO_DEFAULT_METADATA = new Dictionary<string, object>{
		{"ambisonic_order",1},
		{"ambisonic_type","periphonic"},
		{"ambisonic_channel_ordering","ACN"},
		{"ambisonic_normalization","SN3D"},
		{"channel_map",new int[]{0,1,2,3}},
	};

	/// <summary>
	/// Written in the same '{namespaceURI}localName' form that ParseSphericalXML builds from each
	/// XML node, so dictionary lookups match.
	/// </summary>
	static string SPHERICAL_PREFIX = "{http://ns.google.com/videos/1.0/spherical/}";
	static Dictionary<string,string> _spherical_tags = null;
	public static Dictionary<string,string> SPHERICAL_TAGS
	{
		get{
			// Built lazily on first access; Add would throw if SPHERICAL_TAGS_LIST held the same
			// name twice.
			if(_spherical_tags == null)
			{
				_spherical_tags = new Dictionary<string, string>();
				foreach(var key in SPHERICAL_TAGS_LIST)
				{
					_spherical_tags.Add(SPHERICAL_PREFIX + key,key);
				}
			}
			return _spherical_tags;
		}
	}

	/// <summary>
	/// Wraps the metadata string as a uuid box with an 8-byte header; contentSize adds 16 for the
	/// identifier that ParseSphericalMp4 reads before the XML, so a 300-character string gives
	/// contentSize 316.
	/// </summary>
	private static Box GenSphericalUUID(string metadata)
	{
		Debug.Log("spherical_uuid GEN:"+Encoding.Default);
		var spherical_uuid = new Box();
		spherical_uuid.name = Constants.TAG_UUID;
		spherical_uuid.headerSize = 8;
		spherical_uuid.contents = metadata;
		spherical_uuid.contentSize = metadata.Length + 16;
		return spherical_uuid;
	}
	/// <summary>
	/// For every trak, removes existing uuid boxes, then reads the handler type of each hdlr inside
	/// its mdia boxes and appends one new uuid box when the type is video. Returns false only when
	/// Container.Add refuses the box; otherwise it calls Resize once after all traks are visited
	/// and returns true, even when no video track exists.
	/// </summary>
	private static bool AddMp4Spherical(Mp4Container mp4Container,FileStream ins,string metadata)
	{
		foreach (var box in mp4Container.moovBox.boxList) {
			if (box.name == Constants.TAG_TRAK) {
				var trakBox = (Container)box;
				bool found_video = false;
				// Removal happens before the video check, so uuid boxes are dropped from non-video
				// traks too, and repeated injection does not stack copies.
				trakBox.Remove(Constants.TAG_UUID);
				foreach (var trakBoxEntry in trakBox.boxList) {
					if (trakBoxEntry.name != Constants.TAG_MDIA) {
						continue;
					}
					foreach (var mediaEntry in ((Container)trakBoxEntry).boxList) {
						//try to find hdlr box to locate video stream
						if (mediaEntry.name != Constants.TAG_HDLR) {
							continue;
						}
						// The handler type starts 8 bytes into the hdlr contents, past the 4-byte
						// version/flags and the 4-byte pre-defined field.
						var handler_position = mediaEntry.GetContentStartPosition() + 8;
						ins.Seek (handler_position, SeekOrigin.Begin);
						var handler = IOUtil.ReadString (ins, 4);
						//Seek video handler
						if (handler == Constants.TRAK_TYPE_VIDE) {
							found_video = true;
							// This break leaves only the hdlr loop; the flag then triggers the
							// insertion below for the enclosing trak.
							break;
						}
					}
					//insert uuid at the end of target trak's contents
					if (found_video) {
						if (trakBox.Add (GenSphericalUUID (metadata)) == false) {
							return false;
						}
						// Stops scanning this trak after one insertion, so a video trak gets at
						// most one new uuid box.
						break;
					}
				}
			}
		}
		mp4Container.Resize ();
		return true;
	}
	/// <summary>
	/// Finds the first trak whose hdlr handler type is sound and returns InjectSpatialAudioAtom's
	/// result for that trak's mdia box; with no sound track nothing changes and it returns true.
	/// </summary>
	private static bool AddMp4SpatialAudio(Mp4Container mp4Container, FileStream ins, Dictionary<string, object> audio_metadata)
	{
		foreach (var box in mp4Container.moovBox.boxList) {
			if (box.name == Constants.TAG_TRAK) {
				if (!(box is Container)) {
					continue;
				}
				foreach (var trakBoxEntry in ((Container)box).boxList) {
					if (trakBoxEntry.name != Constants.TAG_MDIA) {
						continue;
					}
					if (!(trakBoxEntry is Container)) {
						continue;
					}
					Container mdiaBox = (Container)trakBoxEntry;
					foreach (var mediaEntry in mdiaBox.boxList) {
						//try to find hdlr atom to locate audio stream
						if (mediaEntry.name != Constants.TAG_HDLR) {
							continue;
						}
						// hdlr is read as a leaf box; an entry with that name that parsed as a
						// Container is skipped.
						if (mediaEntry is Container) {
							continue;
						}
						var handler_position = mediaEntry.GetContentStartPosition() + 8;
						ins.Seek (handler_position, SeekOrigin.Begin);
						var handler = IOUtil.ReadString (ins, 4);
						Debug.Log (handler);
						//Seek audio handler
						if (handler == Constants.TAG_SOUN) {
							// Returning here means only the first sound track is handled, which
							// matches AddMp4AudioMetadata rejecting files with more than one.
							return InjectSpatialAudioAtom (ins, mdiaBox, audio_metadata);
						}
					}
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Two or more sound tracks fail the whole audio step; zero tracks pass and end as a no-op
	/// returning true.
	/// </summary>
	private static bool AddMp4AudioMetadata(Mp4Container mp4Container, FileStream ins, Dictionary<string, object> audio_metadata)
	{
		var numAudioTracks = GetAudioTrackCount (mp4Container, ins);
		if (numAudioTracks > 1) {
			Debug.LogFormat ("error, Expected 1 audio track. Found {0}", numAudioTracks);
			return false;
		}
		Debug.Log ("audioTracks:" + numAudioTracks);
		return AddMp4SpatialAudio (mp4Container, ins, audio_metadata);
	}
	/// <summary>
	/// Walks mdia, minf, stbl and stsd, and for each sample description named in
	/// SOUND_SAMPLE_DESCRIPTIONS compares the track's channel count with the count the ambisonic
	/// settings require, appending a new SA3D box on a match. The first mismatch returns false at
	/// once. audio_metadata must contain ambisonic_type and an int ambisonic_order, or the lookup
	/// or cast throws.
	/// </summary>
	private static bool InjectSpatialAudioAtom(FileStream ins, Container audioMediaAtom, Dictionary<string, object> audio_metadata)
	{
		foreach (var mediaEntry in audioMediaAtom.boxList) {
			if (mediaEntry.name != Constants.TAG_MINF) {
				continue;
			}
			if (!(mediaEntry is Container)) {
				continue;
			}
			foreach (var mediaProperties in ((Container)mediaEntry).boxList) {
				if (mediaProperties.name != Constants.TAG_STBL) {
					continue;
				}
				if (!(mediaProperties is Container)) {
					continue;
				}
				foreach (var sampleTableEntry in ((Container)mediaProperties).boxList) {
					if (sampleTableEntry.name != Constants.TAG_STSD) {
						continue;
					}
					if (!(sampleTableEntry is Container)) {
						continue;
					}
					var audio_stsd_box = (Container)sampleTableEntry;
					foreach (var sampleDescriptionTableEntry in audio_stsd_box.boxList) {
						if (!(sampleDescriptionTableEntry is Container)) {
							continue;
						}
						var sample_description = (Container)sampleDescriptionTableEntry;

						if (IOUtil.CheckStrInArray (Constants.SOUND_SAMPLE_DESCRIPTIONS, sample_description.name) == false) {
							continue;
						}
						//version(2 bytes) revision_level(2 bytes) vender(4 bytes)
						ins.Seek (sample_description.position + sample_description.headerSize + 16, SeekOrigin.Begin);

						int audioChannels = GetAudioChannelCount (audio_stsd_box, ins);
						// For periphonic order 1 this is (1+1)^2 = 4, matching the four-entry
						// channel_map in SPATIAL_AUDIO_DEFAULT_METADATA; any other type yields -1.
						int expectedComponentCounts = GetExpectedAudioComponentCount (
						audio_metadata ["ambisonic_type"].ToString (),
						(int)audio_metadata ["ambisonic_order"]);

						// A count that disagrees with the ambisonic layout would describe channels
						// the track does not carry, so no box is added.
						if (audioChannels != expectedComponentCounts) {
							Debug.LogFormat ("error, found {0} audioChannels. Expect {1} channels for {2} ambisonics of order {3}",
								audioChannels,
								expectedComponentCounts,
								audio_metadata ["ambisonic_type"],
								audio_metadata ["ambisonic_order"]);
							return false;
						}
						// The SA3D box is built from the measured channel count together with the
						// caller's settings dictionary.
						var new_sa3d_box = Sa3d.GetInstance (audioChannels, audio_metadata);
						sample_description.boxList.Add (new_sa3d_box);
					}
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Loads the XML; if that fails it retries once with the rdf namespace declaration inserted
	/// after the first '&lt;rdf:SphericalVideo' tag name. Each direct child of the root becomes a
	/// '{namespaceURI}localName' key; recognised names are stored under their bare tag with the
	/// node's inner text, and all others are only logged.
	/// </summary>
	private static Dictionary<string, string> ParseSphericalXML(string content)
	{
		var xmlDoc = new XmlDocument();
		try
		{
			xmlDoc.LoadXml(content);
		}
		catch(XmlException e)
		{
			Debug.Log(e.Message);
			//Sometimes namespace is not declared. need to fix for mov
			try
			{
				Debug.Log(content);
				string search_rdf = "<rdf:SphericalVideo";
				int first_tag = content.IndexOf(search_rdf);
				if (first_tag != -1)
				{
					first_tag += search_rdf.Length;
					// first_tag now points just past the tag name, which is 19 for content
					// starting with '<rdf:SphericalVideo', so the declaration lands before the
					// tag's existing attributes.
					content = IOUtil.GetStrChunk(content, 0, first_tag) + 
						RDF_PREFIX + 
						IOUtil.GetStrChunk(content, first_tag, 1024);
				}
				xmlDoc.LoadXml(content);
			}
			catch(XmlException e2)
			{
				Debug.Log(e2.Message);
				Debug.LogFormat("parser error:{0}", content);
			}
		}
		var videoMetadataDict = new Dictionary<string, string>();
		// A later child with the same tag overwrites the earlier value in the result.
		foreach (XmlNode node in (xmlDoc.DocumentElement.ChildNodes))
		{
			string name = "{" + node.NamespaceURI + "}" + node.LocalName;
			if (SPHERICAL_TAGS.ContainsKey(name))
			{
				Debug.LogFormat("{0} = {1}",SPHERICAL_TAGS[name],node.InnerText);
				videoMetadataDict[SPHERICAL_TAGS[name]] = node.InnerText;
			}
			else
			{
				var key = name;
				// Unknown names from the spherical namespace are logged without the prefix; names
				// from other namespaces keep the full braced form.
				if (IOUtil.GetStrChunk(name,0,SPHERICAL_PREFIX.Length) == SPHERICAL_PREFIX)
				{
					key = IOUtil.GetStrChunk(name, SPHERICAL_PREFIX.Length, 1024);
				}
				Debug.LogFormat("unkown node:{0} value:{1}", key, node.InnerText); 
			}
		}
		return videoMetadataDict;
	}
	/// <summary>
	/// Numbers traks from 0 in moov order and checks each trak's uuid and container children for
	/// the spherical identifier, storing parsed XML under 'Track n'. It then searches the trak's
	/// mdia box down to stsd, recording for each sound sample description the channel count and the
	/// SA3D box. Fields keep their constructor defaults when nothing matches, so audio is an empty
	/// Box rather than null.
	/// </summary>
	private static ParsedMetadata ParseSphericalMp4(Mp4Container mp4Container, FileStream fs)
	{
		Debug.Log("ParseSphericalMp4");
		var metadata = new ParsedMetadata();
		int track = 0;
		foreach (var box in mp4Container.moovBox.boxList)
		{
			if (box.name == Constants.TAG_TRAK)
			{
				string trackName = string.Format("Track {0}", track);
				Debug.Log(trackName);
				track++;
				// Placeholder whose name is tested against TAG_MDIA below to tell whether the trak
				// had a real mdia box.
				var mediaAtom = new Container();
				foreach (var entry in ((Container)box).boxList)
				{
					// Only uuid boxes and containers are inspected; both have their first 16
					// content bytes compared with the identifier.
					if (!(entry is Container) && entry.name != Constants.TAG_UUID) {
						continue;
					}
					string uuid = string.Empty;
					// A box whose contents are already held as a string is read from memory;
					// otherwise the first 16 content bytes are read from the stream.
					if (!string.IsNullOrEmpty(entry.contents))
					{
						uuid = IOUtil.GetStrChunk(entry.contents, 0, 16);
					}
					else
					{
						fs.Seek(entry.GetContentStartPosition(), SeekOrigin.Begin);	//seek to uuid contents
						uuid = IOUtil.ReadString(fs, 16);
					}
					// The identifier is compared as the ASCII string built from the bytes of the
					// hex-encoded constant.
					if (uuid == Encoding.ASCII.GetString(IOUtil.HexStringToBytes(SPHERICAL_UUID_ID)))
					{
						string xmlContent;
						//uuid has been parsed already
						if (!string.IsNullOrEmpty(entry.contents))
						{
							xmlContent = IOUtil.GetStrChunk(entry.contents, 16, 1024);
						}
						//uuid will be read as stream
						else
						{
							// The stream already sits just past the 16-byte identifier, so
							// contentSize minus 16 is the XML length; contentSize 316 reads 300
							// characters.
							xmlContent = IOUtil.ReadString(fs,(int)entry.contentSize-16);
						}
						metadata.video[trackName] = ParseSphericalXML(xmlContent);
					}
					// A later mdia child replaces an earlier one, so only the last is searched for
					// audio.
					if (entry.name == Constants.TAG_MDIA) mediaAtom = (Container)entry;
				}
				Debug.Log(mediaAtom.name);
				if (mediaAtom.name == Constants.TAG_MDIA)
				{
					//mp4 and mov has same TAG
					foreach (var mediaEntry in mediaAtom.boxList)
					{
						if (mediaEntry.name != Constants.TAG_MINF)
						{
							continue;
						}
						if (!(mediaEntry is Container)) {
							continue;
						}
						foreach (var mediaProperties in ((Container)mediaEntry).boxList)
						{
							if (mediaProperties.name != Constants.TAG_STBL)
							{
								continue;
							}
							if (!(mediaProperties is Container)) {
								continue;
							}
							foreach (var sampleTableEntry in ((Container)mediaProperties).boxList)
							{
								if (sampleTableEntry.name != Constants.TAG_STSD)
								{
									continue;
								}
								if (!(sampleTableEntry is Container)) {
									continue;
								}
								var stsd = (Container)sampleTableEntry;
								foreach (var sampleDescriptionTableEntry in stsd.boxList)
								{
									if (IOUtil.CheckStrInArray(Constants.SOUND_SAMPLE_DESCRIPTIONS, sampleDescriptionTableEntry.name) == false) {
										continue;
									}
									if (!(sampleDescriptionTableEntry is Container)) {
										continue;
									}
									// The stsd box itself is passed because GetAudioChannelCount
									// scans the stsd children on its own.
									metadata.audioChannelCount = GetAudioChannelCount ((Container)sampleTableEntry, fs);
									foreach (var sampleDescriptionEntry in ((Container)sampleDescriptionTableEntry).boxList)
									{
										// When several SA3D boxes exist across descriptions, the
										// last one seen is kept.
										if (sampleDescriptionEntry.name == Constants.TAG_SA3D)
										{
											sampleDescriptionEntry.PrintStruct (string.Empty);
											metadata.audio = sampleDescriptionEntry;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return metadata;
	}
	/// <summary>
	/// Returns null when the tree cannot be loaded or any exception is thrown; the exception
	/// message is only logged.
	/// </summary>
	private static ParsedMetadata ParseMp4(FileStream ins)
	{
		try
		{
			Mp4Container mp4Container = Mp4Container.GetInstanceFromLoad(ins);
			if (mp4Container == null) {
				Debug.Log ("Error file could not be opened");
				return null;
			}
			Debug.Log ("loaded file");
			return ParseSphericalMp4(mp4Container,ins);
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
		}
		return null;
	}
	/// <summary>
	/// Loads the tree from ins, adds spherical data and then optional spatial audio, re-parses the
	/// modified tree, and writes through Mp4Container.Save. A failed insertion is logged, but
	/// saving still proceeds. Any exception is logged and both streams are closed without further
	/// writing.
	/// </summary>
	private static void InjectMp4(FileStream ins, FileStream outs, Metadata metadata)
	{
		try
		{
			Mp4Container mp4Container = Mp4Container.GetInstanceFromLoad(ins);
			if(mp4Container == null)
			{
				Debug.Log("Error file could not be opened");
				return;
			}
			if (AddMp4Spherical(mp4Container, ins, metadata.video) == false)
			{
				Debug.Log ("Error failed to insert spherical data");
			}
			Debug.Log("metadata.audio null:" + (metadata.audio == null));
			//spatial audio data is added last. This is to check if container has audio stream in the first place. 
			if (metadata.audio != null && AddMp4AudioMetadata (mp4Container, ins, metadata.audio) == false) {
				Debug.Log ("Error failed to insert spatial audio data");
			}
			Debug.Log ("saved file setting");
			// The result is discarded; the call only produces log output describing the modified
			// tree before it is saved.
			ParseSphericalMp4 (mp4Container,ins); 
			mp4Container.Save (ins, outs);
			outs.Close();
		}
		catch (Exception e)
		{
			Debug.Log(e.InnerException);
			Debug.Log(e.Message);
			ins.Close();
			outs.Close();
			ins.Dispose();
		}
	}

	/// <summary>
	/// Input to InjectMetadata: video holds XML such as GenSphericalXML returns, and audio holds
	/// ambisonic settings with the keys of SPATIAL_AUDIO_DEFAULT_METADATA, or null to skip spatial
	/// audio.
	/// </summary>
	public class Metadata {
		public string video;
		public Dictionary<string,object> audio;

		public Metadata ()
		{
			// Initialised so video is never null when GenSphericalUUID reads its Length.
			video = string.Empty;
		}
	}
	/// <summary>
	/// Result of ParseMetadata; video maps 'Track n' to the dictionary from ParseSphericalXML for
	/// each track carrying spherical XML.
	/// </summary>
	public class ParsedMetadata {
		public Box audio;	//mov|mp4a|sa3d
		public Dictionary<string,object> video; //capture by track
		/// <summary>
		/// Stays 0 when no sound sample description is found, and is -1 when one is found but its
		/// channel count cannot be read.
		/// </summary>
		public int audioChannelCount;
		public ParsedMetadata()
		{
			video = new Dictionary<string, object>();
			audio = new Box ();
			audioChannelCount = 0;
		}
	}

	/// <summary>
	/// Returns null when the stream cannot be created or the extension is not mp4 or mov; the using
	/// declaration closes the stream when the method returns.
	/// </summary>
	public static ParsedMetadata ParseMetadata(string src)
	{
		using FileStream ins = IOUtil.GenFileStream(src);
		if(ins == null)
		{
			return null;
		}
		Debug.Log("processing file");
		if(IOUtil.CheckFileExt(src,MPEG_FILE_EXTENSIONS) == false)
		{
			Debug.Log("unkown file");
			return null;
		}
		return ParseMp4(ins);
	}
	/// <summary>
	/// Both streams are opened before the extension check, so dest is created or truncated even
	/// when src is then rejected as unknown.
	/// </summary>
	public static void InjectMetadata(string src, string dest, Metadata metadata)
	{
		using(FileStream ins = new FileStream(src,FileMode.OpenOrCreate))
		using(FileStream outs = new FileStream(dest,FileMode.Create))
		{
			if(ins == null || outs == null) {
				return;
			}
			Debug.Log("processing file");
			if(IOUtil.CheckFileExt(src,MPEG_FILE_EXTENSIONS) == false)
			{
				Debug.Log("unkown file");
				return;
			}
			InjectMp4(ins,outs,metadata);
		}
	}

	/// <summary>
	/// Six colon-separated digit runs: croppedWidth:croppedHeight:fullWidth:fullHeight:left:top.
	/// </summary>
	private static string cropRegexPat = @"^(\d+):(\d+):(\d+):(\d+):(\d+):(\d+)$";
	/// <summary>
	/// Builds the complete RDF document from header, fixed contents, optional StereoMode, optional
	/// crop elements and footer. A stereo value other than the two known modes adds no StereoMode
	/// element; a null or empty crop adds no crop elements. Any invalid crop input returns an empty
	/// string instead of XML.
	/// </summary>
	public static string GenSphericalXML(string stereo, string crop)
	{
		string XMLContent = string.Empty;
		//Left-right or top - bottom packing
		if (stereo == "top-bottom")
		{
			XMLContent += SPHERICAL_XML_CONTENTS_TOP_BOTTOM;
		}
		else if (stereo == "left-right")
		{
			XMLContent += SPHERICAL_XML_CONTENTS_LEFT_RIGHT;
		}

		//Cropped region parameters
		if (!string.IsNullOrEmpty(crop))
		{
			Regex reg = new Regex(cropRegexPat,RegexOptions.IgnoreCase);
			Match m = reg.Match(crop);
			if(m.Success == false)
			{
				Debug.LogFormat("Error: Invalid crop params:{0}", crop);
				return string.Empty;
			}
			// The regex checks only for digits, so a run too large for int makes Convert.ToInt32
			// throw OverflowException.
			int croppedWidth = Convert.ToInt32(m.Groups[1].ToString());
			int croppedHeight = Convert.ToInt32(m.Groups[2].ToString());
			int fullWidth = Convert.ToInt32(m.Groups[3].ToString());
			int fullHeight = Convert.ToInt32(m.Groups[4].ToString());
			int left = Convert.ToInt32(m.Groups[5].ToString());
			int top = Convert.ToInt32(m.Groups[6].ToString());

			if (fullWidth <= 0 || fullHeight <= 0)
			{
				Debug.LogFormat("Error with crop params: full pano dimensions are invalid: width = {0} height = {1}",
					fullWidth, fullHeight);
				return string.Empty;
			}

			// The cropped area must be non-empty and no larger than the full panorama in either
			// dimension.
			if (croppedWidth <= 0 || croppedHeight <= 0
				|| croppedWidth > fullWidth || croppedHeight > fullHeight)
			{
				Debug.LogFormat("Error with crop params: cropped area dimensions are invalid: width = {0} height = {1}",
					croppedWidth, croppedHeight);
				return string.Empty;
			}

			// For '1920:960:3840:1920:960:480', right is 2880 and bottom is 1440, both within
			// 3840x1920, so the input passes.
			int right = left + croppedWidth;
			int bottom = top + croppedHeight;
			if (left < 0 || top < 0 || right > fullWidth || bottom > fullHeight)
			{
				Debug.LogFormat("Error with crop params: cropped area offsets are invalid:" +
					"left = {0} top = {1} left + cropped width: {2} top+cropped height: {3}",
					left, top, right, bottom);
				return string.Empty;
			}
			XMLContent += string.Format(SPHERICAL_XML_CONTENTS_CROP_FORMAT, croppedWidth, croppedHeight, fullWidth, fullHeight, left, top);
		}

		string rdf = SPHERICAL_XML_HEADER + SPHERICAL_XML_CONTENTS + XMLContent + SPHERICAL_XML_FOOTER;
		Debug.LogFormat("SphericalXML:{0}",rdf);
		return rdf;
	}

	//Descriptors have '1'bit sequences. The last bit ends with '0'. its expressed with single byte with maximum of 4 bytes
	private static int GetDescriptorLen(FileStream ins)
	{
		// Accumulates 7 bits per byte, most significant first, over at most 4 bytes; bytes 0x81
		// 0x10 give (1<<7)|0x10 = 144. The stream is left just past the length bytes.
		int size = 0;
		for(int i = 0; i < 4; i ++)
		{
			byte b = IOUtil.ReadByte(ins);
			size = (size << 7) | (b & 0x7f);
			if((b & 0x80) != 0x80)
			{
				break;
			}
		}
		return size;
	}

	/// <summary>
	/// Order n periphonic ambisonics needs (n+1)^2 channels: order 1 gives 4, order 2 gives 9;
	/// every other type returns -1.
	/// </summary>
	private static int GetExpectedAudioComponentCount(string ambisonicsType, int ambisonicsOrder)
	{
		if (ambisonicsType == "periphonic") {
			return (int)Mathf.Pow (ambisonicsOrder + 1, 2);
		} else {
			return -1;
		}
	}
	/// <summary>
	/// Uses the first child that is either mp4a, parsed through its esds descriptors, or another
	/// sound sample description, read from its fixed fields; returns -1 for a non-stsd box or when
	/// no such child exists.
	/// </summary>
	private static int GetAudioChannelCount(Container stsd, FileStream ins)
	{
		if(stsd.name != Constants.TAG_STSD)
		{
			Debug.Log ("get_num_audio_channels should be given a STSD box");
			return -1;
		}

		foreach (var stsdChild in stsd.boxList)
		{
			if (stsdChild.name == Constants.TAG_MP4A) {
				return GetAacChannelCount ((Container)stsdChild, ins);
			}
			if (IOUtil.CheckStrInArray(Constants.SOUND_SAMPLE_DESCRIPTIONS, stsdChild.name))
			{
				return GetSampleDescriptionChannelCount(stsdChild, ins);
			}
		}
		return -1;
	}
	/// <summary>
	/// Saves and restores the stream position around the read. It starts past the 6 reserved bytes
	/// and the 2-byte data reference index that open every sample entry. Versions 0 and 1 take the
	/// channel count from a 16-bit field; version 2 takes it from a 32-bit field after its fixed
	/// values; other versions give -1.
	/// </summary>
	private static int GetSampleDescriptionChannelCount(Box sampleDesc, FileStream ins)
	{
		var prevPosition = ins.Position;
		ins.Seek (sampleDesc.GetContentStartPosition () + 8, SeekOrigin.Begin);
		var version = IOUtil.ReadShort (ins); 			//version: must be in (0,1,2)
		short revisionLevel = IOUtil.ReadShort (ins);       //revision level
		int vendorType = IOUtil.ReadInt32 (ins);      //vendor
		int numAudioChannels;
		if(version==0)
		{
			//If it is a version 0 sample description, an integer number of channels
			numAudioChannels = IOUtil.ReadShort (ins);
			// Read only to advance the stream; the value is not used.
			short sampleSize = IOUtil.ReadShort (ins);
		}
		else if(version==1)
		{
			//If it is a version 1 sample description, an integer number of channels
			numAudioChannels =IOUtil.ReadShort (ins);
			short sampleSize = IOUtil.ReadShort (ins);
			//set before starting the compression to try to keep the channel count the same between input and output
			int compressionID = IOUtil.ReadInt32 (ins);
			int packetSize = IOUtil.ReadInt32 (ins);
			int samplesPerPacket = IOUtil.ReadInt32 (ins);
			var bytesPerSample = IOUtil.ReadInt32 (ins);
		}
		else if(version==2)
		{
			//If it is a version 2 sample description
			var always3 = IOUtil.ReadShort (ins);
			// These fixed version 2 fields are read only to move past them to the channel count.
			var always16 = IOUtil.ReadShort (ins);
			var alwaysMinus2 = IOUtil.ReadShort (ins);
			var always0 = IOUtil.ReadShort (ins);
			var always65536 = IOUtil.ReadInt32 (ins);
			var sizeOfStructOnly = IOUtil.ReadInt32 (ins);
			double audioSampleRate = IOUtil.ReadDouble (ins);
			numAudioChannels = IOUtil.ReadInt32 (ins);
		}
		else
		{
			Debug.LogFormat ("Unsupported version for : {0}", sampleDesc.name);
			numAudioChannels = -1;
		}
		// Restoring the position keeps the caller's stream offset unchanged.
		ins.Seek (prevPosition, SeekOrigin.Begin);
		return numAudioChannels;
	}

	/// <summary>
	/// Accepts only mp4a or wave containers; a wave child is recursed into and its result used as
	/// is. Otherwise the esds child is walked through the ES, decoder config and decoder-specific
	/// descriptors to the AudioSpecificConfig. Returns 0 when neither child exists, and -1 on an
	/// unexpected tag or frequency index 0.
	/// </summary>
	private static int GetAacChannelCount(Container container, FileStream ins)
	{
		int num_channels = 0;
		var prevPosition = ins.Position;
		if ((container.name != Constants.TAG_MP4A) && (container.name != Constants.TAG_WAVE))
		{
			return -1;
		}
		//This box needs to be parsed in a special way: its an extension of a
		//SampleDescription Box, as described in ISO/IEC 14496-12, wherein boxes can
		//contain arbitrary data at certain points in the box definition.
		foreach (Box child in container.boxList) 
		{
			if (child.name == Constants.TAG_WAVE)
			{
				num_channels = GetAacChannelCount ((Container)child, ins);
				break;
			}
			if(child.name != Constants.TAG_ESDS)
			{
				continue;
			}
			//child is holder for esds
			ins.Seek(child.GetContentStartPosition() + 4, SeekOrigin.Begin); //skip version and flags
			var esds_tag = IOUtil.ReadByte(ins);
			if (esds_tag != 0x03) {// ES_desc
				Debug.Log ("error: failed to read elementary stream descriptor.");
				return -1;
			}
			GetDescriptorLen (ins);
			ins.Seek (3, SeekOrigin.Current); //skip track id and flags

			var decoder_specific_tag = IOUtil.ReadByte (ins);
			if (decoder_specific_tag != 0x04) {// decoders_specific_info_desc
				Debug.Log ("Error: failed to read decoder config. descriptor.");
				return -1;
			}
			GetDescriptorLen (ins);
			// Skips the 13 DecoderConfigDescriptor bytes: object type, stream type, 3-byte buffer
			// size, and the maximum and average bitrates.
			ins.Seek (13, SeekOrigin.Current); //skip to audio specific config

			var audio_specific_config_desc_tag = IOUtil.ReadByte (ins);
			if (audio_specific_config_desc_tag != 0x05) {//decSpecificInfoTag
				Debug.Log ("Error: failed to read MP4 audio decoder specific config.");
				return -1;
			}

			int audio_spec_config_length = GetDescriptorLen (ins);

			var audio_spec_config = IOUtil.ReadShort (ins);
			// In the 16-bit value the top 5 bits are the object type, the next 4 the sampling
			// frequency index and the next 4 the channel configuration; 0x1210 gives object type
			// 2, index 4, channels 2.
			int object_type = (0xF800 & audio_spec_config) >> 11;
			int freq_index = (0x0780 & audio_spec_config) >> 7;
			if (freq_index == 0)
			{
				Debug.Log("Error: Greater than 48khz audio is currently not supported.");
				return -1;
			}
			// The loop keeps going, so a later esds child would replace this value.
			num_channels = (0x0078 & audio_spec_config) >> 3;
		}
		ins.Seek (prevPosition, SeekOrigin.Begin);
		return num_channels;
	}
	/// <summary>
	/// Counts hdlr boxes with the sound handler type across every trak's mdia boxes; a trak holding
	/// several such hdlr boxes counts once per box.
	/// </summary>
	private static int GetAudioTrackCount(Mp4Container mp4Container, FileStream ins)
	{
		int numAudioTracks = 0;
		foreach (var box in mp4Container.moovBox.boxList)
		{
			if (box.name == Constants.TAG_TRAK)
			{
				foreach (var trakBoxEntry in ((Container)box).boxList)
				{
					if (trakBoxEntry.name != Constants.TAG_MDIA)
					{
						continue;
					}
					if (!(trakBoxEntry is Container)) {
						continue;
					}
					foreach (var mediaEntry in ((Container)trakBoxEntry).boxList)
					{
						//try to find hdlr box to location audio stream
						if (mediaEntry.name != Constants.TAG_HDLR)
						{
							continue;
						}
						var handler_position = mediaEntry.GetContentStartPosition() + 8;
						ins.Seek(handler_position, SeekOrigin.Begin);
						var handler = IOUtil.ReadString(ins,4);
						if(handler == Constants.TAG_SOUN)
						{
							numAudioTracks++;
						}
					}
				}
			}
		}
		return numAudioTracks;
	}
}
