/*
 * RepositorioBase specialised for unidade with no members of its own; constructors pass an
 * optional BancoContexto or log callback through.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class unidadeRepositorio : RepositorioBase<unidade>
    {
        public unidadeRepositorio() { }
        public unidadeRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public unidadeRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
