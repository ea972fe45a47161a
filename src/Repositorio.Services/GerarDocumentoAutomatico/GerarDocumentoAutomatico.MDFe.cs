/*
 * Runs automatic electronic manifest (MDFe) generation for one automatic-document record and hosts
 * a polling loop for incoming invoices. GerarMDFeApartirColeta reads the record's dratevioi to
 * pick a path. The value 2 walks the manifests linked to the record's sequencia and calls a
 * database function per manifest. The value 1 either imports MDFe rows from XML or runs one
 * processing function for the whole sequencia. Failures are written to both plog.GravarLog and
 * plog.GravarLogDocumentoAutomatico rather than rethrown. ThreadNotaFiscalEntrada repeats
 * ProcessarNotaFiscalEntrada with a fresh transaction and log per pass until bNonStop turns false.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
 

namespace Repositorio.Services.GerarDocumentoAutomatico
{
    public partial class GerarDocumentoAutomatico
    {
        #region Métodos Privados

         
        /// <summary>
        /// The dratevioi value picks the work: 2 runs the manifest block, 1 runs the transport
        /// block, and any other value does nothing. Each block has its own try, so an exception is
        /// logged with the suffix ".Manifesto" or ".Transporte" and the method returns normally.
        /// All database work goes through pTransacao's context.
        /// </summary>
        private void GerarMDFeApartirColeta(gerardocumentoautomatico gerardocaut, Transacao pTransacao, LogIncluir plog)
        {
            #region Emissão de MDFe pela Coleta
            try
            {
                if (gerardocaut.dratevioi == 2)
                {
                    using (var fncmdfe = new fnc_gerar_mdfeFuncao(pTransacao.getContext()))
                    using (var gerardocManifestoRepositorio = new gerardocumentoautomatico_manifestoRepositorio(pTransacao.getContext()))
                    {
                        // ToList reads every linked manifest row up front, so the loop runs over a
                        // fixed list while the same context runs the Find and procedure calls
                        // inside it.
                        foreach (var man in gerardocManifestoRepositorio.Get(x => x.sequencia == gerardocaut.sequencia).ToList())
                        {
                            // A repository is created for each manifest row and disposed at the
                            // end of that iteration.
                            var manifestoRepositorio = new manifestoRepositorio(pTransacao.getContext());
                            // The lookup uses the seven-part key copied from the link row. A null
                            // result skips the row with no log entry.
                            manifesto manifesto = manifestoRepositorio.Find(man.grupo, man.empresa, man.filial, man.unidade, man.diferenciadornumero, man.serie, man.numero);
                            if (manifesto != null)
                            {
                                // Only a manifest with no cancellation date gets an MDFe. A
                                // cancelled one is reported in the else branch instead.
                                if (manifesto.dtcancelamento == null)
                                {
                                    // Every argument is passed as a string, with the literals "23"
                                    // and "NULL" in fixed positions, and only the first result row
                                    // is used. If no row comes back, reading erro below throws.
                                    // Control then goes to the catch, and the remaining manifests
                                    // in the list are not processed in this call.
                                    fnc_gerar_mdfe fncgeramdfe = fncmdfe.ExecuteProc("fnc_gerar_mdfe", "23", man.grupo.ToString(), man.empresa.ToString(), man.filial.ToString(), man.unidade.ToString(), man.diferenciadornumero.ToString(), man.serie.ToString(), man.numero.ToString(), "NULL", gerardocaut.usuariocodigoemissor.ToString(), gerardocaut.sequencia.ToString()).FirstOrDefault();
                                    if (fncgeramdfe.erro)
                                    {
                                        // The message repeats the eleven call arguments in call
                                        // order, then a line break and the function's own message,
                                        // so the failing call can be traced from the log.
                                        var mensagem = string.Format(@"Retorno método ""fnc_gerar_mdfe"" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}): {11}{12}", "23", man.grupo, man.empresa, man.filial, man.unidade, man.diferenciadornumero, man.serie, man.numero, "NULL", gerardocaut.usuariocodigoemissor, gerardocaut.sequencia, Environment.NewLine, fncgeramdfe.mensagem);
                                        // The general log gets an alert that carries the
                                        // function's exceptioncontext. The automatic-document log
                                        // records the same text as an error under the
                                        // PreparaCTeNFSeMDFesPendentes routine.
                                        plog.GravarLog(enuTipoLog.Alerta, ToString() + ".GerarMDFeApartirColeta", mensagem, fncgeramdfe.exceptioncontext, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);
                                        plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.PreparaCTeNFSeMDFesPendentes, ToString() + ".GerarMDFeApartirColeta", mensagem, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                                    }
                                }
                                else
                                {
                                    // The message ends after the key and a colon, with no further
                                    // detail.
                                    var mensagem = string.Format(@"Manifesto cancelado mdfe não será gerado, pk({0},{1},{2},{3},{4},{5},{6}): ", man.grupo, man.empresa, man.filial, man.unidade, man.diferenciadornumero, man.serie, man.numero);
                                    plog.GravarLog(enuTipoLog.Alerta, ToString() + ".GerarMDFeApartirColeta", mensagem, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);
                                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.PreparaCTeNFSeMDFesPendentes, ToString() + ".GerarMDFeApartirColeta", mensagem, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                                }
                            }
                            manifestoRepositorio.Dispose();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // No message text is passed here. The exception and the Windows event log settings
                // carry the details.
                plog.GravarLog(enuTipoLog.Erro, ToString() + ".GerarMDFeApartirColeta.Manifesto", null, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia, ex, EventoWindowsLog, EventoWindowsFonte);
                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.PreparaCTeNFSeMDFesPendentes, ToString() + ".GerarMDFeApartirColeta.Manifesto", ex, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
            }
            #endregion

            #region Geração de MDFe a partir do Transporte
            try
            {
                if (gerardocaut.dratevioi == 1)
                {
                    // When the flag is 1, MDFe rows come from the XML import function, which can
                    // return several results. Any other value runs the single processing call in
                    // the else branch.
                    if (gerardocaut.gerardocumentoapartirxmlmdfe == 1)
                    {
                        using (var fncmdfetrans = new fnc_manifestoeletronico_importarxml_gerarmdfeFuncao(pTransacao.getContext()))
                        {
                            // Group, company, branch and unit are cast to int, and the sixth
                            // argument is null. Only result rows flagged with erro are acted on;
                            // successful rows are ignored.
                            foreach (fnc_manifestoeletronico_importarxml_gerarmdfe mdfetransp in fncmdfetrans.Executar((int)gerardocaut.grupo, (int)gerardocaut.empresa, (int)gerardocaut.filial, (int)gerardocaut.unidade, gerardocaut.usuariocodigoemissor, null, gerardocaut.sequencia))
                            {
                                if (mdfetransp.erro)
                                {
                                    var mensagem = string.Format(@"Retorno método ""fnc_manifestoeletronico_importarxml_gerarmdfe"" paramêtros({0},{1},{2},{3},{4},{5},{6}): ", gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.usuariocodigoemissor, mdfetransp.chaveacesso, gerardocaut.sequencia) + Environment.NewLine + mdfetransp.mensagem;
                                    plog.GravarLog(enuTipoLog.Alerta, ToString() + ".GerarMDFeApartirColeta", mensagem, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);
                                    // When a failed row has encerradotrocatrajeto equal to 1, the
                                    // processing function runs for the whole sequencia. It can run
                                    // once for each such row in the result.
                                    if (mdfetransp.encerradotrocatrajeto == 1) //avalia se deve encerrar o MDFe quando trocar o trajeto
                                    {
                                        using (var encerrainut = new fnc_gerardocumentoautomatico_processar_mdfeFuncao(pTransacao.getContext()))
                                        {

                                            // The function takes only the issuing user and the
                                            // sequencia and returns a single result whose erro
                                            // flag is checked.
                                            fnc_gerardocumentoautomatico_processar_mdfe fncencerrainut = encerrainut.Executar(gerardocaut.usuariocodigoemissor, gerardocaut.sequencia);
                                            if (fncencerrainut.erro)
                                            {
                                                var mensagemencerrainut = string.Format(@"Retorno método ""fnc_gerardocumentoautomatico_processar_mdfe"" paramêtros({0},{1}): ", gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + fncencerrainut.mensagem;
                                                plog.GravarLog(enuTipoLog.Alerta, ToString() + ".GerarMDFeApartirColeta", mensagemencerrainut, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);
                                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.PreparaCTeNFSeMDFesPendentes, ToString() + ".GerarMDFeApartirColeta", mensagemencerrainut, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                                            }
                                        }
                                        // The continue skips the error entry at 99. A row handled
                                        // here is therefore logged only as an alert through
                                        // GravarLog, unless the processing call itself fails.
                                        continue;
                                    }
                                    // Reached only for failed rows whose encerradotrocatrajeto is
                                    // not 1. It adds the error entry to the automatic-document
                                    // log.
                                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.PreparaCTeNFSeMDFesPendentes, ToString() + ".GerarMDFeApartirColeta", mensagem, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                                }
                            }
                        }
                    }
                    else
                    {
                        // This is the same processing function used at 89, called once for the
                        // record when the XML import path is not selected.
                        using (var fncalteraMdfe = new fnc_gerardocumentoautomatico_processar_mdfeFuncao(pTransacao.getContext()))
                        {

                            fnc_gerardocumentoautomatico_processar_mdfe fncaltera = fncalteraMdfe.Executar(gerardocaut.usuariocodigoemissor, gerardocaut.sequencia);
                            if (fncaltera.erro)
                            {
                                var mensagem = string.Format(@"Retorno método ""fnc_gerardocumentoautomatico_processar_mdfe"" paramêtros({0},{1}): ", gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + fncaltera.mensagem;
                                plog.GravarLog(enuTipoLog.Alerta, ToString() + ".GerarMDFeApartirColeta", mensagem, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);
                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.PreparaCTeNFSeMDFesPendentes, ToString() + ".GerarMDFeApartirColeta", mensagem, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the manifest catch, the exception and the Windows event settings are
                // passed in place of a message.
                plog.GravarLog(enuTipoLog.Erro, ToString() + ".GerarMDFeApartirColeta.Transporte", null, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia, ex, EventoWindowsLog, EventoWindowsFonte);
                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.PreparaCTeNFSeMDFesPendentes, ToString() + ".GerarMDFeApartirColeta.Transporte", ex, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
            }
            #endregion

        }

        #endregion

        #region Métodos Públicos

        /// <summary>
        /// This is the body of a long-running worker for one group and company. An exception that
        /// escapes the loop is written to the Windows event log and ends the method, so the loop
        /// does not restart on its own.
        /// </summary>
        public void ThreadNotaFiscalEntrada(int pGrupo, int pEmpresa)
        {
            try
            {
                while (bNonStop)
                {
                    // Each pass gets its own transaction, disposed before the sleep, so no context
                    // is held open while the thread waits.
                    using (Transacao pTransacao = new Transacao())
                    {
                        LogIncluir plog;
                        // The logger is built on the same context as the transaction, so log
                        // writes use that pass's connection.
                        plog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                        // Registers the logger's GravaLog method with the transaction as its
                        // procedure log callback.
                        pTransacao.SetProcedureLog(plog.GravaLog);
                        ProcessarNotaFiscalEntrada(pGrupo, pEmpresa, pTransacao, plog);
                    }
                    
                    // The flag is checked again so that a stop requested during processing does
                    // not also wait through the sleep.
                    if (bNonStop)
                    {
                        // The pause length comes from BuscaTempoPadrao for the incoming-invoice
                        // processing parameter and is read again on every pass.
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoNFEntradaMDe));
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions that escape the loop reach here. They are recorded as Error
                // entries and the thread then exits.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        #endregion
    }
}
