/*
 * Calls the database function fnc_redespachocontratado_email_pendente through FuncaoBase.Consultar
 * and maps each result column to the property of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class Fnc_redespachocontratado_email_pendente : FuncaoBase
    {
        public Fnc_redespachocontratado_email_pendente() { }
        public Fnc_redespachocontratado_email_pendente(BancoContexto pContexto) : base(pContexto) { }
        public Fnc_redespachocontratado_email_pendente(Action<string> pLog) : base(pLog) { }

        public List<fnc_redespachocontratado_email_pendente> Executar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, DateTime pDataInicial)
        {
            return Consultar<fnc_redespachocontratado_email_pendente>("fnc_redespachocontratado_email_pendente", pGrupo, pEmpresa, pFilial, pUnidade, pDataInicial);
        }
    }
}
