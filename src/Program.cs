using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using WooSync.Classes;
using WooSync.Dados;
using WooSync.Repositorio;

namespace WooSync
{
    /// <summary>
    /// Creates the settings database, then keeps every company's store in step with its own
    /// database: product passes every Interval minutes, orders every IntervalPedidos minutes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Store addresses licensed for the full version.
        /// </summary>
        public static string[] licence = new string[0];

        /// <summary>
        /// Free-version limit of records per pass; zero means no limit.
        /// </summary>
        public static int Limite;

        /// <summary>
        /// Where ProcessarImagens writes the pictures before uploading them.
        /// </summary>
        public static DirectoryInfo dirTempImage = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "WooSync"));

        public static string ConnectionString()
        {
            return ConfigurationManager.ConnectionStrings["WooSync"].ConnectionString;
        }

        static void Main()
        {
            CriaBancoDeDados();

            var empresas = new EmpresaRepositorio().GetAll();
            if (empresas.Count == 0)
            {
                Console.WriteLine("Nenhuma empresa cadastrada.");
                return;
            }

            using (new Timer(_ => ImprimeLog(), null, 0, 1000))
            {
                var proximosProdutos = new Dictionary<Empresa, DateTime>();
                var proximosPedidos = new Dictionary<Empresa, DateTime>();

                foreach (var emp in empresas)
                {
                    Executa(emp, () => "WooCommerce " + WooRepositorio.TestaConexao(emp).Result.environment?.version);
                    proximosProdutos[emp] = emp.ProcessarAoAbrir ? DateTime.Now : DateTime.Now.AddMinutes(Math.Max(emp.Interval, 1));
                    proximosPedidos[emp] = DateTime.Now.AddMinutes(emp.IntervalPedidos);
                }

                while (true)
                {
                    foreach (var emp in empresas)
                    {
                        if (DateTime.Now >= proximosProdutos[emp])
                        {
                            Executa(emp, () => ProcessaProdutos(emp));
                            proximosProdutos[emp] = DateTime.Now.AddMinutes(Math.Max(emp.Interval, 1));
                        }

                        if (emp.SalvarPedidos && DateTime.Now >= proximosPedidos[emp])
                        {
                            Executa(emp, () => WooRepositorio.RecebePedidos(emp).Result.Mensagem);
                            proximosPedidos[emp] = DateTime.Now.AddMinutes(emp.IntervalPedidos);
                        }
                    }

                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Creates the settings database when it does not exist and runs EmpresaRepositorio.DDL()
        /// in order, skipping the statements whose objects already exist.
        /// </summary>
        public static void CriaBancoDeDados()
        {
            try
            {
                using (var con = new FbConnection(ConnectionString())) con.Open();
            }
            catch (FbException ex) when (ex.ErrorCode == 335544344) // isc_io_error: no such file
            {
                FbConnection.CreateDatabase(ConnectionString());
            }

            using (var con = new FbConnection(ConnectionString()))
            {
                con.Open();
                foreach (var ddl in EmpresaRepositorio.DDL())
                {
                    try
                    {
                        using (var cmd = new FbCommand(ddl, con)) cmd.ExecuteNonQuery();
                    }
                    catch (FbException ex) when (ex.Errors.Any(e => jaAplicado.Contains(e.Number)))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Firebird errors that tell a DDL statement was applied before: sequence, table or index
        /// already exists, and a column already in the table (unique key of RDB$RELATION_FIELDS).
        /// </summary>
        static readonly int[] jaAplicado = { 336068862, 336068740, 336068859, 335544665 };

        static string ProcessaProdutos(Empresa emp)
        {
            var cancel = false;
            WooRepositorio.AtualizaProdutos(emp, ExecuteQuery.Execute(emp), ref cancel);
            if (!string.IsNullOrWhiteSpace(emp.QueryImagens)) WooRepositorio.ProcessarImagens(emp);
            return null;
        }

        /// <summary>
        /// Runs one pass, then prints its log and the message it returns, or its errors.
        /// </summary>
        static void Executa(Empresa emp, Func<string> passo)
        {
            try
            {
                var mensagem = passo();
                ImprimeLog();
                if (mensagem != null) Console.WriteLine(emp.Nome + ": " + mensagem);
            }
            catch (Exception ex)
            {
                ImprimeLog();
                foreach (var e in ex is AggregateException a ? a.Flatten().InnerExceptions : (IEnumerable<Exception>)new[] { ex })
                    Console.WriteLine(emp.Nome + ": Erro, " + e.Message);
            }
        }

        static void ImprimeLog()
        {
            while (WooRepositorio.log.TryDequeue(out var linha)) Console.Write(linha);
        }
    }
}
