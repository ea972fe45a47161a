// Substituto do EDIWS PEF (DrateVio/EDIWS/PEF.asmx, SOAP, namespace "http://www.ediws.example/ediws"), que registra os contratos de
// frete (pagamento eletrônico de frete) na administradora de PEF. Não fala com administradora alguma: grava no banco o que o EDIWS
// gravaria. O envio dá ao contrato aguardando transmissão (situacao 5) com contratado e valor de frete o seu CIOT (situacao 1,
// numerociot); o cancelamento cancela o contrato transmitido e não encerrado (situacao 3); o encerramento encerra o contrato
// transmitido, não cancelado e ainda não encerrado (dtencerramento). Cada recusa traz o código da mensagem da administradora (administradorapef_mensagem).
// A consulta do valor do vale-pedágio calcula o valor do trajeto e da categoria do veículo recebidos (3,50 por eixo em cada praça).
using System;
using System.Web.Services;
using System.Xml.Serialization;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.ediws.example/ediws")]
    public class PEF : WebService
    {
        public enum SituacaoEnvio { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2 }
        public class RetornoWSDrateVio { public SituacaoEnvio SituacaoEnvio; public int CodigoMensagemAdministradora; public string MensagemCompleta; }
        public class RetornoWSRoterizacao { public string CodigoMensagemAdministradora; public string PedagioValor; public string MensagemCompleta; }

        private const string Chave = " WHERE grupo = @p0 AND empresa = @p1 AND sequencia = @p2";

        [WebMethod]
        public RetornoWSDrateVio EnviarContratoFrete(int pGrupo, int pEmpresa, long pSequencia)
        {
            var pef = DrateVioVirtual2.Consultar("SELECT situacao, cnpjcpfcontratado, valorfrete FROM pagamentoeletronicofrete" + Chave, pGrupo, pEmpresa, pSequencia);
            if (pef.Count == 0)
                return Recusa(1, "Contrato de frete " + pSequencia + " não encontrado.");
            if (Convert.ToInt32(pef[0][0]) != 5)
                return Recusa(2, "Contrato de frete " + pSequencia + " não está aguardando transmissão.");
            if (string.IsNullOrEmpty(pef[0][1] as string))
                return Recusa(3, "Contratado do frete não informado.");
            if (Convert.ToDecimal(pef[0][2]) <= 0)
                return Recusa(4, "O valor do frete deve ser maior que zero.");
            string ciot = DrateVioVirtual2.Consultar("SELECT lpad(fnc_sequence('public.pagamentoeletronicofrete_ciot')::text, 12, '0')")[0][0].ToString();
            Banco.Executar("UPDATE pagamentoeletronicofrete SET situacao = 1, numerociot = @p3" + Chave, pGrupo, pEmpresa, pSequencia, ciot);
            return new RetornoWSDrateVio { SituacaoEnvio = SituacaoEnvio.Item1, MensagemCompleta = "Contrato de frete " + pSequencia + " registrado, CIOT " + ciot + "." };
        }

        [WebMethod]
        public RetornoWSDrateVio CancelarContratoFrete(int pGrupo, int pEmpresa, long pSequencia, string pJustificativa)
        {
            var pef = DrateVioVirtual2.Consultar("SELECT situacao, dtencerramento FROM pagamentoeletronicofrete" + Chave, pGrupo, pEmpresa, pSequencia);
            if (pef.Count == 0 || Convert.ToInt32(pef[0][0]) != 1)
                return Recusa(2, "Contrato de frete " + pSequencia + " não está transmitido.");
            if (pef[0][1] != null)
                return Recusa(5, "Contrato de frete " + pSequencia + " encerrado não pode ser cancelado.");
            Banco.Executar("UPDATE pagamentoeletronicofrete SET situacao = 3" + Chave, pGrupo, pEmpresa, pSequencia);
            return new RetornoWSDrateVio { SituacaoEnvio = SituacaoEnvio.Item1, MensagemCompleta = "Contrato de frete " + pSequencia + " cancelado: " + pJustificativa };
        }

        [WebMethod]
        public RetornoWSDrateVio EncerrarContratoFrete(int pGrupo, int pEmpresa, long pSequencia)
        {
            var pef = DrateVioVirtual2.Consultar("SELECT situacao, numerociot FROM pagamentoeletronicofrete" + Chave, pGrupo, pEmpresa, pSequencia);
            if (pef.Count == 0 || Convert.ToInt32(pef[0][0]) == 3)
                return Recusa(6, "Contrato de frete " + pSequencia + " cancelado ou não encontrado não pode ser encerrado.");
            if (Convert.ToInt32(pef[0][0]) != 1)
                return Recusa(2, "Contrato de frete " + pSequencia + " não está transmitido.");
            if (Banco.Executar("UPDATE pagamentoeletronicofrete SET dtencerramento = now()" + Chave + " AND dtencerramento IS NULL", pGrupo, pEmpresa, pSequencia) == 0)
                return Recusa(7, "Contrato de frete " + pSequencia + " já encerrado.");
            return new RetornoWSDrateVio { SituacaoEnvio = SituacaoEnvio.Item1, MensagemCompleta = "Contrato de frete " + pSequencia + " (CIOT " + pef[0][1] + ") encerrado." };
        }

        /// <summary>Valor do vale-pedágio: 3,50 por eixo (a categoria) em cada praça do trajeto (trajeto % 10 + 1 praças).</summary>
        [WebMethod]
        public RetornoWSRoterizacao BuscarValorValePedagio(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pCategoriaVeiculo, int pTrajeto,
            int pTipoTransacao, string pTipoConsulta, int pCodigoAdministradora)
        {
            if (pTipoTransacao != 2 || pCategoriaVeiculo <= 0 || pCodigoAdministradora <= 0)
                return new RetornoWSRoterizacao { CodigoMensagemAdministradora = "99", MensagemCompleta = "Transação, categoria ou administradora inválida." };
            decimal valor = pCategoriaVeiculo * 3.50m * (pTrajeto % 10 + 1);
            return new RetornoWSRoterizacao { CodigoMensagemAdministradora = "0", PedagioValor = valor.ToString(System.Globalization.CultureInfo.CurrentCulture),
                MensagemCompleta = "Valor do vale-pedágio: " + valor };
        }

        private static RetornoWSDrateVio Recusa(int codigo, string mensagem)
        {
            return new RetornoWSDrateVio { SituacaoEnvio = SituacaoEnvio.Item2, CodigoMensagemAdministradora = codigo, MensagemCompleta = mensagem };
        }
    }
}
