/*
 * Repository for loteexportacaoedi rows that adds nothing to RepositorioBase. Its constructors
 * either take a shared BancoContexto or a log callback and pass it to the base, or rely on the
 * base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class loteexportacaoediRepositorio : RepositorioBase<loteexportacaoedi>
    {
        public loteexportacaoediRepositorio() { }
        public loteexportacaoediRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public loteexportacaoediRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
