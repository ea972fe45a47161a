/*
 * Typed repository for cadastro_vinculo_parametro entities. It adds no methods, so all queries and
 * writes are inherited from RepositorioBase, and each constructor passes its argument to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class cadastro_vinculo_parametroRepositorio : RepositorioBase<cadastro_vinculo_parametro>
    {
        public cadastro_vinculo_parametroRepositorio() { }
        public cadastro_vinculo_parametroRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public cadastro_vinculo_parametroRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
