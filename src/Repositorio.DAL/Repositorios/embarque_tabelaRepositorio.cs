/*
 * Stores, per table name, the last audit sequence already exported, besides the operations
 * inherited from RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class embarque_tabelaRepositorio : RepositorioBase<embarque_tabela>
    {
        public embarque_tabelaRepositorio() { }
        public embarque_tabelaRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public embarque_tabelaRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Última sequência de auditoria da tabela já exportada.</summary>
        public void AtualizarSequenciaTabela(long sequencia, string tabela)
        {
            // Every row whose tabela matches is overwritten, with no comparison to the stored
            // value. An unknown name changes nothing, and the affected count is discarded.
            Contexto.Executar("UPDATE public.embarque_tabela SET ultimasequenciaauditoria = @p0 WHERE tabela = @p1", new object[] { sequencia, tabela });
        }
    }
}
