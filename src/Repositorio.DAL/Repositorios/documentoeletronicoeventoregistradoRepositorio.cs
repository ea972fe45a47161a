using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class documentoeletronicoeventoregistradoRepositorio : RepositorioBase<documentoeletronicoeventoregistrado>
    {
        public documentoeletronicoeventoregistradoRepositorio() { }
        public documentoeletronicoeventoregistradoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public documentoeletronicoeventoregistradoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
