using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {

        /// <summary>
        /// Reprocesses CTe lots left in error for every active company and filial. A lot is picked
        /// only if it was included within the last DiaAnteriorProcessarDocumento days, was sent no
        /// later than the filial's deadline, and has had fewer than 3 transmission attempts.
        /// </summary>
        public void ProcessarCTE_AguardandoProcessamento(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (var _EmpresaRepositorio = new empresaRepositorio(pTransacao.getContext()))
                {
                    var lstEmpresa = _EmpresaRepositorio.Get(x => x.ativoinativo == 1).ToList();

                    foreach (var empresa in lstEmpresa)
                    {
                        using (var _documentoeletronicoloteRepositorio = new documentoeletronicoloteRepositorio(pTransacao.getContext()))
                        {
                            empresa_configuracao empresa_Configuracao = null;

                            using (var _empresa_configuracaoRepositorio = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                            {
                                empresa_Configuracao = _empresa_configuracaoRepositorio.Find(empresa.grupo, empresa.codigo);
                            }

                            if (empresa_Configuracao == null)
                            {
                                string strmensagem = string.Format("Grupo: {0}, Empresa: {1} não possui configuração definida.", empresa.grupo, empresa.codigo);
                                plog.GravarLog(enuTipoLog.Debug, ToString() + ".ProcessarCTE_AguardandoProcessamento", strmensagem);
                                // A company with no configuration is skipped with a Debug entry.
                                // The other companies are still processed.
                                continue;
                            }


                            var fnc_Define_HorariolocalFuncao = new fnc_define_horariolocalFuncao(pTransacao.getContext());
                            // This uses the server clock, not the filial's local time. For
                            // example, with DiaAnteriorProcessarDocumento = 5 at 10:00 on the
                            // 20th, lots included before 10:00 on the 15th are ignored.
                            var dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);

                            using (var _filialRepositorio = new filialRepositorio(pTransacao.getContext()))
                            foreach (var filial in _filialRepositorio.Get(x => x.grupo == empresa.grupo && x.empresa == empresa.codigo && x.ativoinativo == 1).OrderBy(x => x.codigo).ToList())
                                {
                                    // The deadline is the filial's local time minus
                                    // prazocteaguardandoprocessarchaveacesso hours. For example,
                                    // local 14:00 with prazo 2 gives 12:00, so lots sent after
                                    // 12:00 wait for a later pass.
                                    var dtPrazoProcessar = Convert.ToDateTime(fnc_Define_HorariolocalFuncao.Executar(filial.grupo, filial.empresa, filial.codigo)).AddHours(-empresa_Configuracao.prazocteaguardandoprocessarchaveacesso);

                                    // ToList runs the query before reprocessing starts, so changes
                                    // made by processarRetornoEnvioLote do not affect this loop.
                                    foreach (var documentoeletronicolote in
                                        _documentoeletronicoloteRepositorio.Get(x => 
                                        x.situacao == (int)enuDocumentoSituacao.Erro 
                                        && x.tipodocumento == (int)enuDocumentoEletronicoTipo.CTe
                                        && x.grupo == filial.grupo 
                                        && x.empresa == filial.empresa 
                                        && x.filial == filial.codigo 
                                        && x.dtinc >= dtInclusaoFiltro 
                                        && x.dtenvio <= dtPrazoProcessar
                                        && x.qtdtentativatransmissao < 3).OrderBy(x => x.filial).ThenBy(x => x.unidade).ToList())
                                    {
                                        processarRetornoEnvioLote(documentoeletronicolote, empresa_Configuracao, pTransacao, plog, true);
                                    }
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here ends the whole pass, so the remaining companies and filiais
                // are left for the next run.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarCTE_AguardandoProcessamento", ex, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }
        /// <summary>
        /// Service loop for the cancellation queue. Each pass gets its own Transacao and log, which
        /// are disposed before the sleep. An unhandled exception ends the thread and is written
        /// only to the Windows event log.
        /// </summary>
        private void ThreadFilaCancelamento()
        {
            try
            {
                while (bNonStop)
                {
                    using (var tr = new Transacao())
                    {
                        var plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, tr.getContext());
                        tr.SetProcedureLog(plog.GravaLog);

                        ExecutarFilaCancelamento(tr, plog);
                    }

                    // The flag is read after the pass, so at least one pass always runs even when
                    // the queue is switched off.
                    if (!ParametroSistema.processarFilaCancelamento)
                        break;

                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoFilaCancelamento));
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Processa Fila Cancelamento
        /// </summary>
        public void ExecutarFilaCancelamento(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                empresa_configuracao empresa_Configuracao = null;

                using (var _filacancelamentoRepositorio = new filacancelamentoRepositorio(pTransacao.getContext()))
                {
                    // ToList runs before GroupBy, so grouping happens in memory and the read
                    // finishes before CancelarDocumento changes rows. The filial ordering is kept
                    // inside each grupo/empresa group.
                    foreach (var item in _filacancelamentoRepositorio.Get(x => x.situacao == 1).OrderBy(x => x.filial).ToList().GroupBy(x => new { x.grupo, x.empresa }).Select(y => new { y.Key.grupo, y.Key.empresa, listDoc = y }))
                    {
                        using (var _empresa_configuracaoRepositorio = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                        {
                            // The configuration is looked up once per grupo/empresa group and
                            // replaces the previous group's value.
                            empresa_Configuracao = _empresa_configuracaoRepositorio.Find(item.grupo, item.empresa);
                        }

                        foreach (var fila in item.listDoc)
                        {
                            CancelarDocumento(empresa_Configuracao, fila, pTransacao, plog);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure on one queue item stops the rest of this pass. Unprocessed items keep
                // situacao 1 and are read again next time.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ExecutarFilaCancelamento", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }


    }
}
