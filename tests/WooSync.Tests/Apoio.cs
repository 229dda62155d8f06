/*
 * Shared helpers for the tests. Loja starts an HTTP server on port 8095 seeded with products,
 * orders and categories. Empresa builds a company whose Url and "ck"/"cs" credentials point at
 * that server and whose database settings fit the chosen engine. Sql prepares tables, Get and Sku
 * read back what the store holds, and Log drains the repository's static log queue. Tests call Log
 * once before acting to throw away lines left by earlier tests, then call it again to inspect only
 * what the action wrote.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using WooStore;
using WooSync.Classes;
using WooSync.Dados;
using Xunit;

// WooRepositorio keeps static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WooSync.Tests
{
    /// <summary>
    /// The store stand-in on the port the tests' App.config names for uploads, companies on the
    /// engines .ci/services starts, and reads of the store's state.
    /// </summary>
    static class Apoio
    {
        public const string Url = "http://127.0.0.1:8095/wp-json/wc/v3/";

        public static Loja Loja(JArray produtos, JArray pedidos = null, JArray categorias = null)
        {
            // The three arrays go in as one JSON document keyed products, orders and categories,
            // and a null argument becomes a JSON null. The server is started before it is
            // returned, and callers dispose it through using.
            var loja = new Loja(8095, "ck", "cs", new JObject { ["products"] = produtos, ["orders"] = pedidos, ["categories"] = categorias }.ToString());
            loja.Start();
            return loja;
        }

        public static JObject Produto(int id, string sku, string preco = "10.00", int estoque = 5, string tipo = "simple")
        {
            // Every product manages stock and takes its name from the SKU; for example,
            // Produto(101, "P001") gives name "Produto P001", regular_price "10.00" and
            // stock_quantity 5.
            return new JObject { ["id"] = id, ["name"] = "Produto " + sku, ["sku"] = sku, ["type"] = tipo, ["regular_price"] = preco, ["manage_stock"] = true, ["stock_quantity"] = estoque };
        }

        public static Empresa Empresa(BancosDeDados banco = BancosDeDados.PostgreSQL)
        {
            var emp = new Empresa
            {
                Nome = "Teste", Url = Url, Login = "ck", Senha = "cs", AutenticacaoHeader = true,
                BancoDeDados = banco, DbHost = "127.0.0.1", DbUser = "woosync", DbSenha = "woosync", DbDataBase = "woosync",
                SyncPrecos = true, SyncEstoque = true
            };
            // Firebird replaces the shared woosync credentials and uses a database file path. ODBC
            // sets no port and puts the same name in DbHost instead of an address.
            if (banco == BancosDeDados.FireBird)
            {
                emp.DbPorta = 3050;
                emp.DbUser = "SYSDBA";
                emp.DbSenha = "masterkey";
                emp.DbDataBase = "/var/lib/firebird/3.0/data/empresa-testes.fdb";
            }
            else if (banco == BancosDeDados.MySQL) emp.DbPorta = 3306;
            else if (banco == BancosDeDados.PostgreSQL) emp.DbPorta = 5432;
            else if (banco == BancosDeDados.ODBC) emp.DbHost = "woosync";
            return emp;
        }

        /// <summary>
        /// Runs the statements, split on ';', on the company's database; a failing DROP is
        /// ignored.
        /// </summary>
        public static void Sql(Empresa emp, string sql)
        {
            using (var con = ExecuteQuery.GetConnection(emp))
            {
                con.Open();
                // Splitting on ';' means no statement may hold a literal semicolon, and blank
                // pieces, such as the one after a trailing ';', are skipped.
                foreach (var comando in sql.Split(';').Where(c => !string.IsNullOrWhiteSpace(c)))
                {
                    using (var cmd = ExecuteQuery.GetCommand(emp, comando))
                    {
                        // Every statement runs on this one open connection, in order.
                        cmd.Connection = con;
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception) when (comando.Trim().StartsWith("drop", StringComparison.OrdinalIgnoreCase))
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every item of a list endpoint of the store, read as curl would.
        /// </summary>
        public static JArray Get(string endpoint)
        {
            using (var client = new HttpClient())
            {
                // Basic authentication with the same "ck:cs" pair the server was started with.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("ck:cs")));
                // A single request with per_page=100, which covers the lists these tests create
                // (at most 55 items).
                return JArray.Parse(client.GetStringAsync(Url + endpoint + "?per_page=100").Result);
            }
        }

        public static JObject Sku(this JArray itens, string sku)
        {
            // Single throws when no item or more than one item carries the SKU, so each lookup
            // also checks that the SKU is unique.
            return itens.Children<JObject>().Single(x => (string)x["sku"] == sku);
        }

        public static string Log()
        {
            var texto = new StringBuilder();
            while (Repositorio.WooRepositorio.log.TryDequeue(out var linha)) texto.Append(linha);
            return texto.ToString();
        }
    }
}
