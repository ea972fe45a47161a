/*
 * Repository for filadespesaoperacional rows with no queries of its own; its three constructors
 * hand a context, a log callback or nothing to RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class filadespesaoperacionalRepositorio : RepositorioBase<filadespesaoperacional>
    {
        public filadespesaoperacionalRepositorio() { }
        public filadespesaoperacionalRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public filadespesaoperacionalRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
