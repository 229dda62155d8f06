/*
 * Maps the properties of Classes.Empresa onto the columns of the Firebird table EMPRESA and
 * supplies the script that builds that table. The constructor gives the base repository a database
 * built from Program.ConnectionString(), the table name, the key and one column binding per
 * property. DDL returns the schema as an ordered list: the generator first, then the table, its
 * key and its insert trigger, then one ALTER TABLE per column added after the original CREATE
 * TABLE.
 */
using FirebirdSql.Data.FirebirdClient;
using FbDataBase;
using System.Linq.Expressions;
using System;

namespace WooSync.Repositorio
{
    /// <summary>
    /// Each instance opens its own FbDataBase over the connection string that
    /// Program.ConnectionString() returns when the constructor runs.
    /// </summary>
    public class EmpresaRepositorio : FbRepositorio<Classes.Empresa>
    {

        public EmpresaRepositorio() :
            base(new FbDataBase.FbDataBase(Program.ConnectionString()), "EMPRESA")
        {
            // CODIGO is the key, registered as not auto-incremented; within this file, only the
            // EMPRESA_BI trigger in DDL can fill it, and only when an insert leaves it null.
            AddPrimaryKey(x => x.Codigo, FbPrimaryKeyType.NoAutoIncrement);
            // Each column named below must exist in EMPRESA: it is created either by the CREATE
            // TABLE or by one of the later ALTER TABLE statements in DDL.
            AddField(x => x.Codigo, "CODIGO", FbDbType.Integer);
            AddField(x => x.Nome, "NOME", FbDbType.VarChar);
            AddField(x => x.Login, "LOGIN", FbDbType.VarChar);
            AddField(x => x.Senha, "SENHA", FbDbType.VarChar);
            AddField(x => x.Url, "URL", FbDbType.VarChar);
            AddField(x => x.SenhaSync, "SENHASYNC", FbDbType.VarChar);
            // Boolean properties are mapped with FbDbType.Boolean, while DDL declares their
            // columns as SMALLINT.
            AddField(x => x.IniciarMinimizado, "MINIMIZADO", FbDbType.Boolean);
            AddField(x => x.ProcessarAoAbrir, "STARTPROCESS", FbDbType.Boolean);
            // INTERVALO, and INTERVALO_PEDIDOS below, are NUMERIC(9) with no decimal places in
            // DDL, so they hold whole numbers.
            AddField(x => x.Interval, "INTERVALO", FbDbType.Numeric);
            AddField(x => x.BancoDeDados, "SGDB", FbDbType.Integer);
            AddField(x => x.DbHost, "DBHOST", FbDbType.VarChar);
            AddField(x => x.DbPorta, "DBPORTA", FbDbType.Integer);
            AddField(x => x.DbUser, "DBUSER", FbDbType.VarChar);
            AddField(x => x.DbSenha, "DBSENHA", FbDbType.VarChar);
            AddField(x => x.DbDataBase, "DBDATABASE", FbDbType.VarChar);
            AddField(x => x.Query, "QUERY", FbDbType.VarChar);
            AddField(x => x.LogVerboso, "LOGVERBOSO", FbDbType.Boolean);
            AddField(x => x.SyncPrecos, "SYNCPRECOS", FbDbType.Boolean);
            AddField(x => x.SyncEstoque, "SYNCESTOQUES", FbDbType.Boolean);
            AddField(x => x.CadastrarProdutos, "CADASTRAR_PRODUTOS", FbDbType.Boolean);
            AddField(x => x.AutenticacaoHeader, "AUT_HEADER", FbDbType.Boolean);
            AddField(x => x.ZerarEstoqueAusente, "ZERAR_ESTOQUE_AUSENTE", FbDbType.Boolean);
            AddField(x => x.CacheProdutos, "CACHE_PRODUTOS", FbDbType.Integer);
            AddField(x => x.RedimensionarImagens, "REDIMENSIONAR_IMAGENS", FbDbType.Boolean);
            AddField(x => x.ImagemWidth, "IMAGEM_WIDTH", FbDbType.Integer);
            AddField(x => x.ImagemHeight, "IMAGEM_HEIGHT", FbDbType.Integer);
            AddField(x => x.QueryImagens, "QUERY_IMAGENS", FbDbType.VarChar);
            AddField(x => x.SalvarPedidos, "SALVAR_PEDIDOS", FbDbType.Boolean);
            AddField(x => x.PastaPedidos, "PASTA_PEDIDOS", FbDbType.VarChar);
            AddField(x => x.IntervalPedidos, "INTERVALO_PEDIDOS", FbDbType.Numeric);
            AddField(x => x.TipoSalvarPedidos, "TIPO_PEDIDOS", FbDbType.Integer);
        }
        
        /// <summary>
        /// Each statement depends on earlier ones: the trigger reads GEN_EMPRESA_ID, and the key,
        /// trigger and ALTER TABLE statements need the table to exist.
        /// </summary>
        public static string[] DDL()
        {
            // Columns after QUERY, from DBDATABASE through PASTA_PEDIDOS, are added one per ALTER
            // TABLE statement, so a new column goes in as a further statement at the end of this
            // list.
            return new string[]{
                    "CREATE GENERATOR GEN_EMPRESA_ID;",
                    "CREATE TABLE EMPRESA (\r\n    CODIGO      INTEGER NOT NULL,\r\n    NOME        VARCHAR(256),\r\n    LOGIN        VARCHAR(256),\r\n    SENHA        VARCHAR(256),\r\n    URL        VARCHAR(256),\r\n    SENHASYNC        VARCHAR(256),\r\nMINIMIZADO        SMALLINT,\r\nSTARTPROCESS        SMALLINT,\r\nINTERVALO        NUMERIC(9),\r\nSGDB            INTEGER,\r\nDBHOST          VARCHAR(256),\r\nDBPORTA         INTEGER,\r\nDBUSER           VARCHAR(256),\r\nDBSENHA          VARCHAR(256),\r\nQUERY          VARCHAR(10240)\r\n);",
                    "ALTER TABLE EMPRESA ADD CONSTRAINT PK_EMPRESA PRIMARY KEY (CODIGO);",
                    "CREATE OR ALTER TRIGGER EMPRESA_BI FOR EMPRESA\r\nACTIVE BEFORE INSERT POSITION 0\r\nas\r\nbegin\r\n  if (new.codigo is null) then\r\n    new.codigo = gen_id(gen_empresa_id,1);\r\nend",
                    "ALTER TABLE EMPRESA\r\nADD DBDATABASE VARCHAR(100);",
                    "ALTER TABLE EMPRESA\r\nADD LOGVERBOSO SMALLINT;",
                    "ALTER TABLE EMPRESA\r\nADD SYNCPRECOS SMALLINT;",
                    "ALTER TABLE EMPRESA\r\nADD SYNCESTOQUES SMALLINT;",
                    "ALTER TABLE EMPRESA\r\nADD CADASTRAR_PRODUTOS SMALLINT;",
                    "ALTER TABLE EMPRESA\r\nADD AUT_HEADER SMALLINT;",
                    "ALTER TABLE EMPRESA\r\nADD ZERAR_ESTOQUE_AUSENTE SMALLINT;",
                    "ALTER TABLE EMPRESA\r\nADD CACHE_PRODUTOS INTEGER;",
                    "ALTER TABLE EMPRESA\r\nADD REDIMENSIONAR_IMAGENS SMALLINT;",
                    "ALTER TABLE EMPRESA\r\nADD IMAGEM_WIDTH INTEGER;",
                    "ALTER TABLE EMPRESA\r\nADD IMAGEM_HEIGHT INTEGER;",
                    "ALTER TABLE EMPRESA\r\nADD QUERY_IMAGENS VARCHAR(10240);",
                    "ALTER TABLE EMPRESA\r\nADD SALVAR_PEDIDOS SMALLINT;",
                    "ALTER TABLE EMPRESA\r\nADD INTERVALO_PEDIDOS NUMERIC(9);",
                    "ALTER TABLE EMPRESA\r\nADD TIPO_PEDIDOS INTEGER;",
                    "ALTER TABLE EMPRESA\r\nADD PASTA_PEDIDOS VARCHAR(255);"
                };
        }
    }
}
