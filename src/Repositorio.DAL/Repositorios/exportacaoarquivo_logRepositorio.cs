/*
 * Repository for exportacaoarquivo_log rows that relies entirely on RepositorioBase and its three
 * pass-through constructors.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class exportacaoarquivo_logRepositorio : RepositorioBase<exportacaoarquivo_log>
    {
        public exportacaoarquivo_logRepositorio() { }
        public exportacaoarquivo_logRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public exportacaoarquivo_logRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
