/*
 * Imports simplified invoice EDI files into pre_notafiscalsimples rows and later turns pending
 * pre-notes into nota fiscal simples records. executeImport chooses an Edi parser from
 * agenda.codigoedi and skips files whose interchange identifier is already recorded. It checks
 * unit, company and document-type parameters, then saves each new note with supplier, vehicle,
 * driver, product and cost-centre data and one item, at status 1 or at status 3 when a critical
 * error was recorded. executeProcessing passes status-1 pre-notes, oldest first, to the
 * repository's processing function. processaNotaSimples converts one pre-note across two
 * transactions, committing both only at the end and recording each failure through
 * gravarLogRetorno.
 */
using DrateVio.Helpers;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Entidades.Types.PelvivioImportaNotaFiscalSimples;
using Repositorio.Services.PelvivioImportaNotaFiscalSimples.Helper;
using Repositorio.Services.AvaImportEdi;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Repositorio.Services.PelvivioImportaNotaFiscalSimples
{
    public class PelvivioImportaNotaFiscalSimples : Repositorio.Services.AvaImportEdi.IImport
    {
        #region Propriedades
        /// <summary>
        /// Static fields are initialized before any instance field, so the event log names passed
        /// here are already set.
        /// </summary>
        public Repositorio.Services.Maintenance.AvaImportaNotaFiscalSimples ParametroSistema = new Repositorio.Services.Maintenance.AvaImportaNotaFiscalSimples(EventoWindowsLog, EventoWindowsFonte);
        public static string tipoImportacao = "CTF";
        private static string EventoWindowsLog = "PelvivioImportaNotaFiscalSimples";
        private static string EventoWindowsFonte = "ImportaNota";
        /// <summary>
        /// This is the default log. The one-argument constructor replaces it with the caller's
        /// LogIncluir, and that log is then used by every method here.
        /// </summary>
        private LogIncluir log = new LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.AvaImportaNotaFiscalSImples, EventoWindowsLog, EventoWindowsFonte);
        #endregion

        #region Construtores
        public PelvivioImportaNotaFiscalSimples(Repositorio.Services.Maintenance.LogIncluir log)
        {
            this.log = log;
        }

        public PelvivioImportaNotaFiscalSimples()
        {

        }
        #endregion

        #region Métodos para realizar o Processamento
        //Processar o arquivo 
        public void ImportaCTF()
        {
            // One Transacao backs all the repositories for the whole run.
            var transacao = new Transacao(log.GravaLog);
            var ediprogramacao_logrepositorio = new ediprogramacao_logRepositorio(transacao.getContext());
            var ediprogramacao = new ediprogramacaoRepositorio(transacao.getContext());
            var ediprocessadorepositorio = new ediprocessadoRepositorio(transacao.getContext());
            // Only active programs whose tipoimportacao is 3 or 4 are scanned.
            var verificacao = ediprogramacao.Get(x => x.ativoinativo == 1 && new int[] { 3, 4 }.Contains(x.tipoimportacao)).ToList();
            foreach (var item in verificacao)
            {
                // An error on one program is logged under the VerificarNotaPendente label, and the
                // loop moves on to the next program.
                try
                {
                    //Pega Lista de arquivos do Diretório de Origem
                    DirectoryInfo dirInfo = new DirectoryInfo(item.diretorioorigemimportacao);

                    //Classifica Arquivos
                    foreach (var file in dirInfo.GetFiles("*.*"))
                    {
                        string arquivoOrigem = Path.Combine(item.diretorioorigemimportacao, file.Name);
                        // When a backup folder is configured, it is created if needed and each
                        // file is copied into it, overwriting any copy with the same name.
                        if (!string.IsNullOrEmpty(item.diretoriobackup))
                        {
                            if (!Directory.Exists(item.diretoriobackup))
                            {
                                Directory.CreateDirectory(item.diretoriobackup);
                            }
                            string arquivoDeDestino = Path.Combine(item.diretoriobackup, file.Name);
                            File.Copy(arquivoOrigem, arquivoDeDestino, true);
                        }

                        var arquivoAberto = new StreamReader(item.diretorioorigemimportacao + "\\" + file.Name);

                        // The destination folder is created if it does not exist.
                        if (!Directory.Exists(item.diretoriodestino))
                            Directory.CreateDirectory(item.diretoriodestino);

                        File.Exists(Path.Combine(item.diretoriodestino, file.Name));

                    }
                }
                catch (Exception e)
                {

                    this.log.GravarLog(enuTipoLog.Error, this.ToString() + ".VerificarNotaPendente", e);
                    transacao.Dispose();
                }

            }
            transacao.Dispose();
        }
        public override IList<EdiProgramacao_Log> executeImport(FileInfo file, ediprogramacao agenda)
        {
            // statusNota starts at 1 and becomes 3 whenever a critical error is inserted for the
            // file or for the note.
            int statusNota = 1;

            var transacao = new Transacao(log.GravaLog);
            var prenotafiscalsimples_erroRepositorio = new pre_notafiscalsimples_erroRepositorio(transacao.getContext());
            List<EdiProgramacao_Log> retorno = new List<EdiProgramacao_Log>();
            var ediprocessadoRepositorio = new ediprocessadoRepositorio(transacao.getContext());
            var pre_notafiscalsimplesrepositorio = new pre_notafiscalsimplesRepositorio(transacao.getContext());
            bool passaArquivoJaImportado = false;
            string identificadorRemessa = "";
            StreamReader arquivoAberto = null;
            try
            {
                //Monta Objeto Tipando Edi
                Edi edi = null;
                // codigoedi 2000 and 2010 select their parsers. Identification and parsing below
                // share one open StreamReader.
                if (agenda.codigoedi == 2000)
                {
                    edi = new edi2000();
                }
                else if (agenda.codigoedi == 2010)
                {
                    edi = new edi2010();
                }

                arquivoAberto = new StreamReader(Path.Combine(file.DirectoryName, file.Name));
                identificadorRemessa = edi.retornoIdentificacaoIntercambio(arquivoAberto);
                // A file whose identifier is already in ediprocessado is not parsed. A log line is
                // returned, and OnComplete still runs for it.
                if (identificadorRemessa != null && new ediprocessadoRepositorio(transacao.getContext()).ediImportado(identificadorRemessa))
                {
                    retorno.Add(new EdiProgramacao_Log(agenda.sequencia, "Arquivo: " + file.Name + " já importado"));
                    passaArquivoJaImportado = true;
                }

                if (!passaArquivoJaImportado)
                {

                    //Le arquivo passado como parâmetro ("SETA") 
                    List<pre_notafiscalsimples> listaPlanilha = edi.trataArquivo(arquivoAberto);

                    // File-level checks: each missing unit, company or document-type parameter row
                    // (all looked up with 30) inserts a critical error under a fresh id from
                    // pre_notafiscalsimples_seq and sets status 3.
                    var parametroUnidade = new unidade_parametroRepositorio(transacao.getContext()).Find(agenda.grupo, agenda.empresa, agenda.filial, agenda.unidade, 30);
                    if (parametroUnidade == null)
                    {
                        prenotafiscalsimples_erroRepositorio.insereErro(("Parametros da unidade não definido para a GEFU: " + agenda.grupo + "/" + agenda.empresa + "/" + agenda.filial + "/" + agenda.unidade), (int)pre_notafiscalsimplesrepositorio.NextVal("pre_notafiscalsimples_seq"), 1, (int)Ati_tiporegra.Critica);
                        statusNota = 3;
                    }

                    var parametroEmpresa = new empresa_parametroRepositorio(transacao.getContext()).Find(agenda.grupo, agenda.empresa, 30);
                    if (parametroEmpresa == null)
                    {
                        prenotafiscalsimples_erroRepositorio.insereErro(("Parametros da empresa não informados para o GE: " + agenda.grupo + "/" + agenda.empresa), (int)pre_notafiscalsimplesrepositorio.NextVal("pre_notafiscalsimples_seq"), 1, (int)Ati_tiporegra.Critica);
                        statusNota = 3;
                    }

                    var parametroTipoDocumento = new cadastro_vinculo_parametrotipodocumentoRepositorio(transacao.getContext()).Find(agenda.grupo, agenda.empresa, agenda.cnpjcpfcodigo, 2, 30);
                    if (parametroTipoDocumento == null)
                    {
                        prenotafiscalsimples_erroRepositorio.insereErro(("Parametros por tipo de documento não definidos para o CNPJ: " + agenda.cnpjcpfcodigo), (int)pre_notafiscalsimplesrepositorio.NextVal("pre_notafiscalsimples_seq"), 1, (int)Ati_tiporegra.Critica);
                        statusNota = 3;
                    }

                    // statusArquivo keeps the file-level status, so each note starts from it. For
                    // example, if the company parameters are missing every note is saved with
                    // status 3; otherwise a note gets 3 only from its own errors.
                    int statusArquivo = statusNota;
                    foreach (var nf in listaPlanilha.ToList())
                    {
                        statusNota = statusArquivo;
                        // The duplicate check uses supplier, number, emission date and vehicle.
                        // For Pedagio imports the program's cnpjcpfcodigo stands in for the file's
                        // supplier.
                        if (!pre_notafiscalsimplesrepositorio.verificaNotaImportada(agenda.tipoimportacao == (int)Ati_ProgramacaoTipoImportacao.Pedagio ? agenda.cnpjcpfcodigo : nf.fornecedor, nf.numero, nf.dtemissao, nf.veiculo))
                        {
                            // next is both the pre-note id and the key for its error rows, so the
                            // errors inserted below attach to this note.
                            int next = (int)pre_notafiscalsimplesrepositorio.NextVal("pre_notafiscalsimples_seq");
                            var objmovitem = new pre_notafiscalsimples_itemRepositorio(transacao.getContext());
                            var item = new pre_notafiscalsimples_item();
                            var tipovecentro = new tipoveiculo_centrocustoRepositorio(transacao.getContext());
                            var manifestoRepositorio = new manifestoRepositorio(transacao.getContext());
                            var veiculoMotorista = new veiculo_motoristaRepositorio(transacao.getContext());
                            var produto_clifor = new produto_clifor_fornecedorRepositorio(transacao.getContext());
                            tipoveiculo_centrocusto centroCusto = null;
                            produto produto = null;
                            var notafiscalentradaRepositorio = new notafiscalentradaRepositorio(transacao.getContext());

                            //Busca se deve verificar se efetiva duplicaidade na nota simples
                            int checarDuplicidadeNotaFiscalEntrada = new empresa_configuracaoRepositorio(transacao.getContext()).Get(x => x.grupo == agenda.grupo && x.empresa == agenda.empresa).Select(x => x.checarduplicidadenotafiscalentrada).FirstOrDefault();
                            bool verificacaoNotaNormalSimples = true;

                            // Mode 2 compares against normal entry invoices by supplier, number
                            // and emission date; mode 3 compares by supplier and number only. A
                            // false result is recorded as already registered and sets status 3.
                            if (checarDuplicidadeNotaFiscalEntrada == 2)
                            {
                                verificacaoNotaNormalSimples = notafiscalentradaRepositorio.checarDuplicidadeNotaSimples(nf.grupo, nf.empresa, agenda.tipoimportacao == (int)Ati_ProgramacaoTipoImportacao.Pedagio ? agenda.cnpjcpfcodigo : nf.fornecedor, (int)nf.numero, (DateTime)nf.dtemissao);
                            }
                            else if (checarDuplicidadeNotaFiscalEntrada == 3)
                            {
                                verificacaoNotaNormalSimples = notafiscalentradaRepositorio.checarDuplicidadeNotaSimples(nf.grupo, nf.empresa, agenda.tipoimportacao == (int)Ati_ProgramacaoTipoImportacao.Pedagio ? agenda.cnpjcpfcodigo : nf.fornecedor, (int)nf.numero);
                            }
                            if (verificacaoNotaNormalSimples == false)
                            {
                                prenotafiscalsimples_erroRepositorio.insereErro(("Nota fiscal de entrada simplificada do Fornecedor: " + (agenda.tipoimportacao == (int)Ati_ProgramacaoTipoImportacao.Pedagio ? agenda.cnpjcpfcodigo : nf.fornecedor) + " e Número: " + nf.numero + " já cadastrada em nota fiscal de entrada normal."), next, 1, (int)Ati_tiporegra.Critica);
                                statusNota = 3;
                            }

                            // Combustivel imports need a supplier in the file, and that supplier
                            // must exist in cadastro after trimming.
                            if (agenda.tipoimportacao == (int)Ati_ProgramacaoTipoImportacao.Combustivel)
                            {
                                if (nf.fornecedor == null)
                                {
                                    prenotafiscalsimples_erroRepositorio.insereErro("Fornecedor não localizado no arquivo ", next, 1, (int)Ati_tiporegra.Critica);
                                    statusNota = 3;
                                }
                                else if (new cadastroRepositorio(transacao.getContext()).Find(nf.fornecedor.Trim()) == null)
                                {
                                    prenotafiscalsimples_erroRepositorio.insereErro(("Fornecedor: " + nf.fornecedor + " não cadastrado "), next, 1, (int)Ati_tiporegra.Critica);
                                    statusNota = 3;
                                }
                            }
                            // condicaopagamento and diferenciadorsequencia come from the unit
                            // parameters when the row was found.
                            if (parametroUnidade != null)
                            {
                                nf.condicaopagamento = parametroUnidade.condicaopagamento;
                                nf.diferenciadorsequencia = parametroUnidade.diferenciadornumeropadrao;
                            }

                            // For Pedagio, the item's product, product groups, basepara and
                            // reduzido come from the document-type defaults. Combustivel fills
                            // these further below.
                            if (parametroTipoDocumento != null)
                            {
                                nf.formapagamento = parametroTipoDocumento.formapagamento1;
                                if (agenda.tipoimportacao == (int)Ati_ProgramacaoTipoImportacao.Pedagio)
                                {
                                    item.produto = parametroTipoDocumento.produtopadraoimportacaopedagio;
                                    item.grupoproduto = parametroTipoDocumento.grupoprodutopadraoimportacaopedagio;
                                    item.subgrupoproduto = parametroTipoDocumento.subgrupoprodutopadraoimportacaopedagio;
                                    item.basepara = parametroTipoDocumento.baseparaimportacaopedagio;
                                    item.reduzido = parametroTipoDocumento.reduzidoimportacaopedagio;
                                }
                            }

                            var veiculo = new veiculoRepositorio(transacao.getContext()).Find(nf.veiculo);
                            // A missing vehicle is a critical error. Otherwise the vehicle's type
                            // and location pick its cost-centre row, and its fleet, location,
                            // owner and filial are copied to the note.
                            if (veiculo == null)
                            {
                                prenotafiscalsimples_erroRepositorio.insereErro("Veículo: " + nf.veiculo + " não cadastrado ", next, 1, (int)Ati_tiporegra.Critica);
                                statusNota = 3;
                            }
                            else
                            {
                                centroCusto = tipovecentro.Get(x => x.tipoveiculo == veiculo.tipoveiculo && x.empresalocado == veiculo.empresalocado && x.filiallocado == veiculo.filiallocado && x.unidadelocado == veiculo.unidadelocado).FirstOrDefault();
                                string buscaMotorista = "";

                                // buscarmotorista 1 asks the vehicle-driver link, and 2 asks the
                                // manifesto repository using the vehicle and emission date. Any
                                // other value, or missing company parameters, leaves motorista
                                // empty, which processaNotaSimples later rejects.
                                if (parametroEmpresa != null)
                                {
                                    if (parametroEmpresa.buscarmotorista == 1)
                                    {
                                        buscaMotorista = veiculoMotorista.buscaMotorista(transacao, agenda.grupo, agenda.empresa, nf.veiculo);
                                    }
                                    else if (parametroEmpresa.buscarmotorista == 2)
                                    {
                                        buscaMotorista = manifestoRepositorio.buscarMotorista(agenda.grupo, agenda.empresa, nf.veiculo, (DateTime)nf.dtemissao);
                                    }
                                }

                                nf.motorista = buscaMotorista;

                                nf.tipofrota = veiculo.tipofrota;
                                nf.empresalocado = veiculo.empresalocado;
                                nf.filiallocado = veiculo.filiallocado;
                                nf.unidadelocado = veiculo.unidadelocado;
                                nf.cnpjcpfcodigoveiculo = veiculo.proprietario;
                                nf.filialproprietaria = veiculo.filial;
                            }

                            int? centrocustoedi = null;
                            // utilizarcentrocustoedictf 2 uses the vehicle's cost centre, 3 the
                            // vehicle-type row, and any other value the document-type pedagio
                            // default. The null-conditional reads give null when the source is
                            // missing, and the value stays null without company parameters.
                            if (parametroEmpresa != null)
                            {
                                if (parametroEmpresa.utilizarcentrocustoedictf == 2)
                                {
                                    centrocustoedi = veiculo?.centrocusto;
                                }
                                else if (parametroEmpresa.utilizarcentrocustoedictf == 3)
                                {
                                    centrocustoedi = centroCusto?.centrocusto;
                                }
                                else
                                {
                                    centrocustoedi = parametroTipoDocumento?.centrocustoimportacaopedagio;
                                }
                            }

                            if (agenda.tipoimportacao == (int)Ati_ProgramacaoTipoImportacao.Pedagio)
                            {
                                // For Pedagio the default product must be set, otherwise a
                                // critical error is recorded. Its tipocombustivel is copied to the
                                // item, or 0 when the product row is not found.
                                if (parametroTipoDocumento != null)
                                {
                                    if (!string.IsNullOrEmpty(Convert.ToString(parametroTipoDocumento.produtopadraoimportacaopedagio)))
                                    {
                                        produto = new produtoRepositorio(transacao.getContext()).Find(agenda.grupo, agenda.empresa, parametroTipoDocumento.produtopadraoimportacaopedagio);
                                        item.tipocombustivel = produto != null ? produto.tipocombustivel : 0;
                                    }
                                    else
                                    {
                                        prenotafiscalsimples_erroRepositorio.insereErro("Produto padrão da importação de pedágio não informado", next, 1, (int)Ati_tiporegra.Critica);
                                        statusNota = 3;
                                    }
                                }
                            }
                            else if (agenda.tipoimportacao == (int)Ati_ProgramacaoTipoImportacao.Combustivel)
                            {
                                // For Combustivel, the product is mapped from the file's fuel type
                                // through the supplier-product table for the program's
                                // cnpjcpfcodigo.
                                item.produto = produto_clifor.buscaProdutoPorProdutoOrigem(agenda.grupo, agenda.empresa, nf.tipocombustivel, agenda.cnpjcpfcodigo);

                                if (item.produto != null)
                                {
                                    var dadosProduto = new produto_agrupamentoRepositorio(transacao.getContext()).buscaDadosProduto(agenda.grupo, agenda.empresa, item.produto);
                                    if (dadosProduto != null)
                                    {
                                        item.grupoproduto = dadosProduto.grupoproduto;
                                        item.subgrupoproduto = dadosProduto.subgruproduto;
                                        item.reduzido = dadosProduto.reduzido;
                                        // A cost centre chosen by the company setting takes
                                        // precedence over the product's own. For example, a
                                        // setting-based value of 12 wins over a product cost
                                        // centre of 40.
                                        item.centrocusto = centrocustoedi == null ? dadosProduto.centrocusto : centrocustoedi;
                                        item.basepara = dadosProduto.basepara;
                                    }
                                }
                                else
                                {
                                    prenotafiscalsimples_erroRepositorio.insereErro("Produto padrão da importação não informado", next, 1, (int)Ati_tiporegra.Critica);
                                    statusNota = 3;
                                }
                            }

                            // The remaining note fields are filled in and the note is saved before
                            // its item, which points to the note through idnota.
                            nf.grupo = agenda.grupo;
                            nf.empresa = agenda.empresa;
                            nf.filial = agenda.filial;
                            nf.unidade = agenda.unidade;
                            nf.id = next;
                            // Formatting the time to a string and parsing it back drops sub-second
                            // precision from dtinc.
                            nf.dtinc = Convert.ToDateTime((DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss"));
                            nf.tipodocumento = (int)Ati_documento.CTF;
                            nf.codigousuario = agenda.usuarioimportacao;
                            nf.usuarioemissor = agenda.usuarioimportacao;
                            nf.semaforo = 0;
                            // A supplier read from the file is trimmed; when the file has none,
                            // the program's cnpjcpfcodigo is used.
                            nf.fornecedor = nf.fornecedor != null ? nf.fornecedor.Trim() : agenda.cnpjcpfcodigo;
                            // dtentrada is today's date with no time part.
                            nf.dtentrada = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
                            nf.valorapagar = nf.valortotal;
                            nf.moedautilizada = 1;
                            nf.valordesconto = 0;
                            nf.status = statusNota;
                            nf.quantidadetotalcombustivel = nf.quantidadetotalcombustivel > 0 ? nf.quantidadetotalcombustivel : 1; // Atribui a quantidade de combustivel como 1, caso não possua
                            pre_notafiscalsimplesrepositorio.Adicionar(nf);
                            pre_notafiscalsimplesrepositorio.SaveAll();
                            item.grupo = nf.grupo;
                            item.empresa = nf.empresa;
                            item.filial = nf.filial;
                            item.unidade = nf.unidade;
                            item.diferenciadorsequencia = nf.diferenciadorsequencia;
                            // Every imported note gets exactly one item, with sequenciaitem 1.
                            item.sequenciaitem = 1;
                            item.dtinc = Convert.ToDateTime((DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss"));
                            item.idnota = nf.id;
                            // A cost centre already set from product data is kept; the
                            // setting-based value is used only while the item's cost centre is
                            // still null.
                            item.centrocusto = item.centrocusto ?? centrocustoedi;
                            item.complementodescricaoproduto = nf.complementodescricaoproduto;
                            item.quantidade = nf.quantidadetotalcombustivel > 0 ? nf.quantidadetotalcombustivel : 1;
                            // A zero unit price falls back to the note total. For example, a total
                            // of 150.00 with unit price 0 gives a unit price of 150.00 for the
                            // single item.
                            item.valorunitario = nf.valorunitario == 0 ? nf.valortotal : nf.valorunitario;
                            item.valortotal = nf.valortotal;
                            item.valordesconto = 0;
                            objmovitem.Adicionar(item);
                            objmovitem.SaveAll();
                        }
                        else
                        {
                            // A note that was already imported only adds a return log line;
                            // nothing is saved for it.
                            retorno.Add(new EdiProgramacao_Log(agenda.sequencia, "Nota número: " + nf.numero + " Fornecedor: " + agenda.cnpjcpfcodigo + " Placa :" + nf.veiculo + " Data de emissão" + nf.dtemissao + " já importada"));
                        }
                    }
                }

                arquivoAberto.Close();
            }
            catch (Exception ex)
            {
                // The error message is returned in the log list, and the ediprocessado entry for
                // this file's identifier is removed.
                retorno.Add(new EdiProgramacao_Log(agenda.sequencia, "Arquivo: " + file.Name + " " + ex.Message));
                ediprocessadoRepositorio.Excluir(new ediprocessado { identificador = identificadorRemessa });   // não importado: o arquivo corrigido pode vir de novo
                ediprocessadoRepositorio.SaveAll();
            }
            finally
            {
                // This closes the reader even when an exception skipped the Close inside the try.
                arquivoAberto?.Close();
            }

            //Grava arquivo como Processado
            OnComplete(file, agenda, retorno);

            // OnComplete has run for imported, skipped and failed files alike. The list holds the
            // file and note messages, and it is empty when every note was new and nothing failed.
            return retorno;
        }

        public override void executeProcessing(ediprogramacao ediProgramacao)
        {
            // Status-1 pre-notes are processed oldest first. Each gets a fresh repository, and an
            // error in one is logged without stopping the others.
            foreach (var item in new pre_notafiscalsimplesRepositorio(log.GravaLog).Get(x => x.status == 1).OrderBy(x => x.dtinc).ToList())
            {
                try
                {
                    new pre_notafiscalsimplesRepositorio(log.GravaLog).fncProcessaNotaSimples(item, ediProgramacao);
                }
                catch (Exception ex)
                {
                    this.log.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecuteProcessing", ex);

                }
            }
        }

        public void processaNotaSimples(pre_notafiscalsimples prenota, ediprogramacao ediProgramacao)
        {
            bool notaSimplesProcessada;

            // transacao handles validation, pre-note reads, error cleanup and the follow-up
            // functions; transacaoDb2 handles the inserted header and items. Both commit only at
            // the end and are disposed in finally.
            var transacao = new Transacao(log.GravaLog);
            var transacaoDb2 = new Transacao(log.GravaLog);
            var preNotaSimplesRepositorio = new pre_notafiscalsimplesRepositorio(transacao.getContext());
            var mensagensDeErro = new List<string>();
            try
            {
                notaSimplesProcessada = false;

                var errosImportacaoArquivo = new pre_notafiscalsimples_erroRepositorio(transacao.getContext());



                transacao.Begin();
                // Earlier error rows for this pre-note are deleted inside transacao.
                // gravarLogRetorno writes new ones through its own repositories.
                errosImportacaoArquivo.excluiErro(prenota.id);

                var veiculo = new veiculoRepositorio(transacao.getContext()).Find(prenota.veiculo);
                if (veiculo == null)
                {
                    mensagensDeErro.Add("Veículo não cadastrado. ");
                }

                var parametroEmpresa = new empresa_parametroRepositorio(transacao.getContext()).Find(prenota.grupo, prenota.empresa, prenota.tipodocumento);
                if (parametroEmpresa == null)
                {
                    mensagensDeErro.Add("Parâmetros da empresa não definidos. ");
                }

                var parametroUnidade = new unidade_parametroRepositorio(transacao.getContext()).Find(prenota.grupo, prenota.empresa, prenota.filial, prenota.unidade, prenota.tipodocumento);
                if (parametroUnidade == null)
                {
                    mensagensDeErro.Add("Parâmetros da unidade não definidos. ");
                }

                // Both cadastro lookups use the program's cnpjcpfcodigo with 2, plus 30 for the
                // type-specific one. Each missing row adds the same message.
                var cadastro_vinculo_parametrotipodocumento = new cadastro_vinculo_parametrotipodocumentoRepositorio(transacao.getContext()).Find(prenota.grupo, prenota.empresa, ediProgramacao.cnpjcpfcodigo, 2, 30);
                if (cadastro_vinculo_parametrotipodocumento == null)
                {
                    mensagensDeErro.Add("Parâmetros do cadastro por tipo de documento não definidos. ");
                }

                var cadastro_vinculo_parametro = new cadastro_vinculo_parametroRepositorio(transacao.getContext()).Find(prenota.grupo, prenota.empresa, ediProgramacao.cnpjcpfcodigo, 2);
                if (cadastro_vinculo_parametro == null)
                {
                    mensagensDeErro.Add("Parâmetros do cadastro por tipo de documento não definidos. ");
                }

                if ((string.IsNullOrEmpty(prenota.motorista)))
                {
                    mensagensDeErro.Add("Motorista não definido. ");
                }

                // The loop returns during its first iteration, so only the first collected message
                // is logged before the rollback. For example, with no vehicle and no driver, only
                // the vehicle message is recorded.
                foreach (var mensagem in mensagensDeErro)
                {
                    gravarLogRetorno(transacao, mensagem, Convert.ToInt32(prenota.id));
                    transacao.Rollback();
                    return;
                }

                notafiscalsimples deTransformDiferenciador = null;
                notafiscalsimples_item notaItemType = null;

                var notaFiscalSimplesDirRepositorio = new notafiscasimplesRepositorio(transacao.getContext());
                var objnotaitem = new notafiscalsimples_itemRepositorio(transacao.getContext());

                // AbastecInterno and CTF select matching header and item types. The header's
                // sequence comes from buscaProximaSequencia for this pre-note.
                if (prenota.tipodocumento == (int)Ati_documento.AbastecInterno)
                {
                    deTransformDiferenciador = new AbastecimentoInterno();
                }
                else if (prenota.tipodocumento == (int)Ati_documento.CTF)
                {
                    deTransformDiferenciador = new Ctf();
                }

                if (prenota.tipodocumento == (int)Ati_documento.AbastecInterno)
                {
                    notaItemType = new AbastecimentoInterno_Item();
                }
                else if (prenota.tipodocumento == (int)Ati_documento.CTF)
                {
                    notaItemType = new Ctf_Item();
                }

                //Busca última sequência de acordo com os dados do sql
                deTransformDiferenciador.sequencia = notaFiscalSimplesDirRepositorio.buscaProximaSequencia(prenota);

                //Retira a hora da nota
                prenota.dtemissao = Convert.ToDateTime(prenota.dtemissao.ToString("yyyy-MM-dd"));
                // The pre-note's emission date has already been cut to the day when it is copied
                // into the header.
                deTransformDiferenciador.TransformaPreNotaEmNotaFiscalSimples(prenota);

                fnc_busca_marcador_veiculo fncbuscamarcadorveiculo = null;
                fnc_calcula_notaFiscalsimplesinterna fnccalculainterna = null;
                fnc_calcula_notafiscalsimplesexterna fnccalculaexterna = null;
                try
                {
                    //Função que verifica o bloqueio por contabilidade (semáforo:8)
                    fnc_verifica_bloqueio_contabilidade oFncVerificaBloqueio = preNotaSimplesRepositorio.verificaBloqueioContabilidade(transacao, prenota);
                    // Processing continues only when the lock check returns "S" for the
                    // special-access flag. Any other value logs the function's message and rolls
                    // back transacao.
                    if (oFncVerificaBloqueio.UsuarioPossuiAcessoEspecialDocumentoParaAlterarIgnorandoBloqueioContabilidade != "S")
                    {
                        gravarLogRetorno(transacao, oFncVerificaBloqueio.mensagem.ToString(), Convert.ToInt32(prenota.id));
                        transacao.Rollback();
                        return;
                    }


                    //Função que busca o código do cavalo da ultima viagem    
                    preNotaSimplesRepositorio.buscaCavalo(transacao, prenota);

                    //Função que busca o marcador do veiculo 
                    fncbuscamarcadorveiculo = preNotaSimplesRepositorio.buscaMarcadorVeiculo(transacao, prenota, (int)parametroUnidade.diferenciadornumeropadrao, deTransformDiferenciador.sequencia);

                    //Função que calcula o diferenci (Hodometro Atual - Hodometro Anterior)            
                    preNotaSimplesRepositorio.calculaDiferenca(transacao, prenota, fncbuscamarcadorveiculo);
                }
                catch (Exception ex)
                {
                    // A failure in the lock check, cavalo lookup, marker lookup or odometer
                    // difference is logged and rolls back transacao; transacaoDb2 has not begun
                    // yet.
                    gravarLogRetorno(transacao, ex.InnerException.Message, Convert.ToInt32(prenota.id));
                    transacao.Rollback();
                    return;
                }

                var moedaCambio = new moeda_cambioRepositorio(transacao.getContext());
                var valorAtualMoeda = moedaCambio.buscaValorAtualMoedaPadrao();
                // Item values are precomputed only when the pre-note has a unit price.
                // parametroEmpresa is non-null here, because a missing row returned earlier.
                // Setting 1 calculates without discount and 2 with discount, both using the
                // current default currency rate.
                if (prenota.valorunitario.HasValue)
                {
                    //Calcula e atribui valor zerado ou com desconto com o item
                    if (parametroEmpresa.valorutilizaredictf == 1)
                    {
                        notaItemType = notaItemType.calculaValoresSemDesconto(prenota, notaItemType, deTransformDiferenciador, valorAtualMoeda);
                    }
                    else if (parametroEmpresa.valorutilizaredictf == 2)
                    {
                        notaItemType = notaItemType.calculaValoresComDesconto(prenota, notaItemType, valorAtualMoeda);
                    }
                }

                // The header is inserted in transacaoDb2 first; if that save fails, both
                // transactions roll back.
                using (var notaFiscalSimples = new notafiscasimplesRepositorio(transacaoDb2.getContext()))
                {
                    transacaoDb2.Begin();
                    try
                    {
                        notaFiscalSimples.Adicionar(deTransformDiferenciador);
                        notaFiscalSimples.SaveAll();
                    }
                    catch (Exception ex)
                    {
                        gravarLogRetorno(transacaoDb2, (ex.InnerException.InnerException.Message ?? ex.Message), Convert.ToInt32(prenota.id));
                        transacaoDb2.Rollback();
                        transacao.Rollback();
                        return;
                    }
                }

                try
                {
                    using (var objmovitem = new pre_notafiscalsimples_itemRepositorio(transacao.getContext()))
                    {
                        // Items are validated, converted and inserted one at a time.
                        // notaSimplesProcessada becomes true as soon as any item completes.
                        foreach (var item in objmovitem.Get(x => x.idnota == prenota.id).ToList())
                        {
                            //Verifica se o centro de custo e o reduzido estão habilitados 
                            if (new planoconta_habilitado_centrocustoRepositorio(transacao.getContext())
                                                                    .Get(x => x.grupo == item.grupo &&
                                                                                   x.empresa == item.empresa &&
                                                                                   x.reduzido == item.reduzido &&
                                                                                   x.centrocusto == item.centrocusto)
                                                                    .Count() == 0)
                            {
                                mensagensDeErro.Add("Centro de Custo " + item.centrocusto + " não habilitado para o Reduzido ");
                            }

                            // A null reduzido or centrocusto turns into an empty string here, so
                            // these checks catch unset values.
                            if (string.IsNullOrEmpty(item.reduzido.ToString()))
                            {
                                mensagensDeErro.Add("Reduzido não definido.");
                            }
                            else if (string.IsNullOrEmpty(item.centrocusto.ToString()))
                            {
                                mensagensDeErro.Add("Centro de Custo não definido.");
                            }

                            // Any message returned early before this loop, so the list holds only
                            // errors from the current item. Any such error rolls back both
                            // transactions.
                            foreach (var mensagem in mensagensDeErro)
                            {
                                gravarLogRetorno(transacao, mensagem, Convert.ToInt32(prenota.id));
                            }
                            if (mensagensDeErro.Count > 0)
                            {
                                transacao.Rollback();
                                transacaoDb2.Rollback();
                                return;
                            }

                            //atribui os valores de pre_notafiscalsimplesitem para notafiscalsimplesitem
                            notaItemType = notaItemType.TransformaPreItemEmNotaFiscalSimplesItem(notaItemType, item, prenota);

                            //buscao maior iten do notafiscalsimplesitem e acrescenta + 1 como os demais itens
                            notaItemType = notaItemType.buscaSequencia(notaItemType, deTransformDiferenciador);




                            // Default values are set first, and then the document-type parameters
                            // are applied on top of them.
                            notaItemType = notaItemType.atribuiValoresPadrao(notaItemType);
                            notaItemType = notaItemType.atribuiValoresCadVinParamTipDoc(notaItemType, cadastro_vinculo_parametrotipodocumento);

                            // A failure inserting the item or running the pump, tyre or
                            // consumption functions is logged, and the loop skips to the next item
                            // without rolling back. That item does not set notaSimplesProcessada.
                            try
                            {
                                using (var objnotaitem_transacaoDb2 = new notafiscalsimples_itemRepositorio(transacaoDb2.getContext()))
                                {
                                    objnotaitem_transacaoDb2.Adicionar(notaItemType);
                                    objnotaitem_transacaoDb2.SaveAll();
                                }
                                preNotaSimplesRepositorio.verificaMarcacaoBomba(transacao, prenota, item.bombacombustivel);

                                preNotaSimplesRepositorio.atualizaMovimentoPneu(transacao, prenota, veiculo, (int)parametroUnidade.diferenciadornumeropadrao, deTransformDiferenciador.sequencia, item);
                                // The internal and external consumption results use the vehicle's
                                // factory average and the header marker, and feed the header
                                // update below.
                                fnccalculainterna = preNotaSimplesRepositorio.calculaNotaSimplesInterna(transacao, prenota, (int)parametroUnidade.diferenciadornumeropadrao, deTransformDiferenciador.sequencia, veiculo.mediaconsumofabrica, deTransformDiferenciador.marcador);
                                fnccalculaexterna = preNotaSimplesRepositorio.calculaNotaSimplesExterna(transacao, prenota, (int)parametroUnidade.diferenciadornumeropadrao, deTransformDiferenciador.sequencia, veiculo.mediaconsumofabrica, deTransformDiferenciador.marcador);
                            }
                            catch (Exception ex)
                            {
                                gravarLogRetorno(transacao, (!string.IsNullOrEmpty(ex.Message) ? ex.Message : ex.InnerException.Message), Convert.ToInt32(prenota.id));
                                continue;
                            }

                            using (var notaFiscalSimples = new notafiscasimplesRepositorio(transacaoDb2.getContext()))
                            {
                                // The header is reloaded from transacaoDb2, recalculated through a
                                // repository on the main context and saved again after every item.
                                var nota = notaFiscalSimples.Find(deTransformDiferenciador.grupo, deTransformDiferenciador.empresa, deTransformDiferenciador.filial, deTransformDiferenciador.unidade, deTransformDiferenciador.diferenciadorsequencia, deTransformDiferenciador.sequencia);
                                //Atualiza valores após inserção.
                                nota = new notafiscasimplesRepositorio(transacao.getContext()).atualizaValoresAposInsercao(nota, fnccalculainterna, fnccalculaexterna);
                                notaFiscalSimples.Atualizar(nota);
                                notaFiscalSimples.SaveAll();
                            }

                            notaSimplesProcessada = true;
                        }                      
                    }
                }
                catch (Exception ex)
                {
                    // An exception outside the per-item guard is logged here without a rollback;
                    // the check that follows decides what happens next.
                    gravarLogRetorno(transacao, (ex.InnerException.Message), Convert.ToInt32(prenota.id));                    
                }
                // If no item completed, which includes a pre-note with no items, both transactions
                // are rolled back.
                if (notaSimplesProcessada == false)
                {
                    transacao.Rollback();
                    transacaoDb2.Rollback();
                    return;
                }

                //Função que gera conta a receber e conta a pagar
                preNotaSimplesRepositorio.geraContaAPagar(transacao, prenota, (int)parametroUnidade.diferenciadornumeropadrao, deTransformDiferenciador.sequencia, parametroEmpresa.reduzido1, cadastro_vinculo_parametro, cadastro_vinculo_parametrotipodocumento, parametroEmpresa);

              
                    //Função que bloqueia o km caso esteja maior(semáforo:8)
                     try
                {
                    // Accounts payable has already been generated at this point. A non-empty
                    // message from the km check rolls back both transactions.
                    var operacaoBloqueioKmMaior = preNotaSimplesRepositorio.bloqueiaKmMaior(transacao, prenota, (int)parametroUnidade.diferenciadornumeropadrao, deTransformDiferenciador.sequencia, deTransformDiferenciador.marcador);
                     if (!string.IsNullOrEmpty(operacaoBloqueioKmMaior.mensagem) && !operacaoBloqueioKmMaior.mensagem.Equals(""))
                    {
                        gravarLogRetorno(transacao, operacaoBloqueioKmMaior.mensagem, Convert.ToInt32(prenota.id));
                        transacao.Rollback();
                        transacaoDb2.Rollback();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    gravarLogRetorno(transacao, (ex.InnerException.Message), Convert.ToInt32(prenota.id));
                    transacaoDb2.Rollback();
                    transacao.Rollback();
                    return;
                }

                try
                {
                    //Função que recalcula o Hodometro caso a viagem não seja do mesmo motorista (semáforo:6)
                    preNotaSimplesRepositorio.recalculaHodometro(transacao, prenota, (int)parametroUnidade.diferenciadornumeropadrao, deTransformDiferenciador.sequencia);

                    //Função que troca o semáforo se existe a sequencia de semáfaros de 0,1,2,4 ou 8. 
                    preNotaSimplesRepositorio.trocaSemaforo(transacao, prenota, (int)parametroUnidade.diferenciadornumeropadrao, deTransformDiferenciador.sequencia);

                    //Função que alimenta o campo fnc_processa    
                    preNotaSimplesRepositorio.fncProcessaNota(transacao, prenota, (int)parametroUnidade.diferenciadornumeropadrao, deTransformDiferenciador.sequencia);
                }
                catch (Exception ex)
                {
                    // A failure in the odometer recalculation, the semaphore change or the final
                    // processing function rolls back both transactions.
                    gravarLogRetorno(transacao, ex.InnerException.Message, Convert.ToInt32(prenota.id));
                    transacao.Rollback();
                    transacaoDb2.Rollback();
                    return;
                }

                using (var preNotaSimples = new pre_notafiscalsimplesRepositorio(transacao.getContext()))
                {
                    // The pre-note is marked Processada inside transacao, so the mark is committed
                    // together with everything else.
                    preNotaSimples.atualizaProcessada(prenota.id, (int)Ati_processanota.Processada);
                }

                // transacao is committed before transacaoDb2.
                transacao.Commit();
                transacaoDb2.Commit();
                transacaoDb2.Dispose();
                return;
            }
            catch (Exception ex)
            {
                // Any other exception is logged, and finally still disposes both transactions.
                this.log.GravarLog(enuTipoLog.Error, this.ToString() + ".VerificarNotaPendente", ex);
                return;
            }
            finally
            {
                transacao.Dispose();
                transacaoDb2.Dispose();
            }
        }

        public void gravarLogRetorno(Transacao transacao, string mensagem, int id)
        {
            try
            {
                // The error and the NaoProcessada mark are written through repositories built on
                // log.GravaLog.
                pre_notafiscalsimples_erroRepositorio prenota_erroRepositorio = new pre_notafiscalsimples_erroRepositorio(log.GravaLog);
                pre_notafiscalsimplesRepositorio pre_notafiscalsimplesRepositorio = new pre_notafiscalsimplesRepositorio(log.GravaLog);
                // Only the exact prefix is removed. For example, "ERROR: P0001: km inválido" is
                // stored as " km inválido", with its leading space kept.
                prenota_erroRepositorio.insereErro(mensagem.ToString().Replace("ERROR: P0001:", ""), Convert.ToInt32(id), 1, (int)Ati_tiporegra.Critica);
                pre_notafiscalsimplesRepositorio.atualizaProcessada(Convert.ToInt32(id), (int)Ati_processanota.NaoProcessada);
            }
            catch (Exception ex)
            {
                // A failure while writing the error is only logged.
                this.log.GravarLog(enuTipoLog.Error, this.ToString() + ".VerificarNotaPendente", ex);
            }
        }
    }
    #endregion
}
