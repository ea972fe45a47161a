/*
 * Maps an item of notafiscalsimples, keyed by the note's six key columns plus sequenciaitem. It
 * also offers helpers that fill an item from pre-note data. Each helper modifies the item passed
 * in and returns that same instance; none reads this, so the receiving instance only gives access
 * to the methods. TransformaPreItemEmNotaFiscalSimplesItem copies data, buscaSequencia completes
 * the key from the note, and the remaining helpers fill amounts and accounting fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("notafiscalsimples_item", Schema = "public")]
    public class notafiscalsimples_item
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
        [Key, Column(Order = 6)]
        public int sequenciaitem { get; set; }
        public string produto { get; set; }
        public int? grupoproduto { get; set; }
        public int? subgrupoproduto { get; set; }
        public int? basepara { get; set; }
        public int? reduzido { get; set; }
        public int? centrocusto { get; set; }
        public string complementodescricaoproduto { get; set; }
        public decimal quantidade { get; set; }
        public decimal? valorunitario { get; set; }
        public decimal? valortotal { get; set; }
        public decimal valordesconto { get; set; }
        public int? tipocombustivel { get; set; }
        public int? bombacombustivel { get; set; }

        /// <summary>Valores do item pelo valor unitário da pré-nota convertido na moeda padrão, sem desconto; o total vai para a nota.</summary>
        public notafiscalsimples_item calculaValoresSemDesconto(pre_notafiscalsimples prenota, notafiscalsimples_item item, notafiscalsimples nota, decimal valorMoeda)
        {
            // Example: unit 5, rate 2 and fuel quantity 3 give unit 10 and total 30. That total
            // overwrites both the note's valortotal and valorapagar. A null pre-note unit price
            // makes the unit and all three totals null.
            item.valorunitario = prenota.valorunitario * valorMoeda;
            item.quantidade = prenota.quantidadetotalcombustivel;
            item.valordesconto = 0;
            item.valortotal = item.valorunitario * item.quantidade;
            nota.valortotal = item.valortotal;
            nota.valorapagar = item.valortotal;
            return item;
        }

        /// <summary>Valores do item pelo total da pré-nota convertido na moeda padrão, com o desconto da pré-nota.</summary>
        public notafiscalsimples_item calculaValoresComDesconto(pre_notafiscalsimples prenota, notafiscalsimples_item item, decimal valorMoeda)
        {
            item.valorunitario = prenota.valorunitario * valorMoeda;
            item.quantidade = prenota.quantidadetotalcombustivel;
            // The discount is converted with the same rate; a null pre-note discount counts as 0.
            item.valordesconto = (prenota.valordesconto ?? 0) * valorMoeda;
            // The total starts from the pre-note total, not from unit times quantity. For example,
            // total 100, discount 4 and rate 2 give discount 8 and total 192. A null pre-note
            // total yields a null item total. Unlike the other calculation helper, this one does
            // not update the note.
            item.valortotal = prenota.valortotal * valorMoeda - item.valordesconto;
            return item;
        }

        public notafiscalsimples_item TransformaPreItemEmNotaFiscalSimplesItem(notafiscalsimples_item item, pre_notafiscalsimples_item preItem, pre_notafiscalsimples prenota)
        {
            item.grupo = prenota.grupo;
            item.empresa = prenota.empresa;
            item.filial = prenota.filial;
            item.unidade = prenota.unidade;
            // sequencia is not set here, so the item key stays incomplete until buscaSequencia
            // runs.
            item.diferenciadorsequencia = prenota.diferenciadorsequencia ?? 0;
            item.sequenciaitem = preItem.sequenciaitem;
            // Data fields come from preItem, while the key columns above come from prenota.
            // preItem's own grupo through diferenciadorsequencia are ignored.
            item.produto = preItem.produto;
            item.grupoproduto = preItem.grupoproduto;
            item.subgrupoproduto = preItem.subgrupoproduto;
            item.basepara = preItem.basepara;
            item.reduzido = preItem.reduzido;
            item.centrocusto = preItem.centrocusto;
            item.complementodescricaoproduto = preItem.complementodescricaoproduto;
            item.quantidade = preItem.quantidade;
            item.valorunitario = preItem.valorunitario;
            item.valortotal = preItem.valortotal;
            item.valordesconto = preItem.valordesconto;
            item.tipocombustivel = preItem.tipocombustivel;
            item.bombacombustivel = preItem.bombacombustivel;
            return item;
        }

        /// <summary>O item pertence à nota: mesma chave e sequência.</summary>
        public notafiscalsimples_item buscaSequencia(notafiscalsimples_item item, notafiscalsimples nota)
        {
            item.sequencia = nota.sequencia;
            // Replaces the diferenciadorsequencia copied from the pre-note, so the item matches
            // the note on both of these key columns.
            item.diferenciadorsequencia = nota.diferenciadorsequencia;
            return item;
        }

        public notafiscalsimples_item atribuiValoresPadrao(notafiscalsimples_item item)
        {
            // Zero or negative quantities become 1, which also keeps the next division from
            // dividing by zero.
            item.quantidade = item.quantidade > 0 ? item.quantidade : 1;
            // A missing unit price is derived from the total: total 50 with quantity 0 becomes 50
            // / 1 = 50. If both are null, valorunitario stays null.
            item.valorunitario = item.valorunitario ?? item.valortotal / item.quantidade;
            return item;
        }

        /// <summary>Classificação contábil que falta no item vem do parâmetro do fornecedor por tipo de documento.</summary>
        public notafiscalsimples_item atribuiValoresCadVinParamTipDoc(notafiscalsimples_item item, cadastro_vinculo_parametrotipodocumento parametro)
        {
            // Only null fields are filled, so values already on the item win over the parameter. A
            // null parameter value leaves the field null.
            item.reduzido = item.reduzido ?? parametro.reduzidoimportacaopedagio;
            item.centrocusto = item.centrocusto ?? parametro.centrocustoimportacaopedagio;
            return item;
        }
    }
}
