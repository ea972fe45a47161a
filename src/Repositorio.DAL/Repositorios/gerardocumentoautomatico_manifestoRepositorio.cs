/*
 * Repository for gerardocumentoautomatico_manifesto rows; everything is inherited from
 * RepositorioBase, built from a shared context, a log callback or nothing.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class gerardocumentoautomatico_manifestoRepositorio : RepositorioBase<gerardocumentoautomatico_manifesto>
    {
        public gerardocumentoautomatico_manifestoRepositorio() { }
        public gerardocumentoautomatico_manifestoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public gerardocumentoautomatico_manifestoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
