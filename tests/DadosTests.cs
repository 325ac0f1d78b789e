/*
 * Tests cover how the service uses the company database at start: whether it keeps running on this
 * computer, and how many rows it counts as its own. Rows go in through Ambiente.Sql before Inicia,
 * and the event log is checked afterwards.
 */
using System;
using System.Net;
using Xunit;

namespace AutoImportSvc.Tests
{
    public class DadosTests
    {
        /// <summary>
        /// Local_Op 0 keeps the service only where Maquina_Remota or a view names this computer;
        /// "*" stands for this computer's name.
        /// </summary>
        [Theory]
        [InlineData(1, "OUTRA", null, true)]
        [InlineData(0, "*", null, true)]
        [InlineData(0, "OUTRA", null, false)]
        [InlineData(0, "OUTRA", "*", true)]
        public void ServicoSegueSoOndeAImportacaoOuUmaViewEstaNesteComputador(int localOp, string remota, string maquinaView, bool segue)
        {
            // Local_Op 1 runs whatever Maquina_Remota says. With 0, the service runs only when
            // Maquina_Remota or some view's Maquina_View is this computer's name. Otherwise it
            // logs that the import is on another computer and stops, so the last two assertions
            // always move together.
            using (var a = new Ambiente())
            {
                a.Escreve("AutoImport.config", "[Srv]\nINI=IXVOVIK.INI\n");
                a.Sql("INSERT INTO AIPadrao VALUES (@p0, @p1)", localOp, remota.Replace("*", Environment.MachineName));
                if (maquinaView != null)
                    a.Sql("INSERT INTO AIView (Cod_View, Descr_View, Maquina_View) VALUES (1, 'Vendas', @p0)", Environment.MachineName);

                string log = a.Inicia();
                Assert.Equal(segue, log.Contains("Criando timer para monitoramento"));
                Assert.Equal(!segue, log.Contains("está em outro computador"));
                Assert.Equal(!segue, log.Contains("foi parado"));
            }
        }

        [Fact]
        public void PastasSaoAchadasPeloIpEContadasSoAsDesteComputador()
        {
            using (var a = new Ambiente())
            {
                // The first address of the host entry is what the service is expected to match
                // AIMaquina.Maquina against.
                string ip = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
                a.Escreve("AutoImport.config", "[Srv]\nINI=IXVOVIK.INI\n");
                a.Sql("INSERT INTO AIPadrao VALUES (1, '')");
                a.Sql("INSERT INTO AIMaquina VALUES (@p0, 1, 2, 'C:\\A')", ip);
                a.Sql("INSERT INTO AIMaquina VALUES (@p0, 1, 2, 'C:\\B')", ip);
                a.Sql("INSERT INTO AIMaquina VALUES ('OUTRA', 1, 2, 'C:\\C')");
                a.Sql("INSERT INTO AIView (Cod_View, Maquina_View) VALUES (1, 'OUTRA')");

                // Two of the three AIMaquina rows carry this IP, giving 2. There are no AIHorario
                // rows, giving 0. The single view names OUTRA, yet the expected view count is
                // still 1.
                string log = a.Inicia();
                Assert.Contains("número de entradas definidas para este computador: 2", log);
                Assert.Contains("número de horários encontrados: 0", log);
                Assert.Contains("número de fontes de dados encontradas: 1", log);
            }
        }
    }
}
