/*
 * Sends freight electronic payment records to a SOAP web service and runs background polling loops
 * for automatic closing and for REINF processing. ProcessarPEF goes through a list of records,
 * counts each send attempt in the automatic-generation table, calls the service and logs the
 * outcome. ExecutarProcedimentoPEFEncerramento polls for records awaiting closing and groups them
 * by grupo, empresa and filial. For each group that has no tracked thread in
 * ControleExecucaoThreadPEFEncerramento, it starts one, and that thread opens its own Transacao
 * before calling ProcessarEncerrarPEF. The RemoveThreadLista methods prune finished threads from
 * the shared control lists and, once bNonStop is false, join the live ones, while
 * RegistraQtdDeTentativas raises the closing attempt count that the poll query filters on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Services.WS;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using Newtonsoft.Json;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        #region Processar PEF
        /// <summary>
        /// Each record carries its own grupo and empresa keys; pGrupo and pEmpresa are only used in
        /// the outer catch, which logs failures that happen outside the per-record loop, such as
        /// building the proxy.
        /// </summary>
        public void ProcessarPEF(int pGrupo, int pEmpresa, int pFilial, List<Entidades.Repositorios.pagamentoeletronicofrete> pPEF, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (WS.PEF.PEF vPEF = new WS.PEF.PEF())
                {
                    vPEF.Url = cUrlWebService + "DrateVio/EDIWS/PEF.asmx";
                    // The timeout is in milliseconds: 600000 ms is ten minutes for each call on
                    // this proxy.
                    vPEF.Timeout = 600000;
                    foreach (var vPEFAuto in pPEF)
                    {
                        // A failure on one record is logged and the loop moves on, so one bad
                        // record does not stop the rest of the batch.
                        try
                        {
                            using (var rPEF = new Repositorio.DAL.Repositorios.gerardocumentoautomatico_pefRepositorio(pTransacao.getContext()))
                            {
                                // The attempt counter lives in the automatic-generation row that
                                // matches the record's grupo, empresa and sequencia. If no such
                                // row exists, the record is sent without any counting or limit.
                                var vGerarDocAutPEF = rPEF.Get(x =>
                                    x.grupo == vPEFAuto.grupo &&
                                    x.empresa == vPEFAuto.empresa &&
                                    x.sequenciapef == vPEFAuto.sequencia).FirstOrDefault();

                                if (vGerarDocAutPEF != null)
                                {
                                    // Three is the cap. A row whose count is already 3 or more is
                                    // logged and skipped, and it stays skipped until the row is
                                    // changed elsewhere.
                                    if (vGerarDocAutPEF.tentativatransmitir >= 3)
                                    {
                                        string vMensagem = "Já foram efetuadas 3 tentativas de envio. Favor verifique o documento e se necessário atualize o documento para novo envio.";
                                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarPEF", vMensagem, null, (int)enuTipoRetornoJson.Grupo_Empresa, vPEFAuto.grupo, vPEFAuto.empresa, null, null, null, null, vPEFAuto.sequencia, null, null);
                                        plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, (long)0, enuRotinaEmissaoAutomatica.PEF, this.ToString() + ".ProcessarPEF", vMensagem, (int)vPEFAuto.codigousuario, (int)enuTipoRetornoJson.Grupo_Empresa, vPEFAuto.grupo, vPEFAuto.empresa, vPEFAuto.filial, vPEFAuto.unidade, null, null, vPEFAuto.sequencia, null, null);
                                        continue;
                                    }
                                    else
                                    {
                                        // The count is saved before the service call, so an
                                        // attempt that throws or returns the Item2 status still
                                        // counts. For example, a count of 2 becomes 3 and the
                                        // record is sent once more; on the next run it is skipped.
                                        vGerarDocAutPEF.tentativatransmitir = vGerarDocAutPEF.tentativatransmitir + 1;
                                        rPEF.Atualizar(vGerarDocAutPEF, new string[] { "tentativatransmitir" });
                                        rPEF.SaveAll();
                                    }
                                }
                            }

                            WS.PEF.RetornoWSDrateVio vSituacao = vPEF.EnviarContratoFrete(vPEFAuto.grupo, vPEFAuto.empresa, vPEFAuto.sequencia);
                            // An Item2 status is logged as a warning and as an automatic-document
                            // error. Any other status is logged at debug level.
                            if (vSituacao.SituacaoEnvio == WS.PEF.SituacaoEnvio.Item2)
                            {
                                string vMensagem = vSituacao.MensagemCompleta;
                                plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarPEF", vMensagem, null, (int)enuTipoRetornoJson.Grupo_Empresa, vPEFAuto.grupo, vPEFAuto.empresa, null, null, null, null, vPEFAuto.sequencia, null, null);
                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, (long)0, enuRotinaEmissaoAutomatica.PEF, this.ToString() + ".ProcessarPEF", vMensagem, (int)vPEFAuto.codigousuario, (int)enuTipoRetornoJson.Grupo_Empresa, vPEFAuto.grupo, vPEFAuto.empresa, vPEFAuto.filial, vPEFAuto.unidade, null, null, vPEFAuto.sequencia, null, null);
                            }
                            else
                            {
                                // Payables composition runs only when dratevioi is 2, and only on
                                // the non-Item2 path.
                                if (vPEFAuto.dratevioi == 2)
                                {
                                    Contaapagar_PEF_Compor(vPEFAuto.grupo, vPEFAuto.empresa, vPEFAuto.sequencia, pTransacao, plog);
                                }

                                string vMensagem = vSituacao.MensagemCompleta;
                                plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ProcessarPEF", vMensagem, null, (int)enuTipoRetornoJson.Grupo_Empresa, vPEFAuto.grupo, vPEFAuto.empresa, null, null, null, null, vPEFAuto.sequencia, null, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarPEF", null, null, (int)enuTipoRetornoJson.Grupo_Empresa, vPEFAuto.grupo, vPEFAuto.empresa, null, null, null, null, vPEFAuto.sequencia, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                            plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, (long)0, enuRotinaEmissaoAutomatica.PEF, this.ToString() + ".ProcessarPEF", ex, (int)vPEFAuto.codigousuario, (int)enuTipoRetornoJson.Grupo_Empresa, vPEFAuto.grupo, vPEFAuto.empresa, vPEFAuto.filial, vPEFAuto.unidade, null, null, vPEFAuto.sequencia, null, null);
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarPEF", null, null, (int)enuTipoRetornoJson.Grupo_Empresa, pGrupo, pEmpresa, null, null, null, null, null, null, null, null, null, ex2, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        private void RemoveThreadListaPEF(LogIncluir plog)
        {
            try
            {
                // The loop walks a ToList copy, because removing entries from the list it is
                // enumerating would throw.
                foreach (var nControle in ControleExecucaoThreadPEF.ToList())
                {
                    if (!nControle.thrd.IsAlive)
                    {
                        if (plog != null)
                        {
                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadPEF", nControle.processo, nControle.controle, null, null, null, null, null, null, null, null, "REMOVIDO");
                        }
                        ControleExecucaoThreadPEF.Remove(nControle);
                    }
                    else
                    {
                        // While the service keeps running, live threads are left alone. During
                        // shutdown, Join blocks until each one finishes, so the list is empty when
                        // this returns.
                        if (bNonStop == false)
                        {
                            nControle.thrd.Join();
                            ControleExecucaoThreadPEF.Remove(nControle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The shutdown call passes a null log, so errors at that point are dropped
                // silently.
                if (plog != null)
                {
                    plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThreadPEF", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                }
            }
        }
        #endregion

        #region Processar Encerramento
        private void ExecutarProcedimentoPEFEncerramento()
        {
            // cGefu holds the group key of the most recent loop pass.
            string cGefu = "";

            try
            {
                // Each pass uses a fresh Transacao and log. Their scope ends before the sleep, so
                // no context stays open between polls.
                while (bNonStop == true)
                {
                    using (var vTransacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, vTransacao.getContext());
                        vTransacao.SetProcedureLog(plog.GravaLog);
                        // Finished threads are pruned first, which frees their group keys so those
                        // groups can get a new thread in this same pass.
                        RemoveThreadListaPEFEncerramento(plog);

                        using (var rPEF = new Repositorio.DAL.Repositorios.pagamentoeletronicofreteRepositorio(vTransacao.getContext()))
                        {
                            // Candidates have a non-empty numerociot, no closing date,
                            // encerrarautomaticamente equal to 1 and fewer than three closing
                            // attempts, oldest dtinc first. RegistraQtdDeTentativas pushes failing
                            // records past that limit.
                            var vListaPEF = rPEF.Get(x =>
                                   !String.IsNullOrEmpty(x.numerociot) && x.dtencerramento == null && x.encerrarautomaticamente == 1 && x.qtdtentativaencerramento < 3)
                                       .OrderBy(x => x.dtinc).ToList();
                            if (vListaPEF.Count() > 0)
                            {
                                var vListaPEFGrupoEmpresa =
                                 from result in vListaPEF
                                 group result by new { result.grupo, result.empresa, result.filial } into y
                                 select new { Grupo = y.Key.grupo, Empresa = y.Key.empresa, Filial = y.Key.filial, listaPEF = y };

                                foreach (var vRegPEF in vListaPEFGrupoEmpresa)
                                {
                                    // For example, grupo 1, empresa 2 and filial 3 give the key
                                    // "1.2.3".
                                    cGefu = $@"{vRegPEF.Grupo}.{vRegPEF.Empresa}.{vRegPEF.Filial}";
                                    // A group that already has a tracked thread is not started
                                    // again. Its records wait for a later poll, which keeps one
                                    // closing thread per group at a time.
                                    if (ControleExecucaoThreadPEFEncerramento.Where(x => x.processo == "PEFEncerramento" && x.controle == cGefu).FirstOrDefault() == null)
                                    {
                                        ControleEmissao nCtrlEmi = new ControleEmissao() { processo = "PEFEncerramento", controle = cGefu, dtexecucao = DateTime.Now };
                                        // The foreach variable is scoped per iteration, so each
                                        // thread captures its own group and the list of records in
                                        // it.
                                        nCtrlEmi.thrd = new Thread(() => ThreadPEFEncerramento(Convert.ToInt32(vRegPEF.Grupo), Convert.ToInt32(vRegPEF.Empresa), Convert.ToInt32(vRegPEF.Filial), vRegPEF.listaPEF.ToList()));
                                        nCtrlEmi.thrd.Start();
                                        ControleExecucaoThreadPEFEncerramento.Add(nCtrlEmi);

                                        plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadPEFEncerramento", nCtrlEmi.processo, nCtrlEmi.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                                    }
                                }
                            }
                        }
                    }

                    // With automatic closing turned off, the loop makes a single pass and exits.
                    if (!ParametroSistema.processarEncerramentoAutomaticoPEF)
                    {
                        break;
                    }

                    if (bNonStop == true)
                    {
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoPEFEncerramento));
                    }
                }

                // On shutdown, remaining closing threads are joined before the method returns.
                if (bNonStop == false)
                {
                    RemoveThreadListaPEFEncerramento(null);
                }
            }
            catch (Exception ex)
            {
                // Errors here go to the Windows event log, because the per-pass log object is out
                // of scope in this catch.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// This runs on its own thread, so it builds its own Transacao and log instead of sharing
        /// the poller's, and the using block disposes them when closing ends.
        /// </summary>
        public void ThreadPEFEncerramento(int pGrupo, int pEmpresa, int pFilial, List<Entidades.Repositorios.pagamentoeletronicofrete> pPEF)
        {
            try
            {
                using (var vTransacao = new Transacao())
                {
                    LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, vTransacao.getContext());
                    vTransacao.SetProcedureLog(plog.GravaLog);
                    // Any exception that escapes ProcessarEncerrarPEF is written to the Windows
                    // event log, and the thread then ends. The next prune removes it from the
                    // control list.
                    ProcessarEncerrarPEF(pGrupo, pEmpresa, pFilial, pPEF, vTransacao, plog);
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// This mirrors RemoveThreadListaPEF but works on the closing-thread list, which the poller
        /// relies on to know which groups are busy.
        /// </summary>
        private void RemoveThreadListaPEFEncerramento(LogIncluir plog)
        {
            try
            {
                foreach (var nControle in ControleExecucaoThreadPEFEncerramento.ToList())
                {
                    if (!nControle.thrd.IsAlive)
                    {
                        if (plog != null)
                        {
                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadPEFEncerramento", nControle.processo, nControle.controle, null, null, null, null, null, null, null, null, "REMOVIDO");
                        }
                        ControleExecucaoThreadPEFEncerramento.Remove(nControle);
                    }
                    else
                    {
                        if (bNonStop == false)
                        {
                            nControle.thrd.Join();
                            ControleExecucaoThreadPEFEncerramento.Remove(nControle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (plog != null)
                {
                    plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThreadPEFEncerramento", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                }
            }
        }

        /// <summary>
        /// Nothing happens when pErro is false. On error, the closing attempt count goes up by one.
        /// For example, 2 becomes 3, and from then on the poll query no longer returns that record.
        /// </summary>
        private void RegistraQtdDeTentativas(bool pErro, Transacao pTransacao, LogIncluir plog, Entidades.Repositorios.pagamentoeletronicofrete pPgtoeFrete)
        {
            if (pErro)
            {
                Entidades.Repositorios.pagamentoeletronicofrete vItemAprovacao = new Entidades.Repositorios.pagamentoeletronicofrete();
                try
                {
                    using (var rPEF = new Repositorio.DAL.Repositorios.pagamentoeletronicofreteRepositorio(pTransacao.getContext()))
                    {
                        // The row is read again by its composite key in the order grupo, empresa,
                        // sequencia, in the given transaction's context, and that fresh copy is
                        // updated rather than pPgtoeFrete itself. If the row is not found, nothing
                        // is counted.
                        vItemAprovacao = rPEF.Find(new object[] { pPgtoeFrete.grupo, pPgtoeFrete.empresa, pPgtoeFrete.sequencia });
                        if (vItemAprovacao != null)
                        {
                            vItemAprovacao.qtdtentativaencerramento = vItemAprovacao.qtdtentativaencerramento + 1;
                            rPEF.Atualizar(vItemAprovacao, new string[] { "qtdtentativaencerramento" });
                            rPEF.SaveAll();
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure while counting is swallowed and logged as a warning with an empty
                    // message, so the caller carries on.
                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarEncerrarPEF.ConsumirWebService", "", null, (int)enuTipoRetornoJson.Grupo_Empresa, pPgtoeFrete.grupo, pPgtoeFrete.empresa, null, null, null, null, pPgtoeFrete.sequencia, null, null);
                }
            }
        }
        #endregion

        #region REINF
        /// <summary>
        /// The loop follows the same pattern as the closing poller: one Transacao per pass, a
        /// single pass when processarREINF is off, and a sleep set by TempoPadraoREINF between
        /// passes while bNonStop is true.
        /// </summary>
        private void ThreadREINF()
        {
            try
            {
                while (bNonStop == true)
                {
                    using (var vTransacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, vTransacao.getContext());
                        vTransacao.SetProcedureLog(plog.GravaLog);
                        ProcessarREINF(vTransacao, plog);
                    }

                    if (!ParametroSistema.processarREINF)
                    {
                        break;
                    }

                    if (bNonStop == true)
                    {
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoREINF));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop for good, since the catch sits outside the while.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }
        #endregion
    }
}
