/*
 * Runs the automatic document jobs shown here: importing pending WMS invoice XML, and generating
 * PEF records from collection requests. ThreadPEF and ThreadProgramacaoEmbarque each open their
 * own Transacao and build a LogIncluir on its context. They register that log for database
 * procedures and then hand the request list to the matching Processar method with that same
 * transaction and log. ProcessarPEF routes each gerardocumentoautomatico by dratevioi and, for
 * value 2, first checks for blocking manifest rows before calling GerarPefApartirColeta. Failures
 * reported by the database functions through an erro flag are written to both the general log and
 * the per-sequence automatic-document log instead of being thrown. Exceptions are caught and
 * logged at each level, so callers never see them.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.Entidades.Funcoes;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.Services.GerarDocumentoAutomatico
{
    public partial class GerarDocumentoAutomatico
    {
        #region -- Métodos Privados  EMISSÃO NOTA FISCAL WMS --

        /// <summary>
        /// Imports every pending WMS invoice for the group and company. The whole loop sits inside
        /// one try, so an exception from any import ends the run for the remaining invoices; the
        /// error is logged with only group and company.
        /// </summary>
        public void ProcessarNFWMS(int pGrupo, int pEmpresa, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // The three null arguments leave the function's other filters unset. ToList
                // materialises the whole pending list before any import starts.
                var nWMS = new fnc_xmlimportacaoautomaticawms_verificapendenciaFuncao(pTransacao.getContext()).Executar(pGrupo, pEmpresa, null, null, null).ToList();
                foreach (fnc_xmlimportacaoautomaticawms_verificapendencia iNotaWMS in nWMS)
                {
                    ImportarXML_NotaFiscalWMS(iNotaWMS, pTransacao, plog);
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(Maintenance.Enums.enuTipoLog.Error, ToString() + ".ProcessarNFWMS", null, null, null, pGrupo, pEmpresa, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        #endregion

        #region -- Métodos Privados Integração Cylevia --

        /// <summary>
        /// Converts a minute count into a TimeSpan, for example 15 gives 00:15:00. If the
        /// conversion throws, the default TimeSpan.Zero is returned and the error goes straight to
        /// the Windows event log, because no LogIncluir is available here.
        /// </summary>
        private TimeSpan BuscaTempoPadrao(int TempoMinuto)
        {
            TimeSpan Somasegundo = new TimeSpan();
            try
            {
                Somasegundo = TimeSpan.FromMinutes(TempoMinuto);
            }
            catch (Exception ex)
            {
                // Each part is replaced by an empty string when null, so string.Format always
                // receives three values to join into one message.
                string result = ex.Message == null ? "" : ex.Message;
                string result1 = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string result2 = ex.StackTrace == null ? "" : ex.StackTrace;
                Repositorio.Util.EventoWindows.GravarEvento("Ava_E", "BuscaTempoPadrao", string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", result, result1, result2), EventLogEntryType.Error, null);
            }
            return Somasegundo;
        }

        /// <summary>
        /// Thread entry point for PEF generation: everything runs in a fresh Transacao that is
        /// disposed when the batch ends.
        /// </summary>
        private void ThreadPEF(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico)
        {
            try
            {
                using (Transacao ctx = new Transacao())
                {
                    // The log is built on the same context as the transaction, so its records are
                    // written through the connection used by the work it describes.
                    LogIncluir plog = new LogIncluir(Maintenance.Enums.enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, ctx.getContext());
                    // Registers GravaLog as the procedure log callback on the transaction before
                    // any database function runs, so their messages are captured for the whole
                    // batch.
                    ctx.SetProcedureLog(plog.GravaLog);
                    ProcessarPEF(pGrupo, pEmpresa, pFilial, pUnidade, pGerarDocumentoAutomatico, ctx, plog);
                }
            }
            catch (Exception ex)
            {
                // Reached when the transaction or log cannot be created, or when an exception
                // escapes ProcessarPEF; the Windows event log is the only sink left at that point.
                Repositorio.Util.EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Handles each request in list order. A failure inside GerarPefApartirColeta is caught
        /// there, so the remaining requests still run; only exceptions outside that call reach the
        /// catch below and end the loop.
        /// </summary>
        public void ProcessarPEF(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (var gda_DAL = new gerardocumentoautomaticoRepositorio(pTransacao.getContext()))
                {
                    foreach (var gerardocaut in pGerarDocumentoAutomatico)
                    {
                        // Requests with dratevioi 2 are checked before generation; any other value
                        // goes straight to GerarPefApartirColeta, which itself acts only on values
                        // 1 and 2.
                        if (gerardocaut.dratevioi == 2)
                        {
                            using (var gda_manif_DAL = new gerardocumentoautomatico_manifestoRepositorio(pTransacao.getContext()))
                            {
                                // Any manifest row for this sequence with numero above 1000000
                                // blocks generation for this request; FirstOrDefault only tests
                                // whether such a row exists.
                                var manifestogerardocaut = gda_manif_DAL.Get(x => x.sequencia == gerardocaut.sequencia && x.numero > 1000000).FirstOrDefault();

                                if (manifestogerardocaut == null)
                                {
                                    GerarPefApartirColeta(gerardocaut, pTransacao, plog);
                                }
                                else
                                {
                                    string mensagemNCON = string.Format("Coleta número: {0}, Mensagem: Não é possível gerar o pef automaticamente pois existe manifesto gerado a partir desta coleta que não esta impresso.", gerardocaut.numero);
                                    // The blocked request is recorded twice: as an Information
                                    // entry in the general log and as an Error entry in the
                                    // automatic-document log tied to the sequence. Then the loop
                                    // moves on.
                                    plog.GravarLog(enuTipoLog.Information, this.ToString() + ".ProcessarPEF", mensagemNCON, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null);
                                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.gerarpef_ton, this.ToString() + ".ProcessarPEF", mensagemNCON, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                                }
                            }
                        }
                        else
                        {
                            GerarPefApartirColeta(gerardocaut, pTransacao, plog);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarPEF", null, null, null, pGrupo, pEmpresa, pFilial, pUnidade, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Two independent try blocks handle the two dratevioi values. An exception in the first
        /// block is logged but does not skip the second, and each block writes both a general-log
        /// entry and an automatic-document entry on failure.
        /// </summary>
        private void GerarPefApartirColeta(gerardocumentoautomatico gerardocaut, Transacao pTransacao, LogIncluir plog)
        {
            manifestoRepositorio manif_DAL;
            manifesto manifestoPK;
            try
            {
                if (gerardocaut.dratevioi == 2)
                {
                    //Gerar Pef PefAvulso
                    using (fnc_gerar_pefFuncao fnc_pef = new fnc_gerar_pefFuncao(pTransacao.getContext()))
                    using (var gda_manif_DAL = new gerardocumentoautomatico_manifestoRepositorio(pTransacao.getContext()))
                    {
                        // Loads every manifest linked to the request's sequence; one PEF call is
                        // made per manifest, so a request with three linked manifests triggers up
                        // to three calls.
                        var manifs = gda_manif_DAL.Get(x => x.sequencia == gerardocaut.sequencia).ToList();

                        foreach (var m in manifs)
                        {
                            // A new repository is created for each manifest and disposed at the
                            // end of the same iteration.
                            manif_DAL = new manifestoRepositorio(pTransacao.getContext());
                            // The seven key parts from the link row are passed in the same order
                            // as the manifest's key: group, company, branch, unit, number
                            // differentiator, series, number.
                            manifestoPK = manif_DAL.Find(m.grupo, m.empresa, m.filial, m.unidade, m.diferenciadornumero, m.serie, m.numero);

                            // A missing manifest and a cancelled one (dtcancelamento set) both
                            // take the else branch and are logged as cancelled.
                            if (manifestoPK != null && manifestoPK.dtcancelamento == null)
                            {
                                // Arguments are passed as strings in a fixed positional order; the
                                // literal "NULL" is sent as text. The message built on the error
                                // path repeats these values in the same order, so both lists must
                                // change together.
                                fnc_gerar_pef retorno = fnc_pef.ExecuteProc("fnc_gerar_pef", new string[] { "23", m.grupo.ToString(), m.empresa.ToString(), m.filial.ToString(), m.unidade.ToString(), m.diferenciadornumero.ToString(), m.serie.ToString(), m.numero.ToString(), "NULL", gerardocaut.usuariocodigoemissor.ToString(), gerardocaut.sequencia.ToString() }).FirstOrDefault();

                                // An erro flag from fnc_gerar_pef is logged, not thrown, and the
                                // loop continues with the next manifest.
                                if (retorno.erro)
                                {
                                    string mensagemNCON = string.Format("Retorno método \"fnc_gerar_pef\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}): ", "23", m.grupo, m.empresa, m.filial, m.unidade, m.diferenciadornumero, m.serie, m.numero, "NULL", gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + retorno.mensagem;
                                    plog.GravarLog(enuTipoLog.Information, ToString() + ".GerarPefApartirColeta", mensagemNCON, retorno.exceptioncontext, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia, null, null, null);
                                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.gerarpef_ton, this.ToString() + ".GerarPefApartirColeta", mensagemNCON, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                                }
                            }
                            else
                            {
                                // Logged as Atencao rather than Error in the automatic-document
                                // log, because skipping a cancelled manifest is treated as
                                // expected.
                                string mensagemNCON = string.Format("Manifesto cancelado pef não será gerado, pk({0},{1},{2},{3},{4},{5},{6}): ", m.grupo, m.empresa, m.filial, m.unidade, m.diferenciadornumero, m.serie, m.numero);
                                plog.GravarLog(enuTipoLog.Information, ToString() + ".GerarPefApartirColeta", mensagemNCON, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia, null, null, null);
                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Atencao, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.gerarpef_ton, this.ToString() + ".GerarPefApartirColeta", mensagemNCON, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                            }

                            manif_DAL.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".GerarPefApartirColeta", null, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia, ex, EventoWindowsLog, EventoWindowsFonte);
                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.gerarpef_ton, this.ToString() + ".GerarPefApartirColeta", ex, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
            }

            // Runs even when the first block threw. Only dratevioi 1 requests do anything here, so
            // a request never takes both paths.
            try
            {
                if (gerardocaut.dratevioi == 1)
                {
                    if (gerardocaut.gerarafretamento == 1)
                        return; //Pef será gerado qdo tiver sido emitido todos manifestos do afretamento.

                    //Gerar Pef Normal
                    using (var fnc_gerardocAut_pef = new fnc_gerardocumentoautomatico_processar_pefFuncao(pTransacao.getContext()))
                    {
                        // The database function receives only the issuing user and the sequence;
                        // it works out everything else about the request from the sequence.
                        var returnProcess = fnc_gerardocAut_pef.Executar(gerardocaut.usuariocodigoemissor, gerardocaut.sequencia);

                        // As in the first block, a reported erro is recorded in both logs and the
                        // method returns normally.
                        if (returnProcess.erro)
                        {
                            string mensagemNCON = string.Format("Retorno método \"fnc_gerardocumentoautomatico_processar_pef\" paramêtros({0},{1}): ", gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + returnProcess.mensagem;
                            plog.GravarLog(enuTipoLog.Information, ToString() + ".GerarPefApartirColeta", mensagemNCON, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia, null, null, null);
                            plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.gerarpef_ton, this.ToString() + ".GerarPefApartirColeta", mensagemNCON, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".GerarPefApartirColeta", null, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia, ex, EventoWindowsLog, EventoWindowsFonte);
                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.gerarpef_ton, this.ToString() + ".GerarPefApartirColeta", ex, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
            }
        }

        /// <summary>
        /// Same setup as ThreadPEF: its own Transacao, a LogIncluir on its context and the
        /// procedure log callback. It hands the batch to ProcessarProgramacaoEmbarque instead.
        /// </summary>
        private void ThreadProgramacaoEmbarque(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico)
        {
            try
            {
                using (Transacao ctx = new Transacao())
                {
                    LogIncluir plog = new LogIncluir(Maintenance.Enums.enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, ctx.getContext());
                    ctx.SetProcedureLog(plog.GravaLog);
                    ProcessarProgramacaoEmbarque(pGrupo, pEmpresa, pFilial, pUnidade, pGerarDocumentoAutomatico, ctx, plog);
                }
            }
            catch (Exception ex)
            {
                // Catches any failure to set up the transaction or log, and any exception that
                // escapes the processing call, writing it only to the Windows event log.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }
        #endregion
    }
}
