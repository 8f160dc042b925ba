// Stands in for the DafEntity library, which can't be had here.
// Its format is its own: the text is Base64 of the content's bytes.
using System;

namespace DafEntity.DafCoder
{
    public static class Encoding
    {
        public static byte[] ToBytes(string text)
        {
            return Convert.FromBase64String(text);
        }

        public static class Light
        {
            public static string DecodingToString(byte[] bytes, System.Text.Encoding encoding)
            {
                return encoding.GetString(bytes);
            }
        }
    }
}
