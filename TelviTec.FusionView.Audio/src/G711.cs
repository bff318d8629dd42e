/*
 * Converts 16-bit PCM samples to 8-bit G.711 codes. Both public methods share encode and pass in a
 * per-sample converter. That converter scales the sample, splits off the sign and finds the
 * segment in a table of segment ends. It then packs the segment number with four mantissa bits and
 * XORs the result with a sign-dependent mask.
 */
using System;

namespace TelviTec.FusionView.Audio
{
    /// <summary>
    /// G.711 encoders: 16-bit little-endian PCM in, one aLaw or uLaw byte per sample out.
    /// </summary>
    public static class G711
    {
        static readonly int[] _segmentEndsA = { 0x1F, 0x3F, 0x7F, 0xFF, 0x1FF, 0x3FF, 0x7FF, 0xFFF };
        static readonly int[] _segmentEndsU = { 0x3F, 0x7F, 0xFF, 0x1FF, 0x3FF, 0x7FF, 0xFFF, 0x1FFF };

        public static byte[] Encode_aLaw(byte[] buffer, int offset, int length)
        {
            return encode(buffer, offset, length, linearToALaw);
        }

        public static byte[] Encode_uLaw(byte[] buffer, int offset, int length)
        {
            return encode(buffer, offset, length, linearToULaw);
        }

        static byte[] encode(byte[] buffer, int offset, int length, Func<int, byte> encodeSample)
        {
            // An odd length drops its last byte; offset plus length must stay inside the buffer.
            byte[] encoded = new byte[length / 2];
            for (int i = 0; i < encoded.Length; ++i)
            {
                encoded[i] = encodeSample(BitConverter.ToInt16(buffer, offset + i * 2));
            }
            return encoded;
        }

        /// <summary>
        /// Returns the index of the first end at least equal to value, or 8 when value exceeds them
        /// all.
        /// </summary>
        static int segment(int value, int[] ends)
        {
            int seg = 0;
            while (seg < ends.Length && value > ends[seg])
            {
                seg++;
            }
            return seg;
        }

        static byte linearToALaw(int pcm)
        {
            int mask = 0xD5;
            // Keeps 13 bits. Negative samples take the ones' complement and the mask without the
            // sign bit. Example: pcm 0 gives segment 0 and 0xD5.
            pcm >>= 3;
            if (pcm < 0)
            {
                mask = 0x55;
                pcm = -pcm - 1;
            }
            int seg = segment(pcm, _segmentEndsA);
            if (seg >= 8)
            {
                return (byte)(0x7F ^ mask);
            }
            // Segments 0 and 1 both take bits 1 to 4, because segment 1 also has step 2.
            int aval = (seg << 4) | ((seg < 2 ? pcm >> 1 : pcm >> seg) & 0x0F);
            return (byte)(aval ^ mask);
        }

        static byte linearToULaw(int pcm)
        {
            int mask = 0xFF;
            pcm >>= 2;
            if (pcm < 0)
            {
                pcm = -pcm;
                mask = 0x7F;
            }
            // Adds the bias 0x21 after clipping at 8159. Example: pcm 0 becomes 33, which is
            // segment 0 with mantissa 0, giving 0xFF. The top value, 8192, lands in segment 8 and
            // gives 0x80.
            pcm = Math.Min(pcm, 8159) + 0x21;
            int seg = segment(pcm, _segmentEndsU);
            if (seg >= 8)
            {
                return (byte)(0x7F ^ mask);
            }
            int uval = (seg << 4) | ((pcm >> (seg + 1)) & 0x0F);
            return (byte)(uval ^ mask);
        }
    }
}
