/*
 * Runs the automatic generation of inbound invoice documents through database functions, in three
 * flows. ProcessarNotaFiscalEntrada takes recent recipient-manifest records, groups them by
 * grupo/empresa/filial, and calls fnc_dratevioi_notafiscalentrada_buscarxml for each record using
 * that filial's parameter row, logging every outcome. ThreadNotaFiscalEntradaFilaEmissao loops
 * while bNonStop is set. Each pass opens a new Transacao and first drains the
 * xmlemissaonotafiscalentrada emission queue (situacaoemissao 1), then its deletion queue
 * (situacaoexcluir 1 or 2). ThreadNFWMS is a similar loop around ProcessarNFWMS. All flows limit
 * rows to the last ParametroSistema.DiaAnteriorGerarDocumento days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;

namespace Repositorio.Services.GerarDocumentoAutomatico
{
    public partial class GerarDocumentoAutomatico
    {

        /// <summary>
        /// Processes one grupo/empresa. Failures on a single document are logged and skipped. A
        /// failure in the query, grouping or parameter lookup ends the whole call at the outer
        /// catch.
        /// </summary>
        public void ProcessarNotaFiscalEntrada(int pGrupo, int pEmpresa, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // Lower bound of the window: with DiaAnteriorGerarDocumento = 5, the start is the
                // current time minus 5 days, time of day included.
                DateTime pDataManifestacaoInicio = System.DateTime.Now.AddDays(ParametroSistema.DiaAnteriorGerarDocumento * -1);
                // ToList materializes the rows before GroupBy, so grouping runs in memory and each
                // filial is handled once with all its documents in listDoc.
                foreach (var gef in new manifestacaodestinatarioRepositorio(pTransacao.getContext()).BuscarDocumentoGerar(pGrupo, pEmpresa, pDataManifestacaoInicio).ToList().GroupBy(x => new { x.grupo, x.empresa, x.filial }).Select(y => new { Grupo = y.Key.grupo, Empresa = y.Key.empresa, Filial = y.Key.filial, listDoc = y }))
                {

                    //Pegar o parametro da nota fiscal entrada da filial                    
                    using (manifestacaodestinatario_parametroRepositorio _manifestacaodestinatario_parametroRepositorio = new manifestacaodestinatario_parametroRepositorio(new Action<string>(plog.GravaLog)))
                    {
                        // Each filial needs its own parameter row. Without one, continue skips
                        // every document of that filial.
                        manifestacaodestinatario_parametro _manifestacaodestinatario_parametro = _manifestacaodestinatario_parametroRepositorio.Get(x => x.grupo == gef.Grupo && x.empresa == gef.Empresa && x.filial == gef.Filial).FirstOrDefault();
                        if (_manifestacaodestinatario_parametro == null)
                            continue;
                        // Unidade defaults to 1 when the parameter leaves
                        // unidadeimportacaonotafiscalentrada null. The same value is passed to the
                        // function and to the messages.
                        int _unidade = 1;
                        if (_manifestacaodestinatario_parametro.unidadeimportacaonotafiscalentrada.HasValue)
                            _unidade = _manifestacaodestinatario_parametro.unidadeimportacaonotafiscalentrada.Value;

                        foreach (manifestacaodestinatario _manifestacaodestinatario in gef.listDoc)
                        {
                            // A per-document try, so one failing document does not stop the rest
                            // of the filial's list.
                            try
                            {
                                //Gerar o documento
                                using (var _fnc_dratevioi_notafiscalentrada_buscarxmlFuncao = new fnc_dratevioi_notafiscalentrada_buscarxmlFuncao(pTransacao.getContext()))
                                {

                                    // The issuing user comes from the filial parameter. The
                                    // manifest's sequencia ties the call and its log entries to
                                    // the record.
                                    Entidades.Funcoes.fnc_dratevioi_notafiscalentrada_buscarxml _fnc_dratevioi_notafiscalentrada_buscarxml = _fnc_dratevioi_notafiscalentrada_buscarxmlFuncao.Executar(_manifestacaodestinatario.grupo, _manifestacaodestinatario.empresa, _manifestacaodestinatario.filial, _unidade, _manifestacaodestinatario.chaveacesso, _manifestacaodestinatario_parametro.notafiscalentradaautomaticousuarioemissor, "BUSCAR", _manifestacaodestinatario.sequencia);
                                    // erro only picks the log level. This method writes no state
                                    // back to the manifest record in either case.
                                    if (_fnc_dratevioi_notafiscalentrada_buscarxml.erro)
                                    {
                                        // A nonzero numero means the function identified a
                                        // document. The warning then carries the identifiers the
                                        // function returned (serie, numero, cnpjcpfcodigo,
                                        // dtemissao) under code 1. Otherwise it carries the
                                        // manifest's own keys under code 141.
                                        if (_fnc_dratevioi_notafiscalentrada_buscarxml.numero != null && _fnc_dratevioi_notafiscalentrada_buscarxml.numero != 0)
                                        {
                                            string pMensagem = $"Retorno método \"fnc_dratevioi_notafiscalentrada_buscarxml\" paramêtros({_manifestacaodestinatario.grupo},{_manifestacaodestinatario.empresa},{_manifestacaodestinatario.filial},{_unidade},'{_manifestacaodestinatario.chaveacesso}',{_manifestacaodestinatario_parametro.notafiscalentradaautomaticousuarioemissor},'{"BUSCAR"}',{_manifestacaodestinatario.sequencia}): {_fnc_dratevioi_notafiscalentrada_buscarxml.mensagem}";
                                            plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarNotaFiscalEntrada", pMensagem, _fnc_dratevioi_notafiscalentrada_buscarxml.exceptioncontext, 1, _fnc_dratevioi_notafiscalentrada_buscarxml.grupo, _fnc_dratevioi_notafiscalentrada_buscarxml.empresa, null, null, null, _fnc_dratevioi_notafiscalentrada_buscarxml.serie, _fnc_dratevioi_notafiscalentrada_buscarxml.numero, _fnc_dratevioi_notafiscalentrada_buscarxml.cnpjcpfcodigo, _fnc_dratevioi_notafiscalentrada_buscarxml.dtemissao, null, _manifestacaodestinatario.sequencia);
                                        }
                                        else
                                        {
                                            string pMensagem = $"Retorno método \"fnc_dratevioi_notafiscalentrada_buscarxml\" paramêtros({_manifestacaodestinatario.grupo},{_manifestacaodestinatario.empresa},{_manifestacaodestinatario.filial},{_unidade},'{_manifestacaodestinatario.chaveacesso}',{_manifestacaodestinatario_parametro.notafiscalentradaautomaticousuarioemissor},'{"BUSCAR"}',{_manifestacaodestinatario.sequencia}): {_fnc_dratevioi_notafiscalentrada_buscarxml.mensagem}";
                                            plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarNotaFiscalEntrada", pMensagem, _fnc_dratevioi_notafiscalentrada_buscarxml.exceptioncontext, 141, _manifestacaodestinatario.grupo, _manifestacaodestinatario.empresa, _manifestacaodestinatario.filial, _unidade, null, null, _manifestacaodestinatario.sequencia);
                                        }
                                    }
                                    else
                                    {
                                        // Success is logged at Info with the same message layout
                                        // and document identifiers as the identified-error
                                        // warning.
                                        string pMensagem = $"Retorno método \"fnc_dratevioi_notafiscalentrada_buscarxml\" paramêtros({_manifestacaodestinatario.grupo},{_manifestacaodestinatario.empresa},{_manifestacaodestinatario.filial},{_unidade},'{_manifestacaodestinatario.chaveacesso}',{_manifestacaodestinatario_parametro.notafiscalentradaautomaticousuarioemissor},'{"BUSCAR"}',{_manifestacaodestinatario.sequencia}): {_fnc_dratevioi_notafiscalentrada_buscarxml.mensagem}";
                                        plog.GravarLog(enuTipoLog.Info, this.ToString() + ".ProcessarNotaFiscalEntrada", pMensagem, _fnc_dratevioi_notafiscalentrada_buscarxml.exceptioncontext, 1, _fnc_dratevioi_notafiscalentrada_buscarxml.grupo, _fnc_dratevioi_notafiscalentrada_buscarxml.empresa, null, null, null, _fnc_dratevioi_notafiscalentrada_buscarxml.serie, _fnc_dratevioi_notafiscalentrada_buscarxml.numero, _fnc_dratevioi_notafiscalentrada_buscarxml.cnpjcpfcodigo, _fnc_dratevioi_notafiscalentrada_buscarxml.dtemissao, null, _manifestacaodestinatario.sequencia);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs the exception with the manifest keys and the Windows event
                                // log target, then continues with the next document.
                                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarNotaFiscalEntrada", null, null, 141, _manifestacaodestinatario.grupo, _manifestacaodestinatario.empresa, _manifestacaodestinatario.filial, _manifestacaodestinatario.unidade, null, null, _manifestacaodestinatario.sequencia, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only grupo and empresa are known at this level, so filial and the document
                // fields stay null.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarNotaFiscalEntrada", null, null, 1, pGrupo, pEmpresa, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Worker loop for the emission and deletion queues. Each iteration is one pass over both.
        /// </summary>
        private void ThreadNotaFiscalEntradaFilaEmissao()
        {
            try
            {
                while (bNonStop)
                {
                    // A new Transacao per pass gives each pass a fresh context. The LogIncluir is
                    // built on that same context, so log writes share it.
                    using (Transacao _transacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, _transacao.getContext());
                        // Routes messages raised by database procedures in this transaction to the
                        // log.
                        _transacao.SetProcedureLog(new Action<string>(plog.GravaLog));

                        // Emission runs before deletion. The deletion query only takes rows whose
                        // situacaoemissao is no longer 1, so rows this call moves to 2 or 3 can be
                        // picked up in the same pass.
                        ProcessarNotaFiscalEntradaFilaEmissao(_transacao, plog);
                        ProcessarNotaFiscalEntradaFilaEmissaoExclusao(_transacao, plog);
                    }
                    // Checked after the pass, so with the queue disabled the thread still runs
                    // exactly one pass and then exits.
                    if (!ParametroSistema.HabilitarFilaNotaFiscalEntrada)
                        break;
                    // The sleep is skipped when bNonStop was cleared during the pass, so shutdown
                    // is not delayed by a full interval.
                    if (bNonStop) System.Threading.Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoFilaNFEntrada));
                }
            }
            catch (Exception ex)
            {
                // Reached only when something escapes the loop, which ends the thread. The
                // per-pass plog is out of scope here, so the error goes straight to the Windows
                // event log.
                Repositorio.Util.EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Pending emission rows are those with situacaoemissao 1 whose dtinc falls in the window,
        /// taken oldest first. ToList loads them before the per-row updates write to the same
        /// table.
        /// </summary>
        public void ProcessarNotaFiscalEntradaFilaEmissao(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (var _xmlemissaonotafiscalentradaRepositorio = new xmlemissaonotafiscalentradaRepositorio(pTransacao.getContext()))
                {
                    DateTime dtInclusaoFiltro = System.DateTime.Now.AddDays(ParametroSistema.DiaAnteriorGerarDocumento * -1);
                    foreach (xmlemissaonotafiscalentrada x in _xmlemissaonotafiscalentradaRepositorio.Get(x => x.dtinc >= dtInclusaoFiltro && x.situacaoemissao == 1).OrderBy(x => x.dtinc).ToList())
                    {
                        // Each row has its own try/catch. A row that throws keeps situacaoemissao
                        // 1 and is retried on later passes until its dtinc leaves the window.
                        ProcessarNotaFiscalEntradaFilaEmissao_ChaveAcesso(x, pTransacao, plog);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only if the query itself fails. Per-row errors are logged inside the
                // per-row method.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarNotaFiscalEntradaFilaEmissao", ex, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Settles one queue row. situacaoemissao becomes 3 when the access key cannot be resolved
        /// or no document number comes back, and 2 when a nonzero number is returned. mensagem
        /// always receives the function's message.
        /// </summary>
        public void ProcessarNotaFiscalEntradaFilaEmissao_ChaveAcesso(xmlemissaonotafiscalentrada pXmlEmi, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                xmlemissaonotafiscalentradaRepositorio _xmlemissaonotafiscalentradaRepositorio = new xmlemissaonotafiscalentradaRepositorio(pTransacao.getContext());

                xmlemissaonotafiscalentrada _xmlemissaonotafiscalentrada = null;

                // Resolves grupo, empresa, filial and unidade from the access key alone, because
                // the queue row does not carry them.
                Entidades.Funcoes.fnc_chaveacesso_buscargefu _fnc_chaveacesso_buscargefu = new fnc_chaveacesso_buscargefuFuncao(pTransacao.getContext()).Executar(pXmlEmi.chaveacesso);
                if (_fnc_chaveacesso_buscargefu.erro)
                {
                    // The row is reloaded by sequencia through this repository, so the tracked
                    // entity is the one updated rather than the pXmlEmi instance.
                    _xmlemissaonotafiscalentrada = _xmlemissaonotafiscalentradaRepositorio.Find(pXmlEmi.sequencia);
                    _xmlemissaonotafiscalentrada.situacaoemissao = 3;
                    _xmlemissaonotafiscalentrada.mensagem = _fnc_chaveacesso_buscargefu.mensagem;

                    // Only situacaoemissao and mensagem are written. Other columns of the row are
                    // left as loaded.
                    _xmlemissaonotafiscalentradaRepositorio.Atualizar(_xmlemissaonotafiscalentrada, "situacaoemissao", "mensagem");
                    _xmlemissaonotafiscalentradaRepositorio.SaveAll();
                    _xmlemissaonotafiscalentradaRepositorio.Dispose();
                    return;
                }

                fnc_dratevioi_notafiscalentrada_buscarxmlFuncao _fnc_dratevioi_notafiscalentrada_buscarxmlFuncao = new fnc_dratevioi_notafiscalentrada_buscarxmlFuncao(pTransacao.getContext());
                // Same function and "BUSCAR" action as the manifest flow, but the user is the
                // queue row's codigousuario and the unit comes from the key lookup.
                Entidades.Funcoes.fnc_dratevioi_notafiscalentrada_buscarxml _fnc_dratevioi_notafiscalentrada_buscarxml = _fnc_dratevioi_notafiscalentrada_buscarxmlFuncao.Executar((int)_fnc_chaveacesso_buscargefu.grupo, (int)_fnc_chaveacesso_buscargefu.empresa, (int)_fnc_chaveacesso_buscargefu.filial, (int)_fnc_chaveacesso_buscargefu.unidade, pXmlEmi.chaveacesso, pXmlEmi.codigousuario, "BUSCAR", pXmlEmi.sequencia);

                _xmlemissaonotafiscalentrada = _xmlemissaonotafiscalentradaRepositorio.Find(pXmlEmi.sequencia);
                // The outcome is decided by numero, not by the erro flag: for example, numero 0 or
                // null gives 3 even when erro is false.
                if (_fnc_dratevioi_notafiscalentrada_buscarxml.numero != null && _fnc_dratevioi_notafiscalentrada_buscarxml.numero != 0) _xmlemissaonotafiscalentrada.situacaoemissao = 2;
                else _xmlemissaonotafiscalentrada.situacaoemissao = 3;
                _xmlemissaonotafiscalentrada.mensagem = _fnc_dratevioi_notafiscalentrada_buscarxml.mensagem;

                _xmlemissaonotafiscalentradaRepositorio.Atualizar(_xmlemissaonotafiscalentrada, "situacaoemissao", "mensagem");
                _xmlemissaonotafiscalentradaRepositorio.SaveAll();
                _xmlemissaonotafiscalentradaRepositorio.Dispose();
            }
            catch (Exception ex)
            {
                // Logged with sequencia and chaveacesso so the row can be traced. The row's state
                // is not changed here, which keeps it at 1 for a retry.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarNotaFiscalEntradaFilaEmissao_ChaveAcesso", null, null, null, null, null, null, null, null, null, pXmlEmi.sequencia, null, null, pXmlEmi.chaveacesso, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Pending deletions are rows outside emission state 1 with situacaoexcluir 1 or 2, inside
        /// the same dtinc window, oldest first.
        /// </summary>
        public void ProcessarNotaFiscalEntradaFilaEmissaoExclusao(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                xmlemissaonotafiscalentradaRepositorio _xmlemissaonotafiscalentradaRepositorio = new xmlemissaonotafiscalentradaRepositorio(pTransacao.getContext());
                DateTime dtInclusaoFiltro = System.DateTime.Now.AddDays(ParametroSistema.DiaAnteriorGerarDocumento * -1);
                foreach (xmlemissaonotafiscalentrada x in _xmlemissaonotafiscalentradaRepositorio.Get(x => x.dtinc >= dtInclusaoFiltro && x.situacaoemissao != 1 && new List<int>() { 1, 2 }.Contains(x.situacaoexcluir)).OrderBy(x => x.dtinc).ToList())
                {
                    ProcessarNotaFiscalEntradaFilaEmissao_Exclusao(x, pTransacao, plog);
                }
                _xmlemissaonotafiscalentradaRepositorio.Dispose();
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarNotaFiscalEntradaFilaEmissaoExclusao", ex, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        public void ProcessarNotaFiscalEntradaFilaEmissao_Exclusao(xmlemissaonotafiscalentrada pXmlEmi, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // The database function performs the deletion for this user and sequencia and
                // reports erro and mensagem.
                Entidades.Funcoes.fnc_xmlemissaonotafiscalentrada_processar_exclusao _resposta = new fnc_xmlemissaonotafiscalentrada_processar_exclusaoFuncao(pTransacao.getContext()).Executar(pXmlEmi.codigousuario, pXmlEmi.sequencia);
                if (_resposta.erro)
                {
                    string _msg = string.Format("Ocorreu um erro: {0}", _resposta.mensagem);
                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarNotaFiscalEntradaFilaEmissao_Exclusao", _msg, null, null, null, null, null, null, null, null, pXmlEmi.sequencia, null, null, pXmlEmi.chaveacesso);
                    xmlemissaonotafiscalentradaRepositorio _xmlemissaonotafiscalentradaRepositorio = new xmlemissaonotafiscalentradaRepositorio(pTransacao.getContext());
                    xmlemissaonotafiscalentrada _nfeemissao = _xmlemissaonotafiscalentradaRepositorio.Find(pXmlEmi.sequencia);
                    // Marks the row with situacaoexcluir 2 and stores the message. Because 2 is
                    // still in the query's {1, 2} filter, the row is retried on every pass until
                    // it succeeds or leaves the window.
                    _nfeemissao.situacaoexcluir = 2;
                    _nfeemissao.mensagem = _resposta.mensagem;

                    _xmlemissaonotafiscalentradaRepositorio.Atualizar(_nfeemissao, "situacaoexcluir", "mensagem");
                    _xmlemissaonotafiscalentradaRepositorio.SaveAll();
                    _xmlemissaonotafiscalentradaRepositorio.Dispose();
                }
                else
                {
                    // On success this method only logs at Debug. Any change to the row's deletion
                    // state is left to the database function.
                    string _msg = string.Format("{0}", _resposta.mensagem);
                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ProcessarNotaFiscalEntradaFilaEmissao_Exclusao", _msg, null, null, null, null, null, null, null, null, pXmlEmi.sequencia, null, null, pXmlEmi.chaveacesso);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with sequencia and chaveacesso, and the row is left
                // unchanged for the next pass.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarNotaFiscalEntradaFilaEmissao_Exclusao", null, null, null, null, null, null, null, null, null, pXmlEmi.sequencia, null, null, pXmlEmi.chaveacesso, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Loops ProcessarNFWMS for one grupo/empresa with a new Transacao and log per pass. Unlike
        /// the queue thread it has no enable parameter, so it runs until bNonStop is cleared or an
        /// exception escapes.
        /// </summary>
        private void ThreadNFWMS(int pGrupo, int pEmpresa)
        {
            try
            {
                while (bNonStop)
                {
                    using (Transacao _transacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, _transacao.getContext());
                        _transacao.SetProcedureLog(new Action<string>(plog.GravaLog));
                        ProcessarNFWMS(pGrupo, pEmpresa, _transacao, plog);
                    }
                    // The wait uses the WMS interval parameter, and, as in the queue thread, it is
                    // skipped once bNonStop is cleared.
                    if (bNonStop) System.Threading.Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoWms));
                }
            }
            catch (Exception ex)
            {
                Repositorio.Util.EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }
    }
}
