// Stand-in for a WooCommerce store (WordPress with WooCommerce and its REST API v3), which cannot
// run on these machines, and for the image host that Funcoes.UploadImage posts to.
// Start: mono WooStore.exe PORT KEY SECRET STORE.json. It serves on 127.0.0.1:PORT, keeps the
// store's products, variations, categories and orders in memory, loaded from STORE.json (its
// format is in the README), and answers under /wp-json/wc/v3/ what the program calls. POST
// /upload takes a multipart file and answers the address where GET /uploads/NAME serves it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WooStore
{
    public class Loja : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly HttpListener listener = new HttpListener();
        private readonly string endereco, chave, segredo, versao, versaoWp;
        private readonly List<JObject> produtos, categorias, pedidos;
        private readonly Dictionary<int, List<JObject>> variacoes = new Dictionary<int, List<JObject>>();
        private readonly ConcurrentDictionary<string, byte[]> arquivos = new ConcurrentDictionary<string, byte[]>();
        private int ultimoId;

        public Loja(int porta, string chave, string segredo, string json)
        {
            endereco = "http://127.0.0.1:" + porta + "/";
            this.chave = chave;
            this.segredo = segredo;
            var dados = JObject.Parse(json);
            versao = (string)dados["version"] ?? "9.4.2";
            versaoWp = (string)dados["wp_version"] ?? "6.7.1";
            produtos = Lista(dados["products"]).Select(Padrao).ToList();
            categorias = Lista(dados["categories"]);
            pedidos = Lista(dados["orders"]);
            foreach (var p in produtos)
            {
                // The file nests a product's variations as objects; the API lists their ids.
                variacoes[(int)p["id"]] = Lista(p["variations"]);
                p["variations"] = new JArray(variacoes[(int)p["id"]].Select(v => v["id"]));
                variacoes[(int)p["id"]].ForEach(Normaliza);
                Normaliza(p);
            }
            ultimoId = produtos.Concat(variacoes.Values.SelectMany(v => v)).Concat(categorias).Concat(pedidos).Select(x => (int?)x["id"] ?? 0).DefaultIfEmpty(0).Max();
        }

        public static void Main(string[] args)
        {
            var loja = new Loja(int.Parse(args[0]), args[1], args[2], File.ReadAllText(args[3]));
            loja.Start();
            Console.WriteLine("Loja em " + loja.endereco + "wp-json/wc/v3/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Prefixes.Add(endereco);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var ctx = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Atende(ctx));
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static List<JObject> Lista(JToken token)
        {
            return token?.Children<JObject>().ToList() ?? new List<JObject>();
        }

        private void Atende(HttpListenerContext ctx)
        {
            var caminho = ctx.Request.Url.AbsolutePath;
            var status = 200;
            byte[] resposta;
            var tipo = "application/json; charset=UTF-8";
            try
            {
                if (caminho == "/upload" && ctx.Request.HttpMethod == "POST")
                {
                    tipo = "text/plain";
                    resposta = Encoding.UTF8.GetBytes(Upload(ctx.Request));
                }
                else if (caminho.StartsWith("/uploads/"))
                {
                    // Every stored file is served as PNG whatever its bytes, unlike WordPress,
                    // which serves media with the type of the file.
                    tipo = "image/png";
                    if (!arquivos.TryGetValue(caminho.Substring(9), out resposta))
                    {
                        status = 404;
                        resposta = new byte[0];
                    }
                }
                else
                {
                    JToken json;
                    lock (this) json = Api(ctx.Request, caminho, ref status);
                    resposta = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
                }
            }
            catch (Exception ex)
            {
                status = 500;
                resposta = Encoding.UTF8.GetBytes(Erro("internal_error", ex.Message, status).ToString(Formatting.None));
            }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = tipo;
            ctx.Response.OutputStream.Write(resposta, 0, resposta.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// Keeps the file of a multipart upload and answers the address that serves it.
        /// </summary>
        private string Upload(HttpListenerRequest request)
        {
            var ms = new MemoryStream();
            request.InputStream.CopyTo(ms);
            var corpo = Encoding.GetEncoding(28591).GetString(ms.ToArray());
            var limite = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            var cabecalho = corpo.Substring(0, corpo.IndexOf("\r\n\r\n"));
            var inicio = cabecalho.Length + 4;
            var nome = Interlocked.Increment(ref ultimoId) + "-" + Path.GetFileName(cabecalho.Split(new[] { "filename=" }, StringSplitOptions.None)[1].Split('\r', ';')[0].Trim('"'));
            arquivos[nome] = ms.ToArray().Skip(inicio).Take(corpo.IndexOf("\r\n" + limite, inicio) - inicio).ToArray();
            return endereco + "uploads/" + nome;
        }

        private JToken Api(HttpListenerRequest request, string caminho, ref int status)
        {
            var prefixo = "/wp-json/wc/v3/";
            if (!caminho.StartsWith(prefixo))
            {
                status = 404;
                return Erro("rest_no_route", "No route was found matching the URL and request method.", status);
            }
            if (!Autorizado(request))
            {
                status = 401;
                return Erro("woocommerce_rest_cannot_view", "Sorry, you cannot list resources.", status);
            }

            var partes = caminho.Substring(prefixo.Length).Trim('/').Split('/');
            var metodo = request.HttpMethod;
            var corpo = metodo == "GET" ? null : JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
            var rota = string.Join("/", partes.Select(p => int.TryParse(p, out _) ? "{id}" : p));
            var id = partes.Length > 1 && int.TryParse(partes[1], out int n) ? n : 0;

            // Only the routes the program calls are served; others the store has, such as GET
            // products/{id} or any DELETE, fall through to rest_no_route with 404 here.
            switch (metodo + " " + rota)
            {
                case "GET system_status":
                    return SystemStatus();
                case "GET products":
                    return Pagina(produtos, request);
                case "PUT products/{id}":
                case "POST products/{id}":
                    var produto = produtos.FirstOrDefault(p => (int)p["id"] == id);
                    var atualizado = produto == null ? Erro("woocommerce_rest_product_invalid_id", "Invalid ID.", 404) : Atualiza(produto, corpo);
                    if (atualizado["error"] != null) status = (int)atualizado["error"]["data"]["status"];
                    return atualizado["error"] ?? atualizado;
                case "POST products/batch":
                    return Lote(produtos, corpo, true);
                case "GET products/categories":
                    return Pagina(categorias, request);
                // Any body becomes a new category, unlike the store, which requires a name and
                // rejects one already in use with term_exists.
                case "POST products/categories":
                    status = 201;
                    return Cria(categorias, corpo);
                case "GET products/{id}/variations":
                    return Pagina(variacoes.TryGetValue(id, out var vs) ? vs : new List<JObject>(), request);
                case "POST products/{id}/variations/batch":
                    return Lote(variacoes.TryGetValue(id, out vs) ? vs : new List<JObject>(), corpo, false);
                case "GET orders":
                    return Pagina(pedidos, request);
            }
            status = 404;
            return Erro("rest_no_route", "No route was found matching the URL and request method.", status);
        }

        /// <summary>
        /// Accepts HTTP Basic or the key pair in the query over plain HTTP, unlike a WooCommerce
        /// store, which on HTTP takes only OAuth 1.0a signed requests and accepts the query pair
        /// only over HTTPS.
        /// </summary>
        private bool Autorizado(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header != null && header.StartsWith("Basic "))
                return Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))) == chave + ":" + segredo;
            return request.QueryString["consumer_key"] == chave && request.QueryString["consumer_secret"] == segredo;
        }

        /// <summary>
        /// A small part of the store's system status, with versions from the file or fixed
        /// defaults, where the store reports many more sections.
        /// </summary>
        private JObject SystemStatus()
        {
            return new JObject
            {
                ["environment"] = new JObject { ["home_url"] = endereco, ["site_url"] = endereco, ["version"] = versao, ["wp_version"] = versaoWp },
                ["database"] = new JObject { ["wc_database_version"] = versao, ["database_prefix"] = "wpi5_", ["database_tables"] = new JObject { ["woocommerce"] = new JObject(), ["other"] = new JObject() } },
                ["post_type_counts"] = new JArray(
                    new JObject { ["type"] = "product", ["count"] = produtos.Count },
                    new JObject { ["type"] = "product_variation", ["count"] = variacoes.Values.Sum(v => v.Count) },
                    new JObject { ["type"] = "shop_order", ["count"] = pedidos.Count })
            };
        }

        /// <summary>
        /// Items come in file order and every query parameter but per_page and page is ignored;
        /// unlike the store, per_page has no cap of 100, and no X-WP-Total or X-WP-TotalPages
        /// headers are sent.
        /// </summary>
        private static JArray Pagina(List<JObject> itens, HttpListenerRequest request)
        {
            var porPagina = int.TryParse(request.QueryString["per_page"], out int pp) ? pp : 10;
            var pagina = int.TryParse(request.QueryString["page"], out int pg) ? pg : 1;
            return new JArray(itens.Skip((pagina - 1) * porPagina).Take(porPagina).Select(i => i.DeepClone()));
        }

        /// <summary>
        /// A batch answers each item, or an error in its place, under create and update.
        /// </summary>
        private JObject Lote(List<JObject> itens, JObject corpo, bool produto)
        {
            // The delete list is ignored and a batch has no limit of 100 items, both of which the
            // store applies.
            var retorno = new JObject();
            if (corpo["create"] is JArray criar)
                retorno["create"] = new JArray(criar.Children<JObject>().Select(c => Cria(itens, produto ? Padrao(c) : c)));
            if (corpo["update"] is JArray atualizar)
                retorno["update"] = new JArray(atualizar.Children<JObject>().Select(u =>
                {
                    var alvo = itens.FirstOrDefault(x => (int)x["id"] == ((int?)u["id"] ?? 0));
                    return alvo == null ? new JObject { ["id"] = u["id"], ["error"] = Erro("woocommerce_rest_invalid_id", "Invalid ID.", 400) } : Atualiza(alvo, u);
                }));
            return retorno;
        }

        private static JObject Padrao(JObject produto)
        {
            var retorno = new JObject { ["type"] = "simple", ["status"] = "publish", ["regular_price"] = "", ["sale_price"] = "", ["categories"] = new JArray(), ["images"] = new JArray(), ["variations"] = new JArray() };
            retorno.Merge(produto);
            return retorno;
        }

        private JToken Cria(List<JObject> itens, JObject dados)
        {
            var novo = new JObject { ["id"] = Interlocked.Increment(ref ultimoId) };
            var retorno = Atualiza(novo, dados);
            if (retorno["error"] == null) itens.Add(novo);
            return retorno;
        }

        /// <summary>
        /// Applies the fields sent, whole, to the item; images with a src the item did not have are
        /// fetched, as the store sideloads them, and an address that can't be fetched leaves the
        /// item unchanged and answers an error for it.
        /// </summary>
        private JObject Atualiza(JObject item, JObject dados)
        {
            // Fields are copied as sent, without the store's checks of names, types or values, and
            // a fetched image is kept whatever its content, where the store rejects a file that is
            // not an image.
            var novo = (JObject)item.DeepClone();
            foreach (var campo in dados.Properties().Where(c => c.Name != "id"))
                novo[campo.Name] = campo.Value.DeepClone();
            var imagens = (novo["images"] as JArray)?.Children<JObject>().ToList() ?? new List<JObject>();
            foreach (var imagem in imagens.Where(i => i["id"] == null && i["src"] != null))
            {
                byte[] bytes;
                try
                {
                    bytes = client.GetByteArrayAsync((string)imagem["src"]).Result;
                }
                catch (Exception ex)
                {
                    return new JObject { ["id"] = item["id"], ["error"] = Erro("woocommerce_product_image_upload_error", "Error getting remote image " + imagem["src"] + ". " + ex.GetBaseException().Message, 400) };
                }
                imagem["id"] = Interlocked.Increment(ref ultimoId);
                arquivos["media-" + imagem["id"] + ".png"] = bytes;
                imagem["src"] = endereco + "uploads/media-" + imagem["id"] + ".png";
            }
            Normaliza(novo);
            item.RemoveAll();
            item.Merge(novo);
            return item;
        }

        /// <summary>
        /// Field types as the REST API documents them: prices as strings, images and categories
        /// always arrays.
        /// </summary>
        private static void Normaliza(JObject item)
        {
            foreach (var preco in new[] { "regular_price", "sale_price" }.Where(c => item.ContainsKey(c)))
                item[preco] = Convert.ToString(((JValue)item[preco]).Value, CultureInfo.InvariantCulture);
            foreach (var lista in new[] { "images", "categories" }.Where(c => item.ContainsKey(c)))
                if (!(item[lista] is JArray)) item[lista] = new JArray();
        }

        private static JObject Erro(string codigo, string mensagem, int status)
        {
            return new JObject { ["code"] = codigo, ["message"] = mensagem, ["data"] = new JObject { ["status"] = status } };
        }
    }
}
