/*
 * Repository for preexportacaoarquivo_composicao rows with no extra queries. Its constructors
 * either take a shared BancoContexto or a log callback and pass it to the base, or rely on the
 * base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class preexportacaoarquivo_composicaoRepositorio : RepositorioBase<preexportacaoarquivo_composicao>
    {
        public preexportacaoarquivo_composicaoRepositorio() { }
        public preexportacaoarquivo_composicaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public preexportacaoarquivo_composicaoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
