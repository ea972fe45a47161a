using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_avaproc_filaemailFuncao : FuncaoBase
    {
        public fnc_avaproc_filaemailFuncao() { }
        public fnc_avaproc_filaemailFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_avaproc_filaemailFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Documentos do tipo com e-mail (ou cópia do PDF) pendente para a finalidade, incluídos desde a data; quantidade 0 = todos.</summary>
        public List<fnc_avaproc_filaemail> Executar(int pTipoDocumento, DateTime pDataInicial, int pFinalidade, int pQuantidade)
        {
            return Consultar<fnc_avaproc_filaemail>("fnc_avaproc_filaemail", pTipoDocumento, pDataInicial, pFinalidade, pQuantidade);
        }
    }
}
