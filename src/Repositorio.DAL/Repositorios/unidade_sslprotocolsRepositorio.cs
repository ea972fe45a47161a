/*
 * Adds nothing to RepositorioBase for unidade_sslprotocols; the three constructors hand nothing, a
 * shared BancoContexto or an Action<string> logger to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class unidade_sslprotocolsRepositorio : RepositorioBase<unidade_sslprotocols>
    {
        public unidade_sslprotocolsRepositorio() { }
        public unidade_sslprotocolsRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public unidade_sslprotocolsRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
