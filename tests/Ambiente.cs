using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Npgsql;
using Xunit;

// The tests change the working directory and share the test database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoImportSvc.Tests
{
    /// <summary>
    /// A new working folder that stands for the service's C: drive (MONO_IOMAP=all), with the two
    /// worker stand-ins and an event log of its own, and the tables of the test database emptied.
    /// </summary>
    public sealed class Ambiente : IDisposable
    {
        public const string IniBanco = "[Banco]\nServidor=127.0.0.1\nPorta=55432\nBanco=autoimport_teste\nUsuario=postgres\n";
        public const string IniPadrao = @"C:\Ixvovik\CONFIG\IXVOVIK.INI";
        private const string Conexao = "Host=127.0.0.1;Port=55432;Database=autoimport_teste;Username=postgres";

        private readonly string pastaAnterior = Directory.GetCurrentDirectory();
        private readonly string pasta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public AutoImportSvc Servico;

        public Ambiente()
        {
            string worker = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Worker.exe");
            Directory.CreateDirectory(Path.Combine(pasta, "C:", "Ixvovik", "CONFIG"));
            foreach (string nome in new[] { "AutoImportWorker.exe", "AIViewWorker.exe" })
            {
                // Mono checks the literal name and then runs the file at ./C:/Ixvovik/.
                // MONO_IOMAP maps the literal name here too, so it is laid out by install.
                File.Copy(worker, Path.Combine(pasta, "C:", "Ixvovik", nome));
                Process.Start("install", "-m 755 \"" + worker + "\" \"" + pasta + @"/C:\Ixvovik\" + nome + "\"").WaitForExit();
            }
            Directory.SetCurrentDirectory(pasta);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(pasta, "eventlog"));
            Sql("TRUNCATE AIPadrao, AIMaquina, AIHorario, AIView");
            Escreve("IXVOVIK.INI", IniBanco);
        }

        /// <summary>Writes a file in C:\Ixvovik\CONFIG.</summary>
        public void Escreve(string nome, string texto)
        {
            File.WriteAllText(Path.Combine(pasta, "C:", "Ixvovik", "CONFIG", nome), texto);
        }

        /// <summary>Runs SQL on the test database, with the values as @p0, @p1...</summary>
        public void Sql(string sql, params object[] valores)
        {
            using (var con = new NpgsqlConnection(Conexao))
            using (var cmd = new NpgsqlCommand(sql, con))
            {
                for (int i = 0; i < valores.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, valores[i] ?? DBNull.Value);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public string Inicia()
        {
            Servico = new AutoImportSvc();
            Servico.Debug();
            return Log;
        }

        public string Para()
        {
            Servico?.Stop();
            return Log;
        }

        /// <summary>Calls a timer handler that OnStart registered, as its tick would.</summary>
        public void Dispara(string handler)
        {
            typeof(AutoImportSvc).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Servico, new object[] { null, null });
        }

        /// <summary>All event log entries so far, in order.</summary>
        public string Log
        {
            get
            {
                var dir = new DirectoryInfo(Path.Combine(pasta, "eventlog", "AILog"));
                return string.Join("\n", dir.GetFiles("*.log").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f.Name))).Select(f => File.ReadAllText(f.FullName)));
            }
        }

        /// <summary>The workers' launch lines, once at least the expected number is there (or after 15 s).</summary>
        public string[] Disparos(int esperados)
        {
            string arquivo = Path.Combine(pasta, "disparos.log");
            Func<string[]> linhas = () => File.Exists(arquivo) ? File.ReadAllLines(arquivo) : new string[0];
            for (int i = 0; i < 30 && linhas().Length < esperados; i++)
                Thread.Sleep(500);
            Thread.Sleep(1000);
            return linhas();
        }

        public void Dispose()
        {
            Servico?.Stop();
            Directory.SetCurrentDirectory(pastaAnterior);
            Directory.Delete(pasta, true);
        }
    }
}
