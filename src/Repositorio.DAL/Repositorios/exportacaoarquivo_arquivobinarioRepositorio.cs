/*
 * Repository for exportacaoarquivo_arquivobinario rows; exportacaoarquivoRepositorio builds it on
 * its own context to store e-mail attachments.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class exportacaoarquivo_arquivobinarioRepositorio : RepositorioBase<exportacaoarquivo_arquivobinario>
    {
        public exportacaoarquivo_arquivobinarioRepositorio() { }
        public exportacaoarquivo_arquivobinarioRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public exportacaoarquivo_arquivobinarioRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
