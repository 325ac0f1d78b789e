/*
 * Runs as a Windows service that starts external import processes at configured times of day. On
 * start it resolves an INI file and its settings from a fixed config file, builds a database
 * connection string from that INI, and checks whether this computer has import work or view work
 * assigned. It then loads three lists through the DAO: machine folder entries, schedules and
 * views. Two timers follow: one reloads the lists every configured number of minutes, and the
 * other ticks each minute and starts a worker for each view or scheduled folder whose stored time
 * matches the current hour and minute. The lists, the connection string and the podeSair and
 * deveSair flags are shared by all these steps, and OnStop uses the flags to wind down.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Timers;
using IxvovikDAO2;

namespace AutoImportSvc 
{
    /// <summary>
    /// Holds all service state in instance fields, so OnStart must run to completion before either
    /// timer handler can find anything to do.
    /// </summary>
    public class AutoImportSvc : ServiceBase
    {
        /// <summary>
        /// InitializeComponent assigns this field, and the constructor then replaces it with a new
        /// EventLog bound to the AutoImportSvc source.
        /// </summary>
        private System.Diagnostics.EventLog eventLog1;

        /// <summary>
        /// Full path of the resolved INI file, set once in OnStart and passed in quotes to every
        /// worker process.
        /// </summary>
        private string sINI = "";
        /// <summary>
        /// Connection string taken from the INI in OnStart; every DAO created in this class depends
        /// on it, so no list can be loaded before it is set.
        /// </summary>
        private string sStrCon = "";

        private string msgEmModoDebug = "\nEsta mensagem está sendo apresentada porque o serviço está usando o Modo Debug.";
        /// <summary>
        /// Default only; ObtemINI overwrites it through an out parameter and never returns less
        /// than 1.
        /// </summary>
        private int minutosAteProximaVerificacaoPastas = 30;
        private bool usarModoDebug = false;
        /// <summary>
        /// Set to false while a list is being loaded from the database; OnStop polls it to decide
        /// whether to ask for more shutdown time.
        /// </summary>
        private bool podeSair = true;
        /// <summary>
        /// Set only by OnStop; the launch loops check it so that no new worker starts once shutdown
        /// begins.
        /// </summary>
        private bool deveSair = false;

        /// <summary>
        /// Its interval is set in OnStart from the configured minutes; on each tick it forces all
        /// three lists to reload.
        /// </summary>
        private System.Timers.Timer timerRefresh = new System.Timers.Timer();
        /// <summary>
        /// Set to one minute in OnStart, which matches the minute-level precision of the time
        /// comparisons.
        /// </summary>
        private System.Timers.Timer timerWorker = new System.Timers.Timer();

        /// <summary>
        /// Each list is null or empty when it needs loading; the Obtem* methods load it only in
        /// that state, and OnTimerRefresh nulls it to force a reload.
        /// </summary>
        private VBA.Collection listaDeHorarios = new VBA.Collection();
        private VBA.Collection listaDeMaquinas = new VBA.Collection();
        private VBA.Collection listaDeViews = new VBA.Collection();

        public AutoImportSvc()
        {
            InitializeComponent();
            // This replaces the EventLog that InitializeComponent created, so any settings made
            // there are lost.
            eventLog1 = new System.Diagnostics.EventLog();
            if (!System.Diagnostics.EventLog.SourceExists("AutoImportSvc"))
            {
                if (eventLog1.Log != "AILog") 
                    if (System.Diagnostics.EventLog.Exists("AutoImportSvc")) System.Diagnostics.EventLog.DeleteEventSource("AutoImportSvc");
                System.Diagnostics.EventLog.CreateEventSource("AutoImportSvc", "AILog");
            }
            eventLog1.Source = "AutoImportSvc";
        }

        /// <summary>
        /// Resolves the INI name through a chain of fallbacks: the Srv/INI key of
        /// AutoImport.config, then the ULTIMO key of bootstrap.config, then the first *.INI file in
        /// the config folder. A value found by either fallback is written back into
        /// AutoImport.config, so later starts take the first branch. The refresh minutes and the
        /// debug flag are also read here and returned through the out parameters.
        /// </summary>
        private string ObtemINI(out int iTempo, out bool bModoDebug)
        {
            var iniFn = new FnINI();
            String filename = "C:\\Ixvovik\\CONFIG\\AutoImport.config";
            String section1 = "Srv";

            string iniFile = "";

            iniFile = iniFn.ReadINI(filename, section1, "INI");

            if (iniFile == "")
            {
                iniFile = iniFn.ReadINI(@"C:\Ixvovik\CONFIG\bootstrap.config", "BOOTSTRAP", "ULTIMO");

                if (iniFile == "")
                {
                    DirectoryInfo d = new DirectoryInfo(@"C:\Ixvovik\CONFIG");

                    // The first match in enumeration order is taken, so with several INI files the
                    // choice depends on the file system order.
                    foreach (FileInfo fi in d.EnumerateFiles("*.INI"))
                    {
                        // The lowercase comparison makes the exclusion work whatever the letter
                        // case of the file name.
                        if (fi.Name.ToLower() != "disysviewer.ini")
                        {
                            iniFn.WriteINI(filename, section1, "INI", fi.Name);
                            iniFile = fi.Name;
                            break;
                        }
                    }
                }
                else
                {
                    if (!iniFile.ToUpper().EndsWith(".INI")) iniFile += ".INI";
                    iniFn.WriteINI(filename, section1, "INI", iniFile);
                }
            }

            // Stop only asks the service to end. This method still runs to its end and returns "",
            // which OnStart then turns into an ArgumentException.
            if (iniFile == "")
            {
                eventLog1.WriteEntry("Nenhum INI especificado em C:\\Ixvovik\\CONFIG\\AutoImport.config. Saindo.");
                Stop();
            }

            // For example, "DADOS" becomes "DADOS.INI" here and then "C:\Ixvovik\CONFIG\DADOS.INI"
            // on the next line.
            if (iniFile != "" && !iniFile.ToUpper().EndsWith(".INI")) iniFile += ".INI";
            // A bare file name is placed under C:\Ixvovik\CONFIG. A value that already starts
            // with C:\IXVOVIK, in any letter case, is kept as it is. No INI stays "".
            if (iniFile != "" && !iniFile.ToUpper().StartsWith(@"C:\IXVOVIK")) iniFile = @"C:\Ixvovik\CONFIG\" + iniFile;

            int minutos;

            try
            {
                minutos = Convert.ToInt32(iniFn.ReadINI(filename, section1, "MinutosAteProximaVerificacaoPastas"));
            }
            catch
            {
                minutos = 30;
            }
            if (minutos < 1) minutos = 30;

            iTempo = minutos;

            // The appended space makes Substring(0, 1) safe on an empty value: "" becomes " ",
            // which matches no flag letter. "sim" gives "S".
            string str = (iniFn.ReadINI(filename, "Debug", "Debug") + " ").ToUpper().Substring(0, 1);
            // Debug mode is on when the first character is 1, T, Y or S, which covers true, yes and
            // sim. Any other value, or none, leaves it off.
            bModoDebug = (str == "1" || str == "T" || str == "Y" || str == "S");

            // The ModoDebug key in the Srv section is read only when the Debug section has not
            // already turned debug mode on.
            if (!bModoDebug)
            {
                str = (iniFn.ReadINI(filename, section1, "ModoDebug") + " ").ToUpper().Substring(0, 1);
                bModoDebug = (str == "1" || str == "T" || str == "Y" || str == "S");
            }

            if (bModoDebug) eventLog1.WriteEntry("Entradas de Debug para o AutoImportWorker serão gravadas em arquivo próprio.");

            return iniFile;
        }

        /// <summary>
        /// Compares the given text against the string form of each address of this host and returns
        /// true on the first exact match. A value in another notation, or a host name, does not
        /// match here.
        /// </summary>
        private bool MaquinaRemotaApontaParaIpDesteComputador(string sEnderecoIP)
        {
            var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (sEnderecoIP == ip.ToString())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches the default AutoImport record with an empty template and reads item 1, since VBA
        /// collections are 1-based. When Local_Op is 0, the work belongs here only if
        /// Maquina_Remota names this computer or one of its addresses. Any other Local_Op value
        /// counts as local work, and a null result gives false.
        /// </summary>
        private bool ProcessamentoAutoImportFeitoNestaMaquina()
        {
            bool retorno = false;

            AIPadrao aiPadrao = new AIPadrao();

            // Relies on sStrCon, so this must be called after OnStart has read the connection
            // string.
            var dao = new IxvovikDAO2.DAO() { StringConexao = sStrCon };

            object oPadrao = aiPadrao;
            VBA.Collection o = dao.Localiza(ref oPadrao);

            if (o != null)
            {
                object indice = 1;
                aiPadrao = o.Item(ref indice);

                if (aiPadrao.Local_Op == 0)
                {
                    if (aiPadrao.Maquina_Remota.ToUpper() == System.Environment.MachineName.ToUpper()
                        || MaquinaRemotaApontaParaIpDesteComputador(aiPadrao.Maquina_Remota))
                    {
                        retorno = true;
                    }
                }
                else
                {
                    retorno = true;
                }
            }

            aiPadrao = null;
            dao = null;
            o = null;

            return retorno;
        }

        /// <summary>
        /// This returns true if at least one configured view is assigned to this computer by name
        /// or IP. The views are loaded first. A null list gives false.
        /// </summary>
        private bool ProcessamentoViewNestaMaquina()
        {
            // This load fills listaDeViews early, so the later call in OnStart finds the list
            // non-empty and does not query again.
            ObtemListaViews();
            if (listaDeViews != null)
            {
                foreach (AIView aiview in listaDeViews)
                {
                    if (aiview.Maquina_View.ToUpper() == System.Environment.MachineName.ToUpper() 
                        || MaquinaRemotaApontaParaIpDesteComputador(aiview.Maquina_View))
                    {
                        return true;
                    }
                }
            }
            return false;
        }        

        /// <summary>
        /// Loads the folder entries for this computer, first by machine name and then, if that
        /// finds nothing, by each local IP address in turn. The while loop runs at most two passes,
        /// and both of them end in a break.
        /// </summary>
        private void ObtemListaPastasMaquina()
        {
            if (listaDeMaquinas == null || listaDeMaquinas.Count() < 1)
            {
                // Cleared for the duration of the database work so that OnStop waits for it.
                podeSair = false;

                // Pass 0 searches by machine name; any later pass searches by IP address.
                int nPasso = 0;
                var host = Dns.GetHostEntry(Dns.GetHostName());

                var aiM = new AIMaquina();
                var dao = new IxvovikDAO2.DAO() { StringConexao = sStrCon };

                while(true)
                {
                    object oMaquina;
                    if (nPasso == 0)
                    {
                        aiM.Maquina = Environment.MachineName;

                        oMaquina = aiM;
                        listaDeMaquinas = dao.Localiza(ref oMaquina);

                        if (listaDeMaquinas != null)
                        {
                            break;
                        }
                        nPasso++;
                    }
                    else
                    {
                        // The first address that returns entries ends the search. If none does,
                        // the list keeps the null from the last lookup.
                        foreach (var ip in host.AddressList)
                        {
                            aiM.Maquina = ip.ToString();

                            oMaquina = aiM;
                            listaDeMaquinas = dao.Localiza(ref oMaquina);

                            if (listaDeMaquinas != null)
                            {
                                break;
                            }
                        }
                        // Leaves the while loop after the address pass whether or not anything was
                        // found, so there is no third pass.
                        break;
                    }
                }

                if (listaDeMaquinas != null) eventLog1.WriteEntry("AutoImport: número de entradas definidas para este computador: " + listaDeMaquinas.Count().ToString());
                else eventLog1.WriteEntry("AutoImport: número de entradas definidas para este computador: 0");

                dao = null;
                aiM = null;

                podeSair = true;
            }
        }

        /// <summary>
        /// Loads every schedule record, using an empty template as the search key, but only when
        /// the list is null or empty.
        /// </summary>
        private void ObtemListaHorarios()
        {
            if (listaDeHorarios == null || listaDeHorarios.Count() < 1)
            {
                podeSair = false;

                var dao = new IxvovikDAO2.DAO() { StringConexao = sStrCon };

                object oHorario = new AIHorario();
                listaDeHorarios = dao.Localiza(ref oHorario);

                if (listaDeHorarios != null) eventLog1.WriteEntry("AutoImport: número de horários encontrados: " + listaDeHorarios.Count().ToString());
                else eventLog1.WriteEntry("AutoImport: número de horários encontrados: 0");

                dao = null;

                podeSair = true;
            }
        }

        /// <summary>
        /// Loads every view record in the same way, again only when the list is null or empty.
        /// </summary>
        private void ObtemListaViews()
        {
            if (listaDeViews == null || listaDeViews.Count() < 1)
            {
                podeSair = false;

                var dao = new IxvovikDAO2.DAO() { StringConexao = sStrCon };

                object oView = new AIView();
                listaDeViews = dao.Localiza(ref oView);

                if (listaDeViews != null) eventLog1.WriteEntry("AutoImportViews: número de fontes de dados encontradas: " + listaDeViews.Count().ToString());
                else eventLog1.WriteEntry("AutoImportViews: número de fontes de dados encontradas: 0");

                dao = null;

                podeSair = true;
            }
        }


        /// <summary>
        /// Each setup stage has its own try block. A failure in any stage logs the error, calls
        /// Stop and returns before the timers are created, while empty lists still let the service
        /// run and wait for the refresh timer.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            eventLog1.WriteEntry("Serviço iniciando - Ixvovik AutoImportSvc " + Assembly.GetExecutingAssembly().GetName().Version.ToString());

            try
            {
                // Both out arguments are fields, so the refresh interval and debug mode are fixed
                // for the life of this run.
                sINI = ObtemINI(out minutosAteProximaVerificacaoPastas, out usarModoDebug);
                if (sINI == "")
                    throw new ArgumentException("arquivo INI não obtido.");
                if (usarModoDebug) eventLog1.WriteEntry("AutoImport/AutoImportView: arquivo INI é <" + sINI + ">");
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("Erro geral ao determinar arquivo INI do AutoImport/AutoImportView: " + ex.Message + ". Saindo.");
                // The return matters: without it the code would go on to read the connection
                // string with no INI.
                Stop();
                return;
            }

            eventLog1.WriteEntry("AutoImport/AutoImportView: lendo dados do arquivo <" + sINI + ">");

            try
            {
                var dc = new IxvovikConexao.DadosConexao();
                dc.ArquivoINI = sINI;
                // The INI path set on the line above is what this call reads the database settings
                // from.
                sStrCon = dc.ObtemStringConexaoBanco(false);
                if (sStrCon == "")
                    throw new ArgumentException("string de conexão vazia.");
                if (usarModoDebug) eventLog1.WriteEntry("AutoImport/AutoImportView: string de conexão ao banco de dados obtida com sucesso.");
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("AutoImport/AutoImportView: erro ao obter string de conexão ao banco de dados: " + ex.Message + ". Saindo.");
                Stop();
                return;
            }

            // Short-circuit evaluation means the view check, and the early view load inside it,
            // run only when no import work is assigned here.
            if (!ProcessamentoAutoImportFeitoNestaMaquina() && !ProcessamentoViewNestaMaquina())
            {
                eventLog1.WriteEntry("A pasta de arquivos do AutoImport está em outro computador, e/ou este computador não foi configurado para disparar e ler as views do AutoImport. Portanto, este serviço nada fará.\n\n(Se, posteriormente, o AutoImport for configurado para usar operação local, basta reiniciar este serviço ou este computador)");
                Stop();
            }
            else
            {

                try
                {
                    ObtemListaPastasMaquina();
                    // An empty folder list is not fatal; the refresh timer loads it again later.
                    if (listaDeMaquinas == null || listaDeMaquinas.Count() < 1)
                    {
                        eventLog1.WriteEntry("AutoImport: não há pastas cadastradas para este computador no momento. O serviço continuará, e fará nova verificação em " + minutosAteProximaVerificacaoPastas.ToString() + " minutos.");
                    }
                }
                catch (Exception ex)
                {
                    eventLog1.WriteEntry("AutoImport: erro geral ao determinar lista de pastas deste computador: " + ex.Message + ". Saindo.");
                    Stop();
                    return;
                }

                try
                {
                    ObtemListaHorarios();
                    if (listaDeHorarios == null || listaDeHorarios.Count() < 1)
                    {
                        eventLog1.WriteEntry("AutoImport: não há horários definidos neste momento. O serviço continuará, e fará nova verificação em " + minutosAteProximaVerificacaoPastas.ToString() + " minutos.");
                    }
                }
                catch (Exception ex)
                {
                    eventLog1.WriteEntry("AutoImport: erro geral ao determinar lista de horários: " + ex.Message + ". Saindo.");
                    Stop();
                    return;
                }

                try
                {
                    ObtemListaViews();
                    if (listaDeViews == null || listaDeViews.Count() < 1)
                    {
                        eventLog1.WriteEntry("AutoImportViews: não há fontes de dados definidas neste momento. O serviço continuará, e fará nova verificação em " + minutosAteProximaVerificacaoPastas.ToString() + " minutos.");
                    }
                }
                catch (Exception ex)
                {
                    eventLog1.WriteEntry("AutoImportViews: erro geral ao determinar lista de fontes de dados: " + ex.Message + ". Saindo.");
                    Stop();
                    return;
                }

                eventLog1.WriteEntry("Criando timer para atualização das listas de horários e máquinas (AutoImport) e de views (AutoImportViews). Próxima atualização em " + minutosAteProximaVerificacaoPastas.ToString() + " minutos.");
                // Minutes are converted to milliseconds, so the default 30 gives 1,800,000.
                timerRefresh.Interval = minutosAteProximaVerificacaoPastas * 60 * 1000;
                timerRefresh.Elapsed += new ElapsedEventHandler(this.OnTimerRefresh);
                timerRefresh.Start();

                eventLog1.WriteEntry("Criando timer para monitoramento das pastas (AutoImport) e views (AutoImportViews). Próxima atualização em um minuto.");
                // System.Timers.Timer raises Elapsed on thread-pool threads and repeats by
                // default, so this handler and OnTimerRefresh can run at the same moment and touch
                // the same list fields.
                timerWorker.Interval = 60000;
                timerWorker.Elapsed += new ElapsedEventHandler(this.OnTimerWorker);
                timerWorker.Start();
            }
        }

        /// <summary>
        /// Nulls each list before calling its loader, because the loaders only query when a list is
        /// null or empty. Each load has its own try block, so one failing load leaves that list
        /// null without blocking the other two.
        /// </summary>
        private void OnTimerRefresh(object sender, ElapsedEventArgs e)
        {
            eventLog1.WriteEntry("Atualizando listas internas.");

            listaDeMaquinas = null;
            try
            {
                ObtemListaPastasMaquina();
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("Erro geral ao determinar lista de pastas do computador: " + ex.Message + ".");
            }

            listaDeHorarios = null;
            try
            {
                ObtemListaHorarios();
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("Erro geral ao determinar lista de horários: " + ex.Message + ".");
            }

            listaDeViews = null;
            try
            {
                ObtemListaViews();
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("Erro geral ao determinar lista de views: " + ex.Message + ".");
            }
        }

        /// <summary>
        /// Runs the view check and then the schedule check in separate try blocks, so an error in
        /// one does not skip the other.
        /// </summary>
        private void OnTimerWorker(object sender, ElapsedEventArgs e)
        {
            // The debug trace is written only when views are loaded and debug mode is on.
            if (listaDeViews != null) if (usarModoDebug) eventLog1.WriteEntry("AutoImportViews: verificação às " + DateTime.Now.ToString("HH:mm") + msgEmModoDebug, EventLogEntryType.Information);
            
            try
            {
                Processa_Views();
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("AutoImportViews: erro geral no processamento: " + ex.Message + ".");
            }


            if (listaDeHorarios != null) if (usarModoDebug) eventLog1.WriteEntry("AutoImport: verificação às " + DateTime.Now.ToString("HH:mm") + msgEmModoDebug, EventLogEntryType.Information);

            try
            {
                Processa_Horarios();
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("AutoImport: erro geral no processamento dos horários: " + ex.Message + ".");
            }

        }

        /// <summary>
        /// Goes through every loaded view and starts a worker for each view with any of its five
        /// times in the current minute. deveSair is checked before each view so that a shutdown
        /// stops further launches.
        /// </summary>
        private void Processa_Views()
        {
            if (listaDeViews == null) return;
            foreach(AIView aiview in listaDeViews)
            {
                if (deveSair)
                {
                    break;
                }

                if (Hora1ViewAtingida(aiview) || Hora2ViewAtingida(aiview) || Hora3ViewAtingida(aiview) || Hora4ViewAtingida(aiview) || Hora5ViewAtingida(aiview))
                {
                    eventLog1.WriteEntry("AutoImportViews: horário monitorado atingido para a fonte de dados " + aiview.Descr_View + ". Disparando worker para processamento.", EventLogEntryType.Information);
                    DisparaAIViewWorker(aiview);
                }
            }
        }

        /// <summary>
        /// A null value means the time is not set. Otherwise only the hour and minute are compared,
        /// so the date and seconds do not count: a stored 14:05:30 matches any tick from 14:05:00
        /// to 14:05:59.
        /// </summary>
        private static bool Hora1ViewAtingida(AIView view)
        {
            if (view.Hora1 != null)
                if (Convert.ToDateTime(view.Hora1).ToString("HH:mm") == DateTime.Now.ToString("HH:mm"))
                    return true;
            return false;
        }

        /// <summary>
        /// Same minute comparison as Hora1ViewAtingida, applied to the second time slot.
        /// </summary>
        private static bool Hora2ViewAtingida(AIView view)
        {
            if (view.Hora2 != null)
                if (Convert.ToDateTime(view.Hora2).ToString("HH:mm") == DateTime.Now.ToString("HH:mm"))
                    return true;
            return false;
        }

        /// <summary>
        /// Same minute comparison, applied to the third time slot.
        /// </summary>
        private static bool Hora3ViewAtingida(AIView view)
        {
            if (view.Hora3 != null)
                if (Convert.ToDateTime(view.Hora3).ToString("HH:mm") == DateTime.Now.ToString("HH:mm"))
                    return true;
            return false;
        }

        /// <summary>
        /// Same minute comparison, applied to the fourth time slot.
        /// </summary>
        private static bool Hora4ViewAtingida(AIView view)
        {
            if (view.Hora4 != null)
                if (Convert.ToDateTime(view.Hora4).ToString("HH:mm") == DateTime.Now.ToString("HH:mm"))
                    return true;
            return false;
        }

        /// <summary>
        /// Same minute comparison, applied to the fifth time slot.
        /// </summary>
        private static bool Hora5ViewAtingida(AIView view)
        {
            if (view.Hora5 != null)
                if (Convert.ToDateTime(view.Hora5).ToString("HH:mm") == DateTime.Now.ToString("HH:mm"))
                    return true;
            return false;
        }

        /// <summary>
        /// Wraps the INI path in quotes so that a path with spaces reaches the worker as a single
        /// argument.
        /// </summary>
        private string IniEntreAspas()
        {
            return "\"" + sINI + "\"";
        }

        /// <summary>
        /// Builds the command line as the quoted INI path, then the view code, then /DEBUG in debug
        /// mode. Process.Start may return null, which the ?. operator allows for. The handle is
        /// released without waiting, so the worker keeps running on its own.
        /// </summary>
        private void DisparaAIViewWorker(AIView view)
        {
            string args = IniEntreAspas() + " " + view.Cod_View.ToString();
            if (usarModoDebug) args += " /DEBUG";
            ProcessStartInfo psi = new ProcessStartInfo(@"C:\Ixvovik\AIViewWorker.exe", args);
            psi.UseShellExecute = false;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(psi)?.Dispose();
            // Each launch blocks the timer thread for half a second, so a minute with many matches
            // spends that long per launch inside the callback.
            System.Threading.Thread.Sleep(500);
        }


        /// <summary>
        /// For each schedule with a time in the current minute, starts one worker per machine
        /// folder entry that has the same Cod_Assunto. Entries with other Cod_Assunto values are
        /// skipped. A null machine list means the match is logged but nothing is launched.
        /// </summary>
        private void Processa_Horarios()
        {
            if (listaDeHorarios == null) return;
            foreach (AIHorario aiH in listaDeHorarios)
            {
                if (deveSair)
                {
                    break;
                }
                if (Hora1HorarioAtingida(aiH) || Hora2HorarioAtingida(aiH) || Hora3HorarioAtingida(aiH) || Hora4HorarioAtingida(aiH) || Hora5HorarioAtingida(aiH))
                {
                    eventLog1.WriteEntry("AutoImport: horário monitorado atingido para a série " + aiH.Cod_Assunto, EventLogEntryType.Information);
                    if (listaDeMaquinas != null)
                    {
                        foreach (AIMaquina m in listaDeMaquinas)
                        {
                            // This check stops the inner loop mid-schedule, and the outer check
                            // then stops the remaining schedules.
                            if (deveSair)
                            {
                                break;
                            }
                            if (m.Cod_Assunto == aiH.Cod_Assunto)
                            {
                                if (deveSair)
                                {
                                    break;
                                }
                                eventLog1.WriteEntry("AutoImport: série " + aiH.Cod_Assunto + " será processada agora. Disparando worker para <" + m.Pasta + ">.", EventLogEntryType.Information);
                                DisparaAIWorker(m);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the command line as the quoted INI path, the operator code, the quoted folder,
        /// and then /DEBUG in debug mode, for example "&lt;ini&gt;" 3 "D:\entrada" /DEBUG.
        /// </summary>
        private void DisparaAIWorker(AIMaquina maquina)
        {
            string args = IniEntreAspas() + " " + maquina.Cod_Operador + " \"" + maquina.Pasta + "\"";
            if (usarModoDebug) args += " /DEBUG";
            ProcessStartInfo psi = new ProcessStartInfo(@"C:\Ixvovik\AutoImportWorker.exe", args);
            psi.UseShellExecute = false;
            Process.Start(psi)?.Dispose();
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Uses the same HH:mm comparison as the view checks, with a null time counting as not set.
        /// </summary>
        private static bool Hora1HorarioAtingida(AIHorario hora)
        {

            if (hora.Hora1 != null)
            {
                if (Convert.ToDateTime(hora.Hora1).ToString("HH:mm") == DateTime.Now.ToString("HH:mm"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same check as Hora1HorarioAtingida, applied to the second time slot.
        /// </summary>
        private static bool Hora2HorarioAtingida(AIHorario hora)
        {
            if (hora.Hora2 != null)
                if (Convert.ToDateTime(hora.Hora2).ToString("HH:mm") == DateTime.Now.ToString("HH:mm"))
                    return true;
            return false;
        }

        /// <summary>
        /// Same check, applied to the third time slot.
        /// </summary>
        private static bool Hora3HorarioAtingida(AIHorario hora)
        {
            if (hora.Hora3 != null)
                if (Convert.ToDateTime(hora.Hora3).ToString("HH:mm") == DateTime.Now.ToString("HH:mm"))
                    return true;
            return false;
        }

        /// <summary>
        /// Same check, applied to the fourth time slot.
        /// </summary>
        private static bool Hora4HorarioAtingida(AIHorario hora)
        {
            if (hora.Hora4 != null)
                if (Convert.ToDateTime(hora.Hora4).ToString("HH:mm") == DateTime.Now.ToString("HH:mm"))
                    return true;
            return false;
        }

        /// <summary>
        /// Same check, applied to the fifth time slot.
        /// </summary>
        private static bool Hora5HorarioAtingida(AIHorario hora)
        {
            if (hora.Hora5 != null)
                if (Convert.ToDateTime(hora.Hora5).ToString("HH:mm") == DateTime.Now.ToString("HH:mm"))
                    return true;
            return false;
        }

        /// <summary>
        /// deveSair is set first so that running loops stop launching workers. Then, while a list
        /// load is in progress, up to six one-second extensions are requested and waited for before
        /// the timers are disposed.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                deveSair = true;

                // podeSair is checked again on each pass, so once a load finishes the remaining
                // passes do nothing. The total wait is at most six seconds.
                for (int i = 0; i < 6; i++)
                    if (!podeSair)
                    {
                        RequestAdditionalTime(1000);
                        System.Threading.Thread.Sleep(1000);
                    }

                // The timers are disposed after the wait, so no new tick starts after this point,
                // although a callback already running may finish.
                timerWorker.Stop();
                timerWorker.Dispose();

                timerRefresh.Stop();
                timerRefresh.Dispose();

                // Dropping the lists also makes any later Processa_* call return at once.
                listaDeHorarios = null;
                listaDeMaquinas = null;
                listaDeViews = null;

                base.OnStop();

            }
            finally
            {
                // Runs even if the shutdown steps throw, so the stop is always logged.
                eventLog1.WriteEntry("O serviço Ixvovik AutoImportSvc foi parado.");
            }
        }

        /// <summary>
        /// Lets a caller run the start sequence outside the Service Control Manager. OnStart does
        /// not read its args, so passing null is harmless.
        /// </summary>
        public void Debug()
        {
            OnStart(null);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            // 
            // AutoImportSvc
            // 
            this.ServiceName = "AutoImportSvc";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();

        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
