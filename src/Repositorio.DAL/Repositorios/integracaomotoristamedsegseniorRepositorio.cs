/*
 * Repository for integracaomotoristamedsegsenior rows; all operations are inherited from
 * RepositorioBase, and its three constructors pass a context, a log callback or nothing.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class integracaomotoristamedsegseniorRepositorio : RepositorioBase<integracaomotoristamedsegsenior>
    {
        public integracaomotoristamedsegseniorRepositorio() { }
        public integracaomotoristamedsegseniorRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public integracaomotoristamedsegseniorRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
