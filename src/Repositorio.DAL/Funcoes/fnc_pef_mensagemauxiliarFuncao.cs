using System;
using Repositorio.DAL.Contexto;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_pef_mensagemauxiliarFuncao : FuncaoBase
    {
        public fnc_pef_mensagemauxiliarFuncao() { }
        public fnc_pef_mensagemauxiliarFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_pef_mensagemauxiliarFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Mensagem do retorno da administradora de PEF, com o texto auxiliar do código da mensagem.</summary>
        public string Executar(int pAdministradoraPEF, string pCodigoMensagem, string pMensagemCompleta)
        {
            return Convert.ToString(Contexto.ExecutarEscalar("SELECT fnc_pef_mensagemauxiliar(@p0, @p1, @p2)", new object[] { pAdministradoraPEF, pCodigoMensagem, pMensagemCompleta }));
        }
    }
}
