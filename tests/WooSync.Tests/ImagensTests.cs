/*
 * Builds a PostgreSQL table in which each row carries one solid-colour PNG in one of four forms:
 * raw bytea, hex text with or without a 0x prefix, base64 text, or a file path.
 * ExecuteQueryImagens must decode every form, which the test checks by reading a pixel colour.
 * ProcessarImagens must upload each image, resized, to the matching store product. It must skip a
 * SKU missing from the store and leave a product that already has an image alone. Both methods
 * reject a query with no ref column, and ProcessarImagens only logs when no query is set.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Npgsql;
using WooSync.Dados;
using WooSync.Repositorio;
using Xunit;

namespace WooSync.Tests
{
    public class ImagensTests
    {
        /// <summary>
        /// The column order matches the row layout inserted in EmpresaComImagens.
        /// </summary>
        private const string Query = "select ref, img_blob, img_hex, img_b64, img_file from imagens_teste";

        private static byte[] Png(Color cor)
        {
            // A 40x30 image filled with one colour, so any pixel shows which row it was decoded
            // from.
            using (var bmp = new Bitmap(40, 30))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(cor);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// One row per column kind: P001 img_blob, P002 img_hex, P003 img_hex with 0x, P004
        /// img_b64, P005 img_file; X999 is not in the store and P006 already has an image there.
        /// </summary>
        private static Classes.Empresa EmpresaComImagens()
        {
            var emp = Apoio.Empresa();
            emp.QueryImagens = Query;
            Apoio.Sql(emp, "drop table imagens_teste; create table imagens_teste (ref varchar(20), img_blob bytea, img_hex text, img_b64 text, img_file text)");
            // A fixed temporary path, overwritten on each run, for the file-path row.
            var arquivo = Path.Combine(Path.GetTempPath(), "woosync-imagem-teste.png");
            File.WriteAllBytes(arquivo, Png(Color.Cyan));
            // BitConverter gives "AA-BB-..." and the dashes are removed to leave plain hex. P003
            // reuses the same text with a "0x" prefix, so both spellings decode to the same lime
            // image.
            var hex = BitConverter.ToString(Png(Color.Lime)).Replace("-", "");
            using (var con = (NpgsqlConnection)ExecuteQuery.GetConnection(emp))
            {
                con.Open();
                foreach (var linha in new object[][]
                {
                    new object[] { "P001", Png(Color.Red), null, null, null },
                    new object[] { "P002", null, hex, null, null },
                    new object[] { "P003", null, "0x" + hex, null, null },
                    new object[] { "P004", null, null, Convert.ToBase64String(Png(Color.Blue)), null },
                    new object[] { "P005", null, null, null, arquivo },
                    new object[] { "X999", Png(Color.Red), null, null, null },
                    new object[] { "P006", Png(Color.Red), null, null, null },
                })
                {
                    var cmd = new NpgsqlCommand("insert into imagens_teste values (@ref, @blob, @hex, @b64, @file)", con);
                    cmd.Parameters.AddWithValue("ref", linha[0]);
                    // An explicit type is given so that a DBNull value still binds as bytea or
                    // text.
                    cmd.Parameters.AddWithValue("blob", NpgsqlTypes.NpgsqlDbType.Bytea, linha[1] ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("hex", NpgsqlTypes.NpgsqlDbType.Text, linha[2] ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("b64", NpgsqlTypes.NpgsqlDbType.Text, linha[3] ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("file", NpgsqlTypes.NpgsqlDbType.Text, linha[4] ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }
            return emp;
        }

        [Fact]
        public void ProcessarImagensEnviaEAnexaCadaImagem()
        {
            var emp = EmpresaComImagens();
            emp.LogVerboso = true;
            emp.RedimensionarImagens = true;
            // Resizing to 20x10 differs from the 40x30 source, so the size check below shows that
            // each upload went through the resize.
            emp.ImagemWidth = 20;
            emp.ImagemHeight = 10;
            // SKUs P001 to P006 with ids 101 to 106. X999 is not created in the store.
            var produtos = new JArray(Enumerable.Range(1, 6).Select(i => Apoio.Produto(100 + i, "P00" + i)));
            // P006 already has an image with id 9, so it must not be replaced.
            produtos[5]["images"] = new JArray(new JObject { ["id"] = 9, ["src"] = "http://127.0.0.1:8095/uploads/antiga.png" });

            using (Apoio.Loja(produtos))
            using (var client = new HttpClient())
            {
                // Drains older lines so the checks below see only this run's log.
                Apoio.Log();
                WooRepositorio.ProcessarImagens(emp);

                var loja = Apoio.Get("products");
                foreach (var sku in new[] { "P001", "P002", "P003", "P004", "P005" })
                {
                    var imagem = (JObject)Assert.Single(loja.Sku(sku)["images"]);
                    // Each uploaded image is downloaded from its src and decoded to check its
                    // size.
                    using (var img = Image.FromStream(new MemoryStream(client.GetByteArrayAsync((string)imagem["src"]).Result)))
                        Assert.Equal(new Size(20, 10), img.Size);
                }
                // P006 still holds only its original image, id 9.
                Assert.Equal(9, (int)Assert.Single(loja.Sku("P006")["images"])["id"]);
                var log = Apoio.Log();
                Assert.Contains("REF: X999 não está na lista de produtos do woocommerce.", log);
                Assert.Contains("Este REF já contém imagens no WooCommerce e não será atualizado", log);

                // With no query set, ProcessarImagens logs and returns instead of throwing.
                emp.QueryImagens = null;
                WooRepositorio.ProcessarImagens(emp);
                Assert.Contains("Query de imagens não está configurada", Apoio.Log());

                emp.QueryImagens = "select img_blob from imagens_teste";
                Assert.Equal("Coluna 'ref' não informada", Assert.Throws<Exception>(() => WooRepositorio.ProcessarImagens(emp)).Message);
            }
        }

        [Fact]
        public void ExecuteQueryImagensLeCadaTipoDeColuna()
        {
            var emp = EmpresaComImagens();

            var linhas = ExecuteQuery.ExecuteQueryImagens(emp);

            Assert.Equal(new[] { "P001", "P002", "P003", "P004", "P005", "X999", "P006" }, linhas.Select(l => l.Ref));
            // Every row, including X999 and P006, decoded to non-empty bytes.
            Assert.All(linhas, l => Assert.True(l.BlobLen > 0));
            Assert.Equal(new[] { Color.Red, Color.Lime, Color.Lime, Color.Blue, Color.Cyan }.Select(c => c.ToArgb()),
                         linhas.Take(5).Select(l => ((Bitmap)l.img).GetPixel(5, 5).ToArgb()));

            emp.QueryImagens = "select img_blob from imagens_teste";
            Assert.Equal("Coluna 'ref' não informada", Assert.Throws<Exception>(() => ExecuteQuery.ExecuteQueryImagens(emp)).Message);
        }
    }
}
