using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class notafiscalsaidaRepositorio : RepositorioBase<notafiscalsaida>
    {
        public notafiscalsaidaRepositorio() { }
        public notafiscalsaidaRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public notafiscalsaidaRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
