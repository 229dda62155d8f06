using System.Drawing;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient;
using Ionic.Zip;

namespace WooSync
{
    /// <summary>
    /// Shared colours for form controls. The fields are static readonly, so each is set once when
    /// the type initializes, applies to every form that reads it, and cannot be changed at run
    /// time.
    /// </summary>
    public static class SiCoresSistema
    {
        //Cor de Fundo dos objetos obrigatórios com foco
        public static readonly Color corFundoObjetoObrigatorioFoco = Color.White;

        //Cor de Fundo dos objetos e colunas obrigatórios sem foco
        public static readonly Color corFundoObjetoObrigatorioPadrao = Funcoes.ConverteColorFromHex("#FFFAFA");

        //Cor de Fundo dos objetos com foco      
        public static readonly Color corFundoObjetoFoco = Color.White;

        //Cor de Fundo dos objetos sem foco
        public static readonly Color corFundoObjetoPadrao = Color.White;

        //Cor de Fonte dos objetos com foco
        public static readonly Color corFonteObjetos = Color.Black;

        //Cor de Fonte dos objetos sem foco
        public static readonly Color corFonteObjetoPadrao = Color.Black;

        //Cor de Background para erro
        public static readonly Color corBackErro = Funcoes.ConverteColorFromHex("#BCAC9B");

        //cor de readOnly
        public static readonly Color corFundoReadOnly = Funcoes.ConverteColorFromHex("#DDC9B4");

    }
}
