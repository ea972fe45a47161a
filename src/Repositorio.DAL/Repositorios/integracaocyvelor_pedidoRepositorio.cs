/*
 * Repository for integracaocyvelor_pedido rows with no queries of its own; its constructors hand a
 * shared context, a log callback or nothing to RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class integracaocyvelor_pedidoRepositorio : RepositorioBase<integracaocyvelor_pedido>
    {
        public integracaocyvelor_pedidoRepositorio() { }
        public integracaocyvelor_pedidoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public integracaocyvelor_pedidoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
