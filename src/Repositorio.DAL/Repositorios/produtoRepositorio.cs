/*
 * Repository for produto rows that adds nothing to RepositorioBase. Its constructors take a
 * BancoContexto or a log callback, or rely on the base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class produtoRepositorio : RepositorioBase<produto>
    {
        public produtoRepositorio() { }
        public produtoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public produtoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
