/*
 * Repository for empresa rows, adding nothing to RepositorioBase beyond constructors that pass a
 * context or log callback through.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class empresaRepositorio : RepositorioBase<empresa>
    {
        public empresaRepositorio() { }
        public empresaRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public empresaRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
