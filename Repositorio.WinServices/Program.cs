/*
 * Runs one or more named jobs from the command line, each on its own thread, until the user stops
 * them. Main checks the arguments against the Servicos table, builds each job once through its
 * factory, and starts one thread per job running Executar. Executar loops: it runs the job's work,
 * writes any exception to standard error, then waits on the shared Parar event for the job's
 * interval. Ctrl+C or an Enter line sets that event, which ends every wait at once. Main then
 * calls each job's Parar hook, joins all threads and exits the process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;

namespace Repositorio.WinServices
{
    /// <summary>
    /// Partida dos serviços: "Repositorio.WinServices.exe Servico [Servico ...]" executa o método principal de cada serviço
    /// na sua própria thread, de novo a cada intervalo dos seus parâmetros, até Ctrl+C ou Enter.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Hooks for one job. Executar has no default, so every factory entry must set it.
        /// </summary>
        private class Servico
        {
            public Action Executar;
            /// <summary>
            /// Called again after every run, so a changed parameter value takes effect at the next
            /// wait; null means the configured default is used.
            /// </summary>
            public Func<int?> IntervaloMinutos = () => null;
            /// <summary>
            /// Does nothing by default; the entries that override it set bNonStop to false, and
            /// four of those five also call RemoveThreadLista(null).
            /// </summary>
            public Action Parar = () => { };
        }

        /// <summary>Nome do serviço (como em enuCodigoServico) e o trabalhador que o executa.</summary>
        private static readonly Dictionary<string, Func<Servico>> Servicos = new Dictionary<string, Func<Servico>>
        {
            ["CleanService"] = () =>
            {
                // The factory runs once per command-line name, so this instance lives for the
                // whole process and the interval lambda reads its current ParametroSistema after
                // each run.
                var agendamento = new Repositorio.Services.PelvivioCleanService.Agendamento();
                // The ?. makes the interval null while ParametroSistema is null, so Executar falls
                // back to the configured default.
                return new Servico { Executar = agendamento.ExecutarProcedimento, IntervaloMinutos = () => agendamento.ParametroSistema?.TempoPadraoProcessamento };
            },
            ["AvaAuditoria"] = () =>
            {
                var auditoria = new Repositorio.Services.PelvivioAuditoria.Auditoria_Detalhada();
                return new Servico { Executar = auditoria.ExecutarProcedimento, IntervaloMinutos = () => auditoria.ParametroSistema?.TempoPadraoProcessamento };
            },
            ["KnLogin"] = () =>
            {
                var exportacao = new Repositorio.Services.KnLogin.KnLoginExportacao();
                // ExecutarProcedimento runs before GeraDocumento; if the first throws, the second
                // is skipped for that round and Executar logs the exception.
                return new Servico
                {
                    Executar = () => { exportacao.ExecutarProcedimento(); exportacao.GeraDocumento(); },
                    IntervaloMinutos = () => exportacao.ParametroSistema.TempoPadraoProcessamento
                };
            },
            ["AvaImportEdi"] = () =>
            {
                var importacao = new Repositorio.Services.AvaImportEdi.AvaImportEdi();
                // executaAgendamentos runs before executaProcessamento in each round, and an
                // exception in the first skips the second until the next interval.
                return new Servico { Executar = () => { importacao.executaAgendamentos(); importacao.executaProcessamento(); }, IntervaloMinutos = () => importacao.ParametroSistema?.TempoPadraoProcessamento };
            },
            ["Ava_E"] = () =>
            {
                var processamento = new Repositorio.Services.ProcessamentoDocumentoEletronico.ProcessamentoDocumentoEletronico();
                return new Servico
                {
                    Executar = processamento.ExecutarProcedimento,
                    IntervaloMinutos = () => processamento.ParametroSistema?.TempoPadraoProcessamento,
                    Parar = () => { processamento.bNonStop = false; processamento.RemoveThreadLista(null); }
                };
            },
            ["IDEEService"] = () =>
            {
                var importacao = new Repositorio.Services.BrabeVio.ConsultarImportarDocumento();
                return new Servico
                {
                    Executar = importacao.ExecutarProcedimento,
                    IntervaloMinutos = () => importacao.ParametroSistema?.TempoPadraoProcessamento,
                    Parar = () => { importacao.bNonStop = false; importacao.RemoveThreadLista(null); }
                };
            },
            ["MelbeLixSvc3"] = () =>
            {
                var exportacao = new Repositorio.Services.MelbeLixSvc3.MelbeLixSvc3();
                return new Servico
                {
                    Executar = exportacao.ExecutarProcedimento,
                    IntervaloMinutos = () => exportacao.ParametroSistema?.TempoPadraoProcessamento,
                    Parar = () => { exportacao.bNonStop = false; exportacao.RemoveThreadLista(null); }
                };
            },
            ["CalteLio"] = () =>
            {
                var download = new Repositorio.Services.PelmeLia.DownloadDFe();
                return new Servico { Executar = download.ExecutarProcedimento, IntervaloMinutos = () => download.ParametroSistema?.TempoPadraoProcessamento };
            },
            ["AvaProc"] = () =>
            {
                var avaProc = new Repositorio.Services.AvaProc.AvaProc();
                return new Servico { Executar = avaProc.ExecutarProcedimento, IntervaloMinutos = () => avaProc.ParametroSistema?.TempoPadraoProcessamento };
            },
            ["Ava_XMLDISTRIBUICAOService"] = () =>
            {
                var distribuicao = new Repositorio.Services.AvaXmlDistribuicao.CopiaXmlDistribuicao();
                return new Servico
                {
                    Executar = distribuicao.ExecutarProcedimento,
                    IntervaloMinutos = () => distribuicao.ParametroSistema?.TempoPadraoProcessamento,
                    Parar = () => { distribuicao.bNonStop = false; }
                };
            },
            ["FensaBex"] = () =>
            {
                var gerar = new Repositorio.Services.GerarDocumentoAutomatico.GerarDocumentoAutomatico();
                return new Servico
                {
                    Executar = gerar.ExecutarProcedimento,
                    IntervaloMinutos = () => gerar.ParametroSistema?.TempoPadraoProcessamento,
                    Parar = () => { gerar.bNonStop = false; gerar.RemoveThreadLista(null); }
                };
            },
        };

        /// <summary>
        /// Shared by all job threads. Once Set it stays signaled and is never reset, so each later
        /// WaitOne returns true immediately and every loop ends.
        /// </summary>
        private static readonly ManualResetEvent Parar = new ManualResetEvent(false);

        public static int Main(string[] args)
        {
            // One unknown name rejects the whole run with exit code 1. For example, "KnLogin Foo"
            // prints the usage text and starts nothing. Repeated names are accepted, and each
            // repeat gets its own instance and thread.
            if (args.Length == 0 || args.Any(a => !Servicos.ContainsKey(a)))
            {
                Console.Error.WriteLine("Uso: Repositorio.WinServices.exe <servico> [<servico> ...]");
                Console.Error.WriteLine("Serviços: " + string.Join(", ", Servicos.Keys));
                return 1;
            }

            // A missing or non-numeric setting gives 15 minutes. "0" or a negative number parses,
            // but Executar raises it to 1 minute.
            int intervaloPadrao = int.TryParse(ConfigurationManager.AppSettings["IntervaloPadraoMinutos"], out var minutos) ? minutos : 15;
            // ToList runs each factory exactly once. A lazy Select would build new instances on
            // every enumeration, so the Parar hooks called later would reach objects that aren't
            // the running ones.
            var servicos = args.Select(a => Servicos[a]()).ToList();
            // These are foreground threads, which keep the process alive until they finish; this
            // is why Main joins them.
            var threads = servicos.Select(s => new Thread(() => Executar(s, intervaloPadrao))).ToList();
            threads.ForEach(t => t.Start());

            // Setting e.Cancel stops Ctrl+C from ending the process at once, so the orderly
            // shutdown below still runs.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; Parar.Set(); };
            // This is a background thread, so a pending ReadLine doesn't keep the process alive.
            // When input is closed, ReadLine returns null and nothing is set, so only Ctrl+C can
            // stop the jobs.
            new Thread(() => { if (Console.ReadLine() != null) Parar.Set(); }) { IsBackground = true }.Start();
            Console.WriteLine("Serviços iniciados: " + string.Join(", ", args) + " (Ctrl+C ou Enter para parar)");

            Parar.WaitOne();
            Console.WriteLine("Parando...");
            // The hooks run on the main thread while a job may still be inside a run. The event
            // interrupts only the wait, so Join then waits for each current run to finish.
            servicos.ForEach(s => s.Parar());
            threads.ForEach(t => t.Join());
            Console.WriteLine("Serviços parados.");
            // Exit ends the process even though the stdin reader thread is still blocked; the
            // return below is never reached at runtime.
            Environment.Exit(0);
            return 0;
        }

        private static void Executar(Servico pServico, int pIntervaloPadrao)
        {
            // The first run starts immediately. After that, WaitOne returns false on timeout,
            // which causes another run, or true when stopping. For example, a null interval with
            // the default of 15 waits 15 minutes, and an interval of 0 becomes Math.Max(0, 1) = 1
            // minute.
            do
            {
                // Exceptions are caught for each run, so one failing run doesn't end the job's
                // thread.
                try
                {
                    pServico.Executar();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
            while (!Parar.WaitOne(TimeSpan.FromMinutes(Math.Max(pServico.IntervaloMinutos() ?? pIntervaloPadrao, 1))));
        }
    }
}
