/*
 * Repository for manifestoeletronico_composicao rows with no extra queries. Its constructors
 * either take a shared BancoContexto or a log callback and pass it to the base, or rely on the
 * base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class manifestoeletronico_composicaoRepositorio : RepositorioBase<manifestoeletronico_composicao>
    {
        public manifestoeletronico_composicaoRepositorio() { }
        public manifestoeletronico_composicaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public manifestoeletronico_composicaoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
