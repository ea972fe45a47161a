/*
 * Reads a PROCEDA NOTFIS text file of fixed-position records and stages each 313 invoice record as
 * a pre_notafiscalcliente row. executeImport first takes the interchange identifier from the first
 * 000 record and stops if that record is missing or the identifier was already imported. It then
 * walks the lines in order, and each 313 takes the latest 311 sender and 312 recipient above it.
 * executeProcessing runs separately for one schedule and turns its staged rows with status 1 into
 * client invoices, oldest inclusion first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.AvaImportEdi;
using Repositorio.Services.Maintenance;

namespace Repositorio.Services.AvaImportNOTFIS
{
    /// <summary>
    /// Importação do NOTFIS (PROCEDA 3.1, registros de 320 posições): 000 cabeçalho do intercâmbio (identificador nas posições 84-95),
    /// 311 embarcadora (CNPJ 4-17), 312 destinatário (razão social 4-43, CNPJ 44-57, cidade 133-167, UF 186-194) e
    /// 313 nota fiscal (série 30-32, número 33-40, emissão 41-48 ddmmaaaa, volumes 79-85 com 2 decimais, valor 86-100 com 2, peso 101-107 com 2).
    /// Cada nota vai para pre_notafiscalcliente; o processamento a transforma em notafiscalcliente.
    /// </summary>
    public class ImportNOTFIS : IImport
    {
        /// <summary>
        /// Shared by both entry points: GravaLog is handed to the transaction and repositories, and
        /// GravarLog records processing failures.
        /// </summary>
        private LogIncluir log;

        public ImportNOTFIS(LogIncluir log)
        {
            this.log = log;
        }

        /// <summary>
        /// Cuts a field by 1-based start and length, then trims it. A line shorter than the start
        /// gives "", and a line that ends inside the field gives only the part that is present; for
        /// example Campo("31112345", 4, 14) returns "12345".
        /// </summary>
        private static string Campo(string linha, int inicio, int tamanho)
        {
            return linha.Length < inicio ? "" : linha.Substring(inicio - 1, Math.Min(tamanho, linha.Length - inicio + 1)).Trim();
        }

        /// <summary>
        /// Reads a number with two implied decimals, so "0001250" becomes 12.50. A blank field
        /// gives 0, while non-numeric text makes decimal.Parse throw.
        /// </summary>
        private static decimal Valor(string linha, int inicio, int tamanho)
        {
            string campo = Campo(linha, inicio, tamanho);
            return campo == "" ? 0 : decimal.Parse(campo, CultureInfo.InvariantCulture) / 100;
        }

        public override IList<EdiProgramacao_Log> executeImport(FileInfo file, ediprogramacao agenda)
        {
            var retorno = new List<EdiProgramacao_Log>();
            using (var transacao = new Transacao(log.GravaLog))
            {
                var notas = new pre_notafiscalclienteRepositorio(transacao.getContext());
                string[] linhas = File.ReadAllLines(file.FullName);
                // Only the first 000 record counts; its positions 84 to 95 are the identifier
                // checked against earlier imports.
                string identificador = linhas.Where(x => x.StartsWith("000")).Select(x => Campo(x, 84, 12)).FirstOrDefault();
                if (string.IsNullOrEmpty(identificador))
                {
                    retorno.Add(new EdiProgramacao_Log(agenda.sequencia, "Arquivo: " + file.Name + " sem cabeçalho NOTFIS (registro 000)"));
                }
                else if (new ediprocessadoRepositorio(transacao.getContext()).ediImportado(identificador))
                {
                    retorno.Add(new EdiProgramacao_Log(agenda.sequencia, "Arquivo: " + file.Name + " já importado"));
                }
                else
                {
                    // These values persist across iterations. Before any 311 the schedule's
                    // cnpjcpfcodigo is used as the sender, and before any 312 all four recipient
                    // fields stay null.
                    string remetente = null;
                    string[] destinatario = null;
                    for (int i = 0; i < linhas.Length; i++)
                    {
                        string linha = linhas[i];
                        // Errors are caught per line, so a bad number or date in one 313 adds a
                        // log entry with its 1-based line number and the loop continues.
                        try
                        {
                            if (linha.StartsWith("311"))
                                remetente = Campo(linha, 4, 14);
                            else if (linha.StartsWith("312"))
                                destinatario = new[] { Campo(linha, 4, 40), Campo(linha, 44, 14), Campo(linha, 133, 35), Campo(linha, 186, 9) };
                            else if (linha.StartsWith("313"))
                            {
                                // If numero does not parse as int or dtemissao as ddMMyyyy, the
                                // exception comes before insereNota, so that line inserts nothing.
                                var nota = new pre_notafiscalcliente
                                {
                                    sequenciaprogramacao = agenda.sequencia, identificador = identificador,
                                    grupo = agenda.grupo, empresa = agenda.empresa, filial = agenda.filial, unidade = agenda.unidade,
                                    cnpjremetente = remetente ?? agenda.cnpjcpfcodigo,
                                    razaodestinatario = destinatario?[0], cnpjdestinatario = destinatario?[1], cidadedestinatario = destinatario?[2], ufdestinatario = destinatario?[3],
                                    serie = Campo(linha, 30, 3), numero = int.Parse(Campo(linha, 33, 8)),
                                    dtemissao = DateTime.ParseExact(Campo(linha, 41, 8), "ddMMyyyy", CultureInfo.InvariantCulture),
                                    volumes = Valor(linha, 79, 7), valortotal = Valor(linha, 86, 15), peso = Valor(linha, 101, 7)
                                };
                                notas.insereNota(nota);
                                retorno.Add(new EdiProgramacao_Log(agenda.sequencia, "Arquivo: " + file.Name + " nota fiscal " + nota.serie + "/" + nota.numero + " importada"));
                            }
                        }
                        catch (Exception ex)
                        {
                            retorno.Add(new EdiProgramacao_Log(agenda.sequencia, "Arquivo: " + file.Name + " linha " + (i + 1) + ": " + ex.Message));
                        }
                    }
                }
            }

            // Runs for every outcome, including a missing header and an already imported file,
            // with the same log list that is returned.
            OnComplete(file, agenda, retorno);
            return retorno;
        }

        /// <summary>Transforma as notas pendentes da programação em notas fiscais do cliente.</summary>
        public override void executeProcessing(ediprogramacao ediProgramacao)
        {
            // The query result is turned into a list before the loop, and each note goes through a
            // new repository. A failure is logged and the remaining notes are still processed.
            foreach (var item in new pre_notafiscalclienteRepositorio(log.GravaLog).Get(x => x.status == 1 && x.sequenciaprogramacao == ediProgramacao.sequencia).OrderBy(x => x.dtinc).ToList())
            {
                try
                {
                    new pre_notafiscalclienteRepositorio(log.GravaLog).fncProcessaNotaCliente(item);
                }
                catch (Exception ex)
                {
                    this.log.GravarLog(Enums.enuTipoLog.Error, this.ToString() + ".ExecuteProcessing", ex);
                }
            }
        }
    }
}
