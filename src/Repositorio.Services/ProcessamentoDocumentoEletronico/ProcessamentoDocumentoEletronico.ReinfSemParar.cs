/*
 * Finds REINF declarations still waiting for closure, asks the EFD-Reinf web service for each
 * one's closing result, and adds one to a declaration's transmission-attempt counter when the
 * query fails. It also runs an endless worker loop. Each pass opens a new transaction and log,
 * imports the toll-voucher statement for every active company of every active group, then sleeps
 * until the next pass. Errors are caught and logged per company, per group/company pair or per
 * declaration, so one failure does not stop the others.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using Services.WS.AverbacaoWS;
using Services.WS.REINF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        /// <summary>
        /// Windows event log name and source. They go to GravarLog and EventoWindows.GravarEvento
        /// so that errors are also written with an EventLogEntryType.
        /// </summary>
        private static string EventoWindowsLog = "Ava_E";        
        private static string EventoWindowsFonte = "ServicoProcessarDocumentoEletronico";

        /// <summary>
        /// One list of ControleEmissao entries per kind of processing. Each list belongs to this
        /// instance and starts empty.
        /// </summary>
        private List<ControleEmissao> ControleExecucaoThread = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadCTe = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadNFSe = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadNFe = new List<ControleEmissao>();               
        private List<ControleEmissao> ControleExecucaoThreadMDe = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadPEF = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadPEFEncerramento = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadMDFe = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadGNRE = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadDadosAuxiliares = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadGR = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadAverbacao = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadValePedagio = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadIntegracaoFusion = new List<ControleEmissao>();
        #region REINF
        public void ProcessarREINF(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (reinf_declaracaoRepositorio _reinfDeclaracaoRepositorio = new reinf_declaracaoRepositorio(pTransacao.getContext()))
                {
                    // ToList loads the rows before GroupBy, so the grouping runs in memory.
                    // Grouping means the company configuration is read once per group/company
                    // pair. For example, three pending declarations of group 1, company 2 give one
                    // Find and three ProcessarLoteREINF calls.
                    var ListaDeclaracao = _reinfDeclaracaoRepositorio.BuscarDeclaracaoPendenteFechamento(0, 0)
                                .ToList().GroupBy(x => new { x.grupo, x.empresa })
                                .Select(y => new { y.Key.grupo, y.Key.empresa, listDoc = y });

                    foreach (var item in ListaDeclaracao)
                    {
                        try
                        {
                            var _empresaRepositorio = new empresa_configuracaoRepositorio(pTransacao.getContext());
                            empresa_configuracao oEmp = _empresaRepositorio.Find(item.grupo, item.empresa);

                            // With no configuration there is no web-service access key. The pair's
                            // declarations are skipped with a warning, and none of them counts as
                            // an attempt.
                            if (oEmp == null)
                            {
                                string mensagem = string.Format("Grupo: {0}, Empresa: {1} não possui configuração definida.", item.grupo, item.empresa);
                                plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarREINF", mensagem);
                                continue;
                            }

                            foreach (var x in item.listDoc)
                            {
                                // grupo and empresa are nullable and read with .Value. A null
                                // throws here and lands in the catch below for the whole pair. A
                                // missing inclusion user falls back to id 1.
                                ProcessarLoteREINF(x.grupo.Value,
                                    x.empresa.Value,
                                    oEmp.chaveacessowebservicedocumentoeletronico,
                                    x.idreinfdeclaracao,
                                    x.usuarioinclusao ?? 1,
                                    pTransacao,
                                    plog);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Per-pair catch. It logs with the pair's group and company, and the
                            // loop goes on with the next pair.
                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarREINF", null, null, 168, item.grupo, item.empresa,
                                        null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                        }
                    }
                }//fim _reinfDeclaracaoRepositorio
            }
            catch (Exception exp)
            {
                // Reached only when the pending-declaration query itself or the repository fails.
                // No group or company is known at that point.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarREINF", null, null, null, null, null,
                              null, null, null, null, null, null, null, null, null, exp, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Pairs an error flag with a message.
        /// </summary>
        private class RetornoProcedimento
        {
            public bool erro { get; set; }
            public string mensagem { get; set; }
        }

        /// <summary>
        /// Queries the closing result of one declaration. The result counts as a failure when
        /// sucesso is false or when anything throws. Either way RegistraQtdDeTentativasReinf adds
        /// one attempt. A successful query leaves the counter untouched.
        /// </summary>
        private void ProcessarLoteREINF(int pGrupo, int pEmpresa, string pChaveAcessoWs, long pIdDeclaracao, long pIdUsuario, 
            Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                bool erro = false;

                using (global::Services.WS.REINF.EFDReinf _ws = new global::Services.WS.REINF.EFDReinf())
                {
                    // The address is the shared cUrlWebService base plus this fixed path.
                    _ws.Url = cUrlWebService + @"DrateVio/EDIWS/EFDReinf.asmx";
                    var retorno = _ws.ConsultaRetornoFechamento(pChaveAcessoWs, pGrupo, pEmpresa, pIdDeclaracao, pIdUsuario);
                    if (retorno.sucesso == false)
                    {
                        erro = true;
                        var observacao = string.Format("Falha ao consultar fechamento de REINF para a declaração: {0} do Grupo: {1}, Empresa: {2}, Mensagem: {3}.", pIdDeclaracao, pGrupo, 
                            pEmpresa, retorno.mensagem);
                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + @".ProcessarLoteREINF", observacao, null, 168, pGrupo, pEmpresa,
                            null, null, null, null, pIdDeclaracao, null);
                    }
                }

                // Runs after the using block, so the web-service client is already disposed. With
                // erro false it does nothing.
                RegistraQtdDeTentativasReinf(erro, pTransacao, plog, pIdDeclaracao);
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarLoteREINF", null, null, 168, pGrupo, pEmpresa,
                            null, null, null, null, pIdDeclaracao, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);

                // An exception also counts as a failed attempt, so declarations that keep throwing
                // still have their counter raised.
                RegistraQtdDeTentativasReinf(true, pTransacao, plog, pIdDeclaracao);
            }
        }

        /// <summary>
        /// Only when pErro is true, it loads the declaration and raises qtdtentativatransmissao by
        /// one, for example from 2 to 3. It updates just that column and saves. A declaration that
        /// is not found is ignored.
        /// </summary>
        private void RegistraQtdDeTentativasReinf(bool pErro, Transacao pTransacao, LogIncluir plog, long pIdDeclaracao)
        {
            if (pErro)
            {
                // Starts as an empty instance so the catch below has an object to read grupo and
                // empresa from if Find throws.
                var oReinf = new reinf_declaracao();

                try
                {
                    using (reinf_declaracaoRepositorio _reinfDeclaracaoRepositorio = new reinf_declaracaoRepositorio(pTransacao.getContext()))
                    {
                        oReinf = _reinfDeclaracaoRepositorio.Find(pIdDeclaracao);
                        if (oReinf != null)
                        {
                            oReinf.qtdtentativatransmissao = oReinf.qtdtentativatransmissao + 1;
                            _reinfDeclaracaoRepositorio.Atualizar(oReinf, nameof(oReinf.qtdtentativatransmissao));
                            _reinfDeclaracaoRepositorio.SaveAll();
                        }
                    }//fim _reinfDeclaracaoRepositorio
                }
                catch (Exception)
                {
                    // A failure to save the counter is only logged as a warning with an empty
                    // message. It is not passed back to the caller.
                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + @".ProcessarLoteREINF", "", null, 168, oReinf.grupo, oReinf.empresa,
                            null, null, null, null, pIdDeclaracao, null);
                }
            }
        }

        #endregion
        #region Processamento Thread

         /// <summary>
         /// Loop flag for ThreadSemParar. Setting it to false ends the loop after the current pass
         /// and skips that pass's sleep.
         /// </summary>
         public bool bNonStop = true;

        #region ThreadSemParar

        /// <summary>
        /// Worker loop. Each pass gets its own Transacao, disposed at the end of the pass, with a
        /// LogIncluir on the same context registered as the transaction's procedure log. Then
        /// ProcessarSemParar runs.
        /// </summary>
        public void ThreadSemParar()
        {
            try
            {
                while (this.bNonStop)
                {    
                    using (Transacao pTransacao = new Transacao())
                    {
                        var plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                        pTransacao.SetProcedureLog(plog.GravaLog);

                        ProcessarSemParar(pTransacao, plog);
                    }

                    // When the system parameter turns processing off, the loop stops after the
                    // pass that has just run. If it is already off at start, exactly one pass
                    // runs.
                    if (!ParametroSistema.processarSemParar)
                    {
                        break;
                    }

                    // Checked again after the pass, so a stop requested during processing does not
                    // wait through the sleep.
                    if (this.bNonStop)
                    {
                        // The sleep length comes from BuscaTempoPadrao applied to the configured
                        // default interval.
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoSemParar));
                    }
                    
                }
            }
            catch (Exception e)
            {
                // Anything that escapes the loop ends the thread. It is written straight to the
                // event log, because the pass's log object may already be disposed together with
                // its transaction.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, e);
            }

        }

        /// <summary>
        /// Goes through active groups by code and, inside each, their active companies by code.
        /// Both lists are loaded with ToList before the loop. Every company gets one toll-voucher
        /// statement import call.
        /// </summary>
        public void ProcessarSemParar(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (var _repositorioGrupo = new grupoRepositorio(pTransacao.getContext()))
                {
                    foreach (var grupo in _repositorioGrupo.Get(x => x.ativoinativo == 1).OrderBy(x => x.codigo).ToList())
                    {
                        using (var _repositorioEmpresa = new empresaRepositorio(pTransacao.getContext()))
                        {
                            foreach (var empresa in _repositorioEmpresa.Get(x => x.grupo == grupo.codigo && x.ativoinativo == 1).OrderBy(x => x.codigo).ToList())
                            {
                                try
                                {
                                    // A new web-service client is created and disposed for each
                                    // company.
                                    using (global::Services.WS.IntegracaoValePedagio.ValePedagio wsVp = new global::Services.WS.IntegracaoValePedagio.ValePedagio())
                                    {
                                        wsVp.Url = cUrlWebService + @"Dratevio/EDIWS/IntegracaoValePedagio.asmx";
                                        var retorno = wsVp.ImportarExtrato(empresa.grupo, empresa.codigo);
                                        // SituacaoEnvio.Item2 is treated as a failed import. It
                                        // becomes an exception carrying the service's full
                                        // message, so it is logged the same way as a communication
                                        // error.
                                        if (retorno.SituacaoEnvio == global::Services.WS.IntegracaoValePedagio.SituacaoEnvio.Item2)
                                        {
                                            throw new Exception("Ocorreu o seguinte erro ao tentar importar o extrado de pedágio: " + retorno.MensagemCompleta + ".");
                                        }
                                    }
                                }
                                catch (Exception esat)
                                {
                                    // Per-company catch. It logs with that company's group and
                                    // code, and the next company is still processed.
                                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarSemParar", null, null, null, empresa.grupo, empresa.codigo,
                                                    null, null, null, null, null, null, null, null, null, esat, EventoWindowsLog, EventoWindowsFonte);
                                }
                            }//foreach (var empresa
                        }//empresaRepositorio _repositorioEmpresa
                    }//foreach (var grupo
                }//grupoRepositorio _repositorioGrupo
            }
            catch (Exception exp)
            {
                // Failures of the group or company queries are logged as a warning, and the pass
                // ends without processing the remaining groups.
                plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarSemParar", null, null, null, null, null,
                                   null, null, null, null, null, null, null, null, null, exp, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// One control entry: a process name, a control string, the time of execution and the
        /// Thread running it.
        /// </summary>
        private class ControleEmissao
        {
            public string processo { get; set; }
            public string controle { get; set; }
            public DateTime dtexecucao { get; set; }
            public Thread thrd { get; set; }
        }

        #endregion
        #endregion
    }
}
