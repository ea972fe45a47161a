using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class notafiscalservicoRepositorio : RepositorioBase<notafiscalservico>
    {
        public notafiscalservicoRepositorio() { }
        public notafiscalservicoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public notafiscalservicoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
