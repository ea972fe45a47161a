/*
 * Repository for cadastro_vinculo_parametrotipodocumento with only the inherited reads and queued
 * writes. Its table and keys come from the entity's attributes, and its constructors choose an
 * owned, shared or logging context.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class cadastro_vinculo_parametrotipodocumentoRepositorio : RepositorioBase<cadastro_vinculo_parametrotipodocumento>
    {
        public cadastro_vinculo_parametrotipodocumentoRepositorio() { }
        public cadastro_vinculo_parametrotipodocumentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public cadastro_vinculo_parametrotipodocumentoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
