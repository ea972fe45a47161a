using Repositorio.Entidades.Repositorios;

namespace Repositorio.Entidades.Types.PelvivioImportaNotaFiscalSimples
{
    /// <summary>Nota fiscal simples de abastecimento interno (bomba própria).</summary>
    public class AbastecimentoInterno : notafiscalsimples { }

    /// <summary>Nota fiscal simples de abastecimento externo (CTF).</summary>
    public class Ctf : notafiscalsimples { }

    public class AbastecimentoInterno_Item : notafiscalsimples_item { }

    public class Ctf_Item : notafiscalsimples_item { }
}
