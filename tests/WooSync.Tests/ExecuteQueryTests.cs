/*
 * Runs the product query against each supported engine and checks how ExecuteQuery.Execute turns
 * raw column values into QueryResult fields: decimal text in either notation, NULL and blank
 * values, negative balances and comma-separated categories. Also checks that parsing does not
 * depend on the current culture, and that a query with no ref column is rejected with a fixed
 * message.
 */
using System;
using System.Globalization;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using WooSync.Classes;
using WooSync.Dados;
using Xunit;

namespace WooSync.Tests
{
    public class ExecuteQueryTests
    {
        /// <summary>
        /// A products table on the engine: a price as text with a decimal comma, NULL and blank
        /// values, a negative balance and a category list ending in a comma. Firebird gets quoted
        /// lowercase columns, so that the names read back as the query's columns.
        /// </summary>
        private static Empresa EmpresaComProdutos(BancosDeDados banco)
        {
            var emp = Apoio.Empresa(banco);
            if (banco == BancosDeDados.FireBird)
                FbConnection.CreateDatabase(ExecuteQuery.GetConnection(emp).ConnectionString, overwrite: true);
            // Only Firebird gets quoted names, which keep them lowercase instead of being folded
            // to upper case.
            var q = banco == BancosDeDados.FireBird ? "\"" : "";
            Apoio.Sql(emp, "drop table produtos_motor;" +
                $"create table produtos_motor ({q}ref{q} varchar(20), {q}nome{q} varchar(50), {q}descricao{q} varchar(100), {q}valor{q} varchar(20), " +
                $"{q}valor_promocao{q} numeric(10,2), {q}saldo{q} numeric(10,2), {q}categoria{q} varchar(50));" +
                "insert into produtos_motor values ('A1', 'Um', 'Desc', '1.234,56', 5, -3, 'x,y,');" +
                "insert into produtos_motor values ('A2', 'Dois', null, null, null, 2, null);" +
                "insert into produtos_motor values ('A3', 'Tres', null, '', 0, 0, null);" +
                "insert into produtos_motor values ('A4', 'Quatro', null, 'R$ 7,90', null, 1.5, null)");
            emp.Query = "select * from produtos_motor";
            return emp;
        }

        [Theory]
        [InlineData(BancosDeDados.FireBird)]
        [InlineData(BancosDeDados.MySQL)]
        [InlineData(BancosDeDados.PostgreSQL)]
        [InlineData(BancosDeDados.ODBC)]
        public void ExecuteLeAQueryDeCadaBanco(BancosDeDados banco)
        {
            // The query has no ORDER BY, so rows are sorted here to make the comparisons by
            // position stable.
            var linhas = ExecuteQuery.Execute(EmpresaComProdutos(banco)).OrderBy(l => l.Ref).ToList();

            Assert.Equal(new[] { "A1", "A2", "A3", "A4" }, linhas.Select(l => l.Ref));
            Assert.Equal(new[] { "Um", "Dois", "Tres", "Quatro" }, linhas.Select(l => l.Nome));
            Assert.Equal("Desc", linhas[0].Descricao);
            // '1.234,56' gives 1234.56, NULL and '' give 0, and 'R$ 7,90' gives 7.90.
            Assert.Equal(new[] { 1234.56m, 0m, 0m, 7.90m }, linhas.Select(l => l.Valor));
            Assert.Equal(new[] { 5m, 0m, 0m, 0m }, linhas.Select(l => l.ValorPromocao));
            // A1's stored balance of -3 is expected to read as 0.
            Assert.Equal(new[] { 0m, 2m, 0m, 1.5m }, linhas.Select(l => l.Saldo));
            // The trailing comma in 'x,y,' leaves a third, empty entry.
            Assert.Equal(new[] { "x", "y", "" }, linhas[0].Categorias);
        }

        [Fact]
        public void TextoComPontoDecimalNaoViraMilharNaCulturaPtBr()
        {
            var emp = Apoio.Empresa();
            emp.Query = "select 'B1' as ref, '12.50' as valor, '9.90' as valor_promocao, '3.5' as saldo";
            var cultura = CultureInfo.CurrentCulture;
            // In pt-BR the dot separates thousands, so a culture-bound parse would turn "12.50"
            // into 1250. The culture is restored in finally so later tests are unaffected.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                var linha = ExecuteQuery.Execute(emp).Single();
                Assert.Equal(new[] { 12.50m, 9.90m, 3.5m }, new[] { linha.Valor, linha.ValorPromocao, linha.Saldo });
            }
            finally { CultureInfo.CurrentCulture = cultura; }
        }

        [Fact]
        public void QuerySemRefEhRecusada()
        {
            var emp = EmpresaComProdutos(BancosDeDados.PostgreSQL);
            emp.Query = "select nome, valor from produtos_motor";

            // Assert.Throws requires the exact Exception type, not a subclass, along with the
            // exact message.
            Assert.Equal("Coluna 'ref' não informada", Assert.Throws<Exception>(() => ExecuteQuery.Execute(emp)).Message);
        }
    }
}
