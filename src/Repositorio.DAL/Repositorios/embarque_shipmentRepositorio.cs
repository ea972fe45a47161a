/*
 * Repository for embarque_shipment rows; all its behaviour comes from RepositorioBase, built from
 * a context, a log callback or nothing.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class embarque_shipmentRepositorio : RepositorioBase<embarque_shipment>
    {
        public embarque_shipmentRepositorio() { }
        public embarque_shipmentRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public embarque_shipmentRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
