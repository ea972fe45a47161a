/*
 * Repository for exportacaoarquivo_parametro rows; it adds nothing to RepositorioBase besides
 * constructors that take a context, a log callback or nothing.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class exportacaoarquivo_parametroRepositorio : RepositorioBase<exportacaoarquivo_parametro>
    {
        public exportacaoarquivo_parametroRepositorio() { }
        public exportacaoarquivo_parametroRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public exportacaoarquivo_parametroRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
