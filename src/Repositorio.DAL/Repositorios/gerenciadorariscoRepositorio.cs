/*
 * Repository for gerenciadorarisco rows; everything it does is inherited from RepositorioBase
 * through three pass-through constructors.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class gerenciadorariscoRepositorio : RepositorioBase<gerenciadorarisco>
    {
        public gerenciadorariscoRepositorio() { }
        public gerenciadorariscoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public gerenciadorariscoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
