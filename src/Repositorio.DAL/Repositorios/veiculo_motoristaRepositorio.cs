/*
 * Repository for veiculo_motorista rows that adds one lookup returning the motorista value found
 * by grupo, empresa and placa.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class veiculo_motoristaRepositorio : RepositorioBase<veiculo_motorista>
    {
        public veiculo_motoristaRepositorio() { }
        public veiculo_motoristaRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public veiculo_motoristaRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// Builds a repository on the transaction's context and calls Find with grupo, empresa and
        /// placa; a null from Find yields null, not an exception.
        /// </summary>
        public string buscaMotorista(Transacao pTransacao, int pGrupo, int pEmpresa, string pPlaca)
        {
            return new veiculo_motoristaRepositorio(pTransacao.getContext()).Find(pGrupo, pEmpresa, pPlaca)?.motorista;
        }
    }
}
