/*
 * Repository for filaexecucaoscript_log rows that relies on RepositorioBase, with three
 * constructors passing a context, a log callback or nothing.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class filaexecucaoscript_logRepositorio : RepositorioBase<filaexecucaoscript_log>
    {
        public filaexecucaoscript_logRepositorio() { }
        public filaexecucaoscript_logRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public filaexecucaoscript_logRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
