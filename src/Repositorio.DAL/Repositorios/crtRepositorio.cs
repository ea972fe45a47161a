/*
 * Typed repository for crt entities. It adds no methods, so all behaviour comes from
 * RepositorioBase, and each constructor forwards its argument.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class crtRepositorio : RepositorioBase<crt>
    {
        public crtRepositorio() { }
        public crtRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public crtRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
