/*
 * Converts between bytes, base64 text, gzip-compressed base64 text and web response bodies,
 * reading text as UTF-8.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace alroVel.IO
{
    public static class dravivioEncoder
    {
        /// <summary>
        /// Null input gives null instead of an exception.
        /// </summary>
        public static string ToBase64String(byte[] data)
        {
            return data == null ? null : Convert.ToBase64String(data);
        }

        /// <summary>Base64 of what the writer puts into a gzip stream.</summary>
        public static string ToBase64GzipString(Action<GZipStream> writer)
        {
            using (var ms = new MemoryStream())
            {
                // leaveOpen keeps ms usable, and the gzip stream is disposed before ToArray so its
                // last block and footer are in the output.
                using (var gz = new GZipStream(ms, CompressionMode.Compress, true))
                    writer(gz);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>UTF-8 text of base64 gzip data, the reverse of ToBase64GzipString.</summary>
        public static string FromBase64CompressedString(string text)
        {
            // Correct only when the writer wrote UTF-8 text.
            using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(text)), CompressionMode.Decompress))
            using (var reader = new StreamReader(gz, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public static string WebResponseToString(WebResponse response)
        {
            // Disposes the response stream but not the response itself.
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
