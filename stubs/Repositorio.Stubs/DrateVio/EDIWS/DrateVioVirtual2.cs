// Substituto do EDIWS DrateVioVirtual2 (DrateVio/EDIWS/DrateVioVirtual2.asmx, SOAP, namespace "http://www.ediws.example/ediws"),
// o middleware que transmite à sefaz os lotes de CT-e, NF-e e MDF-e e os eventos. Não fala com a sefaz: grava no banco o que o
// EDIWS gravaria. O envio marca o lote transmitido com um número de recibo (lote de eventos, tipodocumento 143: os eventos
// processados); o retorno autoriza os documentos do lote, cada um com uma chave de acesso, e o documento de origem (CT-e, NF-e,
// MDF-e); a consulta responde a situação do documento pela chave de acesso.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services;
using System.Xml;
using System.Xml.Serialization;
using Npgsql;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.ediws.example/ediws")]
    public class DrateVioVirtual2 : WebService
    {
        public enum SituacaoProcessamento { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3 }
        public class RetornoDrateVioVirtual2 { public string Mensagem; public SituacaoProcessamento SituacaoProcessamento; }

        [WebMethod]
        public RetornoDrateVioVirtual2 EnviarLoteDocumentoEletronicoLote(string pChaveAcesso, int pGrupo, int pEmpresa, string pUF, int pTipoDocumento, long pNumeroLote)
        {
            if (!ChaveValida(pChaveAcesso, pGrupo, pEmpresa))
                return Retorno(SituacaoProcessamento.Item2, "Chave de acesso do webservice inválida para o grupo " + pGrupo + ", empresa " + pEmpresa + ".");
            var lote = new object[] { pGrupo, pEmpresa, pUF, pTipoDocumento, pNumeroLote };
            if (Consultar("SELECT 1 FROM documentoeletronicolote WHERE grupo = @p0 AND empresa = @p1 AND uf = @p2 AND tipodocumento = @p3 AND numerolote = @p4", lote).Count == 0)
                return Retorno(SituacaoProcessamento.Item2, "Lote " + pNumeroLote + " não encontrado.");

            if (pTipoDocumento == 143)
            {
                int eventos = Banco.Executar("UPDATE documentoeletronicoeventoregistrado SET situacaoevento = 3, descricaostatusresposta = 'Evento registrado e vinculado ao documento.' " +
                    "WHERE grupodocumento = @p0 AND empresadocumento = @p1 AND ufemissordocumento = @p2 AND numerolote = @p3", pGrupo, pEmpresa, pUF, pNumeroLote);
                if (eventos == 0)
                    return Retorno(SituacaoProcessamento.Item2, "Lote de eventos " + pNumeroLote + " sem eventos.");
                Banco.Executar("UPDATE documentoeletronicolote SET situacao = 3, dtenvio = now() WHERE grupo = @p0 AND empresa = @p1 AND uf = @p2 AND tipodocumento = 143 AND numerolote = @p3",
                    pGrupo, pEmpresa, pUF, pNumeroLote);
                return Retorno(SituacaoProcessamento.Item1, eventos + " evento(s) registrado(s).");
            }

            if (Consultar("SELECT 1 FROM documentoeletronicolote_documento WHERE grupo = @p0 AND empresa = @p1 AND uf = @p2 AND tipodocumento = @p3 AND numerolote = @p4", lote).Count == 0)
                return Retorno(SituacaoProcessamento.Item2, "Lote " + pNumeroLote + " sem documentos.");

            long recibo = Convert.ToInt64(Consultar("SELECT fnc_sequence('public.documentoeletronicolote_recibo')")[0][0]);
            Banco.Executar("UPDATE documentoeletronicolote SET situacao = 2, dtenvio = now(), numeroreciboentrega = @p5 " +
                "WHERE grupo = @p0 AND empresa = @p1 AND uf = @p2 AND tipodocumento = @p3 AND numerolote = @p4", pGrupo, pEmpresa, pUF, pTipoDocumento, pNumeroLote, recibo);
            Banco.Executar("UPDATE documentoeletronicolote_documento SET situacao = 2 WHERE grupo = @p0 AND empresa = @p1 AND uf = @p2 AND tipodocumento = @p3 AND numerolote = @p4 AND situacao = 1",
                pGrupo, pEmpresa, pUF, pTipoDocumento, pNumeroLote);
            return Retorno(SituacaoProcessamento.Item1, "Lote recebido com sucesso, recibo " + recibo + ".");
        }

        [WebMethod]
        public RetornoDrateVioVirtual2 RetornoRecepcaoDocumentoEletronicoLote(string pChaveAcesso, int pTipoDocumento, int pGrupo, int pEmpresa, int pFilial, int pUnidade, long pNumeroRecibo)
        {
            if (!ChaveValida(pChaveAcesso, pGrupo, pEmpresa))
                return Retorno(SituacaoProcessamento.Item2, "Chave de acesso do webservice inválida para o grupo " + pGrupo + ", empresa " + pEmpresa + ".");
            var lotes = Consultar("SELECT uf, numerolote FROM documentoeletronicolote WHERE grupo = @p0 AND empresa = @p1 AND tipodocumento = @p2 AND numeroreciboentrega = @p3",
                pGrupo, pEmpresa, pTipoDocumento, pNumeroRecibo);
            if (lotes.Count == 0)
                return Retorno(SituacaoProcessamento.Item2, "Recibo " + pNumeroRecibo + " não encontrado.");
            string uf = (string)lotes[0][0];
            long numerolote = Convert.ToInt64(lotes[0][1]);

            string modelo, descricao, origem, situacao, chave;
            switch (pTipoDocumento)
            {
                case 6: modelo = "57"; descricao = "Autorizado o uso do CT-e"; origem = "conhecimento"; situacao = "situacaocte"; chave = "chaveacessocte"; break;
                case 142: modelo = "58"; descricao = "Autorizado o uso do MDF-e"; origem = "manifestoeletronico"; situacao = "situacaomdfe"; chave = "chaveacessomdfe"; break;
                default: modelo = "55"; descricao = "Autorizado o uso da NF-e"; origem = "notafiscalsaida"; situacao = "situacaonfe"; chave = "chaveacessonfe"; break;
            }
            foreach (var d in Consultar("SELECT sequencia, filialdocumento, unidadedocumento, diferenciadornumerodocumento, seriedocumento, numerosequenciadocumento, " +
                "chaveacesso, cnpjcpfcodigoemissordocumento FROM documentoeletronicolote_documento WHERE grupo = @p0 AND empresa = @p1 AND uf = @p2 AND tipodocumento = @p3 AND numerolote = @p4",
                pGrupo, pEmpresa, uf, pTipoDocumento, numerolote))
            {
                string chaveAcesso = d[6] as string ?? ChaveAcesso(uf, (string)d[7], modelo, Convert.ToInt32(d[4]), Convert.ToInt64(d[5]));
                Banco.Executar("UPDATE documentoeletronicolote_documento SET situacao = 3, chaveacesso = @p5, descricaostatusresposta = @p6 " +
                    "WHERE grupo = @p0 AND empresa = @p1 AND uf = @p2 AND tipodocumento = @p3 AND numerolote = @p4 AND sequencia = @p7",
                    pGrupo, pEmpresa, uf, pTipoDocumento, numerolote, chaveAcesso, descricao, d[0]);
                Banco.Executar("UPDATE " + origem + " SET " + situacao + " = 3, " + chave + " = @p7 WHERE grupo = @p0 AND empresa = @p1 AND filial = @p2 AND unidade = @p3 " +
                    "AND diferenciadornumero = @p4 AND serie = @p5 AND numero = @p6", pGrupo, pEmpresa, d[1], d[2], d[3], d[4], Convert.ToInt32(d[5]), chaveAcesso);
            }
            Banco.Executar("UPDATE documentoeletronicolote SET situacao = 3 WHERE grupo = @p0 AND empresa = @p1 AND uf = @p2 AND tipodocumento = @p3 AND numerolote = @p4",
                pGrupo, pEmpresa, uf, pTipoDocumento, numerolote);
            return Retorno(SituacaoProcessamento.Item1, "LOTE PROCESSADO");
        }

        [WebMethod]
        public XmlNode ConsultarDocumentoEletronico(string pChaveAcesso, string pChaveAcessoDocumento)
        {
            var documento = Consultar("SELECT situacao, descricaostatusresposta FROM documentoeletronicolote_documento WHERE chaveacesso = @p0", pChaveAcessoDocumento);
            string situacao = documento.Count == 0 ? "ERRO" : (Convert.ToInt32(documento[0][0]) == 3 ? "AUTORIZADO" : Convert.ToInt32(documento[0][0]) == 4 ? "REJEITADO" : "PENDENTE");
            string mensagem = documento.Count == 0 ? "Documento de chave de acesso " + pChaveAcessoDocumento + " não encontrado." : documento[0][1] as string;
            var xml = new XmlDocument();
            var retorno = xml.CreateElement("retorno");
            retorno.AppendChild(xml.CreateElement("situacao")).InnerText = situacao;
            retorno.AppendChild(xml.CreateElement("mensagem")).InnerText = mensagem ?? "";
            return retorno;
        }

        private static RetornoDrateVioVirtual2 Retorno(SituacaoProcessamento situacao, string mensagem)
        {
            return new RetornoDrateVioVirtual2 { SituacaoProcessamento = situacao, Mensagem = mensagem };
        }

        /// <summary>A chave de acesso ao webservice é a da configuração da empresa.</summary>
        internal static bool ChaveValida(string pChaveAcesso, int pGrupo, int pEmpresa)
        {
            return !string.IsNullOrEmpty(pChaveAcesso) && Consultar("SELECT 1 FROM empresa_configuracao WHERE grupo = @p0 AND empresa = @p1 AND chaveacessowebservicedocumentoeletronico = @p2",
                pGrupo, pEmpresa, pChaveAcesso).Count > 0;
        }

        /// <summary>Chave de acesso de 44 dígitos: UF, ano e mês, CNPJ do emitente, modelo, série, número, tipo de emissão, código e dígito (módulo 11).</summary>
        private static string ChaveAcesso(string uf, string cnpj, string modelo, int serie, long numero)
        {
            var codigos = "RO11 AC12 AM13 RR14 PA15 AP16 TO17 MA21 PI22 CE23 RN24 PB25 PE26 AL27 SE28 BA29 MG31 ES32 RJ33 SP35 PR41 SC42 RS43 MS50 MT51 GO52 DF53".Split(' ');
            string cuf = codigos.Where(c => c.StartsWith(uf ?? "")).Select(c => c.Substring(2)).FirstOrDefault() ?? "35";
            string chave = cuf + DateTime.Now.ToString("yyMM") + (cnpj ?? "").PadLeft(14, '0').Substring(0, 14) + modelo + serie.ToString("D3") + numero.ToString("D9") + "1" + (numero % 100000000).ToString("D8");
            int soma = 0, peso = 2;
            for (int i = chave.Length - 1; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (chave[i] - '0') * peso;
            int dv = 11 - soma % 11;
            return chave + (dv >= 10 ? 0 : dv);
        }

        /// <summary>Linhas da consulta com os parâmetros @p0, @p1, ...</summary>
        internal static List<object[]> Consultar(string sql, params object[] valores)
        {
            var linhas = new List<object[]>();
            using (var con = new NpgsqlConnection(Banco.ConnDB))
            using (var cmd = new NpgsqlCommand(sql, con))
            {
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("p" + i, valores[i] ?? DBNull.Value);
                con.Open();
                using (var leitor = cmd.ExecuteReader())
                    while (leitor.Read())
                    {
                        var linha = new object[leitor.FieldCount];
                        leitor.GetValues(linha);
                        linhas.Add(linha.Select(v => v is DBNull ? null : v).ToArray());
                    }
            }
            return linhas;
        }
    }
}
