/*
 * Calls the database function fnc_notafiscalsaida_importarxml_gerarnfs, whose name differs from
 * this class's name, through the inherited Consultar. It passes the company keys, the issuing
 * user, the access key and the configuration id, and returns one typed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_integracaoxmlemitidoterceiro : FuncaoBase
    {
        public fnc_integracaoxmlemitidoterceiro() { }
        public fnc_integracaoxmlemitidoterceiro(BancoContexto pContexto) : base(pContexto) { }
        public fnc_integracaoxmlemitidoterceiro(Action<string> pLog) : base(pLog) { }

        /// <summary>Gera a nota fiscal de saída do XML importado de chave informada (fnc_notafiscalsaida_importarxml_gerarnfs).</summary>
        public fnc_notafiscalsaida_importarxml_gerarnfs Executar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pUsuarioEmissor, string pChaveAcesso, int pIdConfiguracao)
        {
            // The seven values fill the function's parameters by position. FirstOrDefault keeps
            // only the first row, and with no rows the caller receives the type's default, which
            // is null for a class.
            return Consultar<fnc_notafiscalsaida_importarxml_gerarnfs>("fnc_notafiscalsaida_importarxml_gerarnfs", pGrupo, pEmpresa, pFilial, pUnidade, pUsuarioEmissor, pChaveAcesso, pIdConfiguracao).FirstOrDefault();
        }
    }
}
