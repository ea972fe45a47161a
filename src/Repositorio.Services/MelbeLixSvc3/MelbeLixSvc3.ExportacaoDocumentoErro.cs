/*
 * Writes the outcome of an export run that produced an empty file or failed into a status row and
 * its parameter rows, removes worker threads from the class's shared thread control list, and
 * expands file name templates for an export schedule entry. The status writer updates the entry's
 * existing row when it is flagged for regeneration, and inserts a new row otherwise. It then
 * rewrites that row's parameters, all inside the caller's transaction. Thread pruning reads the
 * shared list and the bNonStop member, and it can block on threads that are still running. The
 * name builder only does string work over the entry's fields and the run time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Services;

namespace Repositorio.Services.MelbeLixSvc3
{
  public partial class MelbeLixSvc3
  {
    /// <summary>
    /// Saves the status row and its parameters as one unit. Any exception rolls both back and is
    /// logged but not rethrown, so the caller gets no failure signal. A pRegistro.regerar of 1
    /// selects the update path, and any other value inserts a new row.
    /// </summary>
    private void ProcessarExportacaoDocumentoRegistroErroArquivoVazio(Transacao pTransacao, LogIncluir plog, fnc_exportacaodocumento_retornar_horarioexecucao pRegistro, retGerarArquivo pArquivoGerado)
    {
      try
      {
        pTransacao.Begin();

        exportacaodocumento_destino_horario_status exportDocDestHorStatus = new exportacaodocumento_destino_horario_status();

        // Both repositories use the transaction's context, so the status row and the parameter
        // rows commit or roll back together.
        using (exportacaodocumento_destino_horario_statusRepositorio repHoraStatus = new exportacaodocumento_destino_horario_statusRepositorio(pTransacao.getContext()))
        {
          if (pRegistro.regerar == 1)
          {
            // Regeneration reuses the entry's existing row and keeps its id, so the parameter rows
            // deleted and re-added below stay linked to it.
            exportDocDestHorStatus = repHoraStatus.Find(pRegistro.idexportacaodocumentodestinohorariostatus);

            exportDocDestHorStatus.nomearquivo = pArquivoGerado.nomearquivo;
            exportDocDestHorStatus.idrelatorio = pRegistro.idrelatorio;
            exportDocDestHorStatus.idrelatorioupload = pRegistro.idrelatorioupload;
            exportDocDestHorStatus.urllatromi = pArquivoGerado.linkarquivo;
            exportDocDestHorStatus.grupoloteexportacaoedi = pArquivoGerado.grupoEdiLote;
            exportDocDestHorStatus.empresaloteexportacaoedi = pArquivoGerado.empresaEdiLote;
            exportDocDestHorStatus.idloteexportacaoedi = pArquivoGerado.sequenciaEdiLote;
            // On this path regerar moves from 1 to 2 and dthoraexecucao is not assigned, so the
            // first run time is kept while dthoraexecucaoregeracao records this run.
            exportDocDestHorStatus.regerar = 2;
            exportDocDestHorStatus.dthoraexecucaoregeracao = DateTime.Now;
            exportDocDestHorStatus.dtalt = DateTime.Now;

            // An empty file without error gets situacaoarquivo 1 and its earlier error text is
            // cleared. An error gets 3 with its message, and the error case wins when both flags
            // are set. When neither flag is set, these three fields keep their loaded values.
            if (!pArquivoGerado.erro && pArquivoGerado.arquivovazio)
            {
              exportDocDestHorStatus.situacaoarquivo = 1;
              exportDocDestHorStatus.visualizado = 1;
              exportDocDestHorStatus.mensagemerro = null;
            }
            else if (pArquivoGerado.erro)
            {
              exportDocDestHorStatus.situacaoarquivo = 3;
              exportDocDestHorStatus.visualizado = 2;
              exportDocDestHorStatus.mensagemerro = pArquivoGerado.mensagem;
            }

            // The name list covers exactly the 13 properties assigned in this branch. A property
            // newly set here but left off the list is not named to Atualizar.
            repHoraStatus.Atualizar(exportDocDestHorStatus, new string[] { "nomearquivo", "idrelatorio", "idrelatorioupload", "urllatromi", "grupoloteexportacaoedi", "empresaloteexportacaoedi", "idloteexportacaoedi", "situacaoarquivo", "regerar", "visualizado", "mensagemerro", "dthoraexecucaoregeracao", "dtalt" });
          }
          else
          {
            // A new row takes its id from the table's sequence before insertion, so the parameter
            // rows below can reference it.
            exportDocDestHorStatus.id = repHoraStatus.Sequence("exportacaodocumento_destino_horario_status", "public");
            // .Value throws when the entry has no destino or horario id. That exception reaches
            // the catch, which rolls back.
            exportDocDestHorStatus.idexportacaodocumentodestino = pRegistro.idexportacaodocumentodestino.Value;
            exportDocDestHorStatus.idexportacaodocumentohorario = pRegistro.idexportacaodocumentohorario.Value;
            exportDocDestHorStatus.dthoraexecucao = pRegistro.datahoraexecucao;
            exportDocDestHorStatus.nomearquivo = pArquivoGerado.nomearquivo;
            exportDocDestHorStatus.idrelatorio = pRegistro.idrelatorio;
            exportDocDestHorStatus.idrelatorioupload = pRegistro.idrelatorioupload;
            exportDocDestHorStatus.urllatromi = pArquivoGerado.linkarquivo;
            exportDocDestHorStatus.grupoloteexportacaoedi = pArquivoGerado.grupoEdiLote;
            exportDocDestHorStatus.empresaloteexportacaoedi = pArquivoGerado.empresaEdiLote;
            exportDocDestHorStatus.idloteexportacaoedi = pArquivoGerado.sequenciaEdiLote;
            exportDocDestHorStatus.dtinc = DateTime.Now;

            // The outcome mapping matches the update path, but here regerar is set only inside the
            // two branches, and mensagemerro stays unset for an empty file.
            if (!pArquivoGerado.erro && pArquivoGerado.arquivovazio)
            {
              exportDocDestHorStatus.situacaoarquivo = 1;
              exportDocDestHorStatus.regerar = 2;
              exportDocDestHorStatus.visualizado = 1;
            }
            else if (pArquivoGerado.erro)
            {
              exportDocDestHorStatus.situacaoarquivo = 3;
              exportDocDestHorStatus.regerar = 2;
              exportDocDestHorStatus.visualizado = 2;
              exportDocDestHorStatus.mensagemerro = pArquivoGerado.mensagem;
            }

            repHoraStatus.Adicionar(exportDocDestHorStatus);
          }

          // The status row is saved before the parameter step, so it exists when its parameter
          // rows are written.
          repHoraStatus.SaveAll();
        }

        using (exportacaodocumento_destino_horario_status_parametroRepositorio repHoraStatusParamRepositorio = new exportacaodocumento_destino_horario_status_parametroRepositorio(pTransacao.getContext()))
        {
          // Limpar os parametros do arquivo, caso for um regerar
          if (pRegistro.regerar == 1)
          {
            // The previous run's parameters are removed first, so the list below replaces them
            // instead of being added alongside them.
            repHoraStatusParamRepositorio.Excluir(x => x.idexportdocdesthorstat == exportDocDestHorStatus.id);
            repHoraStatusParamRepositorio.SaveAll();
          }

          if (pArquivoGerado.lstParametros != null)
          {
            foreach (exportacaodocumento_destino_horario_status_parametro regParam in pArquivoGerado.lstParametros)
            {
              // Each parameter is copied into a new entity that carries only nome and valor,
              // linked to this status row's id. SaveAll runs once per item.
              exportacaodocumento_destino_horario_status_parametro regExportDocDestHorStatusParam = new exportacaodocumento_destino_horario_status_parametro();

              regExportDocDestHorStatusParam.idexportdocdesthorstat = exportDocDestHorStatus.id;
              regExportDocDestHorStatusParam.nome = regParam.nome;
              regExportDocDestHorStatusParam.valor = regParam.valor;

              repHoraStatusParamRepositorio.Adicionar(regExportDocDestHorStatusParam);
              repHoraStatusParamRepositorio.SaveAll();
            }
          }
        }

        pTransacao.Commit();
      }
      catch (Exception erro)
      {
        pTransacao.Rollback();
        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarExportacaoDocumentoRegistroErroArquivoVazio", null, null, null, null, null, null, null, null, null, null, null, null, null, null, erro, EventoWindowsLog, EventoWindowsFonte);
      }
    }

    /// <summary>
    /// Removes entries whose thread has ended. When bNonStop is false, each live thread is joined,
    /// so the call blocks until it finishes and every entry in the snapshot is removed. When
    /// bNonStop is true, live entries stay.
    /// </summary>
    private void RemoveThreadListaProcessarExportacaoDocumento(LogIncluir plog)
    {
      try
      {
        // Iterating a ToList copy lets entries be removed from the collection inside the loop.
        foreach (ControleEmissao ce in ControleExecucaoThreadProcessarExportacaoDocumento.ToList())
        {
          if (!ce.thrd.IsAlive)
          {
            // Logging is optional: a null plog skips the log line, but the entry is still removed.
            if (plog != null)
              plog.GravarLog(enuTipoLog.Debug, "RemoveThreadListaProcessarExportacaoDocumento", ce.processo, ce.controle, null, null, null, null, null, null, null, null, "REMOVIDO", null, null, null, null, null, null);

            ControleExecucaoThreadProcessarExportacaoDocumento.Remove(ce);
          }
          else if (!bNonStop)
          {
            ce.thrd.Join();
            ControleExecucaoThreadProcessarExportacaoDocumento.Remove(ce);
          }
        }
      }
      catch (Exception erro)
      {
        // Errors are only logged, and only when plog is present. Entries the loop had not reached
        // stay in the list.
        if (plog != null)
          plog.GravarLog(enuTipoLog.Error, "RemoveThreadListaProcessarExportacaoDocumento", null, null, null, null, null, null, null, null, null, null, null, null, null, null, erro, EventoWindowsLog, EventoWindowsFonte);
      }
    }

    /// <summary>
    /// Expands placeholder tokens in a file name template using the run time and the entry's
    /// fields. A null pDataHoraExecucao means the current time is used.
    /// </summary>
    public string trataNomeArquivo(fnc_exportacaodocumento_retornar_horarioexecucao pRegistro, string pTexto, DateTime? pDataHoraExecucao)
    {
      DateTime pDataHora;

      if (pDataHoraExecucao == null)
        pDataHora = DateTime.Now;
      else
        pDataHora = (DateTime)pDataHoraExecucao;

      if (String.IsNullOrEmpty(pTexto))
        pTexto = string.Empty;

      string pNomeArquivo = pTexto;

      // A null, empty or whitespace-only template skips expansion and returns the fallback name
      // below.
      if (!String.IsNullOrEmpty(pNomeArquivo) && !String.IsNullOrWhiteSpace(pNomeArquivo))
      {
        // Tokens match case-insensitively, so {dd} also works. .NET treats a brace that does not
        // form a quantifier as literal text, so each pattern matches its token as written. Day 5,
        // month 3 and time 9:07:02 give 05, 03, 09, 07 and 02.
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{DD}", Convert.ToString(pDataHora.Day).PadLeft(2, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{MM}", Convert.ToString(pDataHora.Month).PadLeft(2, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // The year is padded to four digits so that Substring(2, 2) always has room, and year 2024
        // gives 24. {AA} never matches inside {AAAA}, because its closing brace must follow the
        // two A's directly.
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{AA}", Convert.ToString(pDataHora.Year).PadLeft(4, '0').Substring(2, 2), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{AAAA}", Convert.ToString(pDataHora.Year).PadLeft(4, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{HH}", Convert.ToString(pDataHora.Hour).PadLeft(2, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{MI}", Convert.ToString(pDataHora.Minute).PadLeft(2, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{SS}", Convert.ToString(pDataHora.Second).PadLeft(2, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // {G_USUARIO} always becomes the fixed text SERVICO.
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{G_USUARIO}", "SERVICO", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{GRUPO}", pRegistro.grupo.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{EMPRESA}", pRegistro.empresa.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{FILIAL}", pRegistro.filial.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{UNIDADE}", pRegistro.unidade.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // {SEQUENCIA} does not match inside {SEQUENCIAARQUIVO} or {SEQUENCIACLIENTE}, because the
        // closing brace must come right after the A.
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{SEQUENCIA}", pRegistro.sequenciacliente.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{SEQUENCIAARQUIVO}", pRegistro.sequenciaarquivo.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{CNPJCPFCODIGO}", pRegistro.cnpjcpfcodigo, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        // The ToUpper check makes detection case-insensitive, like the replacement itself.
        if (pNomeArquivo.ToUpper().Contains("{SEQUENCIACLIENTE}"))
        {
          // If either part of this nullable sum is null, the result is null and the comparisons
          // below are false. Convert.ToString then yields an empty string, which pads to 0000.
          long? vlSeqGeracao = pRegistro.sequenciaarquivo + pRegistro.sequenciainicialcliente;
          long wlSeqAux = 0;
          long? wlSeqGeracaoClean;

          // Se tiver um numero sequencial referente a personalização do cliente, descontamos 1 pois o SQL
          // Já traz o numero de referência na base para incrementar na geração
          wlSeqAux = 1;
          wlSeqGeracaoClean = vlSeqGeracao - wlSeqAux;

          if (wlSeqGeracaoClean < 0)
            wlSeqGeracaoClean = 0;

          // Values above 9999 are reduced by whole multiples of 9999, so the result stays within 0
          // to 9999 and fits four digits. For example, file sequence 5 plus initial 10000 gives
          // 10005, and minus 1 gives 10004. Then 10004 / 9999 is 1, so 9999 is subtracted, leaving
          // 5, which is written as 0005. A value of exactly 9999 is kept.
          if (wlSeqGeracaoClean > 9999)
          {
            wlSeqAux = Convert.ToInt32(Math.Truncate(Convert.ToDecimal(wlSeqGeracaoClean / 9999))) * 9999;

            wlSeqGeracaoClean = wlSeqGeracaoClean - wlSeqAux;
          }

          pNomeArquivo = System.Text.RegularExpressions.Regex.Replace(pNomeArquivo, "{SEQUENCIACLIENTE}", Convert.ToString(wlSeqGeracaoClean).PadLeft(4, '0'), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }
      }
      else
      {
        // The fallback is built from fixed letters and the entry's ids. Id 12, group 1, company 3
        // and file sequence 7 give COD12G1E3SA7.
        return "COD" + pRegistro.idexportacaodocumento + "G" + pRegistro.grupo + "E" + pRegistro.empresa + "SA" + pRegistro.sequenciaarquivo;
      }

      return pNomeArquivo;
    }
  }
}
