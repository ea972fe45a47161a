/*
 * Maps a simple invoice row keyed by six columns, and can fill itself from a
 * pre_notafiscalsimples. TransformaPreNotaEmNotaFiscalSimples copies the header and every key
 * column except sequencia. The key is complete only once sequencia is assigned separately. The
 * pre-note's id is kept in idprenota as the link back.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("notafiscalsimples", Schema = "public")]
    public class notafiscalsimples
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public int filial { get; set; }
        [Key, Column(Order = 3)]
        public int unidade { get; set; }
        [Key, Column(Order = 4)]
        public int diferenciadorsequencia { get; set; }
        [Key, Column(Order = 5)]
        public int sequencia { get; set; }
        public long idprenota { get; set; }
        public int tipodocumento { get; set; }
        public string fornecedor { get; set; }
        public int? numero { get; set; }
        public DateTime dtemissao { get; set; }
        public DateTime dtentrada { get; set; }
        public string veiculo { get; set; }
        public string motorista { get; set; }
        public int? hodometro { get; set; }
        public int? marcador { get; set; }
        public int? condicaopagamento { get; set; }
        public int? formapagamento { get; set; }
        public decimal? valortotal { get; set; }
        public decimal? valorapagar { get; set; }
        public decimal quantidadetotalcombustivel { get; set; }
        /// <summary>
        /// kmrodado, mediaconsumo and custokm are not touched by the transformation and keep
        /// whatever they held before the call.
        /// </summary>
        public int? kmrodado { get; set; }
        public decimal? mediaconsumo { get; set; }
        public decimal? custokm { get; set; }

        /// <summary>Chave e dados do cabeçalho vêm da pré-nota (a sequência já atribuída fica).</summary>
        public void TransformaPreNotaEmNotaFiscalSimples(pre_notafiscalsimples prenota)
        {
            grupo = prenota.grupo;
            empresa = prenota.empresa;
            filial = prenota.filial;
            unidade = prenota.unidade;
            // The pre-note allows a null diferenciadorsequencia, but this key column is an int, so
            // null becomes 0.
            diferenciadorsequencia = prenota.diferenciadorsequencia ?? 0;
            idprenota = prenota.id;
            tipodocumento = prenota.tipodocumento;
            fornecedor = prenota.fornecedor;
            numero = prenota.numero;
            dtemissao = prenota.dtemissao;
            dtentrada = prenota.dtentrada;
            veiculo = prenota.veiculo;
            motorista = prenota.motorista;
            hodometro = prenota.hodometro;
            marcador = prenota.hodometro;
            condicaopagamento = prenota.condicaopagamento;
            formapagamento = prenota.formapagamento;
            // Totals are copied in the pre-note's own values; no rate is applied here, unlike the
            // item helpers that multiply by valorMoeda.
            valortotal = prenota.valortotal;
            valorapagar = prenota.valorapagar;
            quantidadetotalcombustivel = prenota.quantidadetotalcombustivel;
        }
    }
}
