/*
 * Sends the company keys, an XML text and an environment type to the database function
 * fnc_manifestacaodestinatario_incluir through the inherited Consultar, and returns one typed row.
 */
using System;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_manifestacaodestinatario_incluirFuncao : FuncaoBase
    {
        public fnc_manifestacaodestinatario_incluirFuncao() { }
        public fnc_manifestacaodestinatario_incluirFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_manifestacaodestinatario_incluirFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Inclui a manifestação do destinatário a partir do resumo da NF-e (resNFe).</summary>
        public fnc_manifestacaodestinatario_incluir Executar(int pGrupo, int pEmpresa, int pFilial, string pXml, int pTpAmb)
        {
            // The XML goes in as a string argument and is not parsed here. Only the first returned
            // row is kept, and when there are no rows the result is the type's default, which is
            // null for a class.
            return Consultar<fnc_manifestacaodestinatario_incluir>("fnc_manifestacaodestinatario_incluir", pGrupo, pEmpresa, pFilial, pXml, pTpAmb).FirstOrDefault();
        }
    }
}
