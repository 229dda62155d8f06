/*
 * Drives WooRepositorio against the local HTTP server and checks its effects by reading the store
 * back. The cases cover the connection test under both authentication modes, price and stock
 * updates from a real query, setting and removing sales, zeroing stock for SKUs absent from the
 * rows, variations matched by SKU, categories created and linked together with new products, and
 * orders saved as one JSON file each. Tests run one at a time because the repository's log is
 * static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using WooSync.Dados;
using WooSync.Repositorio;
using Xunit;

namespace WooSync.Tests
{
    public class WooRepositorioTests
    {
        private static JArray Produtos(int quantidade)
        {
            // SKUs P001, P002, ... with ids 101, 102, ..., all priced at 10.00 with stock 5.
            return new JArray(Enumerable.Range(1, quantidade).Select(i => Apoio.Produto(100 + i, "P" + i.ToString("000"))));
        }

        private static List<QueryResult> Linhas(params string[] skus)
        {
            // Rows carry price 10 and balance 5, the same values Produto gives the store, so only
            // the fields a test changes differ.
            return skus.Select(s => new QueryResult { Ref = s, Nome = "Produto " + s, Valor = 10, Saldo = 5 }).ToList();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TestaConexaoDevolveVersaoDaLoja(bool autenticacaoHeader)
        {
            using (Apoio.Loja(new JArray()))
            {
                var emp = Apoio.Empresa();
                emp.AutenticacaoHeader = autenticacaoHeader;
                // Result blocks on the task. The same version is expected whether or not
                // AutenticacaoHeader is set.
                Assert.Equal("9.4.2", WooRepositorio.TestaConexao(emp).Result.environment.version);

                emp.Senha = "errado";
                // The server answers a wrong password with 401. GetBaseException unwraps the
                // AggregateException that Result wraps the failure in.
                Assert.Contains("401", Assert.ThrowsAny<Exception>(() => WooRepositorio.TestaConexao(emp).Result).GetBaseException().Message);
            }
        }

        [Fact]
        public void ProdutosDaQueryChegamALoja()
        {
            var emp = Apoio.Empresa();
            emp.Query = "select ref, nome, valor, saldo from produtos_teste";
            // 55 rows P001 to P055 priced 10 with balance 5, except P053, which gets 12.5 and 7.
            Apoio.Sql(emp, "drop table produtos_teste; create table produtos_teste (ref varchar(20), nome varchar(50), valor numeric(10,2), saldo integer);" +
                           "insert into produtos_teste select 'P' || lpad(i::text, 3, '0'), 'Produto', 10, 5 from generate_series(1, 55) i;" +
                           "update produtos_teste set valor = 12.5, saldo = 7 where ref = 'P053'");

            using (Apoio.Loja(Produtos(55)))
            {
                var cancel = false;
                WooRepositorio.AtualizaProdutos(emp, ExecuteQuery.Execute(emp), ref cancel);

                var produtos = Apoio.Get("products");
                // The 12.5 from the query reads back as "12.50", while the unchanged P052 keeps
                // "10.00".
                Assert.Equal("12.50", (string)produtos.Sku("P053")["regular_price"]);
                Assert.Equal(7, (int)produtos.Sku("P053")["stock_quantity"]);
                Assert.Equal("10.00", (string)produtos.Sku("P052")["regular_price"]);
            }
        }

        [Fact]
        public void PromocaoEhDefinidaERemovida()
        {
            var produtos = Produtos(2);
            // P002 starts on sale at 8.00, and its row has no ValorPromocao, so its sale should be
            // removed. P001 gets a sale price of 7.5.
            produtos[1]["sale_price"] = "8.00";
            produtos[1]["on_sale"] = true;
            var linhas = Linhas("P001", "P002");
            linhas[0].ValorPromocao = 7.5m;

            using (Apoio.Loja(produtos))
            {
                var cancel = false;
                WooRepositorio.AtualizaProdutos(Apoio.Empresa(), linhas, ref cancel);

                var loja = Apoio.Get("products");
                Assert.Equal("7.5", (string)loja.Sku("P001")["sale_price"]);
                Assert.True((bool)loja.Sku("P001")["on_sale"]);
                // After removal, P002's sale_price reads back as its regular price, and on_sale is
                // false.
                Assert.Equal("10.00", (string)loja.Sku("P002")["sale_price"]);
                Assert.False((bool)loja.Sku("P002")["on_sale"]);
            }
        }

        [Fact]
        public void EstoqueAusenteEhZerado()
        {
            var produtos = Produtos(2);
            // A variable product with an empty price, stock 0 and two variations.
            var variavel = Apoio.Produto(200, "CV", "", 0, "variable");
            variavel["variations"] = new JArray(Apoio.Produto(201, "CV-P"), Apoio.Produto(202, "CV-M"));
            produtos.Add(variavel);
            var emp = Apoio.Empresa();
            // With ZerarEstoqueAusente set, store SKUs missing from the rows have their stock set
            // to 0.
            emp.ZerarEstoqueAusente = true;

            using (Apoio.Loja(produtos))
            {
                var cancel = false;
                // Only P001 and CV-P are in the rows, so P002 and CV-M are the absent ones.
                WooRepositorio.AtualizaProdutos(emp, Linhas("P001", "CV-P"), ref cancel);

                var loja = Apoio.Get("products");
                Assert.Equal(5, (int)loja.Sku("P001")["stock_quantity"]);
                Assert.Equal(0, (int)loja.Sku("P002")["stock_quantity"]);
                Assert.Equal("outofstock", (string)loja.Sku("P002")["stock_status"]);
                // After the run, the variable parent itself no longer manages stock.
                Assert.False((bool)loja.Sku("CV")["manage_stock"]);
                var variacoes = Apoio.Get("products/200/variations");
                Assert.Equal(5, (int)variacoes.Sku("CV-P")["stock_quantity"]);
                Assert.Equal(0, (int)variacoes.Sku("CV-M")["stock_quantity"]);
            }
        }

        [Fact]
        public void VariacoesSaoAtualizadasPorSku()
        {
            var variavel = Apoio.Produto(200, "CV", "", 0, "variable");
            variavel["manage_stock"] = false;
            var pai = Apoio.Produto(202, "CV-M", "30.00", 0);
            // CV-M starts with manage_stock "parent" and no stock quantity of its own.
            pai["manage_stock"] = "parent";
            pai["stock_quantity"] = null;
            variavel["variations"] = new JArray(Apoio.Produto(201, "CV-P", "30.00", 1), pai);
            var linhas = Linhas("CV-P", "CV-M");
            linhas[0].Valor = 32;
            linhas[0].Saldo = 3;
            linhas[1].Valor = 30;
            linhas[1].Saldo = 6;

            using (Apoio.Loja(new JArray(variavel)))
            {
                Apoio.Log();
                var cancel = false;
                WooRepositorio.AtualizaProdutos(Apoio.Empresa(), linhas, ref cancel);

                var variacoes = Apoio.Get("products/200/variations");
                // The variation price 32 reads back as "32", with no decimal places.
                Assert.Equal("32", (string)variacoes.Sku("CV-P")["regular_price"]);
                Assert.Equal(3, (int)variacoes.Sku("CV-P")["stock_quantity"]);
                Assert.Equal(6, (int)variacoes.Sku("CV-M")["stock_quantity"]);
                // Setting the balance switches CV-M to manage its own stock.
                Assert.True((bool)variacoes.Sku("CV-M")["manage_stock"]);
                // The old value is empty because CV-M had no stock quantity, which gives the
                // double space in "de  para".
                Assert.Contains("CV-M [v] -> Alterado Estoque de  para 6", Apoio.Log());
            }
        }

        [Fact]
        public void CategoriasSaoCriadasEAssociadas()
        {
            // One category has a null name and one has spaces around "Bonés". "Bonés" from the
            // rows is expected to match id 1, and the null name must not break matching.
            var categorias = new JArray(new JObject { ["id"] = 2, ["name"] = null }, new JObject { ["id"] = 1, ["name"] = " Bonés " });
            var linhas = Linhas("P001");
            linhas[0].Categoria = "Bonés,Novidades,";
            var emp = Apoio.Empresa();
            // CadastrarProdutos lets N001 be created in the store. N002 has no Nome, so it is
            // refused and logged.
            emp.CadastrarProdutos = true;
            linhas.Add(new QueryResult { Ref = "N001", Nome = "Novo", Valor = 19.9m, Saldo = 2, Categoria = "Novidades," });
            linhas.Add(new QueryResult { Ref = "N002", Valor = 5, Saldo = 1 });

            using (Apoio.Loja(Produtos(1), null, categorias))
            {
                Apoio.Log();
                var cancel = false;
                WooRepositorio.AtualizaProdutos(emp, linhas, ref cancel);

                // "Novidades" did not exist in the store, so its id is read from the category the
                // run created.
                var novidades = (int)Apoio.Get("products/categories").Single(c => (string)c["name"] == "Novidades")["id"];
                var loja = Apoio.Get("products");
                // Ids come out in the order the names appear in the Categoria text, and the
                // trailing comma adds no category.
                Assert.Equal(new[] { 1, novidades }, loja.Sku("P001")["categories"].Select(c => (int)c["id"]));
                Assert.Equal(new[] { novidades }, loja.Sku("N001")["categories"].Select(c => (int)c["id"]));
                Assert.Equal("19.9", (string)loja.Sku("N001")["regular_price"]);
                Assert.DoesNotContain(loja, p => (string)p["sku"] == "N002");
                Assert.Contains("Não é possível adicionar um produto sem nome, Ref: N002", Apoio.Log());
            }
        }

        [Fact]
        public void PedidosSaoGravadosComTodosOsCampos()
        {
            // 55 orders with ids 1001 to 1055.
            var pedidos = new JArray(Enumerable.Range(1, 55).Select(i => new JObject { ["id"] = 1000 + i, ["status"] = "processing", ["billing"] = new JObject { ["first_name"] = "Cliente " + i } }));
            var emp = Apoio.Empresa();
            // A new folder for each run keeps files from earlier runs out of the count.
            emp.PastaPedidos = Path.Combine(Path.GetTempPath(), "woosync-pedidos-" + Guid.NewGuid());

            using (Apoio.Loja(new JArray(), pedidos))
            {
                // SalvarPedidos is false by default, so the first call only returns this message.
                Assert.Equal("Parâmetro desabilitado", WooRepositorio.RecebePedidos(emp).Result.Mensagem);

                emp.SalvarPedidos = true;
                var retorno = WooRepositorio.RecebePedidos(emp).Result;

                Assert.True(retorno.Sucesso);
                Assert.Equal(55, retorno.QtdPedidos);
                // One file per order, named by the order id, as the 1055.json read below shows.
                Assert.Equal(55, Directory.GetFiles(emp.PastaPedidos, "*.json").Length);
                var pedido = JObject.Parse(File.ReadAllText(Path.Combine(emp.PastaPedidos, "1055.json")));
                Assert.Equal("Cliente 55", (string)pedido["billing"]["first_name"]);
                Assert.Equal("processing", (string)pedido["status"]);
            }
        }
    }
}
