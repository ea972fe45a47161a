using System;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class conhecimentoRepositorio : RepositorioBase<conhecimento>
    {
        public conhecimentoRepositorio() { }
        public conhecimentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public conhecimentoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>CT-e (não cancelado) que subcontrata o CT-e do contratante de chave informada.</summary>
        public conhecimento BuscarCTeSubContratacao(string pChaveAcessoCTeContratante)
        {
            return Get(x => x.chaveacessoctesubcontratacao == pChaveAcessoCTeContratante && x.dtcancelamento == null && !string.IsNullOrEmpty(x.chaveacessocte)).FirstOrDefault();
        }
    }
}
