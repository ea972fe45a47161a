/*
 * Repository for logemailenviado rows that adds nothing to RepositorioBase. Its constructors
 * either take a shared BancoContexto or a log callback and pass it to the base, or rely on the
 * base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class logemailenviadoRepositorio : RepositorioBase<logemailenviado>
    {
        public logemailenviadoRepositorio() { }
        public logemailenviadoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public logemailenviadoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
