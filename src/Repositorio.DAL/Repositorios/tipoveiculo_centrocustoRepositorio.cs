/*
 * Exposes RepositorioBase data access for tipoveiculo_centrocusto rows; the parameterless,
 * BancoContexto and Action<string> constructors each just call the matching base constructor.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class tipoveiculo_centrocustoRepositorio : RepositorioBase<tipoveiculo_centrocusto>
    {
        public tipoveiculo_centrocustoRepositorio() { }
        public tipoveiculo_centrocustoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public tipoveiculo_centrocustoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
