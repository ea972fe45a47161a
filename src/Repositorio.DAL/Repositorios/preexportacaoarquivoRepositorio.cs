/*
 * Repository for preexportacaoarquivo rows with no extra queries. Its constructors either take a
 * shared BancoContexto or a log callback and pass it to the base, or rely on the base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class preexportacaoarquivoRepositorio : RepositorioBase<preexportacaoarquivo>
    {
        public preexportacaoarquivoRepositorio() { }
        public preexportacaoarquivoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public preexportacaoarquivoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
