/*
 * One full start in debug mode: with one folder row, one schedule and no view, the log shows the
 * startup line, the INI path, counts 1, 1 and 0, and both timers being created, with no stop
 * message until Para calls Stop.
 */
using System;
using Xunit;

namespace AutoImportSvc.Tests
{
    public class InicioTests
    {
        [Fact]
        public void DebugLeIniEListasCriaTimersEStopPara()
        {
            using (var a = new Ambiente())
            {
                a.Escreve("AutoImport.config", "[Srv]\nINI=IXVOVIK.INI\n");
                a.Sql("INSERT INTO AIPadrao VALUES (1, '')");
                a.Sql("INSERT INTO AIMaquina VALUES (@p0, 7, 3, 'C:\\Dados')", Environment.MachineName);
                // A time on a date in 2000 still counts as one schedule found at start.
                a.Sql("INSERT INTO AIHorario (Cod_Assunto, Hora1) VALUES (7, '2000-01-01 08:00')");

                string log = a.Inicia();

                Assert.Contains("Serviço iniciando - Ixvovik AutoImportSvc", log);
                Assert.Contains("lendo dados do arquivo <" + Ambiente.IniPadrao + ">", log);
                Assert.Contains("número de entradas definidas para este computador: 1", log);
                Assert.Contains("número de horários encontrados: 1", log);
                Assert.Contains("número de fontes de dados encontradas: 0", log);
                Assert.Contains("Criando timer para atualização das listas", log);
                Assert.Contains("Criando timer para monitoramento das pastas", log);
                Assert.DoesNotContain("foi parado", log);

                Assert.Contains("O serviço Ixvovik AutoImportSvc foi parado.", a.Para());
            }
        }
    }
}
