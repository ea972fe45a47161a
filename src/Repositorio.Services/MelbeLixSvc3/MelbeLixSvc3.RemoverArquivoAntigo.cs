/*
 * Keeps the shared state of the MelbeLixSvc3 worker threads and runs two of its jobs. A
 * long-running loop opens a new Transacao and LogIncluir on each pass. In one transaction it
 * deletes stored export files older than the configured age. It then sleeps for the configured
 * interval and stops once bNonStop turns false. A second routine takes a document produced by
 * GerarArquivoRPT and stores it either as an arquivobinario or as a composition file row. In the
 * same transaction it records the composition's situação and message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using Repositorio.Util;
using static Repositorio.Services.Maintenance.Enums;

namespace Repositorio.Services.MelbeLixSvc3
{
    /// <summary>
    /// Serviço de processamento de EDI de importação e exportação (código 35): parte principal da classe — estado das
    /// threads, tipos de retorno, remoção de arquivos antigos e geração de um documento da pré-exportação.
    /// </summary>
    public partial class MelbeLixSvc3
    {
        /// <summary>
        /// Loop flag checked by the worker loop below at the top of each pass and before sleeping;
        /// once false, the current pass finishes, the sleep is skipped and the loop exits.
        /// </summary>
        public bool bNonStop = true;
        /// <summary>
        /// Names of the log and source, passed both to the Windows event log and to every
        /// LogIncluir this class creates.
        /// </summary>
        private static string EventoWindowsLog = "MelbeLixSvc3";
        private static string EventoWindowsFonte = "ServicoMelbeLixSvc3";

        /// <summary>
        /// Bookkeeping for one started worker: the process name, the key in controle that tells
        /// what it works on, the start time and the Thread itself.
        /// </summary>
        private class ControleEmissao
        {
            public string processo { get; set; }
            public string controle { get; set; }
            public DateTime dtexecucao { get; set; }
            public Thread thrd { get; set; }
        }

        /// <summary>
        /// One list per kind of work; since they are separate, the same controle key can appear in
        /// more than one list without clashing.
        /// </summary>
        private List<ControleEmissao> ControleExecucaoThread = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadProcessarExportacao = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadProcessarExportacaoDocumento = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadProcessarPreExportacaoArquivo = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadProcessarImportacao = new List<ControleEmissao>();

        /// <summary>Arquivo gerado para exportação (relatório, Latromi, documento da pré-exportação).</summary>
        private class retGerarArquivo
        {
            /// <summary>
            /// When erro is true, ProcessarPreExportacaoArquivoComposicao stores none of the
            /// content fields and only copies mensagem into the composition.
            /// </summary>
            public bool erro { get; set; }
            public string mensagem { get; set; }
            public string nomearquivo { get; set; }
            public string extensao { get; set; }
            public byte[] conteudoarquivo { get; set; }
            public int tamanho { get; set; }
            public bool arquivovazio { get; set; }
            public string linkarquivo { get; set; }
            public int? grupoEdiLote { get; set; }
            public int? empresaEdiLote { get; set; }
            public long? sequenciaEdiLote { get; set; }
            public List<exportacaodocumento_destino_horario_status_parametro> lstParametros { get; set; }
        }

        /// <summary>Resultado do envio de um registro da fila de exportação.</summary>
        private class retProcessarRegistro
        {
            public bool erro { get; set; }
            public string mensagem { get; set; }
            public string idmensagem { get; set; }
        }

        /// <summary>
        /// Remoção de arquivos antigos: a cada TempoPadraoProcessamentoRemocaoArquivos horas remove os arquivos dos registros da
        /// fila de exportação incluídos há mais de DiaAnteriorRemoverArquivo dias (e o arquivobinario a que apontam).
        /// </summary>
        public void ExecutarProcedimentoRemoverArquivoAntigo()
        {
            // An exception that escapes a pass, for example while building the Transacao or the
            // log, ends the loop and the thread; it is only written to the Windows event log.
            try
            {
                while (bNonStop)
                {
                    // A new transaction and log per pass, disposed before the sleep, so nothing
                    // from one pass is reused by the next.
                    using (var transacao = new Transacao())
                    {
                        var plog = new LogIncluir(enuCodigoServico.MelbeLixSvc3, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                        transacao.SetProcedureLog(plog.GravaLog);
                        RemoverArquivosAntigos(transacao, plog);
                    }

                    // The hour setting is multiplied by 60 and passed with interval type 1; a
                    // setting of 6 is passed as 360.
                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoRemocaoArquivos * 60, 1));
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// All deletions of a pass share one database transaction: either every old file found is
        /// removed and logged, or any exception rolls back the whole pass and the same rows are
        /// found again on the next cycle.
        /// </summary>
        private void RemoverArquivosAntigos(Transacao pTransacao, LogIncluir plog)
        {
            // The cut-off is relative to the current local time: with DiaAnteriorRemoverArquivo
            // set to 30, rows whose dtinc is more than 30 days before now are selected.
            DateTime dtLimite = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorRemoverArquivo);
            pTransacao.Begin();
            try
            {
                List<long> lstExportacao;
                using (var repExportacao = new exportacaoarquivoRepositorio(pTransacao.getContext()))
                    lstExportacao = repExportacao.Get(x => x.dtinc < dtLimite).Select(x => x.id).ToList();

                using (var repArquivo = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                using (var repBinario = new arquivobinarioRepositorio(pTransacao.getContext()))
                {
                    // ToList loads the matching link rows before any deletion, so the loop does
                    // not enumerate a query whose rows it is removing.
                    foreach (var arquivo in repArquivo.Get(x => lstExportacao.Contains(x.idexportacaoarquivo)).ToList())
                    {
                        // A link row may have no binary id, or point to a binary that cannot be
                        // found; in both cases only the link row is deleted.
                        var binario = arquivo.idarquivobinario == null ? null : repBinario.Find(arquivo.idarquivobinario);
                        if (binario != null)
                            repBinario.Excluir(binario);
                        repArquivo.Excluir(arquivo);
                        // Changes are sent per file, but none is final until Commit; the log line
                        // follows the saves, so it names a deletion already sent.
                        repArquivo.SaveAll();
                        repBinario.SaveAll();
                        // The logged name comes from the binary when one was found, otherwise from
                        // the link row's own nomearquivo.
                        ExportacaoArquivoIncluirLog(pTransacao, plog, arquivo.idexportacaoarquivo, string.Format("Arquivo {0} removido (incluído há mais de {1} dias).",
                            binario != null ? binario.nomearquivo : arquivo.nomearquivo, ParametroSistema.DiaAnteriorRemoverArquivo));
                    }
                }
                pTransacao.Commit();
            }
            catch (Exception ex)
            {
                // Rolling back undoes every deletion of this pass, including those already saved,
                // and the error is logged with the method name.
                pTransacao.Rollback();
                plog.GravarLog(enuTipoLog.Error, ToString() + ".RemoverArquivosAntigos", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Gera um documento da pré-exportação e o guarda onde a pré-exportação o lê: em arquivobinario (tipoarmazenamento 1)
        /// ou em preexportacaoarquivo_composicao_arquivo; a composição fica com situação 2 (gerado) ou 3 (erro) e a mensagem.
        /// </summary>
        private void ProcessarPreExportacaoArquivoComposicao(Transacao pTransacao, LogIncluir plog, preexportacaoarquivo pRegistro, preexportacaoarquivo_composicao pComposicao)
        {
            // The document is generated before Begin, so generation runs outside the transaction
            // that stores its result.
            retGerarArquivo arquivo = GerarArquivoRPT(pTransacao, plog, pComposicao);
            pTransacao.Begin();
            try
            {
                // Storage type 1 keeps the content as an arquivobinario referenced from the
                // composition; any other type stores it in a row tied to the composition id; on
                // error neither is written.
                if (!arquivo.erro && pComposicao.tipoarmazenamento == 1)
                {
                    using (var repBinario = new arquivobinarioRepositorio(pTransacao.getContext()))
                    {
                        var binario = new arquivobinario
                        {
                            id = repBinario.Sequence("arquivobinario", "public"),
                            nomearquivo = arquivo.nomearquivo,
                            extensao = arquivo.extensao,
                            tamanho = arquivo.tamanho,
                            conteudoarquivo = arquivo.conteudoarquivo,
                            dtinc = DateTime.Now
                        };
                        repBinario.Adicionar(binario);
                        repBinario.SaveAll();
                        // The extension is compared case-insensitively: "TXT" or "txt" fills
                        // idarquivobinariotext, and every other extension, not only pdf, fills
                        // idarquivobinariopdf.
                        if (string.Equals(arquivo.extensao, "txt", StringComparison.OrdinalIgnoreCase))
                            pComposicao.idarquivobinariotext = binario.id;
                        else
                            pComposicao.idarquivobinariopdf = binario.id;
                    }
                }
                else if (!arquivo.erro)
                {
                    using (var repArquivo = new preexportacaoarquivo_composicao_arquivoRepositorio(pTransacao.getContext()))
                    {
                        repArquivo.Adicionar(new preexportacaoarquivo_composicao_arquivo
                        {
                            idpreexportacaoarquivocomp = pComposicao.id,
                            nomearquivo = arquivo.nomearquivo,
                            extensao = arquivo.extensao,
                            tamanho = arquivo.tamanho,
                            conteudoarquivo = arquivo.conteudoarquivo
                        });
                        repArquivo.SaveAll();
                    }
                }

                // The status is set after every generation result: an error leaves 3 with the
                // generator's message, success leaves 2.
                pComposicao.situacao = arquivo.erro ? 3 : 2;
                pComposicao.mensagem = arquivo.mensagem;
                using (var repComposicao = new preexportacaoarquivo_composicaoRepositorio(pTransacao.getContext()))
                {
                    // Only these four columns are updated; on the non-binary path the two id
                    // columns are written with whatever the entity already held.
                    repComposicao.Atualizar(pComposicao, "situacao", "mensagem", "idarquivobinariopdf", "idarquivobinariotext");
                    repComposicao.SaveAll();
                }
                pTransacao.Commit();
            }
            catch (Exception ex)
            {
                // A failure while storing rolls back the content and the status update together,
                // so the database keeps the composition's previous situação.
                pTransacao.Rollback();
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarPreExportacaoArquivoComposicao", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }
    }
}
