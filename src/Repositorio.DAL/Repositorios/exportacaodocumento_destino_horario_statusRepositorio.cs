/*
 * Repository for exportacaodocumento_destino_horario_status rows with no queries of its own; its
 * constructors forward a shared BancoContexto or an Action<string> log to RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class exportacaodocumento_destino_horario_statusRepositorio : RepositorioBase<exportacaodocumento_destino_horario_status>
    {
        public exportacaodocumento_destino_horario_statusRepositorio() { }
        public exportacaodocumento_destino_horario_statusRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public exportacaodocumento_destino_horario_statusRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
