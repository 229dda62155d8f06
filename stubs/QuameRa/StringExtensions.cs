// Stand-in for QuameRa.Common.Extensions, a library no registry serves: the string extensions
// the program calls.
using System;
using System.Linq;

namespace QuameRa.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Hex text ("89504E47...") to the base64 text of the same bytes; text that is not hex
        /// gives an empty string.
        /// </summary>
        public static string HexString2B64String(this string hex)
        {
            if (hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit)) return "";
            var bytes = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            return Convert.ToBase64String(bytes);
        }

        public static bool IsBase64String(this string texto)
        {
            if (string.IsNullOrWhiteSpace(texto) || texto.Length % 4 != 0) return false;
            try
            {
                Convert.FromBase64String(texto);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
