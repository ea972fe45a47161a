/*
 * Runs the EDI import schedules. Every active ediprogramacao row is read from its repository. For
 * each one, executaAgendamentos fetches its files locally or over FTP, picks an importer by
 * tipoimportacao and feeds it each pending file. Edi_Complete is attached to each importer's
 * Complete event; when it fires, the returned log rows are stored and the file is moved from the
 * schedule's destination folder to its backup folder. executaProcessamento is a separate pass over
 * the same active schedules that only calls the importer's executeProcessing. Failures are logged,
 * including to the Windows event log, and the loop goes on with the next file or schedule.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Repositorio.DAL.Repositorios;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using Repositorio.Services.Maintenance;
using Repositorio.Services.AvaImportEdi;
using Repositorio.Services.AvaImportNOTFIS;

namespace Repositorio.Services.AvaImportEdi
{
    public class AvaImportEdi
    {
        public Repositorio.Services.Maintenance.AvaImportEdi ParametroSistema = new Repositorio.Services.Maintenance.AvaImportEdi("AvaImportEdi", "ImportacaoNOTFIS");
        /// <summary>
        /// The same LogIncluir instance is passed to the repositories (through GravaLog) and to
        /// every importer, so they all write under this service's code.
        /// </summary>
        private LogIncluir log = new LogIncluir(Enums.enuCodigoServico.AvaImportEdi, "AvaImportEdi", "ImportacaoNOTFIS", null);

        public void executaAgendamentos()
        {
            ProcessamentoEDI moveArquivosEdi = null;
            IImport importExecutor = null;
            IList<FileInfo> arquivosPendentes = null;
            foreach (ediprogramacao agenda in new Repositorio.DAL.Repositorios.ediprogramacaoRepositorio(log.GravaLog).Get(x => x.ativoinativo == 1).ToList<ediprogramacao>())
            {
                string msg = "Executando agendamento: " + agenda.ToString();
                log.GravarLog(Enums.enuTipoLog.Debug, this.ToString() + ".ExecutaAgendamentos", msg);
                // origemimportacao 1 builds a mover from the file mask alone; 2 builds an EDIFTP
                // mover from the schedule's FTP user, password, port and folder plus the mask.
                if (agenda.origemimportacao == 1)
                {
                    moveArquivosEdi = new Repositorio.Util.EDIArquivo(agenda.mascaraarquivo);
                }
                else if (agenda.origemimportacao == 2)
                {
                    moveArquivosEdi = new Repositorio.Util.EDIFTP(agenda.diretorioorigemimportacao, agenda.usuarioftpimportacao, agenda.senhaftpimportacao, agenda.portaftpimportacao.ToString(), agenda.caminhopastaftp, agenda.mascaraarquivo);
                }
                this.log.GravarLog(Enums.enuTipoLog.Debug, this.ToString() + ".ExecutaAgendamentos1bbb", msg);
                // Any failure while moving or listing files skips this schedule entirely, so no
                // importer is created for it.
                try
                {
                    // moveEDI receives sequencia concatenated with cnpjcpfcodigo (sequencia 3 and
                    // "123" give "3123"), and the path it returns replaces diretoriodestino for
                    // the rest of this run.
                    agenda.diretoriodestino = moveArquivosEdi.moveEDI(agenda.diretorioorigemimportacao, agenda.diretoriodestino, agenda.sequencia.ToString() + agenda.cnpjcpfcodigo);
                    this.log.GravarLog(Enums.enuTipoLog.Debug, this.ToString() + ".ExecutaAgendamentos1aaa", "marta aqui: " + agenda.diretoriodestino + "\n" + msg);
                    // The backup folder gets the same suffix. This must happen before any import,
                    // because Edi_Complete reads both diretoriodestino and diretoriobackup from
                    // the agenda when it moves a file.
                    agenda.diretoriobackup = Path.Combine(agenda.diretoriobackup, agenda.sequencia.ToString() + agenda.cnpjcpfcodigo);
                    this.log.GravarLog(Enums.enuTipoLog.Debug, this.ToString() + ".ExecutaAgendamentos2", msg);
                    // Only the files reported as pending in the updated destination folder are
                    // imported.
                    arquivosPendentes = moveArquivosEdi.getPendente(agenda.diretoriodestino);
                }
                catch (Exception ex)
                {
                    this.log.GravarLog(Enums.enuTipoLog.Debug, "erroedi", ex);
                    continue;
                }
                // tipoimportacao 1 uses ImportNOTFIS, and 3 and 4 use
                // PelvivioImportaNotaFiscalSimples. Any other value skips the schedule, after its
                // files have already been moved.
                if (agenda.tipoimportacao == 1)
                {
                    importExecutor = new ImportNOTFIS(this.log);
                }
                else if (new int[] { 3, 4 }.Contains(agenda.tipoimportacao))
                {
                    importExecutor = new PelvivioImportaNotaFiscalSimples.PelvivioImportaNotaFiscalSimples(this.log);
                }
                else
                {
                    continue;
                }
                this.log.GravarLog(Enums.enuTipoLog.Debug, this.ToString() + ".ExecutaAgendamentos3", msg);
                foreach (FileInfo file in arquivosPendentes)
                {
                    try
                    {
                        // Removing before adding keeps exactly one Edi_Complete subscription on
                        // this importer, which is reused for every file of the schedule; without
                        // it the handler would run once more for each file already processed.
                        importExecutor.Complete -= new EventHandler<EdiExecuteCompleteEventArgs>(this.Edi_Complete);
                        importExecutor.Complete += new EventHandler<EdiExecuteCompleteEventArgs>(this.Edi_Complete);
                        // The returned log list is ignored here; the rows reach the database only
                        // through the Complete event.
                        importExecutor.executeImport(file, agenda);
                    }
                    catch (Exception ex)
                    {
                        // A failing file is logged to the service log and the Windows event log,
                        // then the loop moves on to the next file; in this class only Edi_Complete
                        // moves a file to backup.
                        this.log.GravarLog(Enums.enuTipoLog.Error, "executaAgendamentos", ex);
                        string str1 = ex.Message == null ? "" : ex.Message;
                        string str2 = ex.InnerException == null ? "" : ex.InnerException.ToString();
                        string str3 = ex.StackTrace == null ? "" : ex.StackTrace;
                        EventoWindows.GravarEvento("AvaImportEdi", "executaAgendamentos", string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", str1, str2, str3), System.Diagnostics.EventLogEntryType.Error, null);
                    }
                }
            }
        }

        /// <summary>
        /// Selects the importer by tipoimportacao exactly as executaAgendamentos does, but handles
        /// no files and subscribes no Complete handler; executeProcessing receives only the
        /// schedule.
        /// </summary>
        public void executaProcessamento()
        {
            IImport importExecutor = null;
            foreach (ediprogramacao agenda in new Repositorio.DAL.Repositorios.ediprogramacaoRepositorio(log.GravaLog).Get(x => x.ativoinativo == 1).ToList<ediprogramacao>())
            {
                string msg = "Executando agendamento: " + agenda.ToString();
                log.GravarLog(Enums.enuTipoLog.Debug, this.ToString() + ".ExecutaAgendamentos", msg);
                if (agenda.tipoimportacao == 1)
                {
                    importExecutor = new ImportNOTFIS(this.log);
                }
                else if (new int[] { 3, 4 }.Contains(agenda.tipoimportacao))
                {
                    importExecutor = new PelvivioImportaNotaFiscalSimples.PelvivioImportaNotaFiscalSimples(this.log);
                }
                else
                {
                    continue;
                }
                try
                {
                    importExecutor.executeProcessing(agenda);
                }
                catch (Exception ex)
                {
                    this.log.GravarLog(Enums.enuTipoLog.Error, "ExecutaProcessamento", ex);
                    string str1 = ex.Message == null ? "" : ex.Message;
                    string str2 = ex.InnerException == null ? "" : ex.InnerException.ToString();
                    string str3 = ex.StackTrace == null ? "" : ex.StackTrace;
                    EventoWindows.GravarEvento("AvaImportEdi", "ExecutaProcessamento", string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", str1, str2, str3), System.Diagnostics.EventLogEntryType.Error, null);
                }
            }
        }

        /// <summary>
        /// Stores the log rows first, then moves the file from the agenda's destination folder to
        /// its backup folder, both paths having been rewritten by executaAgendamentos before the
        /// import.
        /// </summary>
        private void Edi_Complete(object sender, EdiExecuteCompleteEventArgs e)
        {
            new ediprogramacao_logRepositorio(log.GravaLog).insereListaRegistroLog(e.Retorno);
            Repositorio.Util.ProcessamentoEDI.moveEDIBackup(e.Fileinfo, e.Agenda.diretoriodestino, e.Agenda.diretoriobackup);
        }
    }
}
