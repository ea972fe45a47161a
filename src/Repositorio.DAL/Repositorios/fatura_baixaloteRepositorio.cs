/*
 * Reads the pending fatura_baixalote batches of one group and company.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class fatura_baixaloteRepositorio : RepositorioBase<fatura_baixalote>
    {
        public fatura_baixaloteRepositorio() { }
        public fatura_baixaloteRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public fatura_baixaloteRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Lotes de baixa de fatura pendentes (situacao 1) do grupo e empresa.</summary>
        public IEnumerable<fatura_baixalote> BuscarFaturaBaixaLote(int pGrupo, int pEmpresa)
        {
            // Only situacao 1 rows come back, in id order. grupo and empresa must match exactly,
            // since zero is not treated as a wildcard here.
            return Contexto.Consultar<fatura_baixalote>("SELECT * FROM public.fatura_baixalote WHERE grupo = @p0 AND empresa = @p1 AND situacao = 1 ORDER BY id",
                new object[] { pGrupo, pEmpresa });
        }
    }
}
