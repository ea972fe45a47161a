/*
 * Repository for veiculo with no members of its own; constructors forward nothing, a
 * BancoContexto, or an Action<string> log to RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class veiculoRepositorio : RepositorioBase<veiculo>
    {
        public veiculoRepositorio() { }
        public veiculoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public veiculoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
