/*
 * Typed repository for blob_empresa entities. It declares only the three constructors, each
 * passing its argument to RepositorioBase, which provides all other behaviour.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class blob_empresaRepositorio : RepositorioBase<blob_empresa>
    {
        public blob_empresaRepositorio() { }
        public blob_empresaRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public blob_empresaRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
