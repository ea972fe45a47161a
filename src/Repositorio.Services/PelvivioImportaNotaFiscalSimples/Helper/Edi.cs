using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.Services.PelvivioImportaNotaFiscalSimples.Helper
{
    /// <summary>
    /// Arquivo de notas fiscais simples (abastecimento CTF / pedágio): registro "000" com o identificador do intercâmbio,
    /// um registro "001" por nota com fornecedor (CNPJ), número, emissão (aaaammdd), placa, hodômetro, tipo de combustível,
    /// quantidade, valor unitário, valor total e complemento da descrição; "999" fecha o arquivo.
    /// </summary>
    public abstract class Edi
    {
        /// <summary>Campos do registro na ordem acima (o primeiro é o tipo do registro).</summary>
        protected abstract string[] Campos(string linha);

        /// <summary>Lê o registro "000" (primeira linha) e retorna o identificador do intercâmbio.</summary>
        public string retornoIdentificacaoIntercambio(StreamReader arquivo)
        {
            string linha = arquivo.ReadLine();
            var campos = linha == null ? null : Campos(linha);
            // Returns null when the file is empty, the first record is not "000", or the
            // identifier field is missing or empty.
            return campos != null && campos[0] == "000" && campos.Length > 1 && campos[1] != "" ? campos[1] : null;
        }

        /// <summary>Lê as notas (registros "001") a partir da posição atual do arquivo; um registro ilegível interrompe a leitura com o número da sua linha.</summary>
        public List<pre_notafiscalsimples> trataArquivo(StreamReader arquivo)
        {
            var notas = new List<pre_notafiscalsimples>();
            string linha;
            int numeroLinha = 1;   // a linha 1 (registro "000") já foi lida
            try
            {
                while ((linha = arquivo.ReadLine()) != null)
                {
                    numeroLinha++;
                    var c = Campos(linha);
                    // Records other than "001", such as the closing "999", are skipped without
                    // being parsed.
                    if (c[0] != "001")
                        continue;
                    // Both layouts always return exactly 11 fields, so indexes 1 to 10 exist even
                    // for short lines.
                    notas.Add(new pre_notafiscalsimples
                    {
                        fornecedor = c[1] == "" ? null : c[1],
                        numero = Inteiro(c[2]),
                        dtemissao = DateTime.ParseExact(c[3], "yyyyMMdd", CultureInfo.InvariantCulture),
                        veiculo = c[4],
                        hodometro = Inteiro(c[5]),
                        tipocombustivel = Inteiro(c[6]),
                        quantidadetotalcombustivel = Valor(c[7]) ?? 0,
                        valorunitario = Valor(c[8]),
                        valortotal = Valor(c[9]),
                        complementodescricaoproduto = c.Length > 10 && c[10] != "" ? c[10] : null
                    });
                }
            }
            catch (Exception ex)
            {
                // Any parse error aborts the whole file with the line number, e.g. "linha 5: ...".
                // Notes read before it are not returned.
                throw new FormatException("linha " + numeroLinha + ": " + ex.Message, ex);
            }
            return notas;
        }

        private static int? Inteiro(string texto)
        {
            // Empty text means no value. Anything else must be a plain invariant-culture number or
            // the parse throws.
            return texto == "" ? (int?)null : int.Parse(texto, CultureInfo.InvariantCulture);
        }

        private static decimal? Valor(string texto)
        {
            return texto == "" ? (decimal?)null : decimal.Parse(texto, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Layout 2000: posições fixas (3, 14, 9, 8, 7, 10, 3, 11 com 3 decimais, 12 com 4, 12 com 2, 40), valores sem vírgula.</summary>
    public class edi2000 : Edi
    {
        /// <summary>
        /// Widths add up to 129 characters per record.
        /// </summary>
        private static readonly int[] Tamanhos = { 3, 14, 9, 8, 7, 10, 3, 11, 12, 12, 40 };
        private static readonly int[] Decimais = { 0, 0, 0, 0, 0, 0, 0, 3, 4, 2, 0 };

        protected override string[] Campos(string linha)
        {
            int inicio = 0;
            return Tamanhos.Select((tamanho, i) =>
            {
                // Fields past the end of a short line become "". A last field cut short keeps
                // whatever characters are there.
                string campo = inicio >= linha.Length ? "" : linha.Substring(inicio, Math.Min(tamanho, linha.Length - inicio)).Trim();
                // inicio is advanced inside the Select lambda. This relies on the fields being
                // projected once and in order, which ToArray does here.
                inicio += tamanho;
                // Implied decimals: "00000012345" with 3 decimals becomes 12.345. The result is
                // written back as invariant text so Valor can parse it again.
                return campo != "" && Decimais[i] > 0 ? (decimal.Parse(campo, CultureInfo.InvariantCulture) / (decimal)Math.Pow(10, Decimais[i])).ToString(CultureInfo.InvariantCulture) : campo;
            }).ToArray();
        }
    }

    /// <summary>Layout 2010: os mesmos campos separados por ";", valores com ponto decimal.</summary>
    public class edi2010 : Edi
    {
        protected override string[] Campos(string linha)
        {
            // Pads with 11 empty strings and keeps the first 11. "001;123" yields "001", "123" and
            // nine "" fields, and fields beyond the eleventh are dropped.
            return linha.Split(';').Select(x => x.Trim()).Concat(Enumerable.Repeat("", 11)).Take(11).ToArray();
        }
    }
}
