/*
 * Repository for planoconta_habilitado_centrocusto rows with no extra queries. Its constructors
 * either take a shared BancoContexto or a log callback and pass it to the base, or rely on the
 * base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class planoconta_habilitado_centrocustoRepositorio : RepositorioBase<planoconta_habilitado_centrocusto>
    {
        public planoconta_habilitado_centrocustoRepositorio() { }
        public planoconta_habilitado_centrocustoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public planoconta_habilitado_centrocustoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
