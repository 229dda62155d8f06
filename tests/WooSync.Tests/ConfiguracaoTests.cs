/*
 * Checks that a company row inserted directly with SQL into the Firebird configuration database
 * comes back through EmpresaRepositorio with the expected mapped values. Also checks the hex
 * colour and decimal text parsing helpers.
 */
using System.Drawing;
using FirebirdSql.Data.FirebirdClient;
using WooSync.Classes;
using WooSync.Repositorio;
using Xunit;

namespace WooSync.Tests
{
    public class ConfiguracaoTests
    {
        [Fact]
        public void EmpresaGravadaComSqlEhLidaPeloRepositorio()
        {
            // Called twice to show that running creation on an existing database does not fail.
            Program.CriaBancoDeDados();
            Program.CriaBancoDeDados();

            using (var con = new FbConnection(Program.ConnectionString()))
            {
                con.Open();
                // Emptying the table first lets Assert.Single see only the row inserted here.
                new FbCommand("DELETE FROM EMPRESA", con).ExecuteNonQuery();
                var cmd = new FbCommand("INSERT INTO EMPRESA (NOME, URL, SGDB, INTERVALO, SYNCPRECOS, SYNCESTOQUES, INTERVALO_PEDIDOS, TIPO_PEDIDOS, QUERY) " +
                                        "VALUES (@nome, @url, @sgdb, @intervalo, 1, 0, 0, 0, @query)", con);
                cmd.Parameters.AddWithValue("@nome", "Loja São João");
                cmd.Parameters.AddWithValue("@url", Apoio.Url);
                // The test expects SGDB 3 to read back as BancosDeDados.PostgreSQL.
                cmd.Parameters.AddWithValue("@sgdb", 3);
                cmd.Parameters.AddWithValue("@intervalo", 15);
                cmd.Parameters.AddWithValue("@query", "select ref from produtos");
                cmd.ExecuteNonQuery();
            }

            var emp = Assert.Single(new EmpresaRepositorio().GetAll());
            Assert.True(emp.Codigo > 0);
            Assert.Equal("Loja São João", emp.Nome);
            Assert.Equal(BancosDeDados.PostgreSQL, emp.BancoDeDados);
            Assert.Equal(15, emp.Interval);
            Assert.True(emp.SyncPrecos);
            Assert.False(emp.SyncEstoque);
            Assert.False(emp.SalvarPedidos);
            // Columns stored as 0 are expected to read back as defaults: SalvarPedidos false,
            // IntervalPedidos 1 and TipoSalvarPedidos JSON. QUERY_IMAGENS is never set, so it
            // reads back as null.
            Assert.Equal(1, emp.IntervalPedidos);
            Assert.Equal(ETipoSalvarPedidos.JSON, emp.TipoSalvarPedidos);
            Assert.Null(emp.QueryImagens);
        }

        [Fact]
        public void CoresDoSistemaVemDoHexadecimal()
        {
            // Colours are compared through ToArgb because Color equality also compares how a
            // colour was named, not just its channels.
            Assert.Equal(Color.FromArgb(0xBC, 0xAC, 0x9B).ToArgb(), SiCoresSistema.corBackErro.ToArgb());
            Assert.Equal(Color.FromArgb(0xFF, 0xFA, 0xFA).ToArgb(), Funcoes.ConverteColorFromHex("#FFFAFA").ToArgb());
        }

        [Theory]
        [InlineData("R$ 12,50", "12.50")]
        [InlineData("1.234,56", "1234.56")]
        [InlineData("1,234.56", "1234.56")]
        [InlineData("-3", "-3")]
        [InlineData("", "0")]
        public void ToDecimalAceitaQualquerSeparador(string texto, string esperado)
        {
            // The expected value is parsed with the invariant culture so the test does not depend
            // on the machine's culture. Either separator order gives 1234.56, "R$ " is dropped,
            // and "" gives 0.
            Assert.Equal(decimal.Parse(esperado, System.Globalization.CultureInfo.InvariantCulture), Funcoes.ToDecimal(texto));
        }
    }
}
