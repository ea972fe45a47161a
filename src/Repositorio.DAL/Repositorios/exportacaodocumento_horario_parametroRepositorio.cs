/*
 * Repository for exportacaodocumento_horario_parametro rows with no methods of its own; passing in
 * a BancoContexto lets it work on the same context as other repositories.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class exportacaodocumento_horario_parametroRepositorio : RepositorioBase<exportacaodocumento_horario_parametro>
    {
        public exportacaodocumento_horario_parametroRepositorio() { }
        public exportacaodocumento_horario_parametroRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public exportacaodocumento_horario_parametroRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
