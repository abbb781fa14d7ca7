/*
 * Reads, builds and writes the SA3D box as a fixed 20-byte part (8-byte size-and-tag header, then
 * 12 bytes of fields) followed by 4 bytes per channel. GetInstanceFromLoad parses a box already in
 * the file at a given position and rejects it, returning null, when the tag, size or file end
 * don't agree. GetInstance builds a new box from metadata names. Save writes the fields back in
 * the order they are read, so a loaded or built box comes out in the same layout. For example, 4
 * channels give a 36-byte box with a contentSize of 28.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace mpeg
{
    /// <summary>
    /// The spatial audio box (SA3D) of Google's spatial-media spec, kept in an audio sample description:
    /// version u8, ambisonic_type u8, ambisonic_order u32, ambisonic_channel_ordering u8,
    /// ambisonic_normalization u8, num_channels u32, channel_map u32 x num_channels, big-endian.
    /// </summary>
    public class Sa3d : Box
    {
        // the metadata's names and the numbers the box holds for them
        private static Dictionary<string, byte> AMBISONIC_TYPES = new Dictionary<string, byte> { { "periphonic", 0 } };
        /// <summary>
        /// Each of these name tables holds a single entry, so any other name in the metadata makes
        /// the lookup in GetInstance throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, byte> AMBISONIC_ORDERINGS = new Dictionary<string, byte> { { "ACN", 0 } };
        private static Dictionary<string, byte> AMBISONIC_NORMALIZATIONS = new Dictionary<string, byte> { { "SN3D", 0 } };

        public byte version;
        public byte ambisonicType;
        public uint ambisonicOrder;
        public byte ambisonicChannelOrdering;
        public byte ambisonicNormalization;
        public uint numChannels;
        public uint[] channelMap;

        /// <summary>
        /// The 8 header bytes are the u32 size and the 4-character tag that Save writes before the
        /// fields.
        /// </summary>
        public Sa3d() {
            name = Constants.TAG_SA3D;
            headerSize = 8;
        }

        /// <summary>
        /// Hides the base loader with new. The stream is left just past the channel map on success.
        /// </summary>
        public static new Box GetInstanceFromLoad( FileStream fs, long position, long end) {
            fs.Seek( position, SeekOrigin.Begin);
            long size = IOUtil.ReadUInt32( fs);
            string name = IOUtil.ReadString( fs, 4);
            // Twenty bytes is a box with no channels. The end check keeps a box from claiming
            // bytes beyond its parent's range.
            if( name != Constants.TAG_SA3D || size < 20 || position + size > end) {
                Debug.LogFormat( "error, invalid SA3D box:{0} size:{1} at:{2}", name, size, position);
                return null;
            }

            var box = new Sa3d();
            box.position                 = position;
            box.version                  = IOUtil.ReadByte( fs);
            box.ambisonicType            = IOUtil.ReadByte( fs);
            box.ambisonicOrder           = IOUtil.ReadUInt32( fs);
            box.ambisonicChannelOrdering = IOUtil.ReadByte( fs);
            box.ambisonicNormalization   = IOUtil.ReadByte( fs);
            box.numChannels              = IOUtil.ReadUInt32( fs);
            // The size must match the channel count exactly: for 2 channels, 20 + 8 = 28. The 4L
            // widens the product to long, so a huge numChannels read from the file cannot wrap
            // around and pass this test.
            if( size != 20 + 4L * box.numChannels) {
                Debug.LogFormat( "error, SA3D box size:{0} does not hold {1} channels", size, box.numChannels);
                return null;
            }
            box.channelMap = new uint[ box.numChannels];
            for( int i = 0; i < box.channelMap.Length; i++) {
                box.channelMap[i] = IOUtil.ReadUInt32( fs);
            }
            // For example, a 36-byte box gives a contentSize of 28.
            box.contentSize = size - box.headerSize;
            return box;
        }

        /// <summary>
        /// The version stays 0. The channel map is taken from the metadata, and numChannels comes
        /// from the argument.
        /// </summary>
        public static Box GetInstance( int numChannels, Dictionary<string, object> audioMetadata) {
            var box = new Sa3d();
            box.ambisonicType            = AMBISONIC_TYPES[ (string)audioMetadata["ambisonic_type"]];
            box.ambisonicOrder           = Convert.ToUInt32( audioMetadata["ambisonic_order"]);
            box.ambisonicChannelOrdering = AMBISONIC_ORDERINGS[ (string)audioMetadata["ambisonic_channel_ordering"]];
            box.ambisonicNormalization   = AMBISONIC_NORMALIZATIONS[ (string)audioMetadata["ambisonic_normalization"]];
            box.numChannels              = (uint)numChannels;
            // The cast throws InvalidCastException unless the metadata holds exactly an int[].
            box.channelMap               = Array.ConvertAll( (int[])audioMetadata["channel_map"], c => (uint)c);
            // The 12 is the fixed fields: version 1, type 1, order 4, ordering 1, normalization 1,
            // channel count 4.
            box.contentSize              = 12 + 4 * box.channelMap.Length;
            return box;
        }

        /// <summary>
        /// The ins and delta arguments are not used. The box is written from its fields alone.
        /// </summary>
        public override void Save( FileStream ins, FileStream outs, long delta) {
            IOUtil.WriteUInt32( outs, (uint)GetSize());
            IOUtil.WriteString( outs, name);
            IOUtil.WriteByte( outs, version);
            IOUtil.WriteByte( outs, ambisonicType);
            IOUtil.WriteUInt32( outs, ambisonicOrder);
            IOUtil.WriteByte( outs, ambisonicChannelOrdering);
            IOUtil.WriteByte( outs, ambisonicNormalization);
            IOUtil.WriteUInt32( outs, numChannels);
            foreach( uint channel in channelMap) {
                IOUtil.WriteUInt32( outs, channel);
            }
        }
    }
}
