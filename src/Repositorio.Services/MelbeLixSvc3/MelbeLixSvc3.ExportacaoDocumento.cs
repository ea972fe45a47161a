/*
 * Turns scheduled document-export rows into generated files, with one worker thread per export and
 * schedule pair. ExecutarProcedimentoProcessarExportacaoDocumento loops while bNonStop is set and
 * fetches the due rows. It groups them by export and schedule and starts a thread for each group,
 * unless the shared ControleExecucaoThreadProcessarExportacaoDocumento list already holds that
 * pair or the concurrency limit is reached; a group held back by the limit is kept for the next
 * cycle. Each thread builds the file once from its group's first row, using the report, Latromi or
 * Caquedi generator by export type, and applies that single result to every row of the group.
 * GerarArquivoRPT optionally opens an EDI lot, resolves the report parameters and the database
 * connection, and asks the AvaWebRPT web service to render the report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Diagnostics;

using Repositorio;
using Repositorio.DAL;
using Repositorio.DAL.Contexto;
using Repositorio.Util;
using Repositorio.Services.Maintenance;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.WS.AvaWebRPT;

namespace Repositorio.Services.MelbeLixSvc3
{
    public partial class MelbeLixSvc3 
    {
        /// <summary>
        /// Builds one output file from a report stored in relatorio_upload and returns content,
        /// name, extension, size and error flags in a retGerarArquivo. Failures are reported
        /// through erro and mensagem rather than thrown, so the caller can always inspect the
        /// result.
        /// </summary>
        private retGerarArquivo GerarArquivoRPT(Transacao pTransacao, LogIncluir plog, Repositorio.Entidades.Funcoes.fnc_exportacaodocumento_retornar_horarioexecucao pRegistro)
        {
            retGerarArquivo oRetGeracao = new retGerarArquivo();
            
            try
            {

                // The final file name comes from trataNomeArquivo using the row and its execution
                // time; the lot record and the parameter resolution below both receive this
                // processed name, not the raw one.
                string nomearquivo = trataNomeArquivo(pRegistro, pRegistro.nomearquivo, pRegistro.datahoraexecucao);

                // The name is split into base and extension. For example, "arquivo.tar.gz" gives
                // nomearquivo "arquivo.tar" and extensao "gz".
                oRetGeracao.nomearquivo = System.IO.Path.GetFileNameWithoutExtension(nomearquivo);
                oRetGeracao.extensao = System.IO.Path.GetExtension(nomearquivo).Replace(".", String.Empty); ;

                // A name such as ".pdf" has an empty base name. In that case generation stops
                // here, before any lot is created or the web service is called.
                if (String.IsNullOrEmpty(oRetGeracao.nomearquivo))
                {
                    oRetGeracao.erro = true;
                    oRetGeracao.mensagem = "Processo Abortado! Não foi possível definir o nome do arquivo.";
                    return oRetGeracao;
                }

                // Lote de geração EDI
                loteexportacaoedi oLoteGeracaoEDI = null;
                // An EDI lot record is only created when the row asks for EDI generation. It is
                // added and saved before the parameters are resolved, so its sequence can be
                // passed to atribuiValor.
                if (pRegistro.geraedi == (int)Repositorio.Entidades.Enumeradores.enuExportacaoEDITipoGeracao.EDI)
                {
                    using (var loteexportacaoediRepositorio = new loteexportacaoediRepositorio(pTransacao.getContext()))
                    {
                        oLoteGeracaoEDI = new loteexportacaoedi();
                        // The lot sequence is drawn per grupo and empresa. The .Value reads that
                        // follow throw if the row lacks grupo, empresa, filial or unidade, and the
                        // outer catch turns that into an error result.
                        oLoteGeracaoEDI.sequencia = loteexportacaoediRepositorio.Sequence("loteexportacaoedi", "public", pRegistro.grupo, pRegistro.empresa, null, null, null);

                        oLoteGeracaoEDI.grupo = pRegistro.grupo.Value;
                        oLoteGeracaoEDI.empresa = pRegistro.empresa.Value;
                        oLoteGeracaoEDI.filial = pRegistro.filial.Value;
                        oLoteGeracaoEDI.unidade = pRegistro.unidade.Value;
                        // A missing including user is recorded as user 1.
                        oLoteGeracaoEDI.usuarioinclusao = (pRegistro.usuarioinclusao == null) ? 1 : pRegistro.usuarioinclusao.Value;
                        oLoteGeracaoEDI.nomearquivo = nomearquivo;
                        oLoteGeracaoEDI.origem = (int)Repositorio.Entidades.Enumeradores.enuLoteExportacaoEDIOrigem.BANCO;
                        oLoteGeracaoEDI.tipoarquivo = pRegistro.tipoarquivo;
                        oLoteGeracaoEDI.tipogeracao = (int)Repositorio.Entidades.Enumeradores.enuLoteExportacaoEDITipoGeracao.EDI;
                        oLoteGeracaoEDI.situacao = (int)Repositorio.Entidades.Enumeradores.enuLoteExportacaoEDISituacao.EDITADA;
                        oLoteGeracaoEDI.dtinc = System.DateTime.Now;
                        loteexportacaoediRepositorio.Adicionar(oLoteGeracaoEDI);
                        loteexportacaoediRepositorio.SaveAll();
                    }

                    // The lot's keys are copied into the result so the caller can link the
                    // generated file to this lot.
                    oRetGeracao.grupoEdiLote = oLoteGeracaoEDI.grupo;
                    oRetGeracao.empresaEdiLote = oLoteGeracaoEDI.empresa;
                    oRetGeracao.sequenciaEdiLote = oLoteGeracaoEDI.sequencia;
                }

                //Busca Parametros
                List<exportacaodocumento_horario_parametro> lstParametros = null;
                // Parameters are loaded by the schedule id, so every row sharing a schedule
                // resolves the same parameter set.
                using (var exportacaodocumento_horario_parametroRepositorio = new exportacaodocumento_horario_parametroRepositorio(pTransacao.getContext()))
                    lstParametros = exportacaodocumento_horario_parametroRepositorio.Get(x => x.idexportacaodocumentohorario == pRegistro.idexportacaodocumentohorario).ToList();

                // lstParametros is left null when the schedule has no parameters. The web service
                // step substitutes an empty list for it.
                oRetGeracao.lstParametros = null;
                foreach (exportacaodocumento_horario_parametro oParametro in lstParametros)
                {
                    if (oRetGeracao.lstParametros == null)
                        oRetGeracao.lstParametros = new List<exportacaodocumento_destino_horario_status_parametro>(); 

                    exportacaodocumento_destino_horario_status_parametro oParam = new exportacaodocumento_destino_horario_status_parametro();
                    // atribuiValor resolves each stored parameter into a concrete name and value,
                    // using the row's keys, the processed file name, the date settings and the lot
                    // sequence. A missing client sequence or file sequence is passed as 0, and the
                    // lot sequence is null when no EDI lot was opened.
                    exportacaoarquivo_parametro oParametroNF =
                        atribuiValor(
                            pRegistro.grupo.Value, 
                            pRegistro.empresa.Value, 
                            pRegistro.filial.Value, 
                            pRegistro.unidade.Value,
                            (pRegistro.sequenciacliente != null) ? pRegistro.sequenciacliente.Value : 0,
                            (pRegistro.sequenciaarquivo != null) ? (int)pRegistro.sequenciaarquivo.Value : 0,
                            pRegistro.sequenciainicialcliente,
                            pRegistro.cnpjcpfcodigo,
                            oParametro.nomeparametro,
                            oParametro.valorparametro,                            
                            nomearquivo,
                            oParametro.tipoparametro,
                            oParametro.tipodata,
                            oParametro.quantidadedias,
                            oParametro.mascaradata,
                            (oLoteGeracaoEDI != null) ? oLoteGeracaoEDI.sequencia : (long?)null,
                            pRegistro.datahoraexecucao,
                            1);

                    oParam.nome = oParametroNF.nome;
                    oParam.valor = oParametroNF.valor;

                    oRetGeracao.lstParametros.Add(oParam);
                }

                //Webservice Gerar PDF
                try
                {
                    string nomeRotuloPDF = null;  
                    // This label only names the rendered item inside the request, txt for EDI and
                    // pdf otherwise. The delivered file name still comes from nomearquivo.
                    if (pRegistro.geraedi == (int)Repositorio.Entidades.Enumeradores.enuExportacaoEDITipoGeracao.EDI)
                        nomeRotuloPDF = "EDISvc3.txt";
                    else
                        nomeRotuloPDF = "EDISvc3.pdf";


                    // Errors from this inner block return a message that includes inner exception
                    // and stack trace, without writing to plog. The outer catch is reserved for
                    // failures before this point.
                    using (Repositorio.Services.WS.AvaWebRPT.WebRPT ws = new Repositorio.Services.WS.AvaWebRPT.WebRPT())
                    {
                        ws.Url = ParametroSistema.AvaWebRPT_Url;
                        ws.Timeout = ParametroSistema.TimeOutAvaWebRPTConsultaLatromi * 1000000;

                        ConexaoBD oConexaoBD = new ConexaoBD();

                        // The report's database connection can come from an alternate ODBC name
                        // stored on the row or, when none is set, from the service's own ConnDB
                        // connection string.
                        if(!String.IsNullOrEmpty(pRegistro.odbcalternativonome))
                        {
                            // The alternate name is first looked up as a DSN. If no DSN is found,
                            // the name itself is used as the server host together with the port,
                            // database, user and password stored on the row.
                            Connection oConnection = ODBC.findDSN(pRegistro.odbcalternativonome);

                            if(oConnection.Found)
                            {
                                oConexaoBD.servidor = oConnection.Host;
                                oConexaoBD.porta = oConnection.Port.ToString();
                                oConexaoBD.banco = oConnection.Database;
                                oConexaoBD.usuario = oConnection.Username;
                                oConexaoBD.senha = oConnection.Password;
                            }
                            else
                            {
                                oConexaoBD.servidor = pRegistro.odbcalternativonome;
                                oConexaoBD.porta = pRegistro.odbcalternativoporta.ToString();
                                oConexaoBD.banco = pRegistro.odbcalternativonomedatabase;
                                oConexaoBD.usuario = pRegistro.odbcalternativousuario;
                                oConexaoBD.senha = pRegistro.odbcalternativosenha;
                            }
                        }
                        else
                        {
                            //Parâmetros Webservice
                            ConnectionString oConnectionStringAvaDB = new ConnectionString(ConfigurationManager.ConnectionStrings["ConnDB"].ProviderName, ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);

                            oConexaoBD.servidor = oConnectionStringAvaDB.Servidor;
                            oConexaoBD.porta = Convert.ToString(oConnectionStringAvaDB.Porta);
                            oConexaoBD.banco = oConnectionStringAvaDB.NomeBanco;
                            oConexaoBD.usuario = oConnectionStringAvaDB.Usuario;
                            oConexaoBD.senha = oConnectionStringAvaDB.Senha;
                        }

                        List<Param> lstParam = new List<Param>();

                        relatorio_upload oRelatorioUpload = null;
                        // The report bytes are sent inline as arquivoRPT, so the stored upload
                        // must exist. If it does not, the method returns here, and the using block
                        // disposes the web service client.
                        using (var relatorio_uploadRepositorio = new relatorio_uploadRepositorio(pTransacao.getContext()))
                            oRelatorioUpload = relatorio_uploadRepositorio.Find(pRegistro.idrelatorioupload);

                        if (oRelatorioUpload == null)
                        {
                            oRetGeracao.erro = true;
                            oRetGeracao.mensagem = "Processo Abortado! Não foi possível identificar o relatório.";
                            return oRetGeracao;
                        }


                        // Each resolved parameter becomes a web-service Param. The null-coalesce
                        // lets a schedule without parameters send an empty parameter array.
                        foreach (var oParam in oRetGeracao.lstParametros ?? new List<exportacaodocumento_destino_horario_status_parametro>())
                        {
                            Param p = new Param();
                            p.nome = oParam.nome;
                            p.value = oParam.valor;
                            lstParam.Add(p);
                        }


                        // Exactly one print item is sent per report. That is why only
                        // retImpList[0] is read from the response below.
                        List<ImpItem> lstImpItem = new List<ImpItem>();
                        lstImpItem.Add(new ImpItem()
                        {
                            nomePDF = nomeRotuloPDF,
                            paramList = lstParam.ToArray()
                        });


                        List<Rpt> lstRpt = new List<Rpt>();
                        // The report is identified by file name only, and caminhoRPT stays null
                        // because the content travels in arquivoRPT.
                        lstRpt.Add(new Rpt()
                        {
                            nome = System.IO.Path.GetFileName(pRegistro.nomerelatorio),
                            arquivoRPT = oRelatorioUpload.conteudoarquivo,
                            caminhoRPT = null,
                            conexaoBD = oConexaoBD,
                            impList = lstImpItem.ToArray()
                        });


                        SolicImp solicImp = new SolicImp();
                        solicImp.versao = "1.00";
                        solicImp.RPT = lstRpt.ToArray();

                        RetSolicImp resposta = ws.GerarPDF(solicImp);

                        // A situacaoProcessamento of 0 marks success. Any other value yields an
                        // error result that carries the service's own message.
                        if (resposta.situacaoProcessamento == 0)
                        {
                            oRetGeracao.erro = false;
                            oRetGeracao.mensagem = "Sucesso!";
                            oRetGeracao.nomearquivo = System.IO.Path.GetFileNameWithoutExtension(nomearquivo);
                            oRetGeracao.conteudoarquivo = resposta.retImpList[0].arquivoGerado;
                            oRetGeracao.extensao = System.IO.Path.GetExtension(nomearquivo).Replace(".", String.Empty);
                            // Size is the byte length of the returned content, or 0 when no
                            // content came back.
                            oRetGeracao.tamanho = (oRetGeracao.conteudoarquivo == null) ? 0 : oRetGeracao.conteudoarquivo.Length;

                            // A successful call can still be flagged empty. For example,
                            // quantidadeRegistro 0 with 1500 bytes of content gives tamanho 1500
                            // and arquivovazio true, and the caller then takes the empty-file path
                            // for every row.
                            if (resposta.retImpList[0].quantidadeRegistro <= 0 || oRetGeracao.conteudoarquivo == null)
                            {
                                oRetGeracao.arquivovazio = true;
                            }
                            else { oRetGeracao.arquivovazio = false; }
                        }
                        else
                        {
                            oRetGeracao.erro = true;
                            oRetGeracao.mensagem = String.Format("Processo Abortado! Erro ao gerar PDF a partir do RPT: {0}, Mensagem: {1}.", pRegistro.nomerelatorio, resposta.mensagemRespota);
                        }
                    }
                }
                catch (Exception ex)
                {
                    string sMensagem = (ex.Message == null) ? "" : ex.Message.ToString();
                    string sInnerException = (ex.InnerException == null) ? "" : ex.InnerException.ToString();
                    string sStackTrace = (ex.StackTrace == null) ? "" : ex.StackTrace.ToString();

                    oRetGeracao.erro = true;
                    oRetGeracao.mensagem = String.Format("Processo Abortado! Ocorreu erro ao gerar o arquivo, Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", sMensagem, sInnerException, sStackTrace);
                    return oRetGeracao;
                }
            }
            catch (Exception Ex)
            {
                // Failures outside the web-service block, such as file naming, lot creation or
                // parameter resolution, are logged through plog and then returned as an error
                // result with the full exception text.
                plog.GravarLog(
                    Repositorio.Services.Maintenance.Enums.enuTipoLog.Error,
                    this.ToString() + ".GerarArquivoRPT",                    
                    null,
                    null,
                    null,null,null,null,null,null,null,null,
                    null,
                    null,
                    null,
                    null,
                    Ex, EventoWindowsLog, EventoWindowsFonte);

                string sMensagem = (Ex.Message == null) ? "" : Ex.Message.ToString();
                string sInnerException = (Ex.InnerException == null) ? "" : Ex.InnerException.ToString();
                string sStackTrace = (Ex.StackTrace == null) ? "" : Ex.StackTrace.ToString();

                oRetGeracao.erro = true;
                oRetGeracao.mensagem = String.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", sMensagem, sInnerException, sStackTrace);
            }

            return oRetGeracao;
        }
        /// <summary>
        /// Runs the scheduling loop until bNonStop is cleared. Each cycle uses its own transaction
        /// and log, and rows that could not be dispatched carry over in oRetorno between cycles.
        /// </summary>
        public void ExecutarProcedimentoProcessarExportacaoDocumento()
        {
            // Holds the export and schedule key of the group being dispatched. The same key string
            // is used to find an existing thread entry for that group.
            string cGefu = "";

            try
            {
                List<Repositorio.Entidades.Funcoes.fnc_exportacaodocumento_retornar_horarioexecucao> oRetorno = null;

                while (bNonStop)
                {
                    using (var oTransacao = new Repositorio.DAL.Contexto.Transacao())
                    {
                        LogIncluir oLogIncluir = new LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.MelbeLixSvc3, EventoWindowsLog, EventoWindowsFonte, oTransacao.getContext());

                        oTransacao.SetProcedureLog(oLogIncluir.GravaLog);

                        // Control entries are cleaned up at the start of each cycle, before the
                        // running-thread count is read for the concurrency check.
                        RemoveThreadListaProcessarExportacaoDocumento(oLogIncluir);

                        // Only one worker thread may be counted at a time. Any group met while the
                        // control list has one or more entries is deferred.
                        int iQuantidadeSimultanea = 1;
                        int iTotalThreadProcessamentoExportacaoDocumento = 0;

                        // The database function is only queried when nothing was carried over.
                        // Deferred rows are retried first, and new due rows are not fetched until
                        // the backlog has been dispatched or dropped.
                        if (oRetorno == null)
                        {
                            using (var fnc_exportacaodocumento_retornar_horarioexecucaoFuncao = new Repositorio.DAL.Funcoes.fnc_exportacaodocumento_retornar_horarioexecucaoFuncao(oTransacao.getContext()))
                                oRetorno = fnc_exportacaodocumento_retornar_horarioexecucaoFuncao.Executar(null).ToList();
                        }

                        // Rows flagged erro are logged but stay in the list and are grouped like
                        // the others. Deferred rows with the flag are logged again on every cycle
                        // they are retried.
                        foreach (Repositorio.Entidades.Funcoes.fnc_exportacaodocumento_retornar_horarioexecucao doc in oRetorno.Where(x => x.erro == true).ToList())
                            oLogIncluir.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, "ExecutarProcedimentoProcessarExportacaoDocumento.BuscarHorarioExecucao", doc.mensagem, doc.exceptioncontext, null, null, null, null, null, null, null, doc.idexportacaodocumento, null, null, null, null);


                        if (oRetorno.Count() > 0)
                        {
                            // Rows are grouped by export id and schedule id, and each group
                            // becomes the unit of work for one thread. GroupBy never yields an
                            // empty group.
                            var lstAgrupado = oRetorno
                                .GroupBy(x => new { x.idexportacaodocumento, x.idexportacaodocumentohorario })
                                                            .Select(y => new
                                                            {
                                                                IdExportacaoDocumento = y.Key.idexportacaodocumento,
                                                                IdExportacaoDocumentoHorario = y.Key.idexportacaodocumentohorario,
                                                                listDoc = y
                                                            }).ToList();

                            // oRetorno is cleared and refilled only with groups deferred by the
                            // concurrency limit, so it is non-null after the loop exactly when
                            // work is pending.
                            oRetorno = null;
                            foreach (var item in lstAgrupado)
                            {
                                try
                                {
                                    // If counting fails, the error is logged and the count from
                                    // the previous group in this cycle (0 for the first) is used.
                                    iTotalThreadProcessamentoExportacaoDocumento = ControleExecucaoThreadProcessarExportacaoDocumento.Count();
                                }
                                catch (Exception ex)
                                {
                                    oLogIncluir.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error,
                                        this.ToString() + ".ExecutarProcedimentoProcessarExportacaoDocumento",
                                        null,
                                        null,
                                        null, null, null, null, null, null, null, null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        ex, EventoWindowsLog, EventoWindowsFonte);
                                }


                                //Guardar no objeto
                                if (iTotalThreadProcessamentoExportacaoDocumento >= iQuantidadeSimultanea)
                                {
                                    if (oRetorno == null)
                                        oRetorno = new List<Repositorio.Entidades.Funcoes.fnc_exportacaodocumento_retornar_horarioexecucao>();

                                    foreach (Repositorio.Entidades.Funcoes.fnc_exportacaodocumento_retornar_horarioexecucao doc in item.listDoc)
                                        oRetorno.Add(doc);

                                    continue;
                                }

                                // The control key joins both ids, for example export 12 and
                                // schedule 3 give "12-3".
                                cGefu = String.Format("{0}-{1}", item.IdExportacaoDocumento, item.IdExportacaoDocumentoHorario);

                                // A group whose key already has a control entry is skipped without
                                // being deferred, so its rows are dropped for this cycle and only
                                // come back if the function returns them again.
                                if (ControleExecucaoThreadProcessarExportacaoDocumento.Where(tr => tr.processo == "EXPORTACAODOCUMENTOTIPOEXPORTACAO" && tr.controle == cGefu).FirstOrDefault() == null)
                                {
                                    ControleEmissao oControle = new ControleEmissao();
                                    oControle.processo = "EXPORTACAODOCUMENTOTIPOEXPORTACAO";
                                    oControle.controle = cGefu;
                                    oControle.dtexecucao = System.DateTime.Now;

                                    // The thread runs on a copy of the group's rows. Its control
                                    // entry is added right after Start and is logged as
                                    // ADICIONADO.
                                    oControle.thrd = new System.Threading.Thread(delegate()
                                    {
                                        ThreadProcessarExportacaoDocumento(item.listDoc.ToList());
                                    });
                                    oControle.thrd.Start();

                                    ControleExecucaoThreadProcessarExportacaoDocumento.Add(oControle);

                                    oLogIncluir.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThreadProcessarExportacaoDocumento", oControle.processo, oControle.controle, null, null, null, null, null, null, null, null, "ADICIONADO", null, null, null, null);
                                }
                            }
                        }
                        else
                            oRetorno = null;
                    }

                    // The wait is requested with 30 when nothing is pending and with 10 when
                    // groups were deferred, so the backlog is retried sooner.
                    if (bNonStop)
                    {
                        if (oRetorno == null)
                            System.Threading.Thread.Sleep(BuscaTempoPadrao(30, 2));
                        else
                            System.Threading.Thread.Sleep(BuscaTempoPadrao(10, 2));
                    }
                }

                // Once the loop ends because bNonStop was cleared, the control list is cleaned
                // once more, this time without a log object.
                if (bNonStop == false)
                    RemoveThreadListaProcessarExportacaoDocumento(null);
            }
            catch (Exception Ex)
            {
                // Any exception escaping the loop is written to the Windows event log, and the
                // scheduling loop then stops.
                Repositorio.Util.EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, Ex);
            }
        }
        /// <summary>
        /// Worker body for one group of rows with the same export and schedule. The file is
        /// produced once and the result is then applied to each row in its own try, so one failing
        /// row does not stop the rest.
        /// </summary>
        public void ThreadProcessarExportacaoDocumento(List<Repositorio.Entidades.Funcoes.fnc_exportacaodocumento_retornar_horarioexecucao> pLstRegistro)
        {
            try
            {
                using (var oTransacao = new Repositorio.DAL.Contexto.Transacao())
                {
                    LogIncluir oLogIncluir = new LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.MelbeLixSvc3, EventoWindowsLog, EventoWindowsFonte, oTransacao.getContext());

                    oTransacao.SetProcedureLog(oLogIncluir.GravaLog);                    

                    Repositorio.Entidades.Funcoes.fnc_exportacaodocumento_retornar_horarioexecucao oRegistro = null;
                    retGerarArquivo oRetGeracao = null;

                    //Pegar 1º registro do grupo

                    oRegistro = pLstRegistro.FirstOrDefault();
                    // Only the first row decides the export type and drives generation. The
                    // caller's groups share export and schedule ids, so every row in a group is
                    // served by this one file.
                    if (oRegistro.tipoexportacao == (int)Repositorio.Entidades.Enumeradores.enuExportacaoDocumentoTipoExportacao.RELATORIO)
                        oRetGeracao = GerarArquivoRPT(oTransacao, oLogIncluir, oRegistro);
                    else if (oRegistro.tipoexportacao == (int)Repositorio.Entidades.Enumeradores.enuExportacaoDocumentoTipoExportacao.LATROMI)
                        oRetGeracao = GerarArquivoLatromi(oTransacao, oLogIncluir, oRegistro);
                    else if (oRegistro.tipoexportacao == (int)Repositorio.Entidades.Enumeradores.enuExportacaoDocumentoTipoExportacao.CAQUEDI)
                        oRetGeracao = GerarArquivoCaquedi(oTransacao, oLogIncluir, oRegistro);
                    else
                    {
                        // An export type outside the three handled ones becomes an error result.
                        // The message shows 0 when the type is null.
                        oRetGeracao = new retGerarArquivo();
                        oRetGeracao.erro = true;
                        oRetGeracao.mensagem = String.Format("Processo Abortado! Tipo de exportação {0} não homologado.", oRegistro.tipoexportacao == null ? 0 : oRegistro.tipoexportacao);
                        oRetGeracao.nomearquivo = oRegistro.nomearquivo;
                    }


                    foreach (Repositorio.Entidades.Funcoes.fnc_exportacaodocumento_retornar_horarioexecucao doc in pLstRegistro)
                    {
                        try
                        {
                            // The condition reduces to erro or arquivovazio. Failed and empty
                            // generations both go to the error/empty handler, and only a
                            // successful non-empty file goes to
                            // ProcessarExportacaoDocumentoRegistro.
                            if (oRetGeracao.erro || (!oRetGeracao.erro && oRetGeracao.arquivovazio))
                                ProcessarExportacaoDocumentoRegistroErroArquivoVazio(oTransacao, oLogIncluir, doc, oRetGeracao);
                            else
                                ProcessarExportacaoDocumentoRegistro(oTransacao, oLogIncluir, doc, oRetGeracao);
                        }
                        catch (Exception ex)
                        {
                            // Per-row failures are logged and the loop moves on to the next row of
                            // the group.
                            oLogIncluir.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error,
                                this.ToString() + ".ThreadProcessarExportacaoDocumento",
                                null,
                                null,
                                null, null, null, null, null,null,null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                ex, EventoWindowsLog, EventoWindowsFonte);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Failures outside the per-row loop, including an empty input list making
                // oRegistro null, end the thread and go to the Windows event log.
                Repositorio.Util.EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, Ex);
            }
        }
    }
}
