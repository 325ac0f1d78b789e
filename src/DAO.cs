using System;
using System.Collections.Generic;
using System.Reflection;
using Npgsql;

namespace IxvovikDAO2
{
    /// <summary>
    /// Search by example on the company database: the table is the example's class name, and
    /// each public property that is not null becomes an equality condition.
    /// </summary>
    public class DAO
    {
        public string StringConexao { get; set; }

        /// <summary>
        /// Each row becomes a new object of the example's class, its properties filled from the
        /// columns of the same names. Returns null when no row matches.
        /// </summary>
        public VBA.Collection Localiza(ref object exemplo)
        {
            Type tipo = exemplo.GetType();
            PropertyInfo[] propriedades = tipo.GetProperties();
            VBA.Collection lista = null;

            using (var con = new NpgsqlConnection(StringConexao))
            using (var cmd = con.CreateCommand())
            {
                var condicoes = new List<string>();
                foreach (PropertyInfo p in propriedades)
                {
                    object valor = p.GetValue(exemplo);
                    if (valor != null)
                    {
                        condicoes.Add(p.Name + " = @" + p.Name);
                        cmd.Parameters.AddWithValue(p.Name, valor);
                    }
                }
                cmd.CommandText = "SELECT * FROM " + tipo.Name + (condicoes.Count > 0 ? " WHERE " + string.Join(" AND ", condicoes) : "");

                con.Open();
                using (NpgsqlDataReader leitor = cmd.ExecuteReader())
                {
                    while (leitor.Read())
                    {
                        object item = Activator.CreateInstance(tipo);
                        foreach (PropertyInfo p in propriedades)
                        {
                            object valor = leitor[p.Name];
                            Type destino = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                            p.SetValue(item, valor is DBNull ? null : Convert.ChangeType(valor, destino));
                        }
                        if (lista == null) lista = new VBA.Collection();
                        lista.Add(item);
                    }
                }
            }
            return lista;
        }
    }
}
