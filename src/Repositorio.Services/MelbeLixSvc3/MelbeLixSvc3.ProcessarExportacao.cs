/*
 * Runs the export service: a polling loop reads pending export records, groups them by delivery
 * type and starts a worker thread for a type only when no entry for that type is in
 * ControleExecucaoThreadProcessarExportacao. Each worker opens its own Transacao and log, and
 * ProcessarExportacao passes its records to the handler for email, directory, FTP, SFTP or web
 * service. RemoveThreadListaProcessarExportacao prunes finished entries on every pass, and once
 * bNonStop is false it joins the threads still running. atribuiValor turns a stored export
 * parameter into a name/value pair by resolving date rules and replacing placeholder tokens, and
 * ExportacaoArquivoIncluirLog records messages against an export file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Remoting;
using System.Threading;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Entidades.Repositorios;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Util;
using Repositorio.Entidades;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Services;
using Repositorio.Services.Maintenance;
using Repositorio.Entidades.Funcoes;
using Repositorio.DAL.Funcoes;
using System.Net.Http;

namespace Repositorio.Services.MelbeLixSvc3
{
    public partial class MelbeLixSvc3
    {
        #region Atribuição de valor

        /// <summary>
        /// Builds the name and value for one export parameter. The value is first resolved by
        /// pTipoParametro, with the date types computing a formatted date. It is then checked for
        /// the whole-value tokens {SEQUENCIALOTE} and {NOMEARQUIVO}, and finally has embedded
        /// tokens such as {DD} or {EMPRESA} replaced case-insensitively. When pDataHoraExecucao is
        /// given, it stands in for the current time in every token and in the relative and mask
        /// date rules.
        /// </summary>
        public exportacaoarquivo_parametro atribuiValor(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pSequenciaCliente, 
            long pSequenciaArquivo, int? pSequenciaInicialCliente, string pCnpjCpfCodigo, string pNomeParametro, string pValorParametro,
            string pNomeArquivo, int? pTipoParametro, int? pTipoData, int? pQuantidadeDias, string pMascaraData, 
            long? pSequenciaLote, DateTime? pDataHoraExecucao, int pTipoExportacao)
        {
            var result = new exportacaoarquivo_parametro();
            string cNom = "";
            string cVal = "";
            DateTime hoje;

            if (!pDataHoraExecucao.HasValue)
                hoje = DateTime.Now;
            else
                hoje = pDataHoraExecucao.Value;

            // Turns null into an empty string so the ToUpper calls below do not throw on a missing
            // value.
            if (string.IsNullOrEmpty(pValorParametro))
                pValorParametro = string.Empty;

            // For return-type exports the name gets a leading underscore added only once, so
            // "CAMPO" and "_CAMPO" both become "_CAMPO".
            if (pTipoExportacao == (int)enuTipoExportacao.ExportacaoRetorno)
                cNom = pNomeParametro.StartsWith("_") ? pNomeParametro : "_" + pNomeParametro;
            else
                cNom = pNomeParametro;

            // A null or unmatched pTipoParametro falls through every case, leaving the raw value
            // for the token step below.
            switch (pTipoParametro)
            {
                // Table, query, string and integer values pass through unchanged at this stage.
                case (int)enuExportacaoArquivo_parametro_Tipo.TABELA:
                    cVal = pValorParametro;
                    break;
                case (int)enuExportacaoArquivo_parametro_Tipo.QUERY:
                    cVal = pValorParametro;
                    break;
                case (int)enuExportacaoArquivo_parametro_Tipo.BOLEANO:
                    if (pValorParametro.ToUpper().Equals("TRUE") || pValorParametro.Equals("1"))
                        cVal = "TRUE";
                    else
                        cVal = "FALSE";
                    break;

                // Only the date cases write their result back into pValorParametro, which is how
                // the computed date reaches the token step and the final comparison. A pTipoData
                // with no case here leaves cVal empty, so the value becomes an empty string.
                case (int)enuExportacaoArquivo_parametro_Tipo.DATA:
                    switch (pTipoData)
                    {
                        case (int)enuExportacaoArquivo_parametro_TipoData.RELATIVA:
                            // Requires pQuantidadeDias to be set; a negative count moves
                            // backwards, so -3 gives the date three days before hoje.
                            cVal = hoje.AddDays(pQuantidadeDias.Value).ToString("yyyy-MM-dd");   //Data atual + qtediadesdata
                            break;
                        case (int)enuExportacaoArquivo_parametro_TipoData.MASCARA:
                            if (String.IsNullOrEmpty(pMascaraData)) //sem mascara
                                cVal = hoje.ToString("yyyy-MM-dd");
                            else
                            {
                                DateTime dtParse;
                                // A mask that parses as a date is treated as a fixed date and is
                                // only reformatted.
                                if (DateTime.TryParse(pMascaraData, out dtParse)) //é uma data fixa
                                    cVal = DateTime.Parse(pMascaraData).ToString("yyyy-MM-dd");
                                else // é formula, precisa calcular...
                                {
                                    // Formula masks are day/month/year, and each part starting
                                    // with + or - is an offset from hoje. Unsigned parts are not
                                    // applied, so today's day, month or year stays as it is. For
                                    // "+5/-1/0" the year is untouched, one month is subtracted,
                                    // then five days are added. The mask needs at least three
                                    // non-empty parts, or the indexing and Substring calls throw.
                                    var dtAux = hoje;         //"d/m/a"
                                    string[] partesData = pMascaraData.Split('/');
                                    string valDia = partesData[0]; //dia
                                    string valMes = partesData[1]; //mês
                                    string valAno = partesData[2]; //ano

                                    // Offsets are applied year, then month, then day. From the
                                    // 31st, a -1 month offset first clamps to the last day of the
                                    // previous month, and any day offset is added after that.
                                    if (new List<string>() { "+", "-" }.Contains(valAno.Substring(0, 1)))
                                        dtAux = dtAux.AddYears(Convert.ToInt32(valAno.Substring(0, valAno.Length)));
                                    if (new List<string>() { "+", "-" }.Contains(valMes.Substring(0, 1)))
                                        dtAux = dtAux.AddMonths(Convert.ToInt32(valMes.Substring(0, valMes.Length)));
                                    if (new List<string>() { "+", "-" }.Contains(valDia.Substring(0, 1)))
                                        dtAux = dtAux.AddDays(Convert.ToInt32(valDia.Substring(0, valDia.Length)));

                                    if (!new List<string>() { "+", "-" }.Contains(valAno.Substring(0, 1)) &&
                                        !new List<string>() { "+", "-" }.Contains(valMes.Substring(0, 1)) &&
                                        !new List<string>() { "+", "-" }.Contains(valDia.Substring(0, 1))) //Data FIXA
                                        cVal = DateTime.Parse(pMascaraData).ToString("yyyy-MM-dd");
                                    else
                                        cVal = dtAux.ToString("yyyy-MM-dd");
                                }
                            }
                            break;

                        case (int)enuExportacaoArquivo_parametro_TipoData.INICIOMESATUAL:
                            // Uses DateTime.Now rather than hoje, so pDataHoraExecucao does not
                            // affect the month start or the month end.
                            cVal = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToString("yyyy-MM-dd");
                            break;

                        case (int)enuExportacaoArquivo_parametro_TipoData.FINALMESATUAL:
                            // The first day of the current month, plus one month, minus one day
                            // gives the month's last day; in a 30-day month that is the 30th.
                            cVal = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(+1).AddDays(-1).ToString("yyyy-MM-dd");
                            break;

                    }
                    pValorParametro = cVal;

                    break;

                case (int)enuExportacaoArquivo_parametro_Tipo.STRING:
                    cVal = pValorParametro;
                    break;

                case (int)enuExportacaoArquivo_parametro_Tipo.TIPOINTEIRO:
                    cVal = pValorParametro;
                    break;

                // Same rules as DATA but formatted with hours and minutes. Any pTipoData other
                // than RELATIVA, including null, INICIOMESATUAL and FINALMESATUAL, goes through
                // the mask logic.
                case (int)enuExportacaoArquivo_parametro_Tipo.DATAHORA:

                    switch (pTipoData)
                    {
                        case (int)enuExportacaoArquivo_parametro_TipoData.RELATIVA:
                            cVal = hoje.AddDays(pQuantidadeDias.Value).ToString("yyyy-MM-dd HH:mm");   //Data atual + qtediadesdata
                            break;

                        default:
                            if (String.IsNullOrEmpty(pMascaraData))  //sem mascara
                                cVal = hoje.ToString("yyyy-MM-dd HH:mm");
                            else
                            {
                                DateTime dtParse;
                                if (DateTime.TryParse(pMascaraData, out dtParse)) //é uma data fixa
                                    cVal = DateTime.Parse(pMascaraData).ToString("yyyy-MM-dd HH:mm");
                                else // é formula, precisa calcular...
                                {
                                    // dtAux keeps hoje's time of day, so a formula such as
                                    // "-1/+0/+0" yields yesterday at the current hour and minute.
                                    var dtAux = hoje;
                                    string[] partesData = pMascaraData.Split('/');
                                    string valAno = partesData[2]; //ano
                                    string valMes = partesData[1]; //mês
                                    string valDia = partesData[0]; //dia

                                    if (new List<string>() { "+", "-" }.Contains(valAno.Substring(0, 1)))
                                        dtAux = dtAux.AddYears(Convert.ToInt32(valAno.Substring(0, valAno.Length)));
                                    if (new List<string>() { "+", "-" }.Contains(valMes.Substring(0, 1)))
                                        dtAux = dtAux.AddMonths(Convert.ToInt32(valMes.Substring(0, valMes.Length)));
                                    if (new List<string>() { "+", "-" }.Contains(valDia.Substring(0, 1)))
                                        dtAux = dtAux.AddDays(Convert.ToInt32(valDia.Substring(0, valDia.Length)));

                                    if (!new List<string>() { "+", "-" }.Contains(valAno.Substring(0, 1)) &&
                                        !new List<string>() { "+", "-" }.Contains(valMes.Substring(0, 1)) &&
                                        !new List<string>() { "+", "-" }.Contains(valDia.Substring(0, 1))) //Data FIXA
                                        cVal = DateTime.Parse(pMascaraData).ToString("yyyy-MM-dd HH:mm");
                                    else
                                        cVal = dtAux.ToString("yyyy-MM-dd HH:mm");
                                }
                            }
                            break;
                    }
                    pValorParametro = cVal;
                    break;
            }

            // Whole-value tokens: {SEQUENCIALOTE} becomes the batch number, or empty when none is
            // given, and {NOMEARQUIVO} becomes the file name. Any other value continues
            // upper-cased.
            if (pValorParametro.ToUpper().Equals("{SEQUENCIALOTE}"))
                cVal = !pSequenciaLote.HasValue ? "" : pSequenciaLote.ToString();
            else if (pValorParametro.ToUpper().Equals("{NOMEARQUIVO}"))
                cVal = pNomeArquivo;
            else
                cVal = pValorParametro.ToUpper();

            // Each pattern is the literal token including its braces. Because of the closing
            // brace, {AA} does not match inside {AAAA} and {SEQUENCIA} does not match inside
            // {SEQUENCIAARQUIVO} or {SEQUENCIACLIENTE}. Day, month, hour, minute and second are
            // padded to two digits, so 7 becomes 07.
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{DD}", Convert.ToString(hoje.Day).PadLeft(2, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{MM}", Convert.ToString(hoje.Month).PadLeft(2, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // {AA} takes the last two digits of the year once it is padded to four digits.
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{AA}", Convert.ToString(hoje.Year).PadLeft(4, '0').Substring(2, 2), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{AAAA}", Convert.ToString(hoje.Year).PadLeft(4, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{HH}", Convert.ToString(hoje.Hour).PadLeft(2, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{MI}", Convert.ToString(hoje.Minute).PadLeft(2, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{SS}", Convert.ToString(hoje.Second).PadLeft(2, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // {G_USUARIO} resolves to the fixed text SERVICO, whatever the caller.
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{G_USUARIO}", "SERVICO", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{GRUPO}", pGrupo.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{EMPRESA}", pEmpresa.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{FILIAL}", pFilial.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{UNIDADE}", pUnidade.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{SEQUENCIA}", pSequenciaCliente.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{SEQUENCIAARQUIVO}", pSequenciaArquivo.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{CNPJCPFCODIGO}", pCnpjCpfCodigo, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // The check reads pValorParametro, not cVal, so the token must be in the original
            // value; it is then replaced in cVal with a four-digit counter.
            if (pValorParametro.ToUpper().Contains("{SEQUENCIACLIENTE}"))
            {
                long pSeqCliente = pSequenciaInicialCliente.HasValue ? pSequenciaInicialCliente.Value : 0;
                // The counter is the file sequence offset by the client's starting sequence, which
                // is 0 when unset, so file 5 with start 100 gives 104. Negative results clamp to
                // 0. Values above 9999 wrap by subtracting whole multiples of 9999, so 10005
                // becomes 6 and is written as 0006, while 9999 itself is kept.
                long pControleSeq = pSequenciaArquivo + pSeqCliente - 1;

                if (pControleSeq < 0) pControleSeq = 0;
                if (pControleSeq > 9999)
                    pControleSeq = pControleSeq - (Convert.ToInt32(Math.Truncate(Convert.ToDecimal(pControleSeq / 9999))) * 9999);

                cVal = System.Text.RegularExpressions.Regex.Replace(cVal, "{SEQUENCIACLIENTE}", Convert.ToString(pControleSeq).PadLeft(4, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }

            // A value with no token comes back unchanged and keeps its original casing. Otherwise
            // the upper-cased text with its tokens replaced is returned.
            if (cVal.Equals(pValorParametro?.ToUpper()))
                cVal = pValorParametro;

            result.nome = cNom;
            result.valor = cVal;
            return result;
        }

        #endregion
        
        #region Thread do Processo

        /// <summary>
        /// Main polling loop, which runs until bNonStop turns false; pTipoEnvio, when given, is
        /// passed to the search as the delivery type. Each pass uses a fresh Transacao. An
        /// exception inside a pass is written to the Windows event log, and the loop carries on
        /// after the usual sleep.
        /// </summary>
        public void ExecutarProcedimentoProcessarExportacao(int? pTipoEnvio = null)
        {
            // Key for the thread list: the delivery type as text, so type 2 gives "2".
            var cGefu = "";

            try
            {
                while (bNonStop)
                {
                    try
                    {
                    using (var transacao = new Transacao())
                    {

                        var plog = new LogIncluir(enuCodigoServico.MelbeLixSvc3, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                        transacao.SetProcedureLog(plog.GravaLog);

                        // Finished workers are pruned first, so a type whose thread has ended can
                        // be started again in this same pass.
                        RemoveThreadListaProcessarExportacao(plog);

                        // The cut-off passed to the search is DiaAnteriorProcessarDocumento days
                        // before now; a setting of 3 means three days back.
                        var dtProcesso = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);

                        List<fnc_exportacaoarquivo_buscaregistro_tipoenvio> result;

                        using (var fnc_exportacaoarquivo_buscaregistro_tipoenvioFuncao = new fnc_exportacaoarquivo_buscaregistro_tipoenvioFuncao(transacao.getContext()))
                            result = fnc_exportacaoarquivo_buscaregistro_tipoenvioFuncao.Executar(null, null, null, pTipoEnvio, dtProcesso, 0);

                        //Processar exportação por tipo de envio
                        if (result.Count() > 0)
                        {
                            // Records are grouped by delivery type so each type gets its own
                            // worker with its own list.
                            var query = from x in result
                                        group x by new { x.tipoenvio } into y
                                        select new { TipoEnvio = y.Key.tipoenvio, listDoc = y };

                            foreach (var item in query)
                            {
                                cGefu = string.Format("{0}", item.TipoEnvio);

                                // A type already in the list is skipped, so while its worker is
                                // listed, a second thread is not started for that type's records.
                                if (ControleExecucaoThreadProcessarExportacao.Where(c => c.controle == cGefu).FirstOrDefault() == null)
                                {
                                    ControleEmissao controle = new ControleEmissao();
                                    controle.processo = "EXPORTACAOTIPOENVIO";
                                    controle.controle = cGefu;
                                    controle.dtexecucao = DateTime.Now;
                                    // The thread builds its list inside the lambda and opens its
                                    // own Transacao, so it does not depend on this pass's
                                    // Transacao, which is disposed when the pass ends. The entry
                                    // added below is what later prune passes inspect through
                                    // thrd.IsAlive.
                                    controle.thrd = new Thread(() => ThreadProcessarExportacao(item.TipoEnvio, item.listDoc.ToList()));
                                    controle.thrd.Start();
                                    ControleExecucaoThreadProcessarExportacao.Add(controle);

                                    plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadProcessarExportacao", controle.processo, controle.controle, null, null, null, null, null, null, null, null, "ADICIONADO");


                                }
                            }
                        }
                    }
                    }
                    catch (Exception exLoop)
                    {
                        EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, exLoop);
                    }

                    // The sleep is skipped once stopping, so shutdown goes straight on to joining
                    // the workers.
                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento, 1));

                }

                //Aguardar finalizar threads existentes na lista

                if (!bNonStop)
                    RemoveThreadListaProcessarExportacao(null);

            }
            catch (Exception ex)
            {
                // An exception outside a pass, such as one from the sleep step, ends the loop for
                // good and is only written to the Windows event log.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }

        }

        /// <summary>
        /// Worker entry point for the records of one delivery type. It opens its own Transacao and
        /// log, and any exception goes to the event log, so the thread ends normally and is later
        /// pruned from the control list.
        /// </summary>
        public void ThreadProcessarExportacao(int pTipoEnvio, List<fnc_exportacaoarquivo_buscaregistro_tipoenvio> pListRegistro)
        {
            try
            {
                using (var transacao = new Transacao())
                {
                    var plog = new LogIncluir(enuCodigoServico.MelbeLixSvc3, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                    transacao.SetProcedureLog(plog.GravaLog);

                    ProcessarExportacao(pTipoEnvio, pListRegistro, transacao, plog);
                }

            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Sends the records of one delivery type to the matching handler, and every handler shares
        /// the caller's Transacao and log. An unknown type is logged as a warning and its records
        /// are not processed here. Handler exceptions are logged instead of being thrown.
        /// </summary>
        private void ProcessarExportacao(int pTipoEnvio, List<fnc_exportacaoarquivo_buscaregistro_tipoenvio> pListRegistro, 
            Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                switch (pTipoEnvio)
                {
                    case (int)enuTipoEnvio.EMAIL:
                        ProcessarExportacaoEmail(pTransacao, plog, pListRegistro);
                        break;
                    case (int)enuTipoEnvio.DIRETORIO:
                        ProcessarExportacaoDiretorio(pTransacao, plog, pListRegistro);
                        break;
                    case (int)enuTipoEnvio.FTP:
                        ProcessarExportacaoFTP(pTransacao, plog, pListRegistro);
                        break;
                    case (int)enuTipoEnvio.SFTP:
                        ProcessarExportacaoSFTP(pTransacao, plog, pListRegistro);
                        break;
                    case (int)enuTipoEnvio.WEBSERVICE:
                        ProcessarExportacaoWebService(pTransacao, plog, pListRegistro);
                        break;
                    default:
                        var sMsg = string.Format("Processo Abortado! Tipo Envio: {0} não homologado.", pTipoEnvio);
                        plog.GravarLog(enuTipoLog.Warning, ToString() + ".ThreadProcessarExportacao", sMsg);
                        break;
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarExportacao", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);

            }
        }      

        /// <summary>
        /// Looks up records by their parent id, with no type or date filter. It processes them
        /// synchronously on the caller's Transacao, grouped by delivery type like the main loop but
        /// without starting threads.
        /// </summary>
        private void ProcessarExportacaoRegistrosFilhos(long pIDRegistroPai, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                List<fnc_exportacaoarquivo_buscaregistro_tipoenvio> result;
                using (var fnc_exportacaoarquivo_buscaregistro_tipoenvioFuncao = new fnc_exportacaoarquivo_buscaregistro_tipoenvioFuncao(pTransacao.getContext()))
                    result = fnc_exportacaoarquivo_buscaregistro_tipoenvioFuncao.Executar(null, null, pIDRegistroPai, null, null, 0);

                if (result.Count() > 0)
                {
                    var query = from x in result
                                group x by new { x.tipoenvio } into y
                                select new { TipoEnvio = y.Key.tipoenvio, listDoc = y };

                    foreach (var item in query)
                        ProcessarExportacao(item.TipoEnvio, item.listDoc.ToList(), pTransacao, plog);

                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarExportacaoRegistrosFilhos", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);

            }
        }

        #region ControleExecucaoTreadProcessarExportacao

        /// <summary>
        /// Iterates over a snapshot taken with ToList, so entries can be removed during the loop.
        /// Dead threads are removed. While bNonStop is still true, live threads stay; once it is
        /// false, each live thread is joined, blocking until it finishes, and then removed. A null
        /// plog skips logging, which is how the shutdown call uses it.
        /// </summary>
        private void RemoveThreadListaProcessarExportacao(LogIncluir plog)
        {
            try
            {
                foreach (ControleEmissao CTRL in ControleExecucaoThreadProcessarExportacao.ToList())
                {
                    if (!CTRL.thrd.IsAlive)
                    {
                        if (plog != null)
                            plog.GravarLog(enuTipoLog.Debug, "RemoveThreadListaProcessarExportacao", CTRL.processo, CTRL.controle, null, null, null, null, null, null, null, null, "REMOVIDO");

                        ControleExecucaoThreadProcessarExportacao.Remove(CTRL);
                    }
                    else if (!bNonStop)
                    {
                        CTRL.thrd.Join();
                        ControleExecucaoThreadProcessarExportacao.Remove(CTRL);
                    }
                }
            }
            catch (Exception ex)
            {
                if (plog != null)
                    plog.GravarLog(enuTipoLog.Error, "RemoveThreadListaProcessarExportacao", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);

            }
        }

        #endregion

        #region ExportacaoArquivoLog

        /// <summary>
        /// Adds one row to the export file's log with the message and the current time, calling
        /// SaveAll straight away on a repository built over the caller's context. A failure is
        /// logged but not thrown, so a logging error does not abort the export.
        /// </summary>
        private void ExportacaoArquivoIncluirLog(Transacao pTransacao, LogIncluir plog, long pIdExportacaoArquivo, string pMensagem)
        {
            try
            {
                using (var _repositorio = new exportacaoarquivo_logRepositorio(pTransacao.getContext()))
                {
                    var entidade = new exportacaoarquivo_log();
                    entidade.idexportacaoarquivo = pIdExportacaoArquivo;
                    entidade.mensagem = pMensagem;
                    entidade.dtinc = DateTime.Now;
                    _repositorio.Adicionar(entidade);
                    _repositorio.SaveAll();
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ExportacaoArquivoIncluirLog", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);

            }
        }

        #endregion

        #endregion
    }
}
