/*
 * Repository for ocorrencia_filaemail_arquivobinario rows with no extra queries. Its constructors
 * either take a shared BancoContexto or a log callback and pass it to the base, or rely on the
 * base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class ocorrencia_filaemail_arquivobinarioRepositorio : RepositorioBase<ocorrencia_filaemail_arquivobinario>
    {
        public ocorrencia_filaemail_arquivobinarioRepositorio() { }
        public ocorrencia_filaemail_arquivobinarioRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public ocorrencia_filaemail_arquivobinarioRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
