/*
 * Repository for reinf_declaracao rows with one raw-SQL query that lists declarations waiting on a
 * transmission result. Its constructors let it share a BancoContexto or take a log callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class reinf_declaracaoRepositorio : RepositorioBase<reinf_declaracao>
    {
        public reinf_declaracaoRepositorio() { }
        public reinf_declaracaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public reinf_declaracaoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Declarações com o fechamento transmitido aguardando retorno, com menos de 3 tentativas (grupo/empresa 0 = todos).</summary>
        public IEnumerable<reinf_declaracao> BuscarDeclaracaoPendenteFechamento(int pGrupo, int pEmpresa)
        {
            // Zero disables the matching filter, so (0, 0) returns every grupo and empresa, while
            // (5, 0) returns all empresas of grupo 5. A null qtdtentativatransmissao is excluded
            // because the comparison yields null.
            return Contexto.Consultar<reinf_declaracao>("SELECT * FROM public.reinf_declaracao WHERE situacao = 2 AND qtdtentativatransmissao < 3 " +
                "AND (@p0 = 0 OR grupo = @p0) AND (@p1 = 0 OR empresa = @p1) ORDER BY grupo, empresa, idreinfdeclaracao", new object[] { pGrupo, pEmpresa });
        }
    }
}
