using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class documentoeletronicolote_documentoRepositorio : RepositorioBase<documentoeletronicolote_documento>
    {
        public documentoeletronicolote_documentoRepositorio() { }
        public documentoeletronicolote_documentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public documentoeletronicolote_documentoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
