using System;
using AutoImportSvc;
using Npgsql;

namespace IxvovikConexao
{
    /// <summary>
    /// Gives the connection string to the company database (PostgreSQL) from the [Banco] section
    /// of the company INI file: Servidor, Porta, Banco, Usuario, Senha.
    /// </summary>
    public class DadosConexao
    {
        public string ArquivoINI { get; set; }

        /// <summary>
        /// Returns "" when the INI names no server or no database. The service passes false; no
        /// other use of the flag is known, so it is not read.
        /// </summary>
        public string ObtemStringConexaoBanco(bool opcao)
        {
            var ini = new FnINI();
            string servidor = ini.ReadINI(ArquivoINI, "Banco", "Servidor");
            string banco = ini.ReadINI(ArquivoINI, "Banco", "Banco");
            if (servidor == "" || banco == "") return "";

            var sb = new NpgsqlConnectionStringBuilder()
            {
                Host = servidor,
                Database = banco,
                Username = ini.ReadINI(ArquivoINI, "Banco", "Usuario"),
                Password = ini.ReadINI(ArquivoINI, "Banco", "Senha")
            };
            string porta = ini.ReadINI(ArquivoINI, "Banco", "Porta");
            if (porta != "") sb.Port = Convert.ToInt32(porta);
            return sb.ConnectionString;
        }
    }
}
