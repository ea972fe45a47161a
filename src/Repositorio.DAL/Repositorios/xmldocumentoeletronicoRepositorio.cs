using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class xmldocumentoeletronicoRepositorio : RepositorioBase<xmldocumentoeletronico>
    {
        public xmldocumentoeletronicoRepositorio() { }
        public xmldocumentoeletronicoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public xmldocumentoeletronicoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
