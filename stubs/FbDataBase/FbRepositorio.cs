// Stand-in for the FbDataBase library (a small mapper of classes onto Firebird tables), which no
// registry serves. Only what the program calls: the mapping from AddPrimaryKey/AddField and
// reading every row back into objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using FirebirdSql.Data.FirebirdClient;

namespace FbDataBase
{
    public enum FbPrimaryKeyType
    {
        NoAutoIncrement,
        AutoIncrement
    }

    public class FbDataBase
    {
        public FbDataBase(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }
    }

    public class FbRepositorio<T> where T : new()
    {
        private readonly FbDataBase banco;
        private readonly string tabela;
        private readonly List<KeyValuePair<PropertyInfo, string>> campos = new List<KeyValuePair<PropertyInfo, string>>();
        private PropertyInfo chave;

        public FbRepositorio(FbDataBase banco, string tabela)
        {
            this.banco = banco;
            this.tabela = tabela;
        }

        protected void AddPrimaryKey<TProp>(Expression<Func<T, TProp>> campo, FbPrimaryKeyType tipo)
        {
            chave = Propriedade(campo);
        }

        protected void AddField<TProp>(Expression<Func<T, TProp>> campo, string coluna, FbDbType tipo)
        {
            campos.Add(new KeyValuePair<PropertyInfo, string>(Propriedade(campo), coluna));
        }

        /// <summary>
        /// Every row of the table, ordered by the primary key. NULL leaves the property's default;
        /// SMALLINT becomes Boolean (non-zero is true), INTEGER an enum, NUMERIC an Int32.
        /// </summary>
        public List<T> GetAll()
        {
            var retorno = new List<T>();
            var ordem = campos.Where(c => c.Key == chave).Select(c => " ORDER BY " + c.Value).FirstOrDefault();
            using (var con = new FbConnection(banco.ConnectionString))
            using (var cmd = new FbCommand("SELECT " + string.Join(", ", campos.Select(c => c.Value)) + " FROM " + tabela + ordem, con))
            {
                con.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var obj = new T();
                        for (int i = 0; i < campos.Count; i++)
                        {
                            var valor = reader.GetValue(i);
                            if (valor == DBNull.Value) continue;
                            var tipo = campos[i].Key.PropertyType;
                            campos[i].Key.SetValue(obj, tipo.IsEnum ? Enum.ToObject(tipo, Convert.ToInt32(valor)) : Convert.ChangeType(valor, tipo));
                        }
                        retorno.Add(obj);
                    }
                }
            }
            return retorno;
        }

        private static PropertyInfo Propriedade<TProp>(Expression<Func<T, TProp>> campo)
        {
            var corpo = campo.Body is UnaryExpression u ? u.Operand : campo.Body;
            return (PropertyInfo)((MemberExpression)corpo).Member;
        }
    }
}
