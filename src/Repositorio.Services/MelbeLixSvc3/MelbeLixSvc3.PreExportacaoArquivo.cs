/*
 * Turns a pre-export record whose composition items are all settled into an export record with its
 * attached files, and prunes the list of worker threads that do this processing. The first method
 * loads the composition items, stops with a warning if any is still pending, and otherwise opens
 * the transaction. Inside it, it picks the final situacao, creates the exportacaoarquivo and its
 * file rows when no item failed, and writes the result back onto the pre-export row before
 * committing. Files are routed into a merged PDF, a zip, or one row each. The second method uses
 * the shared ControleExecucaoThreadProcessarPreExportacaoArquivo list and the bNonStop flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Entidades.Repositorios;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Util;

namespace Repositorio.Services.MelbeLixSvc3
{
    public partial class MelbeLixSvc3
    {
        #region EmitirDocumentoThread

        /// <summary>
        /// Every repository here is built on pTransacao.getContext(), so all reads and writes share
        /// the transaction begun further down. No exception reaches the caller: failures are only
        /// logged, and a failure after Begin is rolled back first.
        /// </summary>
        private void AtualizarSituacaoPreExportacaoArquivoGerarExportacaoArquivo(Transacao pTransacao, LogIncluir plog, preexportacaoarquivo pPreExportArq)
        {
            // This outer handler covers work done before the transaction starts, such as loading
            // the composition items, so it logs without calling Rollback.
            try
            {
                var lstpreExportArqComp = new List<preexportacaoarquivo_composicao>();
                // ToList materializes the items before the repository is disposed, and the same
                // list drives both the pending check and the file loop below.
                using (var repoPreExportComp = new Repositorio.DAL.Repositorios.preexportacaoarquivo_composicaoRepositorio(pTransacao.getContext()))
                    lstpreExportArqComp = repoPreExportComp.Get(x => x.idpreexportacaoarquivo == pPreExportArq.id).ToList();

                // An item in situacao 1 or 5 counts as pending, and a single one stops the whole
                // run. For example, items with situacao {2, 2, 5} abort here, nothing is written,
                // and the next call tries again.
                if (lstpreExportArqComp.Where(x => new List<int>() { 1, 5 }.Contains(x.situacao)).FirstOrDefault() != null)
                {
                    var msg = $"Processo Abortado! ID {pPreExportArq.id} existem registro pendentes.";
                    // The early return happens before Begin, so no transaction is left open and
                    // the pre-export row keeps its current situacao.
                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".AtualizarSituacaoPreExportacaoArquivoGerarExportacaoArquivo", msg, pCnpjCpfCodigoEmissor: "ADICIONADO");                    
                    return;
                }

                // From here on the export row, file rows, deletions and status update either all
                // commit together or all roll back.
                pTransacao.Begin();
                try
                {
                    //Verificar se tem algum que deu erro para colocar o preexportacaoarquivo.situacao = 3
                    int situacao = 2;
                    // One failed item in situacao 3 marks the whole pre-export as 3 and skips
                    // creating an export. For example, {2, 3, 2} gives situacao 3, and
                    // idexportacaoarquivo is written as null.
                    if (lstpreExportArqComp.Where(x => x.situacao == 3).FirstOrDefault() != null)
                        situacao = 3;

                    // Stays null on the situacao 3 path; every idExportacaoArquivo.Value call sits
                    // inside the situacao 2 branch, where it has been assigned.
                    long? idExportacaoArquivo = null;
                    if (situacao == 2)
                    {
                        using (var repo = new exportacaoarquivoRepositorio(pTransacao.getContext()))
                        {
                            var expArq = new exportacaoarquivo();
                            // The id comes from the named sequence before insert and is kept in a
                            // local so every file row created later can point to this export.
                            idExportacaoArquivo = expArq.id = repo.Sequence("exportacaoarquivo", "arquivo");
                            expArq.grupo = pPreExportArq.grupo;
                            expArq.empresa = pPreExportArq.empresa;
                            expArq.filial = pPreExportArq.filial;
                            expArq.unidade = pPreExportArq.unidade;
                            expArq.tipodocumento = pPreExportArq.tipodocumento;
                            expArq.diferenciadornumero = pPreExportArq.diferenciadornumero;
                            expArq.serie = pPreExportArq.serie;
                            // Carries numerosequencia over as a nullable long, so a missing value
                            // stays null instead of becoming zero.
                            expArq.numerosequencia = pPreExportArq.numerosequencia != null ? (long?)pPreExportArq.numerosequencia : null;
                            expArq.cnpjcpfcodigo = pPreExportArq.cnpjcpfcodigo;
                            expArq.dtemissao = pPreExportArq.dtemissao;
                            expArq.usuarioinclusao = pPreExportArq.usuarioinclusao;
                            // The email subject is preferred as the description; descricao is used
                            // only when the subject is null or empty.
                            expArq.descricao = string.IsNullOrEmpty(pPreExportArq.emailassunto) ? pPreExportArq.descricao : pPreExportArq.emailassunto;
                            expArq.bloqueado = 2;
                            expArq.envioarquivook = 2;
                            expArq.dtinc = DateTime.Now;
                            expArq.wstipoclient = 2; // do service

                            // tipoenvio decides which destination fields are copied: 1 copies the
                            // email fields, 2 the folder, and 3 and 4 the same FTP fields,
                            // differing only in the tipoenvio stored. Any other value throws
                            // before the export row is saved.
                            if (pPreExportArq.tipoenvio == 1)
                            {
                                expArq.tipoenvio = 1;
                                // Recipient and return addresses are trimmed; the null-conditional
                                // keeps a null address null instead of throwing.
                                expArq.emaildestinatario = pPreExportArq.emaildestinatario?.Trim();
                                expArq.emailretorno = pPreExportArq.emailretorno?.Trim();
                                expArq.emailassunto = pPreExportArq.emailassunto;
                                expArq.emailconteudo = pPreExportArq.emailconteudo;
                                expArq.emailtipo = 2; // Html
                                expArq.emailcopiaoculta = pPreExportArq.emailcopiaoculta;
                                expArq.emailcopia = pPreExportArq.emailcopia;
                                expArq.emailenviaurlanexo = pPreExportArq.enviarurl;
                            }
                            else if (pPreExportArq.tipoenvio == 2) // pasta
                            {
                                expArq.tipoenvio = 2;
                                expArq.diretorioexportacao = pPreExportArq.diretorioexportacao;
                            }
                            else if (pPreExportArq.tipoenvio == 3) //ftp
                            {
                                expArq.tipoenvio = 3;
                                expArq.ftpservidor = pPreExportArq.ftpservidor;
                                expArq.ftpcaminhopasta = pPreExportArq.ftpcaminhopasta;
                                expArq.ftpporta = pPreExportArq.ftpporta;
                                expArq.ftptipoconexao = pPreExportArq.ftptipoconexao;
                                expArq.ftpusuario = pPreExportArq.ftpusuario;
                                expArq.ftpsenha = pPreExportArq.ftpsenha;
                            }
                            else if (pPreExportArq.tipoenvio == 4) //ftp sem criar pastas
                            {
                                expArq.tipoenvio = 4;
                                expArq.ftpservidor = pPreExportArq.ftpservidor;
                                expArq.ftpcaminhopasta = pPreExportArq.ftpcaminhopasta;
                                expArq.ftpporta = pPreExportArq.ftpporta;
                                expArq.ftptipoconexao = pPreExportArq.ftptipoconexao;
                                expArq.ftpusuario = pPreExportArq.ftpusuario;
                                expArq.ftpsenha = pPreExportArq.ftpsenha;
                            }
                            else
                            {
                                // Caught by the inner handler, so the transaction is rolled back
                                // and the pre-export row is left unchanged.
                                throw new Exception($"Processo Abortado! Tipo de destino {pPreExportArq.tipoenvio} não homologado.");
                            }

                            // SaveAll runs right away so the export row exists before any
                            // exportacaoarquivo_arquivobinario row refers to its id.
                            repo.Adicionar(expArq);
                            repo.SaveAll();
                        }

                        // These two lists are filled during the item loop and used only after it:
                        // lstPdf feeds the PDF merge, and lstArqCompactar feeds the zip.
                        var lstPdf = new List<envPDF>();
                        var lstArqCompactar = new List<ArquivoParaCompactar>();

                        using (var repoPreExportArqCompArq = new Repositorio.DAL.Repositorios.preexportacaoarquivo_composicao_arquivoRepositorio(pTransacao.getContext()))
                        {
                            // Only items in situacao 2 supply files; an item in any other situacao
                            // contributes nothing to the export.
                            foreach (var preExpArqComp in lstpreExportArqComp.Where(x => x.situacao == 2))
                            {
                                // tipoarmazenamento 1 reads up to three referenced arquivobinario
                                // rows (PDF, text, XML); any other value reads the item's rows in
                                // preexportacaoarquivo_composicao_arquivo.
                                if(preExpArqComp.tipoarmazenamento == 1) //TABELA
                                {
                                    using(var repoArqBin = new arquivobinarioRepositorio(pTransacao.getContext()))
                                    {
                                        // For the PDF, agruparpdf wins over compactar, and
                                        // compactar wins over a separate row. For example, with
                                        // agruparpdf 1 and compactar 1 the PDF goes to the merge,
                                        // and the merged result later goes into the zip.
                                        if (preExpArqComp.idarquivobinariopdf != null)
                                        {
                                            var arquivobinario = repoArqBin.Find(preExpArqComp.idarquivobinariopdf);
                                            // A missing referenced binary throws, which aborts and
                                            // rolls back the whole export rather than skipping
                                            // just that file.
                                            if (arquivobinario == null)
                                                throw new Exception($"Processo Abortado! Não foi encontrado o IdArquivoBinarioPDF {preExpArqComp.idarquivobinariopdf}.");

                                            if (pPreExportArq.agruparpdf == 1) 
                                            {
                                                // Each PDF is queued with its composition item id
                                                // and raw content; the merge happens only after all
                                                // items are read.
                                                lstPdf.Add(new envPDF(preExpArqComp.id, arquivobinario.conteudoarquivo));
                                            }
                                            else if (pPreExportArq.compactar == 1) //gera zip 
                                            {
                                                lstArqCompactar.Add(new ArquivoParaCompactar(arquivobinario.nomearquivo, arquivobinario.conteudoarquivo));
                                            }
                                            else
                                            {
                                                // Without grouping or zipping, each file becomes its
                                                // own row holding a copy of the source content and
                                                // extension, with situacao 1, tipoarmazenamento 2
                                                // and tipoarquivo 1.
                                                using (var repoExpArqBin = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                                                {
                                                    var expArqBin = new exportacaoarquivo_arquivobinario();
                                                    expArqBin.idexportacaoarquivo = idExportacaoArquivo.Value;
                                                    expArqBin.nomearquivo = arquivobinario.nomearquivo;
                                                    expArqBin.conteudoarquivo = arquivobinario.conteudoarquivo;
                                                    expArqBin.situacao = 1;
                                                    expArqBin.tipoarmazenamento = 2;
                                                    expArqBin.tipoarquivo = 1;
                                                    expArqBin.extensao = arquivobinario.extensao;
                                                    expArqBin.tamanho = arquivobinario.tamanho;
                                                    expArqBin.dtinc = DateTime.Now;

                                                    repoExpArqBin.Adicionar(expArqBin);
                                                    repoExpArqBin.SaveAll();
                                                }
                                            }
                                        }

                                        // Text files have no merge option: they go either into the
                                        // zip or into a separate row, whatever agruparpdf is set
                                        // to.
                                        if (preExpArqComp.idarquivobinariotext != null)
                                        {
                                            var arquivobinario = repoArqBin.Find(preExpArqComp.idarquivobinariotext);
                                            if (arquivobinario == null)
                                                throw new Exception($"Processo Abortado! Não foi encontrado o IdArquivoBinarioPDF {preExpArqComp.idarquivobinariotext}.");

                                            if (pPreExportArq.compactar == 1) //gera zip 
                                            {
                                                lstArqCompactar.Add(new ArquivoParaCompactar(arquivobinario.nomearquivo, arquivobinario.conteudoarquivo));
                                            }
                                            else
                                            {
                                                using (var repoExpArqBin = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                                                {
                                                    var expArqBin = new exportacaoarquivo_arquivobinario();
                                                    expArqBin.idexportacaoarquivo = idExportacaoArquivo.Value;
                                                    expArqBin.nomearquivo = arquivobinario.nomearquivo;
                                                    expArqBin.conteudoarquivo = arquivobinario.conteudoarquivo;
                                                    expArqBin.situacao = 1;
                                                    expArqBin.tipoarmazenamento = 2;
                                                    expArqBin.tipoarquivo = 1;
                                                    expArqBin.extensao = arquivobinario.extensao;
                                                    expArqBin.tamanho = arquivobinario.tamanho;
                                                    expArqBin.dtinc = DateTime.Now;

                                                    repoExpArqBin.Adicionar(expArqBin);
                                                    repoExpArqBin.SaveAll();
                                                }
                                            }
                                        }

                                        // XML files follow the same two-way rule as text files:
                                        // zip entry when compactar is 1, otherwise their own row.
                                        if (preExpArqComp.idarquivobinarioxml != null)
                                        {
                                            var arquivobinario = repoArqBin.Find(preExpArqComp.idarquivobinarioxml);
                                            if (arquivobinario == null)
                                                throw new Exception($"Processo Abortado! Não foi encontrado o IdArquivoBinarioPDF {preExpArqComp.idarquivobinarioxml}.");

                                            if (pPreExportArq.compactar == 1) //gera zip 
                                            {
                                                lstArqCompactar.Add(new ArquivoParaCompactar(arquivobinario.nomearquivo, arquivobinario.conteudoarquivo));
                                            }
                                            else
                                            {
                                                using (var repoExpArqBin = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                                                {
                                                    var expArqBin = new exportacaoarquivo_arquivobinario();
                                                    expArqBin.idexportacaoarquivo = idExportacaoArquivo.Value;
                                                    expArqBin.nomearquivo = arquivobinario.nomearquivo;
                                                    expArqBin.conteudoarquivo = arquivobinario.conteudoarquivo;
                                                    expArqBin.situacao = 1;
                                                    expArqBin.tipoarmazenamento = 2;
                                                    expArqBin.tipoarquivo = 1;
                                                    expArqBin.extensao = arquivobinario.extensao;
                                                    expArqBin.tamanho = arquivobinario.tamanho;
                                                    expArqBin.dtinc = DateTime.Now;

                                                    repoExpArqBin.Adicionar(expArqBin);
                                                    repoExpArqBin.SaveAll(); 
                                                }
                                            }
                                        }
                                    }
                                }
                                else //da DATALAKE S3 BUCKET
								{
                                    //ARQUIVOS DA TABELA preexportacaoarquivo_composicao_arquivo
                                    //Adiciona na tabela exportacaoarquivo_arquivobinario
                                    //Excluir arquivo da tabela preexportacaoarquivo_composicao_arquivo DEPOIS DE GERAR OS DOCUMENTOS
                                    foreach (var preExpArqCompArq in repoPreExportArqCompArq.Get(x => x.idpreexportacaoarquivocomp == preExpArqComp.id).ToList())
                                    {
                                        // The PDF check compares the upper-cased extension with
                                        // "PDF", so "pdf" and "Pdf" also count; files with other
                                        // extensions go to the zip or to separate rows.
                                        if (pPreExportArq.agruparpdf == 1 && preExpArqCompArq.extensao.ToUpper() == "PDF")
                                        {
                                            // The composition item id is used as the key, so
                                            // several PDFs from one item share the same id in
                                            // lstPdf.
                                            lstPdf.Add(new envPDF(preExpArqComp.id, preExpArqCompArq.conteudoarquivo));
                                        }
                                        else if (pPreExportArq.compactar == 1) //gera zip 
                                        {
                                            lstArqCompactar.Add(new ArquivoParaCompactar(preExpArqCompArq.nomearquivo, preExpArqCompArq.conteudoarquivo));
                                        }
                                        else
                                        {
                                            using (var repoExpArqBin = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                                            {
                                                var expArqBin = new exportacaoarquivo_arquivobinario();
                                                expArqBin.idexportacaoarquivo = idExportacaoArquivo.Value;
                                                expArqBin.nomearquivo = preExpArqCompArq.nomearquivo;
                                                expArqBin.conteudoarquivo = preExpArqCompArq.conteudoarquivo;
                                                expArqBin.situacao = 1;
                                                expArqBin.tipoarmazenamento = 2;
                                                expArqBin.tipoarquivo = 1;
                                                expArqBin.extensao = preExpArqCompArq.extensao;
                                                expArqBin.tamanho = preExpArqCompArq.tamanho;
                                                expArqBin.dtinc = DateTime.Now;

                                                repoExpArqBin.Adicionar(expArqBin);
                                                repoExpArqBin.SaveAll();
                                            }
                                        }

                                        // The list being iterated was materialized with ToList, so
                                        // deleting the item's rows here does not disturb the loop.
                                        // Because the deletion runs inside the transaction, a
                                        // later failure restores these rows.
                                        repoPreExportArqCompArq.Excluir(x => x.idpreexportacaoarquivocomp == preExpArqComp.id);
                                        repoPreExportArqCompArq.SaveAll();
                                    }
                                }
                            }
                        }

                        // Merge de PDF
                        if (pPreExportArq.agruparpdf == 1 && lstPdf.Count() > 0)
                        {
                            // Merging runs only when grouping is on and at least one PDF was
                            // collected. The merged file is written to an ARQUIVOSZIPADO folder
                            // under the application's base directory, named after
                            // identificadordownload.
                            var dirPath = AppDomain.CurrentDomain.BaseDirectory;
                            Arquivo.CreateFolder(Path.Combine(dirPath, "ARQUIVOSZIPADO"));
                            var pdfPath = Path.Combine(dirPath, "ARQUIVOSZIPADO", $"{pPreExportArq.identificadordownload}.pdf");

                            var pdf = new Repositorio.Util.PDF();
                            // Merge writes its output to pdfPath, and the bytes are then read back
                            // from disk to be stored.
                            pdf.Merge(pdfPath, lstPdf);

                            byte[] arqPdf = File.ReadAllBytes(pdfPath);
                            // The merged PDF enters the zip as "Documentos.pdf", or else is stored
                            // as its own row named "Documentos" with extension pdf and its byte
                            // length as tamanho.
                            if (pPreExportArq.compactar == 1) //gera zip
                            {
                                lstArqCompactar.Add(new ArquivoParaCompactar("Documentos.pdf", arqPdf));
                            }
                            else
                            {
                                using (var repoArqBin = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                                {
                                    var expArqBin = new exportacaoarquivo_arquivobinario();
                                    expArqBin.idexportacaoarquivo = idExportacaoArquivo.Value;
                                    expArqBin.nomearquivo = "Documentos";
                                    expArqBin.conteudoarquivo = arqPdf;
                                    expArqBin.situacao = 1;
                                    expArqBin.tipoarmazenamento = 2;
                                    expArqBin.tipoarquivo = 1;
                                    expArqBin.extensao = "pdf";
                                    expArqBin.tamanho = arqPdf.Length;
                                    expArqBin.dtinc = DateTime.Now;

                                    repoArqBin.Adicionar(expArqBin);
                                    repoArqBin.SaveAll();
                                }
                            }
                            // The temporary merged file is deleted once its bytes are in memory,
                            // so the folder does not keep one PDF per run.
                            Arquivo.excluirArquivo(pdfPath);
                        }

                        //Compactar arquivos ziados
                        if (pPreExportArq.compactar == 1 && lstArqCompactar.Count() > 0)
                        {
                            // The name is "FATURA" for tipodocumento 7, otherwise "DOC" plus the
                            // number, then "_" and numerosequencia; the third argument is null and
                            // adds nothing. For example, tipodocumento 3 and numerosequencia 125
                            // give "DOC3_125", stored as "DOC3_125.zip".
                            string arquivoName = string.Format("{0}_{1}{2}",
                                                pPreExportArq.tipodocumento == 7 ? "FATURA" : "DOC" + pPreExportArq.tipodocumento, //ENUM
                                                pPreExportArq.numerosequencia,
                                                null);

                            // Every queued entry, including a merged "Documentos.pdf" when
                            // present, is packed into one archive stored as a single row.
                            var arqZip = ArquivoCompactado.CompressZip(lstArqCompactar);
                            using (var repoArqBin = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                            {
                                var expArqBin = new exportacaoarquivo_arquivobinario();
                                expArqBin.idexportacaoarquivo = idExportacaoArquivo.Value;
                                expArqBin.nomearquivo = arquivoName + ".zip";
                                expArqBin.conteudoarquivo = arqZip;
                                expArqBin.situacao = 1;
                                expArqBin.tipoarmazenamento = 2;
                                expArqBin.tipoarquivo = 1;
                                expArqBin.extensao = "zip";
                                expArqBin.tamanho = arqZip.Length;
                                expArqBin.dtinc = DateTime.Now;

                                repoArqBin.Adicionar(expArqBin);
                                repoArqBin.SaveAll();
                            }
                        }
                    }


                    // Runs on both the situacao 2 and situacao 3 paths. It reloads the pre-export
                    // by id and updates only idexportacaoarquivo, situacao and dtalt, so other
                    // columns are not overwritten.
                    using (var repo = new preexportacaoarquivoRepositorio(pTransacao.getContext()))
                    {
                        var preExpArq = repo.Find(pPreExportArq.id);
                        preExpArq.idexportacaoarquivo = idExportacaoArquivo;
                        preExpArq.situacao = situacao;
                        preExpArq.dtalt = DateTime.Now;

                        repo.Atualizar(preExpArq, new string[] { "idexportacaoarquivo", "situacao", "dtalt" });
                        repo.SaveAll();
                    }
                    // Commit comes only after every insert, deletion and status update has been
                    // saved in this context.
                    pTransacao.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback undoes the export row, its file rows, the deleted composition-file
                    // rows and the status change; the error is then logged and recorded as an
                    // event.
                    pTransacao.Rollback();
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".AtualizarSituacaoPreExportacaoArquivoGerarExportacaoArquivo", ex: ex, pGravarEvento: true,
                                      pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".AtualizarSituacaoPreExportacaoArquivoGerarExportacaoArquivo", ex: ex, pGravarEvento: true,
                                  pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }


        /// <summary>
        /// Iterates a ToList snapshot so entries can be removed from the shared list during the
        /// loop. Finished threads are logged at debug level and removed. When bNonStop is false,
        /// live threads are waited for and then removed without a log entry. When bNonStop is true,
        /// live threads stay in the list.
        /// </summary>
        private void RemoveThreadListaProcessarPreExportacaoArquivo(LogIncluir plog)
        {
            try
            {
                foreach (var rec in ControleExecucaoThreadProcessarPreExportacaoArquivo.ToList())
                {
                    if (rec.thrd.IsAlive == false)
                    {
                        // plog may be null here, so every log call is guarded.
                        if (plog != null)
                            plog.GravarLog(enuTipoLog.Debug, "RemoveThreadListaProcessarPreExportacaoArquivo", rec.processo, rec.controle,
                                            pCnpjCpfCodigoEmissor: "REMOVIDO");
                        ControleExecucaoThreadProcessarPreExportacaoArquivo.Remove(rec);
                    }
                    else if (bNonStop == false)
                    {
                        // Join blocks the caller until that worker ends, so with bNonStop false
                        // this method waits for every running worker in turn.
                        rec.thrd.Join();
                        ControleExecucaoThreadProcessarPreExportacaoArquivo.Remove(rec);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are swallowed after logging, and they are not even logged when plog is
                // null.
                if (plog != null)
                    plog.GravarLog(enuTipoLog.Error, "RemoveThreadListaProcessarPreExportacaoArquivo", ex: ex, pGravarEvento: true,
                                    pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }

        }
        #endregion
    }
}
