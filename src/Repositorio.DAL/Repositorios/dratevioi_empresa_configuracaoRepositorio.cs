/*
 * Data access for dratevioi_empresa_configuracao rows with no queries of its own; its three
 * constructors only hand a context, a log callback or nothing to RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class dratevioi_empresa_configuracaoRepositorio : RepositorioBase<dratevioi_empresa_configuracao>
    {
        public dratevioi_empresa_configuracaoRepositorio() { }
        public dratevioi_empresa_configuracaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public dratevioi_empresa_configuracaoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
