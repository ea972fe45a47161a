using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Repositorio.Util
{
    /// <summary>Cliente do servidor de impressão do sistema (DratevioIWS, em aboutjetclass.urlwsimpressao).</summary>
    public class DratevioIWS
    {
        public class retornoWSDratevioIWS
        {
            public bool erro { get; set; }
            public string mensagem { get; set; }
        }

        /// <summary>Pede ao servidor (POST &lt;url&gt;SincronizarArmazenamento/&lt;id&gt;) que sincronize o item pID do armazenamento; a resposta é {erro, mensagem} em JSON.</summary>
        public Task<retornoWSDratevioIWS> WebServiceDratevioIWS(long pID, string pUrlWS)
        {
            return Task.Run(() =>
            {
                var retorno = new RestCliente(pUrlWS, HttpVerb.POST, "application/json", "SincronizarArmazenamento/" + pID) { postDados = "" }.MakeRequest();
                if (retorno.situacao != SituacaoRetorno.Sucesso)
                    return new retornoWSDratevioIWS { erro = true, mensagem = retorno.descricaoRetorno };
                return JsonConvert.DeserializeObject<retornoWSDratevioIWS>(retorno.descricaoRetorno);
            });
        }
    }
}
