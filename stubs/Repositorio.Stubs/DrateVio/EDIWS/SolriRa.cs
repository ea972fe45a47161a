// Substituto do EDIWS SolriRa (DrateVio/EDIWS/SolriRa.asmx, SOAP, namespace "DrateVio"), a integração com as gerenciadoras de
// risco (monitoramento das viagens e as suas tabelas auxiliares). Substituto simples, não comanda gerenciadora alguma: responde a
// partir do pedido e grava no gerenciamento de risco o que o EDIWS gravaria. O envio encaminha a solicitação pendente (situacao 1)
// cuja gerenciadora (gerenciadorarisco) está ativa na empresa (situacao 2); a consulta da situação dá a solicitação enviada por
// aprovada (situacao 3); o cancelamento, com justificativa de ao menos 15 caracteres, grava dtcancelamento; as importações das
// tabelas auxiliares respondem se a gerenciadora está ativa na empresa.
using System;
using System.Web.Services;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "DrateVio")]
    public class SolriRa : WebService
    {
        public class RetornoWSDrateVio { public string Mensagem; }

        private const string Solicitacao = " FROM gerenciamentorisco WHERE sequencia = @p0";

        [WebMethod]
        public RetornoWSDrateVio EnviarGerenciamentoRisco(long pSequenciaGR)
        {
            var gr = DrateVioVirtual2.Consultar("SELECT situacao, grupo, empresa, gerenciadorarisco" + Solicitacao, pSequenciaGR);
            if (gr.Count == 0 || Convert.ToInt32(gr[0][0]) != 1)
                return Retorno("Solicitação de gerenciamento de risco " + pSequenciaGR + " não está pendente de envio.");
            if (!Ativa(gr[0][1], gr[0][2], gr[0][3]))
                return Retorno("Gerenciadora de risco " + gr[0][3] + " não está ativa para o grupo " + gr[0][1] + ", empresa " + gr[0][2] + ".");
            Banco.Executar("UPDATE gerenciamentorisco SET situacao = 2 WHERE sequencia = @p0", pSequenciaGR);
            return Retorno("Solicitação " + pSequenciaGR + " enviada à gerenciadora de risco " + gr[0][3] + ".");
        }

        [WebMethod]
        public RetornoWSDrateVio ConsultarStatusGerenciamentoRisco(long pSequenciaGR)
        {
            var gr = DrateVioVirtual2.Consultar("SELECT situacao, dtcancelamento" + Solicitacao, pSequenciaGR);
            if (gr.Count == 0)
                return Retorno("Solicitação de gerenciamento de risco " + pSequenciaGR + " não encontrada.");
            if (gr[0][1] != null)
                return Retorno("Situação: cancelada.");
            if (Convert.ToInt32(gr[0][0]) == 1)
                return Retorno("Situação: não enviada.");
            Banco.Executar("UPDATE gerenciamentorisco SET situacao = 3 WHERE sequencia = @p0", pSequenciaGR);
            return Retorno("Situação: aprovada.");
        }

        [WebMethod]
        public RetornoWSDrateVio CancelarGerenciamentoRisco(long pSequenciaGR, string pJustificativa)
        {
            if ((pJustificativa ?? "").Trim().Length < 15)
                return Retorno("Cancelamento recusado: a justificativa deve ter no mínimo 15 caracteres.");
            if (Banco.Executar("UPDATE gerenciamentorisco SET dtcancelamento = now() WHERE sequencia = @p0 AND dtcancelamento IS NULL", pSequenciaGR) == 0)
                return Retorno("Solicitação de gerenciamento de risco " + pSequenciaGR + " não encontrada ou já cancelada.");
            return Retorno("Solicitação de gerenciamento de risco " + pSequenciaGR + " cancelada.");
        }

        [WebMethod] public RetornoWSDrateVio ImportarPaises(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("países", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarModelos(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("modelos", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarTiposVeiculos(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("tipos de veículo", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarCores(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("cores", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarTipoCarroceria(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("tipos de carroceria", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarCidades(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("cidades", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarEmpresasRastreamento(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("empresas de rastreamento", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarEmpresasRastreamentoModelo(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("modelos de rastreador", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarUF(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("UF", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarRotas(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("rotas", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarProdutos(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("produtos", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarOrgaoEmissorRG(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("órgãos emissores de RG", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarMarcas(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("marcas", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarEstadoCivil(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("estados civis", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarTipoSituacaoResidencia(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("situações de residência", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarTipoRelacionamento(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("tipos de relacionamento", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarFiliais(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("filiais", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarPerfilSeguranca(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("perfis de segurança", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarTipoOperacao(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("tipos de operação", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarApolice(int pGrupo, int pEmpresa, int pIdGerenciadoraRisco) { return Importar("apólices", pGrupo, pEmpresa, pIdGerenciadoraRisco); }
        [WebMethod] public RetornoWSDrateVio ImportarTipoEndereco(int pGrupo, int pEmpresa, int pIdGerenciadoraRIsco) { return Importar("tipos de endereço", pGrupo, pEmpresa, pIdGerenciadoraRIsco); }

        private static RetornoWSDrateVio Importar(string tabela, int pGrupo, int pEmpresa, int pIdGerenciadoraRisco)
        {
            if (!Ativa(pGrupo, pEmpresa, pIdGerenciadoraRisco))
                return Retorno("Gerenciadora de risco " + pIdGerenciadoraRisco + " não está ativa para o grupo " + pGrupo + ", empresa " + pEmpresa + ".");
            return Retorno("Tabela de " + tabela + " da gerenciadora de risco " + pIdGerenciadoraRisco + " importada.");
        }

        private static bool Ativa(object pGrupo, object pEmpresa, object pGerenciadora)
        {
            return DrateVioVirtual2.Consultar("SELECT 1 FROM gerenciadorarisco WHERE grupo = @p0 AND empresa = @p1 AND codigo = @p2 AND ativoinativo = 1", pGrupo, pEmpresa, pGerenciadora).Count > 0;
        }

        private static RetornoWSDrateVio Retorno(string mensagem)
        {
            return new RetornoWSDrateVio { Mensagem = mensagem };
        }
    }
}
