/*
 * Holds the result rows of several database functions used around simple invoices: an
 * accounting-lock check, a vehicle marcador lookup, internal and external consumption
 * calculations, a higher-km block message, and a product's accounting grouping. Every numeric
 * field is nullable, so a function that returns no value leaves null.
 */
namespace Repositorio.Entidades.Funcoes
{
    /// <summary>Resultado de fnc_verifica_bloqueio_contabilidade.</summary>
    public class fnc_verifica_bloqueio_contabilidade
    {
        /// <summary>
        /// Typed string rather than bool; its value is the function's text as returned.
        /// </summary>
        public string UsuarioPossuiAcessoEspecialDocumentoParaAlterarIgnorandoBloqueioContabilidade { get; set; }
        public string mensagem { get; set; }
    }

    /// <summary>Resultado de fnc_busca_marcador_veiculo.</summary>
    public class fnc_busca_marcador_veiculo
    {
        public int? marcador { get; set; }
        public int? marcadoranterior { get; set; }
    }

    /// <summary>Resultado de fnc_calcula_notafiscalsimplesinterna.</summary>
    public class fnc_calcula_notaFiscalsimplesinterna
    {
        /// <summary>
        /// The internal calculation returns diferencamedia where the external one returns custokm;
        /// both share kmrodado and mediaconsumo.
        /// </summary>
        public int? kmrodado { get; set; }
        public decimal? mediaconsumo { get; set; }
        public decimal? diferencamedia { get; set; }
    }

    /// <summary>Resultado de fnc_calcula_notafiscalsimplesexterna.</summary>
    public class fnc_calcula_notafiscalsimplesexterna
    {
        public int? kmrodado { get; set; }
        public decimal? mediaconsumo { get; set; }
        public decimal? custokm { get; set; }
    }

    /// <summary>Resultado de fnc_bloqueia_km_maior.</summary>
    public class fnc_bloqueia_km_maior
    {
        public string mensagem { get; set; }
    }

    /// <summary>Agrupamento contábil de um produto (produto_agrupamento).</summary>
    public class produto_agrupamento_dados
    {
        public int? grupoproduto { get; set; }
        public int? subgruproduto { get; set; }
        public int? reduzido { get; set; }
        public int? centrocusto { get; set; }
        public int? basepara { get; set; }
    }
}
