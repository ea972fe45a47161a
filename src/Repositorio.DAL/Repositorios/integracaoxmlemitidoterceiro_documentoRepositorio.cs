/*
 * Repository for integracaoxmlemitidoterceiro_documento rows with no methods of its own; passing a
 * BancoContexto lets it share a context with other repositories.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class integracaoxmlemitidoterceiro_documentoRepositorio : RepositorioBase<integracaoxmlemitidoterceiro_documento>
    {
        public integracaoxmlemitidoterceiro_documentoRepositorio() { }
        public integracaoxmlemitidoterceiro_documentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public integracaoxmlemitidoterceiro_documentoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
