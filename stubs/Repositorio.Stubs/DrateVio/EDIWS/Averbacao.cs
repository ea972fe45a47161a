// Substituto do EDIWS Averbacao (DrateVio/EDIWS/Averbacao.asmx, SOAP, namespace "http://www.ediws.example/ediws"), que averba o
// seguro da carga do documento na seguradora. Não fala com seguradora alguma: grava na averbação (averbacaoseguro) o que o EDIWS
// gravaria: o documento autorizado (CT-e e MDF-e com chave de acesso, NFS-e autorizada, coleta existente) é averbado (situacao 2,
// xmlretorno com o protocolo); o que não está autorizado, ou de outro tipo, fica em erro (situacao 3, xmlretorno com
// <ERRODETALHE><CODIGO>).
using System;
using System.Web.Services;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.ediws.example/ediws")]
    public class Averbacao : WebService
    {
        public class RetornoWSDrateVio { public bool sucesso; public string mensagem; }

        [WebMethod]
        public RetornoWSDrateVio AverbarDocumento(string pChaveAcesso, int pGrupo, int pEmpresa, long pSequencia)
        {
            if (!DrateVioVirtual2.ChaveValida(pChaveAcesso, pGrupo, pEmpresa))
                return new RetornoWSDrateVio { mensagem = "Chave de acesso do webservice inválida para o grupo " + pGrupo + ", empresa " + pEmpresa + "." };
            var averbacao = DrateVioVirtual2.Consultar("SELECT tipodocumento, filialdocumento, unidadedocumento, diferenciadornumerodocumento, seriedocumento, numerodocumento, situacao " +
                "FROM averbacaoseguro WHERE grupo = @p0 AND empresa = @p1 AND sequencia = @p2", pGrupo, pEmpresa, pSequencia);
            if (averbacao.Count == 0)
                return new RetornoWSDrateVio { mensagem = "Averbação " + pSequencia + " não encontrada." };
            if (Convert.ToInt32(averbacao[0][6]) == 2)
                return new RetornoWSDrateVio { mensagem = "Averbação " + pSequencia + " já averbada." };

            string documento;
            switch (Convert.ToInt32(averbacao[0][0]))
            {
                case 6: documento = "SELECT chaveacessocte FROM conhecimento"; break;
                case 10: documento = "SELECT CASE WHEN situacaonfse = 3 THEN 'NFS-e ' || numero END FROM notafiscalservico"; break;
                case 27: documento = "SELECT 'coleta ' || numero FROM coleta"; break;
                case 142: documento = "SELECT chaveacessomdfe FROM manifestoeletronico"; break;
                default: return Gravar(pGrupo, pEmpresa, pSequencia, false, "902", "Tipo de documento " + averbacao[0][0] + " não averbável.");
            }
            var autorizado = DrateVioVirtual2.Consultar(documento + " WHERE grupo = @p0 AND empresa = @p1 AND filial = @p2 AND unidade = @p3 AND diferenciadornumero = @p4 " +
                "AND serie = @p5 AND numero = @p6", pGrupo, pEmpresa, averbacao[0][1], averbacao[0][2], averbacao[0][3], averbacao[0][4], Convert.ToInt32(averbacao[0][5]));
            if (autorizado.Count == 0 || autorizado[0][0] == null)
                return Gravar(pGrupo, pEmpresa, pSequencia, false, "901", "Documento " + averbacao[0][5] + " série " + averbacao[0][4] + " não autorizado.");
            string protocolo = DrateVioVirtual2.Consultar("SELECT lpad(fnc_sequence('public.averbacaoseguro_protocolo')::text, 15, '0')")[0][0].ToString();
            return Gravar(pGrupo, pEmpresa, pSequencia, true, protocolo, "Documento " + autorizado[0][0] + " averbado.");
        }

        /// <summary>Grava o resultado na averbação: averbada com o protocolo, ou em erro com o código.</summary>
        private static RetornoWSDrateVio Gravar(int pGrupo, int pEmpresa, long pSequencia, bool sucesso, string codigo, string descricao)
        {
            string xml = sucesso ? "<retorno><PROTOCOLO>" + codigo + "</PROTOCOLO><DESCRICAO>" + descricao + "</DESCRICAO></retorno>"
                                 : "<retorno><ERRODETALHE><CODIGO>" + codigo + "</CODIGO><DESCRICAO>" + descricao + "</DESCRICAO></ERRODETALHE></retorno>";
            Banco.Executar("UPDATE averbacaoseguro SET situacao = @p3, xmlretorno = @p4 WHERE grupo = @p0 AND empresa = @p1 AND sequencia = @p2",
                pGrupo, pEmpresa, pSequencia, sucesso ? 2 : 3, xml);
            return new RetornoWSDrateVio { sucesso = sucesso, mensagem = (sucesso ? "Protocolo " : "Erro ") + codigo + ": " + descricao };
        }
    }
}
