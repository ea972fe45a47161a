/*
 * Repository for tipodocumento with only inherited RepositorioBase behaviour; constructors forward
 * an optional context or log action to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class tipodocumentoRepositorio : RepositorioBase<tipodocumento>
    {
        public tipodocumentoRepositorio() { }
        public tipodocumentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public tipodocumentoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
