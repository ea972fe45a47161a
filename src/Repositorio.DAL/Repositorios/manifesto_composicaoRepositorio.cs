/*
 * Repository for manifesto_composicao rows that adds nothing to RepositorioBase. Its constructors
 * either take a shared BancoContexto or a log callback and pass it to the base, or rely on the
 * base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class manifesto_composicaoRepositorio : RepositorioBase<manifesto_composicao>
    {
        public manifesto_composicaoRepositorio() { }
        public manifesto_composicaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public manifesto_composicaoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
