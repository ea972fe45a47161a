/*
 * Repository for exportacaodocumento_destino_horario_status_parametro rows; all operations are
 * inherited from RepositorioBase, and its three constructors only choose between a shared context,
 * a log callback or neither.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class exportacaodocumento_destino_horario_status_parametroRepositorio : RepositorioBase<exportacaodocumento_destino_horario_status_parametro>
    {
        public exportacaodocumento_destino_horario_status_parametroRepositorio() { }
        public exportacaodocumento_destino_horario_status_parametroRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public exportacaodocumento_destino_horario_status_parametroRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
