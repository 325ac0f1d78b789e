/*
 * Tests cover how the service reads its settings at start: which company INI it picks, the refresh
 * interval, debug mode and stopping when the INI has no database. They also cover how
 * FnINI.WriteINI edits a file. Each case builds a new Ambiente, writes files into
 * C:\Ixvovik\CONFIG, usually inserts an AIPadrao row with Local_Op 1 so the service keeps running,
 * starts it in debug and searches the event log text.
 */
using Xunit;

namespace AutoImportSvc.Tests
{
    public class ConfiguracaoTests
    {
        private const string Config = @"C:\Ixvovik\CONFIG\AutoImport.config";

        /// <summary>
        /// Srv/INI first, then BOOTSTRAP/ULTIMO (".INI" added), then the first *.INI other than
        /// disysviewer.ini; what is found is written back to AutoImport.config.
        /// </summary>
        [Theory]
        [InlineData("[Srv]\nINI=EMPRESA\n", "[BOOTSTRAP]\nULTIMO=OUTRA\n", "EMPRESA")]
        [InlineData("[Srv]\nModoDebug=N\n", "[BOOTSTRAP]\nultimo=EMPRESA\n", "EMPRESA.INI")]
        [InlineData(null, null, "EMPRESA.INI")]
        public void NomeDoIniVemDaPrimeiraFonteEVoltaAoConfig(string config, string bootstrap, string gravado)
        {
            // The first case shows Srv/INI beating the BOOTSTRAP entry; its key has no extension,
            // yet the log path ends in .INI while the config keeps "EMPRESA". The second shows the
            // lowercase "ultimo" key still matching. The third has no config files at all;
            // Ambiente's IXVOVIK.INI is also present, and EMPRESA.INI is expected.
            using (var a = new Ambiente())
            {
                if (config != null) a.Escreve("AutoImport.config", config);
                if (bootstrap != null) a.Escreve("bootstrap.config", bootstrap);
                // Written in capitals to check the disysviewer.ini exclusion ignores case.
                a.Escreve("DISYSVIEWER.INI", "");
                a.Escreve("EMPRESA.INI", Ambiente.IniBanco);

                Assert.Contains(@"lendo dados do arquivo <C:\Ixvovik\CONFIG\EMPRESA.INI>", a.Inicia());
                Assert.Equal(gravado, new FnINI().ReadINI(Config, "Srv", "INI"));
            }
        }

        /// <summary>
        /// A zero, negative or absent interval falls back to 30, and a positive value is kept as
        /// given.
        /// </summary>
        [Theory]
        [InlineData("", "30")]
        [InlineData("MinutosAteProximaVerificacaoPastas=0\n", "30")]
        [InlineData("MinutosAteProximaVerificacaoPastas=-5\n", "30")]
        [InlineData("MinutosAteProximaVerificacaoPastas=12\n", "12")]
        public void MinutosInvalidosOuAusentesValem30(string linha, string minutos)
        {
            using (var a = new Ambiente())
            {
                a.Escreve("AutoImport.config", "[Srv]\nINI=IXVOVIK.INI\n" + linha);
                a.Sql("INSERT INTO AIPadrao VALUES (1, '')");

                Assert.Contains("Próxima atualização em " + minutos + " minutos.", a.Inicia());
            }
        }

        /// <summary>
        /// The second case turns debug on through Srv/ModoDebug even though [Debug] says N. The
        /// timer line is asserted in every case, so debug mode does not change startup.
        /// </summary>
        [Theory]
        [InlineData("[Debug]\nDebug=true\n", true)]
        [InlineData("[Debug]\nDebug=N\n[Srv]\nModoDebug=Sim\n", true)]
        [InlineData("", false)]
        public void ModoDebugPelaSecaoDebugOuPorSrvModoDebug(string secoes, bool ligado)
        {
            using (var a = new Ambiente())
            {
                a.Escreve("AutoImport.config", "[Srv]\nINI=IXVOVIK.INI\n" + secoes);
                a.Sql("INSERT INTO AIPadrao VALUES (1, '')");

                string log = a.Inicia();
                Assert.Equal(ligado, log.Contains("Entradas de Debug para o AutoImportWorker"));
                Assert.Contains("Criando timer para monitoramento", log);
            }
        }

        [Fact]
        public void IniSemBancoParaOServico()
        {
            using (var a = new Ambiente())
            {
                a.Escreve("AutoImport.config", "[Srv]\nINI=IXVOVIK.INI\n");
                // Overwrites Ambiente's INI with one lacking [Banco], so ObtemStringConexaoBanco
                // returns "". The service must then stop before creating any timer, so no AIPadrao
                // row is needed.
                a.Escreve("IXVOVIK.INI", "[Outra]\nServidor=127.0.0.1\n");

                string log = a.Inicia();
                Assert.Contains("string de conexão vazia", log);
                Assert.Contains("foi parado", log);
                Assert.DoesNotContain("Criando timer", log);
            }
        }

        [Fact]
        public void WriteINITrocaOuAcrescentaChaveEMantemORestoDoArquivo()
        {
            using (var a = new Ambiente())
            {
                // Trace: "SRV"/"INI" matches "[srv]"/"ini" case-insensitively, and the line is
                // rewritten with the caller's spelling, "INI=B.INI". For "Nova", fimSecao ends at
                // 4, the line after "Outra=1", because blank lines don't move it, so the key lands
                // before the blank line. "[Nova]" is missing and is appended at the end. \r is
                // stripped because WriteAllLines uses the platform newline.
                a.Escreve("AutoImport.config", "; comentário\n[srv]\nini=A.INI\nOutra=1\n\n[Debug]\nDebug=N\n");
                var ini = new FnINI();
                ini.WriteINI(Config, "SRV", "INI", "B.INI");
                ini.WriteINI(Config, "Srv", "Nova", "2");
                ini.WriteINI(Config, "Nova", "Chave", "3");

                Assert.Equal("; comentário\n[srv]\nINI=B.INI\nOutra=1\nNova=2\n\n[Debug]\nDebug=N\n[Nova]\nChave=3\n",
                    System.IO.File.ReadAllText(Config).Replace("\r", ""));
            }
        }
    }
}
