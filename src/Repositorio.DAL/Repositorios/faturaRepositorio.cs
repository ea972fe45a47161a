/*
 * Repository for fatura rows, adding only constructors that forward a context or a log callback to
 * RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class faturaRepositorio : RepositorioBase<fatura>
    {
        public faturaRepositorio() { }
        public faturaRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public faturaRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
