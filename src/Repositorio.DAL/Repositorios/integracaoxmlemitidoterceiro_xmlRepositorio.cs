/*
 * Repository for integracaoxmlemitidoterceiro_xml rows; everything comes from RepositorioBase,
 * built from a shared context, a log callback or nothing.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class integracaoxmlemitidoterceiro_xmlRepositorio : RepositorioBase<integracaoxmlemitidoterceiro_xml>
    {
        public integracaoxmlemitidoterceiro_xmlRepositorio() { }
        public integracaoxmlemitidoterceiro_xmlRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public integracaoxmlemitidoterceiro_xmlRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
