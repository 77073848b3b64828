/*
 * Loads a byte table once from an embedded resource and reads length-prefixed UTF-16 strings from
 * it by byte offset.
 */
using System;
using System.Text;

namespace App.Rendering
{
    internal class StringTable
    {
        internal static readonly byte[] StringBytes;
        static StringTable()
        {
            if (StringTable.StringBytes == null)
            {
                // The resource name is stored as Base64 of its UTF-8 bytes and decoded before the
                // lookup.
                string resource = "Umhpbm9OZXN0S2VybmVsJA==";
                byte[] raw = Convert.FromBase64String(resource);
                resource = Encoding.UTF8.GetString(raw, 0, raw.Length);
                System.IO.Stream resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
                StringTable.StringBytes = ResourceDecryptor.DecryptResourceWithFallback(97L, resourceStream);
            }
        }

        public StringTable()
        {
        }

        /// <summary>
        /// index is a byte offset to an entry's length prefix, not an entry number.
        /// </summary>
        internal static string ReadString(int index)
        {
            int length = 0;
            // The top bits of the first byte pick the prefix size: 0 gives one byte for lengths up
            // to 127, 10 gives two bytes with 14 bits, 11 gives four bytes with 30 bits; for
            // example 0x81 0x02 gives 258.
            if ((StringTable.StringBytes[index] & 128) == 0)
            {
                length = StringTable.StringBytes[index];
                index++;
            }
            else if ((StringTable.StringBytes[index] & 64) == 0)
            {
                length = (StringTable.StringBytes[index] & ~128) << 8;
                length |= StringTable.StringBytes[index + 1];
                index += 2;
            }
            else
            {
                length = (StringTable.StringBytes[index] & ~192) << 24;
                length |= StringTable.StringBytes[index + 1] << 16;
                length |= StringTable.StringBytes[index + 2] << 8;
                length |= StringTable.StringBytes[index + 3];
                index += 4;
            }
            if (length < 1)
                return string.Empty;
            // length counts bytes, so 258 bytes decode to 129 characters; interning makes repeated
            // reads share one instance.
            string rstring = Encoding.Unicode.GetString(StringTable.StringBytes, index, length);
            return String.Intern(rstring);
        }
    }
}
