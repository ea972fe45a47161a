using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class exportacaoarquivoRepositorio : RepositorioBase<exportacaoarquivo>
    {
        public exportacaoarquivoRepositorio() { }
        public exportacaoarquivoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public exportacaoarquivoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
