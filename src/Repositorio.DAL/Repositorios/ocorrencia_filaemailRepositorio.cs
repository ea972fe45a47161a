/*
 * Repository for ocorrencia_filaemail rows that adds nothing to RepositorioBase. Its constructors
 * either take a shared BancoContexto or a log callback and pass it to the base, or rely on the
 * base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class ocorrencia_filaemailRepositorio : RepositorioBase<ocorrencia_filaemail>
    {
        public ocorrencia_filaemailRepositorio() { }
        public ocorrencia_filaemailRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public ocorrencia_filaemailRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
