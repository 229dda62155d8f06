/*
 * Holds one company's configuration as plain settable properties with no validation. ExecuteQuery
 * reads BancoDeDados, the Db fields, Query and QueryImagens from it to reach the company's
 * database and run its product and image queries. IntervalPedidos is the only property with logic.
 */
using System;

namespace WooSync.Classes
{
    public class Empresa
    {
        public int Codigo { get; set; }
        public String Nome { get; set; }
        public String Url { get; set; }
        public String Login { get; set; }
        public String Senha { get; set; }
        public String SenhaSync { get; set; }
        public Boolean IniciarMinimizado { get; set; }
        public Int32 Interval { get; set; }
        public Int32 CacheProdutos { get; set; }
        public Boolean ProcessarAoAbrir { get; set; }
        /// <summary>
        /// Selects the provider in GetConnection and GetCommand; a value matching none of the five
        /// they check makes both return null.
        /// </summary>
        public BancosDeDados BancoDeDados { get; set; }
        public String DbUser { get; set; }
        public String DbSenha { get; set; }
        public Int32 DbPorta { get; set; }
        public String DbHost { get; set; }
        public String Query { get; set; }
        public String DbDataBase { get; set; }        
        public Boolean LogVerboso { get; set; }        
        public Boolean SyncPrecos { get; set; }        
        public Boolean SyncEstoque { get; set; }  
        public Boolean CadastrarProdutos { get; set; } 
        public Boolean AutenticacaoHeader { get; set; }
        public Boolean ZerarEstoqueAusente { get; set; }
        public String QueryImagens { get; set; }
        public Int32 ImagemWidth { get; set; }
        public Int32 ImagemHeight { get; set; }
        public Boolean RedimensionarImagens { get; set; }
        public Boolean SalvarPedidos { get; set; }
        public String PastaPedidos { get; set; }
        /// <summary>
        /// Backing field for IntervalPedidos; it keeps whatever was assigned, including zero or
        /// negative values.
        /// </summary>
        private Int32 intervalPedidos;
        public Int32 IntervalPedidos
        {
            // Reads never go below 1: an unset value (0) or -5 reads as 1, while 10 reads as 10.
            get => this.intervalPedidos <= 0 ? 1 : this.intervalPedidos;
            set => this.intervalPedidos = value;
        }
        public ETipoSalvarPedidos TipoSalvarPedidos { get; set; }
    }
}
