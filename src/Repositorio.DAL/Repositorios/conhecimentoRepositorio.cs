using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class conhecimentoRepositorio : RepositorioBase<conhecimento>
    {
        public conhecimentoRepositorio() { }
        public conhecimentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public conhecimentoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
