/*
 * Repository for preexportacaoarquivo_composicao_arquivo rows with no extra queries. Its
 * constructors either take a shared BancoContexto or a log callback and pass it to the base, or
 * rely on the base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class preexportacaoarquivo_composicao_arquivoRepositorio : RepositorioBase<preexportacaoarquivo_composicao_arquivo>
    {
        public preexportacaoarquivo_composicao_arquivoRepositorio() { }
        public preexportacaoarquivo_composicao_arquivoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public preexportacaoarquivo_composicao_arquivoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
