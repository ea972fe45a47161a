/*
 * Repository for filial rows that inherits everything from RepositorioBase through three
 * pass-through constructors.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class filialRepositorio : RepositorioBase<filial>
    {
        public filialRepositorio() { }
        public filialRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public filialRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
