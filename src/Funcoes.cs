using System;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace WooSync
{
    public static class Funcoes
    {
        /// <summary>
        /// "#RRGGBB" to a Color.
        /// </summary>
        public static Color ConverteColorFromHex(string hex)
        {
            return ColorTranslator.FromHtml(hex);
        }

        /// <summary>
        /// Reads number text whatever its decimal separator: anything but digits, separators and
        /// the sign is dropped (e.g. a currency sign), and the last ',' or '.' is taken as the
        /// decimal separator, so "R$ 1.234,56" and "1,234.56" both give 1234.56. Text without a
        /// number gives zero.
        /// </summary>
        public static decimal ToDecimal(string valor)
        {
            var texto = new string((valor ?? "").Where(c => char.IsDigit(c) || c == ',' || c == '.' || c == '-').ToArray());
            var separador = texto.LastIndexOfAny(new[] { ',', '.' });
            if (separador >= 0)
                texto = texto.Substring(0, separador).Replace(",", "").Replace(".", "") + "." + texto.Substring(separador + 1);

            return decimal.TryParse(texto, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d) ? d : decimal.Zero;
        }

        /// <summary>
        /// Posts the file to the image host set as UploadUrl in the program's settings and returns
        /// the address the host answers for the stored image.
        /// </summary>
        public static async Task<string> UploadImage(string file)
        {
            using (var client = new HttpClient())
            using (var conteudo = new MultipartFormDataContent())
            {
                conteudo.Add(new ByteArrayContent(File.ReadAllBytes(file)), "file", Path.GetFileName(file));
                var resposta = await client.PostAsync(ConfigurationManager.AppSettings["UploadUrl"], conteudo);
                var texto = await resposta.Content.ReadAsStringAsync();
                if (!resposta.IsSuccessStatusCode)
                    throw new Exception("Erro ao enviar imagem: " + texto);
                return texto.Trim();
            }
        }
    }
}
