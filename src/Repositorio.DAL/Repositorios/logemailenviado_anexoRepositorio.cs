/*
 * Repository for logemailenviado_anexo rows with no extra queries. Its constructors either take a
 * shared BancoContexto or a log callback and pass it to the base, or rely on the base's default.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class logemailenviado_anexoRepositorio : RepositorioBase<logemailenviado_anexo>
    {
        public logemailenviado_anexoRepositorio() { }
        public logemailenviado_anexoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public logemailenviado_anexoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
