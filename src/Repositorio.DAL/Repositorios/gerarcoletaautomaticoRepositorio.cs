/*
 * Repository for gerarcoletaautomatico rows with no queries of its own; it is built from a
 * context, a log callback or nothing.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class gerarcoletaautomaticoRepositorio : RepositorioBase<gerarcoletaautomatico>
    {
        public gerarcoletaautomaticoRepositorio() { }
        public gerarcoletaautomaticoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public gerarcoletaautomaticoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
