/*
 * Synchronizes a WooCommerce shop with local data through the WooCommerceNET REST client. It tests
 * the connection, pushes prices, stock and categories onto existing products and their variations,
 * creates products the shop lacks, saves orders as JSON files, and uploads product images read
 * from a database query. Each operation builds its own RestAPI and WCObject from the Empresa
 * settings and pages through listings 50 records at a time until a page comes back short. The
 * static fields are shared by every operation: Total and Processados feed Progresso, sourceToken
 * stops the parallel product loop, lista holds the latest product listing, and AddLog appends to
 * the log queue. AtualizaProdutos and ProcessarImagens both reset the counters, the token and
 * lista on entry, so running them at the same time mixes their state.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using QuameRa.Common.Extensions;
using QuameRa.Forms.Base.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WooCommerceNET;
using WooCommerceNET.Base;
using WooCommerceNET.WooCommerce.v3;
using WooSync.Classes;
using WooSync.Dados;

namespace WooSync.Repositorio
{
    /// <summary>
    /// All members are static, so progress, the product listing, the cancellation source and the
    /// log are shared by every caller in the process.
    /// </summary>
    public static class WooRepositorio
    {
        /// <summary>
        /// Replaced with a fresh source at the start of AtualizaProdutos and ProcessarImagens. Only
        /// the product loop in AtualizaProdutos hands its token to Parallel.ForEach; cancelling it
        /// there stops new products from starting and makes Parallel.ForEach throw
        /// OperationCanceledException out of the method.
        /// </summary>
        public static CancellationTokenSource sourceToken;

        /// <summary>
        /// Set to the number of shop products fetched, once the listing is complete; zero until
        /// then.
        /// </summary>
        public static int Total { get; set; }
        /// <summary>
        /// Raised by one for each product handled, by the size of every variation batch sent, and
        /// by each batch of created products. Because of this it can grow past Total.
        /// </summary>
        public static int Processados { get; set; }
        /// <summary>
        /// Integer percentage of Processados over Total, e.g. 37 processed of 200 gives 3700 / 200
        /// = 18. A Total of zero returns 0 instead of dividing by zero, and the value can pass 100
        /// when variations and created products are counted.
        /// </summary>
        public static int Progresso
        {
            get
            {
                return Total > 0 ? (Processados * 100 / Total) : 0;
            }
        }

        /// <summary>
        /// Cleared and refilled by each product listing, so it only reflects the most recent
        /// AtualizaProdutos or ProcessarImagens run.
        /// </summary>
        private static List<Product> lista;
        /// <summary>
        /// Set to the current time after a product listing that returned rows, and back to
        /// DateTime.MinValue after an empty one.
        /// </summary>
        private static DateTime dataCache = DateTime.MinValue;

        /// <summary>
        /// Prefixes the text with a "dd/MM/yy - HH:mm" timestamp and ends it with CRLF. The queue
        /// is concurrent, so the parallel product workers can call this at the same time.
        /// </summary>
        public static void AddLog(string text)
        {
            log.Enqueue(DateTime.Now.ToString("dd/MM/yy - HH:mm") + " " + text + "\r\n");
        }

        /// <summary>
        /// Calls the system_status endpoint with the company's credentials and deserializes the
        /// JSON reply. No exception is caught here, so network, authentication and parsing failures
        /// reach the caller.
        /// </summary>
        public static async Task<WooSystemStatus> TestaConexao(Empresa emp)
        {
            var api = new RestAPI(emp.Url, emp.Login, emp.Senha, emp.AutenticacaoHeader);
            var json = await api.GetRestful("system_status");
            var status = JsonConvert.DeserializeObject<WooSystemStatus>(json);
            return status;
        }

        /// <summary>
        /// Runs in three phases. First it resolves category names from the data to shop category
        /// ids, creating any that are missing. Then it downloads every product and updates the
        /// matching ones, in parallel. Finally it creates products for rows that matched nothing.
        /// Rows are matched by exact SKU against Ref, and matched rows get Processado set so the
        /// creation phase skips them. The cancel flag is read only between listing pages and before
        /// the second and third phases, because a ref parameter can't be captured by the parallel
        /// lambda. Blocking .Result calls surface request failures as AggregateException.
        /// </summary>
        public static void AtualizaProdutos(Empresa emp, List<QueryResult> dadosAtualizados, ref bool cancel)
        {
            #region analytics
            // Sends an analytics event carrying the site URL and the database type.
            Analytics.TrackEvent("SyncProducts", new Dictionary<string, string> { { "Site", emp.Url }, { "SGDB", emp.BancoDeDados.ToString() } });
            #endregion

            // Progress restarts at zero for this run; Total stays zero until the product listing
            // is complete.
            Processados = Total = 0;
            sourceToken = new CancellationTokenSource();
            // The verbose flag is static, so RecebePedidos, which never sets it, uses whatever
            // value the last run left here.
            logVerboso = emp.LogVerboso;

            var api = new RestAPI(emp.Url, emp.Login, emp.Senha, emp.AutenticacaoHeader);
            var wc = new WCObject(api);

            if (Program.licence.Any(x => emp.Url.ToLower().Contains(x.ToLower())))
                Program.Limite = 0;
            else
                Program.Limite = 0;

            // Shared by the category and product listings; it is set back to 1 before products are
            // fetched.
            int pagina = 1;
            int registrosPorPagina = 50;

            // Maps each category name as written in the data to its shop id. The update and
            // creation phases read it with the indexer by the same names, and it stays empty when
            // no row has a Categoria.
            var relCategorias = new Dictionary<string, int?>();

            // Rows are filtered on their Categoria text, but the names themselves come from each
            // row's Categorias list.
            if (dadosAtualizados.Any(x => !string.IsNullOrWhiteSpace(x.Categoria)))
            {
                var categorias = new List<ProductCategory>();
                var nomesCategorias = new List<string>();

                // Collects distinct non-blank names. Contains is case-sensitive, so "Bebidas" and
                // "bebidas" are both kept; both then resolve to the same shop category, because
                // the lookup below ignores case.
                foreach (var item in dadosAtualizados)
                {
                    if (!string.IsNullOrWhiteSpace(item.Categoria))
                    {
                        foreach (var c in item.Categorias)
                        {
                            if (!string.IsNullOrWhiteSpace(c))
                                if (!nomesCategorias.Contains(c))
                                    nomesCategorias.Add(c);
                        }
                    }
                }

                if (nomesCategorias.Count > 0)
                {
                    List<ProductCategory> cats = null;
                    // Pages stop when a page holds fewer than 50 items. With 120 categories this
                    // makes three requests returning 50, 50 and 20. With exactly 100 it makes a
                    // third request that returns 0, which also ends the loop.
                    do
                    {
                        var param = new Dictionary<string, string>
                        {
                            { "per_page", registrosPorPagina.ToString("0") },
                            { "page", pagina.ToString("0") }
                        };

                        if (logVerboso) AddLog("Recebendo Categorias Página " + pagina.ToString());
                        // Blocks on the asynchronous call, so any failure arrives as
                        // AggregateException and ends the whole method.
                        cats = wc.Category.GetAll(param).Result;
                        categorias.AddRange(cats);
                        pagina++;
                    }
                    while (cats.Count >= registrosPorPagina && !cancel);

                    // A shop category whose trimmed name matches ignoring case is reused.
                    // Otherwise one is created with the name exactly as written, and the id
                    // returned by the shop is stored.
                    foreach (var nomeCategoria in nomesCategorias)
                    {
                        if (!relCategorias.ContainsKey(nomeCategoria))
                        {
                            // Names are compared trimmed and without regard to case, in the
                            // Any check and in the lookup alike.
                            if (categorias.Any(x => x.name?.Trim().ToLower() == nomeCategoria.Trim().ToLower()))
                                relCategorias.Add(nomeCategoria, categorias.Where(x => x.name?.Trim().ToLower() == nomeCategoria.Trim().ToLower()).FirstOrDefault().id);
                            else
                            {
                                var cat = new ProductCategory();
                                cat.name = nomeCategoria;
                                var catadd = wc.Category.Add(cat).Result;
                                // The new id is stored under the untrimmed name, the same key that
                                // later lookups use.
                                relCategorias.Add(nomeCategoria, catadd.id);
                            }
                        }
                    }
                }
            }

            // The category listing advanced this counter, so product paging has to start again
            // from page 1.
            pagina = 1;

            // The shared listing is reused rather than replaced; it holds every product page
            // fetched below.
            if (lista == null) lista = new List<Product>();
            lista.Clear();
            List<Product> products = null;
            // Same short-page rule as the categories. It requests until a page returns fewer than
            // 50 products or the caller sets cancel.
            do
            {
                var param = new Dictionary<string, string>
                {
                    { "per_page", registrosPorPagina.ToString("0") },
                    { "page", pagina.ToString("0") }
                };

                if (logVerboso) AddLog("Recebendo Página " + pagina.ToString());
                products = wc.Product.GetAll(param).Result;
                lista.AddRange(products);
                pagina++;
            }
            while (products.Count >= registrosPorPagina && !cancel);

            // Records when the listing was last filled; an empty listing resets the time to
            // DateTime.MinValue.
            if (lista.Count > 0) dataCache = DateTime.Now; else dataCache = DateTime.MinValue;

            //Atualiza Produtos
            if (!cancel)
            {
                // Total is the product count only; variations and created products add to
                // Processados but not to Total.
                Total = lista.Count;

                // Products are handled in parallel. Each product is updated on the shop with its
                // own request, and its variations are fetched and sent in their own batches.
                Parallel.ForEach(lista, new ParallelOptions { CancellationToken = sourceToken.Token }, p =>
                {
                    // A Limite of zero or less means no cap. Otherwise work continues until
                    // Processados exceeds Limite; with Limite 100, products are handled until
                    // Processados reaches 101. Products that hit the cap log a message and cancel
                    // the token, which ends the parallel loop.
                    if (Program.Limite <= 0 || !(Processados > Program.Limite))
                    {
                        try
                        {
                            // Set by any change below; the product is sent to the shop only when
                            // this is true, in one request.
                            var atualizar = false;

                            if (logVerboso) AddLog("Processando " + p.name + "/" + p.sku);

                            // The match is an exact, case-sensitive SKU comparison. With duplicate
                            // Ref values the first row wins, and only that row is marked
                            // Processado.
                            if (dadosAtualizados.Any(x => x.Ref == p.sku))
                            {
                                //Existe no pedido
                                var d = dadosAtualizados.Where(x => x.Ref == p.sku).FirstOrDefault();
                                // Marking the row keeps the creation phase from creating a second
                                // product with this SKU.
                                d.Processado = true;

                                if (emp.SyncPrecos)
                                {
                                    if (p.regular_price != d.Valor)
                                    {
                                        AddLog(p.sku + " -> Alterado Preço de " + p.regular_price + " para " + d.Valor);
                                        p.regular_price = d.Valor;
                                        atualizar = true;
                                    }
                                    // A promotion applies only when it is positive and below the
                                    // regular price. With Valor 100 and ValorPromocao 80 the sale
                                    // price becomes 80. With ValorPromocao 0, or any value of 100
                                    // or more, an existing promotion is removed instead.
                                    if (d.Valor > d.ValorPromocao && d.ValorPromocao > 0)
                                    {
                                        AddLog(p.sku + " -> Alterado Preço Promoção de " + p.sale_price + " para " + d.ValorPromocao);
                                        p.on_sale = true;
                                        p.sale_price = d.ValorPromocao;
                                        atualizar = true;
                                    }
                                    else if ((p.on_sale.HasValue && p.on_sale.Value == true) || p.sale_price > 0)
                                    {
                                        AddLog(p.sku + " -> Promoção Removida");
                                        p.on_sale = false;
                                        // Runs after the regular price was updated above, so the
                                        // sale price is set equal to the new regular price.
                                        p.sale_price = p.regular_price;
                                        atualizar = true;
                                    }
                                }

                                // Read before the stock step changes manage_stock. A null value
                                // counts as managed.
                                var manageStock = p.manage_stock.HasValue ? p.manage_stock.Value : true;

                                // Saldo is truncated to an int before comparing and storing, so a
                                // balance of 12.7 becomes 12, and a shop quantity of 12 then
                                // counts as unchanged.
                                if (emp.SyncEstoque && p.stock_quantity != (int)d.Saldo)
                                {
                                    AddLog(p.sku + " -> Alterado Estoque de " + p.stock_quantity + " para " + d.Saldo);
                                    p.stock_quantity = (int)d.Saldo;
                                    // Stock management is switched on only for a positive balance.
                                    // A zero or negative balance leaves the current setting as it
                                    // is.
                                    p.manage_stock = d.Saldo > 0 ? true : p.manage_stock;
                                    atualizar = true;
                                }

                                if (manageStock || (p.manage_stock.HasValue ? p.manage_stock.Value : false))
                                {
                                    if (!dadosAtualizados.Any(x => x.Ref == p.sku) && dadosAtualizados.Any(x => x.Ref.StartsWith(p.sku)))
                                    {
                                        p.manage_stock = false; // Desativa a gestão de estoque para variações quando recebe o código principal.
                                        atualizar = true;
                                    }

                                }

                                // The category checks below call Any and Add on this list, so a
                                // product returned without categories gets an empty one first.
                                if(p.categories == null)
                                {
                                    p.categories = new List<ProductCategoryLine>();
                                }


                                // Categories are only added, never removed. A name already on the
                                // product, compared ignoring case, is skipped, and the id comes
                                // from the map built in the first phase.
                                if (!string.IsNullOrWhiteSpace(d.Categoria))
                                {
                                    foreach(var cat in d.Categorias)
                                    {
                                        if (!string.IsNullOrWhiteSpace(cat))
                                        {
                                            if (!p.categories.Any(x => x.name.ToLower() == cat.ToLower()))
                                            {
                                                p.categories.Add(new ProductCategoryLine
                                                {
                                                    id = relCategorias[cat],
                                                    name = cat
                                                });
                                                atualizar = true;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //Não Existe
                                if (p.type == "simple" && emp.ZerarEstoqueAusente && p.stock_quantity > 0)
                                {
                                    // A simple product that no data row matches has its stock set
                                    // to zero and marked out of stock, but only when the option is
                                    // on and it still shows stock.
                                    p.manage_stock = true;
                                    p.stock_status = "outofstock";
                                    p.stock_quantity = 0;
                                    AddLog(p.sku + " -> Produto simples não encontrado nos dados, zerando estoque");
                                    atualizar = true;
                                }
                                else if (p.type == "variable" && (p.manage_stock.HasValue && p.manage_stock.Value))
                                {
                                    // For a variable product with no matching row, product-level
                                    // stock management is turned off; its variations are handled
                                    // in the loop below.
                                    p.manage_stock = false;
                                    AddLog(p.sku + " -> Produto variável não encontrado nos dados, desabilitando gerenciamento de estoque à nível de produto");
                                    atualizar = true;
                                }
                            }

                            // One update request per changed product. Unchanged products are not
                            // sent.
                            if (atualizar)
                            {
                                var up = wc.Product.Update(p.id.Value, p).Result;
                                if (logVerboso) AddLog("Produto Atualizado");
                            }

                            // Variations are fetched for every variable product, whether or not
                            // the parent matched a data row.
                            if (p.type == "variable")
                            {
                                var variacoes = new List<Variation>();

                                List<Variation> variacoesAux = null;
                                var paginaVariacao = 1;
                                registrosPorPagina = 50;
                                // Variation pages use the same short-page rule. Unlike the product
                                // listing, they don't check the cancel flag.
                                do
                                {

                                    var param = new Dictionary<string, string>
                                    {
                                        { "per_page", registrosPorPagina.ToString("0") },
                                        { "page", paginaVariacao.ToString("0") }
                                    };

                                    if (logVerboso) AddLog("Recebendo Página " + paginaVariacao.ToString() + " de variações");
                                    variacoesAux = wc.Product.Variations.GetAll(p.id, param).Result;
                                    variacoes.AddRange(variacoesAux);
                                    paginaVariacao++;
                                }
                                while (variacoesAux.Count >= registrosPorPagina);


                                if (variacoes != null && variacoes.Count > 0)
                                {
                                    // Changed variations are collected here and sent through the
                                    // batch endpoint instead of one request each.
                                    var batchVariation = new BatchObject<Variation>();
                                    batchVariation.update = new List<Variation>();

                                    foreach (var v in variacoes)
                                    {
                                        var processar = false;
                                        if (logVerboso) AddLog("Processando Variação " + v.sku);

                                        // Variations are matched to rows by exact SKU, like
                                        // products, and marking the row keeps it out of the
                                        // creation phase.
                                        if (dadosAtualizados.Any(x => x.Ref == v.sku))
                                        {
                                            var d = dadosAtualizados.Where(x => x.Ref == v.sku).FirstOrDefault();
                                            d.Processado = true;

                                            if (emp.SyncPrecos)
                                            {
                                                if (v.regular_price != d.Valor)
                                                {
                                                    AddLog(v.sku + " [v] -> Alterado Preço de " + v.regular_price + " para " + d.Valor);
                                                    v.regular_price = d.Valor;
                                                    processar = true;
                                                }

                                                // Same promotion rule as for products: a positive
                                                // promotion below the regular price is applied,
                                                // otherwise any existing promotion is cleared.
                                                if (d.Valor > d.ValorPromocao && d.ValorPromocao > 0)
                                                {
                                                    AddLog(v.sku + " -> Alterado Preço Promoção de " + v.sale_price + " para " + d.ValorPromocao);
                                                    v.on_sale = true;
                                                    v.sale_price = d.ValorPromocao;
                                                    processar = true;
                                                }
                                                else if ((v.on_sale.HasValue && v.on_sale.Value == true) || v.sale_price > 0)
                                                {
                                                    AddLog(v.sku + " -> Promoção Removida");
                                                    v.on_sale = false;
                                                    v.sale_price = v.regular_price;
                                                    processar = true;
                                                }
                                            }


                                            // When manage_stock has a value, the quantity is
                                            // written only if it differs, and management is
                                            // switched on if it was off. When manage_stock is
                                            // null, the quantity is written and management enabled
                                            // every time, so the variation is always sent.
                                            if (emp.SyncEstoque)
                                            {
                                                if (v.manage_stock is bool)
                                                {
                                                    var manageStock = (bool?)v.manage_stock ?? true;
                                                    if (v.stock_quantity != (int)d.Saldo)
                                                    {
                                                        AddLog(v.sku + " [v] -> Alterado Estoque de " + v.stock_quantity + " para " + d.Saldo);
                                                        v.stock_quantity = (int)d.Saldo;
                                                        v.manage_stock = true;
                                                        processar = true;
                                                    }
                                                    else if (!manageStock)
                                                    {
                                                        v.manage_stock = true;
                                                        processar = true;
                                                    }
                                                }
                                                else
                                                {
                                                    AddLog(v.sku + " [v] -> Alterado Estoque de " + v.stock_quantity + " para " + d.Saldo);
                                                    v.manage_stock = true;
                                                    v.stock_quantity = (int)d.Saldo;
                                                    processar = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Unlike products, this applies whatever the
                                            // variation's type, but only when the option is on and
                                            // the variation shows stock.
                                            if (emp.ZerarEstoqueAusente && v.stock_quantity > 0)
                                            {
                                                v.manage_stock = true;
                                                v.stock_status = "outofstock";
                                                v.stock_quantity = 0;
                                                AddLog(v.sku + " [v] -> Produto não encontrado nos dados, zerando estoque");
                                                processar = true;
                                            }
                                        }

                                        if (processar)
                                        {
                                            batchVariation.update.Add(v);
                                        }

                                        // Sends every 50 changed variations. Processados rises by
                                        // the batch size before the request, so the count grows
                                        // even if the request fails.
                                        if (batchVariation.update.Count >= 50)
                                        {
                                            Processados = Processados + batchVariation.update.Count;
                                            var upVariacoes = wc.Product.Variations.UpdateRange(p.id.Value, batchVariation).Result;
                                            if (logVerboso) AddLog(upVariacoes.update.Count + " Variações atualizadas");
                                            // The same batch object is reused for the next 50
                                            // variations.
                                            batchVariation.update.Clear();
                                        }
                                    }

                                    // Sends whatever is left after the last full batch of 50.
                                    if (batchVariation.update.Count > 0)
                                    {
                                        Processados = Processados + batchVariation.update.Count;
                                        var upVariacoes = wc.Product.Variations.UpdateRange(p.id.Value, batchVariation).Result;
                                        if (logVerboso) AddLog(upVariacoes.update.Count + " Variações atualizadas");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure ends work on this product only; the loop goes on with the
                            // others. Blocking .Result wraps errors in AggregateException, whose
                            // own message is generic, so the inner message is logged too.
                            AddLog("Erro ao Processar " + p.name + "/" + p.sku + " - " + ex.Message);
                            if (ex.InnerException != null) AddLog("----------->" + p.name + "/" + p.sku + " - " + ex.InnerException.Message);
                        }

                        // Counts the product whether it succeeded or failed.
                        Processados++;
                    }
                    else
                    {
                        // Cancelling the token stops Parallel.ForEach from starting more products,
                        // and it then throws OperationCanceledException out of this method.
                        AddLog("Limite da versão gratuita atingido, " + Program.Limite.ToString() + " Registros. Acesse www.valviren.example e adquira a versão completa.");
                        sourceToken.Cancel(true);
                    }
                });
            }
            //Cadastra Produtos
            if (!cancel && emp.CadastrarProdutos)
            {
                // Rows still unmarked matched no product or variation SKU in the update phase. If
                // the update phase was cancelled, the method has already left before reaching this
                // point.
                var lsProdutos = dadosAtualizados.Where(x => x.Processado == false).ToList();

                var batch = new ProductBatch();
                batch.create = new List<Product>();

                foreach (var item in lsProdutos)
                {
                    // Same cap as in the update phase, checked against the shared Processados
                    // count.
                    if (Program.Limite <= 0 || !(Processados > Program.Limite))
                    {
                        // Rows need both a Ref and a Nome; a row missing either is logged and
                        // skipped.
                        if (!string.IsNullOrWhiteSpace(item.Ref))
                        {
                            if (!string.IsNullOrWhiteSpace(item.Nome))
                            {
                                // New products are always simple, stock-managed products, with the
                                // quantity truncated to an int and the same text used for the
                                // short and the full description.
                                var p = new Product();
                                p.sku = item.Ref;
                                p.name = item.Nome;
                                p.short_description = item.Descricao;
                                p.description = item.Descricao;

                                p.type = "simple";
                                p.manage_stock = true;
                                p.stock_quantity = (int)item.Saldo;

                                p.regular_price = item.Valor;
                                //promocao
                                if (item.Valor > item.ValorPromocao && item.ValorPromocao > 0)
                                {
                                    p.on_sale = true;
                                    p.sale_price = item.ValorPromocao;
                                }
                                else
                                {
                                    p.on_sale = false;
                                    p.sale_price = p.regular_price;
                                }

                                //categoria
                                if (!string.IsNullOrWhiteSpace(item.Categoria))
                                {
                                    p.categories = new List<ProductCategoryLine>();

                                    // Names are looked up in the map filled by the first phase,
                                    // which collected names from every row, including these
                                    // unmatched ones.
                                    foreach(var id in item.Categorias)
                                    {
                                        if (!string.IsNullOrWhiteSpace(id))
                                            p.categories.Add(new ProductCategoryLine
                                            {
                                                id = relCategorias[id],
                                                name = id
                                            });
                                    }
                                }

                                batch.create.Add(p);
                                AddLog("Produto " + item.Nome + " adicionado para cadastro, Ref: " + item.Ref);

                                // Products are created in batches of 50, and Processados rises by
                                // 50 before the request is sent.
                                if (batch.create.Count >= 50)
                                {
                                    Processados = Processados + 50;
                                    var up = wc.Product.AddRange(batch).Result;
                                    AddLog(up.create.Count + " Produto(s) Cadastrado(s)");
                                    batch.create.Clear();
                                }
                            }
                            else
                            {
                                AddLog("Não é possível adicionar um produto sem nome, Ref: " + item.Ref);
                            }
                        }
                        else
                        {
                            AddLog("Não é possível adicionar um produto sem REF, Nome: " + item.Nome);
                        }
                    }
                    else
                    {
                        AddLog("Limite da versão gratuita atingido, " + Program.Limite.ToString() + " Registros. Acesse www.valviren.example e adquira a versão completa.");
                        // When the cap is reached, products still queued in the pending batch are
                        // dropped, up to 49 of them, and the loop stops.
                        batch.create.Clear();
                        break;
                    }
                }

                // Sends the last partial batch.
                if (batch.create.Count > 0)
                {
                    Processados = Processados + batch.create.Count;
                    var up = wc.Product.AddRange(batch).Result;
                    AddLog(up.create.Count + " Produto(s) Cadastrado(s)");
                    batch.create.Clear();
                }
            }
        }

        /// <summary>
        /// Downloads every order page with awaited calls and, when the company saves orders as
        /// JSON, writes one file per order. Sucesso starts false and becomes true only after every
        /// file is written. A disabled setting returns at once with a message and no request.
        /// </summary>
        public static async Task<RetornoPedidos> RecebePedidos(Empresa emp)
        {
            RetornoPedidos retorno = new RetornoPedidos();
            retorno.Sucesso = false;

            if (emp.SalvarPedidos)
            {
                #region analytics
                // Records an analytics event with the site URL before any request is made.
                Analytics.TrackEvent("SyncOrders", new Dictionary<string, string> { { "Site", emp.Url } });
                #endregion

                try
                {
                    AddLog("Recebendo Pedidos");

                    var api = new RestAPI(emp.Url, emp.Login, emp.Senha, emp.AutenticacaoHeader);
                    var wc = new WCObject(api);

                    var orders = new List<Order>();

                    var pagina = 1;
                    var registrosPorPagina = 50;

                    List<Order> ordersAux;

                    // No status or date filter is sent, so each run downloads every order the shop
                    // returns, 50 per page, until a short page.
                    do
                    {
                        var param = new Dictionary<string, string>
                        {
                            { "per_page", registrosPorPagina.ToString("0") },
                            { "page", pagina.ToString("0") }
                        };

                        if (logVerboso) AddLog("Recebendo Pedidos Página " + pagina.ToString());
                        ordersAux = await wc.Order.GetAll(param);

                        orders.AddRange(ordersAux);
                        pagina++;
                    } while (ordersAux.Count >= registrosPorPagina);

                    // A blank folder setting is replaced with a default, and because this writes
                    // to the Empresa object, the default stays in the caller's settings afterward.
                    if (string.IsNullOrWhiteSpace(emp.PastaPedidos))
                    {
                        emp.PastaPedidos = "\\Pedidos\\";
                    }

                    foreach (var o in orders)
                    {
                        // Only the JSON setting writes files. Orders are still fetched and counted
                        // for any other value.
                        if (emp.TipoSalvarPedidos == ETipoSalvarPedidos.JSON)
                        {
                            // Files are named by order id, so a later run overwrites the file for
                            // the same order instead of adding a copy.
                            var path = System.IO.Path.Combine(emp.PastaPedidos, o.id + ".json");
                            if (!System.IO.Directory.Exists(emp.PastaPedidos)) System.IO.Directory.CreateDirectory(emp.PastaPedidos);
                            var json = JsonConvert.SerializeObject(o);
                            System.IO.File.WriteAllText(path, json, Encoding.Default);
                        }
                    }

                    retorno.Sucesso = true;
                    retorno.Mensagem = "Fim do recebimento de pedidos";
                    retorno.QtdPedidos = orders.Count;

                }
                catch (AggregateException aex)
                {
                    // Either catch leaves Sucesso false and Mensagem set to "Erro", and puts each
                    // error message in the log.
                    retorno.Mensagem = "Erro";
                    foreach (var ex in aex.InnerExceptions)
                        AddLog("Erro ao receber pedidos, " + ex.Message);
                }
                catch (Exception ex)
                {
                    retorno.Mensagem = "Erro";
                    AddLog("Erro ao receber pedidos, " + ex.Message);
                }
            }
            else
            {
                // Returned when order saving is turned off in the company settings.
                retorno.Mensagem = "Parâmetro desabilitado";
            }

            return retorno;
        }

        /// <summary>
        /// Downloads all shop products and then reads a configured query row by row. Each row names
        /// a product by ref and supplies an image as a blob, hex text, base64 text or a file path.
        /// Rows for products without images get the image resized if configured, saved to a
        /// temporary file, uploaded, and added to the product. The updated products are then sent
        /// in batches of 40. Nothing runs if no connection or query is configured, and a query
        /// without a ref column throws.
        /// </summary>
        public static void ProcessarImagens(Empresa emp)
        {
            Processados = Total = 0;

            sourceToken = new CancellationTokenSource();
            int pageIndex = 1,
                pageSize = 50;

            logVerboso = emp.LogVerboso;
            var api = new RestAPI(emp.Url, emp.Login, emp.Senha, emp.AutenticacaoHeader);
            var wc = new WCObject(api);
            AddLog("URL: '" + emp.Url + "'");

            int imagesProcessedCount = 0;

            if (Program.licence.Any(x => emp.Url.ToLower().Contains(x.ToLower())) || true)
            {
                AddLog("Licenciada");
                Program.Limite = 0;
            }

            // Image handling starts from page 1 of the product listing.
            pageIndex = 1;
            //Busca produtos no Woocommerce
            if (lista == null) lista = new List<Product>();
            lista.Clear();
            List<Product> products = null;
            // Uses the same short-page rule as AtualizaProdutos. There is no cancel flag here, so
            // the listing always runs to the last page.
            do
            {
                var param = new Dictionary<string, string>
                {
                    { "per_page", pageSize.ToString("0") },
                    { "page", pageIndex.ToString("0") }
                };

                if (logVerboso) AddLog("Recebendo Página " + pageIndex.ToString());
                products = wc.Product.GetAll(param).Result;
                lista.AddRange(products);
                pageIndex++;
            }
            while (products.Count >= pageSize);

            // Without shop products no row could match, so the query isn't run.
            if (lista.Count > 0)
            {
                var batch = new ProductBatch();
                batch.update = new List<Product>();

                Total = lista.Count;

                // A null connection or command skips the work without a message.
                using (var conn = ExecuteQuery.GetConnection(emp))
                {
                    if (conn != null)
                    {
                        conn.Open();

                        if (!string.IsNullOrWhiteSpace(emp.QueryImagens))
                        {
                            //Busca imagens
                            using (var cmdImagens = ExecuteQuery.GetCommand(emp, emp.QueryImagens))
                            {
                                if (cmdImagens != null)
                                {
                                    cmdImagens.Connection = conn;

                                    using (var data = cmdImagens.ExecuteReader())
                                    {
                                        // The schema rows list the columns the query returned;
                                        // they decide which of the image sources below are read.
                                        var fields = data.GetSchemaTable().Select();

                                        // A ref column is required. Without it an exception is
                                        // thrown, which this method does not catch.
                                        if (fields.Any(x => x["ColumnName"].ToString() == "ref"))
                                        {
                                            AddLog("Lendo Imagens");

                                            while (data.Read())
                                            {
                                                // Image sources are read in the order img_blob,
                                                // img_hex, img_b64, img_file. Each later one that
                                                // yields data overwrites Image_Blob, so a readable
                                                // file wins over the other three.
                                                var obj = new ImageQueryResult();

                                                if (fields.Any(x => x["ColumnName"].ToString() == "ref"))
                                                {
                                                    obj.Ref = data["ref"].ToString();
                                                }

                                                if (fields.Any(x => x["ColumnName"].ToString() == "img_blob"))
                                                {
                                                    // A database null becomes an empty array instead of
                                                    // failing the cast.
                                                    obj.Image_Blob = data["img_blob"] != null && data["img_blob"] != DBNull.Value
                                                             ? (byte[])data["img_blob"]
                                                             : new byte[0];
                                                }

                                                if (fields.Any(x => x["ColumnName"].ToString() == "img_hex"))
                                                {
                                                    var img_hex = data["img_hex"]?.ToString();
                                                    if (!string.IsNullOrWhiteSpace(img_hex))
                                                    {
                                                        // An optional 0x prefix is removed first, so
                                                        // "0xABCD" and "ABCD" are converted the same way.
                                                        var img_base64 = img_hex.StartsWith("0x") 
                                                                       ? img_hex.Substring(2).HexString2B64String() 
                                                                       : img_hex.HexString2B64String();
                                                        // Text that fails the base64 check is ignored, and
                                                        // the earlier blob value stays in place.
                                                        if (img_base64.IsBase64String())
                                                        {
                                                            using (var imagem = img_base64.Base64ToImage())
                                                                obj.Image_Blob = imagem.ToBytes();
                                                        }
                                                    }
                                                }
                                                
                                                if (fields.Any(x => x["ColumnName"].ToString() == "img_b64"))
                                                {
                                                    var img_base64 = data["img_b64"]?.ToString();
                                                    if (!string.IsNullOrWhiteSpace(img_base64))
                                                    {
                                                        if (img_base64.IsBase64String())
                                                        {
                                                            using (var imagem = img_base64.Base64ToImage())
                                                                obj.Image_Blob = imagem.ToBytes();
                                                        }
                                                    }
                                                }

                                                if (fields.Any(x => x["ColumnName"].ToString() == "img_file"))
                                                {
                                                    var img_file = data["img_file"]?.ToString();
                                                    if (!string.IsNullOrWhiteSpace(img_file))
                                                    {

                                                        // A path to a missing file is skipped silently,
                                                        // leaving any earlier image value.
                                                        if (File.Exists(img_file))
                                                        {
                                                            obj.Image_Blob = File.ReadAllBytes(img_file);
                                                        }
                                                    }
                                                }

                                                try
                                                {
                                                    // Rows are matched to products by exact SKU; with
                                                    // duplicate SKUs the first product is used.
                                                    if (lista.Any(x => x.sku == obj.Ref))
                                                    {
                                                        if (emp.LogVerboso) AddLog("Processando REF: " + obj.Ref);
                                                        var p = lista.Where(x => x.sku == obj.Ref).FirstOrDefault();

                                                        // Only products without any images receive one, so
                                                        // existing shop images are never replaced. A product
                                                        // that came back without an images list gets one.
                                                        if (p.images == null || p.images.Count == 0)
                                                        {
                                                            if (p.images == null) p.images = new List<ProductImage>();
                                                            // A row with a zero BlobLen leaves the product
                                                            // unchanged and logs only in verbose mode.
                                                            if (obj.BlobLen > 0)
                                                            {
                                                                var img = ByteExtensions.ToImage(obj.Image_Blob);

                                                                // The original image is disposed once the resized
                                                                // copy replaces it.
                                                                if (emp.RedimensionarImagens)
                                                                {
                                                                    var original = img;
                                                                    img = img.Resize(emp.ImagemWidth, emp.ImagemHeight, PixelFormat.Format24bppRgb);
                                                                    original.Dispose();
                                                                }

                                                                // The file name joins the ref, with spaces turned
                                                                // into underscores, and a new GUID, so two rows with
                                                                // the same ref never write to the same temporary
                                                                // file.
                                                                Guid g = Guid.NewGuid();
                                                                var refImg = obj.Ref.Replace(" ", "_");
                                                                var filename = Path.Combine(Program.dirTempImage.FullName, refImg + "_" + g.ToString() + ".png");
                                                                if (!Program.dirTempImage.Exists) Program.dirTempImage.Create();
                                                                img.Save(filename);
                                                                img.Dispose();

                                                                // The shop receives the uploaded file's URL in src,
                                                                // not the bytes. The temporary file is deleted after
                                                                // the upload.
                                                                var url = Funcoes.UploadImage(filename).Result;
                                                                File.Delete(filename);

                                                                p.images.Add(new ProductImage { name = obj.Ref, src = url });
                                                                // The product in lista now has an image, so a later
                                                                // row with the same ref finds images and is skipped,
                                                                // and each product enters a batch at most once.
                                                                batch.update.Add(p);

                                                                // Products are sent 40 at a time, and the batch is
                                                                // cleared for reuse afterward.
                                                                if (batch.update.Count >= 40)
                                                                {
                                                                    var up = wc.Product.UpdateRange(batch).Result;
                                                                    AddLog(up.update.Count + " Produtos Atualizados");
                                                                    batch.update.Clear();
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (emp.LogVerboso) AddLog("Nenhuma imagem informada para este REF");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (emp.LogVerboso) AddLog("Este REF já contém imagens no WooCommerce e não será atualizado");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (emp.LogVerboso) AddLog("REF: " + obj.Ref + " não está na lista de produtos do woocommerce.");
                                                    }

                                                    // Counts every row that reaches this point without
                                                    // an error, including rows whose ref matched no
                                                    // product.
                                                    imagesProcessedCount++;

                                                    if (imagesProcessedCount >= Program.Limite && Program.Limite > 0)
                                                    {
                                                        AddLog("Limite de demonstração atingido, adquira a licença de uso em valviren.example");
                                                        break;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failing row is logged, with each inner error
                                                    // when the failure is an AggregateException, and
                                                    // reading goes on with the next row.
                                                    if (ex is AggregateException)
                                                    {
                                                        foreach (var e in (ex as AggregateException).InnerExceptions)
                                                        {
                                                            AddLog("Erro ao processar imagem REF: " + obj.Ref + ", Erro: " + e.Message);
                                                        }
                                                    }
                                                    else
                                                        AddLog("Erro ao processar imagem REF: " + obj.Ref + ", Erro: " + ex.Message);
                                                }
                                            }

                                            // Sends the remaining products once the reader is
                                            // exhausted.
                                            if (batch.update.Count > 0)
                                            {
                                                var up = wc.Product.UpdateRange(batch).Result;
                                                AddLog(up.update.Count + " Produtos Atualizados");
                                                batch.update.Clear();
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception("Coluna 'ref' não informada");
                                        }

                                    }
                                }
                            }
                        }
                        else
                        {
                            AddLog("Query de imagens não está configurada. Configure uma query que retorne as colunas 'ref' e 'img_blob' para processar as imagens");
                        }
                    }
                }
            }
            else
            {
                // Reached when the shop returned no products at all.
                AddLog("Nenhuma imagem foi retornada pelo WooCommerce");
            }

        }

        /// <summary>
        /// Shared by every operation. AddLog only adds entries; nothing in this class removes them.
        /// </summary>
        public static ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        /// <summary>
        /// True until an operation copies emp.LogVerboso; RecebePedidos uses whatever value was set
        /// last.
        /// </summary>
        static bool logVerboso = true;
    }
}
