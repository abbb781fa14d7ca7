/*
 * Holds the four-character type codes of MP4/QuickTime boxes as strings, along with two lookup
 * arrays. SOUND_SAMPLE_DESCRIPTIONS groups the audio sample codes. CONTAINERS_LIST passes the
 * container box codes and those audio codes to IOUtil.Append.
 */
using UnityEngine;

namespace mpeg
{
    public class Constants {
        // type str
        public static string 
            TRAK_TYPE_VIDE = "vide",
            TAG_STCO = "stco",
            TAG_CO64 = "co64",
            TAG_FREE = "free",
            TAG_MDAT = "mdat",
            TAG_XML = "xml ",
            TAG_HDLR = "hdlr", 
            TAG_FTYP = "ftyp",
            TAG_ESDS = "esds",
            TAG_SOUN = "soun",
            TAG_SA3D = "SA3D",
            TAG_MOOV = "moov",
            TAG_UDTA = "udta",
            TAG_META = "meta",
            TAG_TRAK = "trak",
            TAG_MDIA = "mdia",
            TAG_MINF = "minf",
            TAG_STBL = "stbl",
            TAG_STSD = "stsd",
            TAG_UUID = "uuid",
            TAG_WAVE = "wave",

            TAG_NONE = "NONE",
            TAG_RAW_ = "raw ",
            TAG_TWOS = "twos",
            TAG_SOWT = "sowt",
            TAG_FL32 = "fl32",
            TAG_FL64 = "fl64",
            TAG_IN24 = "in24",
            TAG_IN32 = "in32",
            TAG_ULAW = "ulaw",
            TAG_ALAW = "alaw",
            TAG_LPCM = "lpcm",
            TAG_MP4A = "mp4a";

        /// <summary>
        /// TAG_NONE is listed alongside the real audio format codes.
        /// </summary>
        public static string[] SOUND_SAMPLE_DESCRIPTIONS = { 
            TAG_NONE,
            TAG_RAW_,
            TAG_TWOS,
            TAG_SOWT,
            TAG_FL32,
            TAG_FL64,
            TAG_IN24,
            TAG_IN32,
            TAG_ULAW,
            TAG_ALAW,
            TAG_LPCM,
            TAG_MP4A
        };

        /// <summary>
        /// Static field initializers run in textual order, so SOUND_SAMPLE_DESCRIPTIONS must stay
        /// declared above this field. If the order were swapped, null would be passed to
        /// IOUtil.Append.
        /// </summary>
        public static string[] CONTAINERS_LIST = IOUtil.Append( new string[] {
            TAG_MDIA,
            TAG_MINF,
            TAG_MOOV,
            TAG_STBL, 
            TAG_STSD,
            TAG_TRAK,
            TAG_UDTA,
            TAG_WAVE
        }, SOUND_SAMPLE_DESCRIPTIONS);

    }
}//end namespace mpeg
