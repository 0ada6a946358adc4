/*
 * Low-level MQTT wire helpers shared by the encoders and the decoder. Writers fill a buffer the
 * caller has already sized and return the next write index paired with that same buffer in a
 * one-entry Dictionary, which callers unpack with First(); the counts from UTF8Length must
 * therefore match what WriteUTF8String emits. DecodeMultiByteInt returns null when the buffer ends
 * mid-value, so the decoder can wait for more bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class MqttProtocolUtils
{
    public class DecodeResult
    {
        public int Offset { get; set; }
        public int Value { get; set; }
    }

    /// <summary>
    /// Counts UTF-8 bytes without encoding, matching WriteUTF8String: a valid surrogate pair
    /// is 4 bytes, a lone high surrogate 3. Example: "aé€" gives 1+2+3 = 6.
    /// </summary>
    public static int UTF8Length(string str)
    {
        int result = 0;

        for (int i = 0; i < str.Length; i++)
        {
            int c = str[i];

            // A high surrogate counts 4 only when a low surrogate follows, which i++ then skips; a
            // low surrogate on its own lands in the final branch and counts 3.
            if (c >= 0xD800 && c <= 0xDBFF)
            {
                // Surrogate pair
                if (i + 1 < str.Length)
                {
                    int next = str[i + 1];
                    if (next >= 0xDC00 && next <= 0xDFFF)
                    {
                        // This is a surrogate pair
                        result += 4;
                        i++;
                    }
                    else
                    {
                        // Surrogate not followed by another UTF-16 character in str
                        result += 3;
                    }
                }
                else
                {
                    // Surrogate not followed by another UTF-16 character in str
                    result += 3;
                }
            }
            else if (c < 0x0080)
            {
                result += 1;
            }
            else if (c < 0x0800)
            {
                result += 2;
            }
            else
            {
                result += 3;
            }
        }

        return result;
    }

    public static byte[] EncodeMultiByteInt(int value)
    {
        List<byte> buffer = new List<byte>();

        // Seven bits per byte, lowest group first, with bit 7 set while more groups follow; four
        // bytes hold 28 bits, so values up to 268435455 encode fully. Example: 321 leaves 65 with
        // 2 remaining, giving C1 then 02; zero gives the single byte 00.
        for (int i = 0; i < 4; i++)
        {
            int encodedByte = value % 128;
            value >>= 7;

            if (value > 0)
            {
                buffer.Add((byte)(encodedByte | 128));
            }
            else
            {
                buffer.Add((byte)(encodedByte));
                break;
            }
        }

        return buffer.ToArray();
    }

    public static Dictionary<int, byte[]> WriteUInt16BE(int value, byte[] buffer, int index)
    {
        if (buffer == null)
            throw new ArgumentNullException(nameof(buffer));

        if (index < 0 || index + 1 >= buffer.Length)
            throw new ArgumentOutOfRangeException(nameof(index));

        // Big-endian, high byte first; bits above 16 are dropped by the byte casts. 15 is written
        // as 00 0F, and the returned index is two past the start.
        buffer[index++] = (byte)(value >> 8);
        buffer[index++] = (byte)(value & 0xFF);

        return new Dictionary<int, byte[]>
        {
            {index, buffer }
        };
    }

    /// <summary>
    /// Writes in place from index and leaves index just after the last byte written. The buffer
    /// must have UTF8Length(str) bytes free from index; otherwise array indexing throws
    /// IndexOutOfRangeException partway through, after some bytes are already written.
    /// </summary>
    public static byte[] WriteUTF8String(string str, byte[] buffer, ref int index)
    {
        if (buffer == null)
            throw new ArgumentNullException(nameof(buffer));

        if (str == null)
            throw new ArgumentNullException(nameof(str));

        for (int i = 0; i < str.Length; i++)
        {
            int charCode = str[i];

            // Write 1, 2, 3 or 4 bytes
            if (charCode < 0x80)
            {
                buffer[index++] = (byte)charCode; // Write 1 byte
            }
            else if (charCode < 0x800)
            {
                buffer[index++] = (byte)(0xc0 | (charCode >> 6)); // Write 1st byte of a 2 byte character
                buffer[index++] = (byte)(0x80 | (charCode & 0x3f)); // Write 2nd byte of a 2 byte character
            }
            else if (charCode >= 0xd800 && charCode <= 0xdbff)
            {
                if (i + 1 < str.Length)
                {
                    int nextCharCode = str[i + 1];
                    if (nextCharCode >= 0xdc00 && nextCharCode <= 0xdfff)
                    {
                        // This is a surrogate pair, combine both halves into one code point.
                        int codepoint = 0x10000 + ((charCode & 0x3ff) << 10) | (nextCharCode & 0x3ff);
                        // Example: D83D DE00 combine to 0x1F600, written as F0 9F 98 80. Adding
                        // 0x10000 to the shifted high half leaves the low 10 bits clear, so the |
                        // with the low half acts as an addition.
                        buffer[index++] = (byte)(0xf0 | (codepoint >> 18));
                        buffer[index++] = (byte)(0x80 | ((codepoint >> 12) & 0x3f));
                        buffer[index++] = (byte)(0x80 | ((codepoint >> 6) & 0x3f));
                        buffer[index++] = (byte)(0x80 | (codepoint & 0x3f));
                        i++;
                    }
                    else
                    {
                        // Surrogate not followed by another UTF-16 character in str
                        buffer[index++] = (byte)(0xe0 | (charCode >> 12));
                        buffer[index++] = (byte)(0x80 | ((charCode >> 6) & 0x3f));
                        buffer[index++] = (byte)(0x80 | (charCode & 0x3f));
                    }

                }
                else
                {
                    // Surrogate not followed by another UTF-16 character in str
                    buffer[index++] = (byte)(0xe0 | (charCode >> 12));
                    buffer[index++] = (byte)(0x80 | ((charCode >> 6) & 0x3f));
                    buffer[index++] = (byte)(0x80 | (charCode & 0x3f));
                }
            }
            else
            {
                // Any other code unit from 0x800 up, including a lone low surrogate, takes three
                // bytes, matching the count from UTF8Length.
                buffer[index++] = (byte)(0xe0 | (charCode >> 12));
                buffer[index++] = (byte)(0x80 | ((charCode >> 6) & 0x3f));
                buffer[index++] = (byte)(0x80 | (charCode & 0x3f));
            }
        }

        return buffer;
    }

    /// <summary>
    /// Writes a 2-byte big-endian length and then the UTF-8 bytes; value must equal
    /// UTF8Length(str), as every caller here passes it. "ab" with value 2 becomes 00 02 61 62.
    /// </summary>
    public static Dictionary<int, byte[]> WriteString(string str, int value, byte[] buffer, int index)
    {
        Dictionary<int, byte[]> result = WriteUInt16BE(value, buffer, index);
        var pair = result.First();
        index = pair.Key;
        buffer = pair.Value;
        buffer = WriteUTF8String(str, buffer, ref index);

        return new Dictionary<int, byte[]>
        {
            {index, buffer }
        };
    }

    public static DecodeResult? DecodeMultiByteInt(byte[] buffer, int offset)
    {
        int value = 0;
        int multiplier = 1;
        int index = offset;

        while (true)
        {
            // Checked before each read, so a fifth byte is never consumed; four bytes that all
            // carry the continuation bit throw.
            if (index - offset >= 4)
            {
                throw new InvalidOperationException("Malformed MQTT remaining length.");
            }

            // Returning null instead of throwing lets DecodeMessage roll back and wait for more
            // data.
            if (index == buffer.Length)
            {
                // Not enough data to decode the value, rollback read offset.
                return null;
            }

            byte encodedByte = buffer[index++];
            // Example: C1 02 gives 65 * 1 + 2 * 128 = 321, with Offset two past the start.
            value += (encodedByte & 0x7f) * multiplier;

            if ((encodedByte & 0x80) == 0)
            {
                break;
            }

            multiplier *= 0x80;
        }

        return new DecodeResult
        {
            Offset = index,
            Value = value
        };
    }

    public static int ReadUInt16BE(byte[] buffer, int offset)
    {
        // Needs two bytes at offset, which DecodeMessage confirms with EnsureAvailable first.
        // Example: 01 02 gives 258.
        return (buffer[offset] << 8) | buffer[offset + 1];
    }

    /// <summary>
    /// Decodes length bytes from offset into UTF-16 by hand: the lead byte picks the sequence
    /// length, and continuation bytes are masked but not checked. A sequence cut off by end adds
    /// U+FFFD and stops decoding.
    /// </summary>
    public static string ConvertUTF8ToString(byte[] buffer, int offset, int length)
    {
        List<char> chars = new List<char>();

        int end = offset + length;

        while (offset < end)
        {
            byte b = buffer[offset++];

            if (b < 0x80)
            {
                // One byte character
                chars.Add((char)b);
            }
            else if (b > 0xBF && b < 0xE0)
            {
                // Two byte character
                if (offset + 1 > end)
                {
                    chars.Add('\uFFFD');
                    break;
                }
                byte b2 = buffer[offset++];

                // Example: C3 A9 gives (0x03 << 6) | 0x29 = 0xE9.
                int codepoint = (((b & 0x1F) << 6) | (b2 & 0x3F));
                chars.Add((char)codepoint);
            }
            else if (b > 0xEF)
            {
                // Four byte character
                if (offset + 3 > end)
                {
                    chars.Add('\uFFFD');
                    break;
                }
                byte b2 = buffer[offset++];
                byte b3 = buffer[offset++];
                byte b4 = buffer[offset++];

                // Four-byte values become a surrogate pair after subtracting 0x10000: F0 9F 98 80
                // gives 0x1F600, then 0xF600, then D83D DE00.
                int codepoint = (((b & 0x07) << 0x12) | ((b2 & 0x3F) << 0x0C) | ((b3 & 0x3F) << 0x06) | (b4 & 0x3F)) - 0x10000;
                chars.Add((char)(0xD800 + (codepoint >> 10)));
                chars.Add((char)(0xDC00 + (codepoint & 0x3FF)));
            }
            else
            {
                // Three byte character
                if (offset + 2 > end)
                {
                    chars.Add('\uFFFD');
                    break;
                }
                byte b2 = buffer[offset++];
                byte b3 = buffer[offset++];

                // Any lead byte not matched above, 0x80 to 0xEF, is read as the start of three
                // bytes; E2 82 AC gives 0x20AC.
                int codepoint = (((b & 0x0F) << 0x0C) | ((b2 & 0x3F) << 0x06) | (b3 & 0x3F));
                chars.Add((char)codepoint);
            }
        }

        return new string(chars.ToArray());
    }
}
