/*
 * Repository for unidade_parametro rows that relies entirely on RepositorioBase; its constructors
 * forward a BancoContexto or log action to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class unidade_parametroRepositorio : RepositorioBase<unidade_parametro>
    {
        public unidade_parametroRepositorio() { }
        public unidade_parametroRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public unidade_parametroRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
