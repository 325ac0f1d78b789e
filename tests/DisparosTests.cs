using System;
using Xunit;

namespace AutoImportSvc.Tests
{
    public class DisparosTests
    {
        private const string Worker = @"C:\Ixvovik\AutoImportWorker.exe";
        private const string ViewWorker = @"C:\Ixvovik\AIViewWorker.exe";

        // A time now and one a minute on, so one is due whichever minute the tick falls in.
        private readonly DateTime Agora = DateTime.Now;
        private DateTime Depois => Agora.AddMinutes(1);

        /// <summary>
        /// Extra config sections are appended after the Srv/INI line.
        /// </summary>
        private static Ambiente Prepara(string config = "")
        {
            var a = new Ambiente();
            a.Escreve("AutoImport.config", "[Srv]\nINI=IXVOVIK.INI\n" + config);
            a.Sql("INSERT INTO AIPadrao VALUES (1, '')");
            return a;
        }

        private static void Pasta(Ambiente a, int assunto, int operador, string pasta)
        {
            a.Sql("INSERT INTO AIMaquina VALUES (@p0, @p1, @p2, @p3)", Environment.MachineName, assunto, operador, pasta);
        }

        /// <summary>
        /// Subject 7 is due now or a minute on, so each of its two folders gets one
        /// AutoImportWorker launch with the INI path, operator code and folder. Subject 8 is due
        /// only three hours on, so "C:\Outra" never launches. With Debug=1, "/DEBUG" is added as a
        /// last argument. The space in "C:\Dados A" survives as one tab-separated argument.
        /// </summary>
        [Theory]
        [InlineData("", "")]
        [InlineData("[Debug]\nDebug=1\n", "\t/DEBUG")]
        public void SerieDevidaDisparaUmWorkerPorPastaDaSerie(string config, string debug)
        {
            using (var a = Prepara(config))
            {
                Pasta(a, 7, 3, @"C:\Dados A");
                Pasta(a, 7, 4, @"C:\Dados B");
                Pasta(a, 8, 5, @"C:\Outra");
                a.Sql("INSERT INTO AIHorario (Cod_Assunto, Hora1, Hora2) VALUES (7, @p0, @p1)", Agora, Depois);
                a.Sql("INSERT INTO AIHorario (Cod_Assunto, Hora3) VALUES (8, @p0)", Agora.AddHours(3));
                a.Inicia();

                a.Dispara("OnTimerWorker");
                string ini = "\t" + Ambiente.IniPadrao + "\t";
                Assert.Equal(new[] { Worker + ini + "3\tC:\\Dados A" + debug, Worker + ini + "4\tC:\\Dados B" + debug }, a.Disparos(2));
            }
        }

        /// <summary>
        /// View 1 is due through Hora4/Hora5, view 2 only two hours on, and view 3 has no times.
        /// Only Cod_View 1 is launched, after the INI path.
        /// </summary>
        [Fact]
        public void ViewDevidaDisparaAIViewWorker()
        {
            using (var a = Prepara())
            {
                a.Sql("INSERT INTO AIView (Cod_View, Descr_View, Maquina_View, Hora4, Hora5) VALUES (1, 'Vendas', @p0, @p1, @p2)", Environment.MachineName, Agora, Depois);
                a.Sql("INSERT INTO AIView (Cod_View, Descr_View, Maquina_View, Hora1) VALUES (2, 'Compras', @p0, @p1)", Environment.MachineName, Agora.AddHours(2));
                a.Sql("INSERT INTO AIView (Cod_View, Descr_View, Maquina_View) VALUES (3, 'Nula', @p0)", Environment.MachineName);
                a.Inicia();

                a.Dispara("OnTimerWorker");
                Assert.Equal(new[] { ViewWorker + "\t" + Ambiente.IniPadrao + "\t1" }, a.Disparos(1));
            }
        }

        /// <summary>
        /// A folder added after Inicia is not launched until OnTimerRefresh reloads the lists, so
        /// the worker tick only sees the lists from the last load.
        /// </summary>
        [Fact]
        public void PastaNovaSoEDisparadaDepoisDaAtualizacaoDasListas()
        {
            using (var a = Prepara())
            {
                a.Sql("INSERT INTO AIHorario (Cod_Assunto, Hora1, Hora2) VALUES (7, @p0, @p1)", Agora, Depois);
                a.Inicia();
                Pasta(a, 7, 3, @"C:\Nova");

                a.Dispara("OnTimerWorker");
                Assert.Empty(a.Disparos(0));

                a.Dispara("OnTimerRefresh");
                a.Dispara("OnTimerWorker");
                Assert.Equal(new[] { Worker + "\t" + Ambiente.IniPadrao + "\t3\tC:\\Nova" }, a.Disparos(1));
            }
        }

        /// <summary>
        /// Both a folder and a view are due, yet a handler called after Stop launches nothing and
        /// logs no launch.
        /// </summary>
        [Fact]
        public void DepoisDoStopNadaEDisparado()
        {
            using (var a = Prepara())
            {
                Pasta(a, 7, 3, @"C:\Dados");
                a.Sql("INSERT INTO AIHorario (Cod_Assunto, Hora1, Hora2) VALUES (7, @p0, @p1)", Agora, Depois);
                a.Sql("INSERT INTO AIView (Cod_View, Descr_View, Maquina_View, Hora1, Hora2) VALUES (1, 'Vendas', @p0, @p1, @p2)", Environment.MachineName, Agora, Depois);
                a.Inicia();

                Assert.Contains("O serviço Ixvovik AutoImportSvc foi parado.", a.Para());
                a.Dispara("OnTimerWorker");
                Assert.Empty(a.Disparos(0));
                Assert.DoesNotContain("Disparando worker", a.Log);
            }
        }
    }
}
