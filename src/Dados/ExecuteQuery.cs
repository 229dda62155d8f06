/*
 * Reads product and image rows from a company's own database and maps them to QueryResult and
 * ImageQueryResult by column name. GetConnection and GetCommand choose the Firebird, SQL Server,
 * MySQL, PostgreSQL or ODBC provider from BancoDeDados; Execute runs Query and ExecuteQueryImagens
 * runs QueryImagens, each opening its own connection and disposing connection, command and reader
 * before returning. Only 'ref' is required; other recognised columns may be absent and then leave
 * their property at its default. An unrecognised BancoDeDados yields a null connection, so both
 * methods return an empty list instead of failing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient;
using MySql.Data.MySqlClient;
using Npgsql;
using QuameRa.Common.Extensions;
using QuameRa.Forms.Base.Extensions;
using WooSync.Classes;

namespace WooSync.Dados
{
    public static class ExecuteQuery
    {
        /// <summary>
        /// Returns one QueryResult per row in the order the reader yields them, duplicate refs
        /// included; nothing here sorts or merges rows. Connection and query errors from the
        /// provider propagate to the caller.
        /// </summary>
        public static List<QueryResult> Execute(Empresa emp)
        {
            var retorno = new List<QueryResult>();

            using (var con = GetConnection(emp))
            {
                if (con != null)
                {
                    con.Open();

                    // Passing the same Empresa makes the command's provider match the
                    // connection's; the command is created unbound and only attached to the open
                    // connection on the next line.
                    using (var cmd = GetCommand(emp, emp.Query))
                    {
                        if (cmd != null)
                        {
                            cmd.Connection = con;
                            using (var reader = cmd.ExecuteReader())
                            {
                                // Obtem as colunas
                                var colunas = reader.GetSchemaTable().Select();

                                // 'ref' é obrigatório
                                if (colunas.Any(x => x["ColumnName"].ToString() == "ref"))
                                {
                                    // Column names are compared with ==, which is case-sensitive,
                                    // so a column returned as REF or Ref fails the required check
                                    // above and the method throws; the query must yield its column
                                    // names in lower case.
                                    while (reader.Read())
                                    {
                                        var q = new QueryResult();

                                        // Always true here, since the check before the loop
                                        // already passed. A NULL ref reads as DBNull, whose
                                        // ToString() is the empty string, so such a row gets Ref =
                                        // "" rather than null.
                                        if (colunas.Any(x => x["ColumnName"].ToString() == "ref"))
                                        {
                                            q.Ref = reader["ref"].ToString();
                                        }

                                        // nome, descricao and categoria stay null when their
                                        // column is absent and become "" when it is present but
                                        // NULL.
                                        if (colunas.Any(x => x["ColumnName"].ToString() == "nome"))
                                        {
                                            q.Nome = reader["nome"].ToString();
                                        }

                                        if (colunas.Any(x => x["ColumnName"].ToString() == "descricao"))
                                        {
                                            q.Descricao = reader["descricao"].ToString();
                                        }

                                        // A null or blank price becomes zero. Otherwise a
                                        // parse in the machine's culture, without group
                                        // separators, is tried first, and Funcoes.ToDecimal is
                                        // the fallback for text it cannot parse, so "12.50" on a
                                        // culture grouping with '.' is not read as 1250.
                                        if (colunas.Any(x => x["ColumnName"].ToString() == "valor"))
                                        {
                                            // The ?. never triggers for SQL NULL because the
                                            // indexer returns DBNull.Value, whose text is empty,
                                            // so NULL lands in the zero branch. On a culture with
                                            // ',' as decimal mark, "12,5" parses to 12.5 here,
                                            // while "1.234,5" fails TryParse and goes to the
                                            // fallback.
                                            var valor = reader["valor"]?.ToString();
                                            if (!String.IsNullOrWhiteSpace(valor))
                                            {
                                                if (decimal.TryParse(valor, NumberStyles.Float, CultureInfo.CurrentCulture, out decimal d))
                                                {
                                                    q.Valor = d;
                                                }
                                                else
                                                {
                                                    // The fallback re-reads the column instead of
                                                    // reusing valor; the text is the same, and what
                                                    // Funcoes.ToDecimal does with it decides the price.
                                                    q.Valor = Funcoes.ToDecimal(reader["valor"].ToString());
                                                }
                                            }
                                            else
                                            {
                                                q.Valor = decimal.Zero;
                                            }
                                        }

                                        // Parsed like valor. When the column is absent
                                        // ValorPromocao keeps its default of 0, the same value
                                        // NULL or blank text gives, so callers cannot tell the two
                                        // apart.
                                        if (colunas.Any(x => x["ColumnName"].ToString() == "valor_promocao"))
                                        {
                                            var valorPromocional = reader["valor_promocao"]?.ToString();
                                            if (!String.IsNullOrWhiteSpace(valorPromocional))
                                            {
                                                if (decimal.TryParse(valorPromocional, NumberStyles.Float, CultureInfo.CurrentCulture, out decimal d))
                                                {
                                                    q.ValorPromocao = d;
                                                }
                                                else
                                                {
                                                    q.ValorPromocao = Funcoes.ToDecimal(reader["valor_promocao"].ToString());
                                                }
                                            }
                                            else
                                            {
                                                q.ValorPromocao = decimal.Zero;
                                            }
                                        }

                                        // Same parsing rules as 'valor'.
                                        if (colunas.Any(x => x["ColumnName"].ToString() == "saldo"))
                                        {
                                            var saldo = reader["saldo"]?.ToString();
                                            if (!String.IsNullOrWhiteSpace(saldo))
                                            {
                                                if (decimal.TryParse(saldo, NumberStyles.Float, CultureInfo.CurrentCulture, out decimal d))
                                                {
                                                    // Negative values are stored as read; the Saldo
                                                    // getter reports them as 0.
                                                    q.Saldo = d;
                                                }
                                                else
                                                {
                                                    q.Saldo = Funcoes.ToDecimal(reader["saldo"].ToString());
                                                }
                                            }
                                            else
                                            {
                                                q.Saldo = decimal.Zero;
                                            }
                                        }

                                        if (colunas.Any(x => x["ColumnName"].ToString() == "categoria"))
                                        {
                                            // Kept as raw text; the Categorias property splits it
                                            // on commas.
                                            q.Categoria = reader["categoria"].ToString();
                                        }

                                        retorno.Add(q);
                                    }
                                }
                                else
                                {
                                    // Raised before any row is read, so a query without a ref
                                    // column fails even when it returns no rows.
                                    throw new Exception("Coluna 'ref' não informada");
                                }
                            }
                        }
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Same connection, command and ref rules as Execute, run with QueryImagens. The image
        /// columns are read in the order img_blob, img_hex, img_b64, img_file, and each that yields
        /// bytes overwrites Image_Blob, so the last successful one wins; a row with both img_blob
        /// and an existing img_file keeps the file's bytes. With no image column present Image_Blob
        /// stays null.
        /// </summary>
        public static List<ImageQueryResult> ExecuteQueryImagens(Empresa emp)
        {
            var retorno = new List<ImageQueryResult>();

            using (var con = GetConnection(emp))
            {
                if (con != null)
                {
                    con.Open();

                    using (var cmd = GetCommand(emp, emp.QueryImagens))
                    {
                        if (cmd != null)
                        {
                            cmd.Connection = con;
                            using (var reader = cmd.ExecuteReader())
                            {
                                // Obtem as colunas
                                var colunas = reader.GetSchemaTable().Select();

                                // 'ref' é obrigatório
                                if (colunas.Any(x => x["ColumnName"].ToString() == "ref"))
                                {
                                    while (reader.Read())
                                    {
                                        var q = new ImageQueryResult();

                                        if (colunas.Any(x => x["ColumnName"].ToString() == "ref"))
                                        {
                                            q.Ref = reader["ref"].ToString();
                                        }

                                        if (colunas.Any(x => x["ColumnName"].ToString() == "img_blob"))
                                        {
                                            // A NULL blob becomes a zero-length array rather than
                                            // null, so BlobLen reports 0 for it. A non-NULL value
                                            // is cast straight to byte[], so the column must come
                                            // back as binary.
                                            q.Image_Blob = reader["img_blob"] != null && reader["img_blob"] != DBNull.Value ? (byte[])reader["img_blob"] : new byte[] { };
                                        }

                                        if (colunas.Any(x => x["ColumnName"].ToString() == "img_hex"))
                                        {
                                            var img = reader["img_hex"]?.ToString();
                                            if (!String.IsNullOrWhiteSpace(img))
                                            {
                                                // Only a lower-case "0x" prefix is stripped, so
                                                // "0xA1B2" and "A1B2" become the same hex text,
                                                // while an "0X" prefix is left in place.
                                                var hex = img.StartsWith("0x") ? img.Substring(2) : img;
                                                var b64 = hex.HexString2B64String();

                                                // Hex text whose conversion fails IsBase64String is
                                                // skipped without error, leaving any img_blob bytes
                                                // in place.
                                                if (b64.IsBase64String())
                                                {
                                                    // The decoded image is disposed right after ToBytes,
                                                    // so Image_Blob holds what ToBytes returns for it.
                                                    using (var imagem = b64.Base64ToImage())
                                                        q.Image_Blob = imagem.ToBytes();
                                                }
                                            }
                                        }

                                        if (colunas.Any(x => x["ColumnName"].ToString() == "img_b64"))
                                        {
                                            var img = reader["img_b64"]?.ToString();
                                            if (!String.IsNullOrWhiteSpace(img))
                                            {
                                                // Same check as the hex path: text failing
                                                // IsBase64String leaves the earlier value untouched.
                                                if (img.IsBase64String())
                                                {
                                                    using (var imagem = img.Base64ToImage())
                                                        q.Image_Blob = imagem.ToBytes();
                                                }
                                            }
                                        }

                                        if (colunas.Any(x => x["ColumnName"].ToString() == "img_file"))
                                        {
                                            var img = reader["img_file"]?.ToString();
                                            if (!String.IsNullOrWhiteSpace(img))
                                            {
                                                // The path is read on the machine running this
                                                // program; a relative path resolves against its
                                                // current directory, and a missing file leaves the
                                                // earlier value.
                                                if (System.IO.File.Exists(img))
                                                {
                                                    q.Image_Blob = System.IO.File.ReadAllBytes(img);
                                                }
                                            }
                                        }

                                        retorno.Add(q);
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
            }

            return retorno;
        }

        /// <summary>
        /// Builds a new, unopened connection for the selected provider by interpolating the Empresa
        /// fields into a connection string; the caller opens and disposes it. Returns null for any
        /// other BancoDeDados value.
        /// </summary>
        public static IDbConnection GetConnection(Empresa emp)
        {
            IDbConnection retorno = null;

            if (emp.BancoDeDados == BancosDeDados.FireBird)
            {
                // Firebird takes host and port as separate keys, with pooling up to 50 connections
                // and a 15-second connection lifetime fixed here.
                retorno = new FbConnection($@"User={emp.DbUser};" +
                                            $@"Password={emp.DbSenha};" +
                                            $@"Database={emp.DbDataBase};" +
                                            $@"DataSource={emp.DbHost};" +
                                            $@"Port={emp.DbPorta};" +
                                            $@"Dialect=3;" +
                                            $@"Charset=NONE;" +
                                            $@"Role=;" +
                                            $@"Connection lifetime=15;" +
                                            $@"Pooling=true;" +
                                            $@"MinPoolSize=0;" +
                                            $@"MaxPoolSize=50;" +
                                            $@"Packet Size=8192;" +
                                            $@"ServerType=0;");
            }
            else if (emp.BancoDeDados == BancosDeDados.SQLServer)
            {
                // SQL Server receives host and port joined as "host,port": DbHost db01 and DbPorta
                // 1433 give Server=db01,1433.
                retorno = new SqlConnection($@"Server={emp.DbHost},{emp.DbPorta};Database={emp.DbDataBase};User Id={emp.DbUser};Password={emp.DbSenha};");
            }
            else if (emp.BancoDeDados == BancosDeDados.MySQL)
            {
                retorno = new MySqlConnection($@"Server={emp.DbHost};Port={emp.DbPorta};Database={emp.DbDataBase};Uid={emp.DbUser};Pwd={emp.DbSenha};");
            }
            else if (emp.BancoDeDados == BancosDeDados.PostgreSQL)
            {
                retorno = new NpgsqlConnection($@"Server={emp.DbHost};Port={emp.DbPorta};Database={emp.DbDataBase};User Id={emp.DbUser};Password={emp.DbSenha};");
            }
            else if (emp.BancoDeDados == BancosDeDados.ODBC)
            {
                // ODBC uses DbHost as the DSN name; the other Db fields are not used for this
                // provider.
                retorno = new OdbcConnection($"DSN={emp.DbHost}");
            }

            return retorno;
        }

        /// <summary>
        /// Same provider choice as GetConnection, so passing the same Empresa to both yields
        /// matching types; the command has only its text set, and it is null for an unrecognised
        /// value.
        /// </summary>
        public static IDbCommand GetCommand(Empresa emp, String query)
        {
            IDbCommand retorno = null;

            if (emp.BancoDeDados == BancosDeDados.FireBird)
            {
                retorno = new FbCommand(query);
            }
            else if (emp.BancoDeDados == BancosDeDados.SQLServer)
            {
                retorno = new SqlCommand(query);
            }
            else if (emp.BancoDeDados == BancosDeDados.MySQL)
            {
                retorno = new MySqlCommand(query);
            }
            else if (emp.BancoDeDados == BancosDeDados.PostgreSQL)
            {
                retorno = new NpgsqlCommand(query);
            }
            else if (emp.BancoDeDados == BancosDeDados.ODBC)
            {
                retorno = new OdbcCommand(query);
            }

            return retorno;
        }
    }

    /// <summary>
    /// One product row as Execute maps it from the query's columns.
    /// </summary>
    public class QueryResult
    {
        public string Ref { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorPromocao { get; set; }
        private decimal saldo;
        public decimal Saldo {
            // Reads clamp at zero: a stored -3 reads as 0 while 7 reads as 7; the field keeps the
            // original value.
            get => saldo < 0 ? 0 : saldo;
            set => saldo = value;
        }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public string Categoria { get; set; } //id,id,
        /// <summary>
        /// Null when Categoria is null. "12,15" gives ["12","15"], and a trailing comma as in
        /// "12,15," adds an empty third entry; spaces are not trimmed.
        /// </summary>
        public string[] Categorias => this.Categoria?.Split(',');

        [Browsable(false)]
        public bool Processado { get; set; } = false;
    }

    /// <summary>
    /// One image row from ExecuteQueryImagens: the product ref and the bytes chosen from the image
    /// columns.
    /// </summary>
    public class ImageQueryResult
    {
        public string Ref { get; set; }
        [Browsable(false)]
        public byte[] Image_Blob { get; set; }
        public long BlobLen
        {
            get
            {
                // -1 when Image_Blob is null (no image column gave bytes), 0 for a NULL img_blob,
                // otherwise the byte count.
                return this.Image_Blob?.Length ?? -1;
            }
        }
        /// <summary>
        /// Built from Image_Blob through ToImage on every read; nothing is cached.
        /// </summary>
        public System.Drawing.Image img => this.Image_Blob.ToImage();

        [Browsable(false)]
        public bool Processado { get; set; } = false;
    }

}
