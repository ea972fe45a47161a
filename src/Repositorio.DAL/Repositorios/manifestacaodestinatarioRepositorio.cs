using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class manifestacaodestinatarioRepositorio : RepositorioBase<manifestacaodestinatario>
    {
        public manifestacaodestinatarioRepositorio() { }
        public manifestacaodestinatarioRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public manifestacaodestinatarioRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
