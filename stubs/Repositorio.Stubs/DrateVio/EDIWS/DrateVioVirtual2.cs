// Substituto do EDIWS DrateVioVirtual2 (DrateVio/EDIWS/DrateVioVirtual2.asmx, SOAP, namespace "http://www.ediws.example/ediws"),
// o middleware que transmite à sefaz os lotes de CT-e, NF-e e MDF-e e os eventos. Não fala com a sefaz: grava no banco o que o
// EDIWS gravaria. O envio marca o lote transmitido com um número de recibo (lote de eventos, tipodocumento 143: os eventos
// processados); o retorno autoriza os documentos do lote, cada um com uma chave de acesso, e o documento de origem (CT-e, NF-e,
// MDF-e); a consulta responde a situação do documento pela chave de acesso; o cancelamento cancela o documento autorizado; o download
// de NF-e pela chave procura a NF-e entre os documentos que a distribuição DF-e da sefaz (o seu substituto, SefazDistribuicaoDFe.cs)
// tem para o CNPJ da filial e a guarda em xmldocumentoeletronico.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Services;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Npgsql;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.ediws.example/ediws")]
    public class DrateVioVirtual2 : WebService
    {
        public enum SituacaoProcessamento { [XmlEnum("0")] Item0, [XmlEnum("1")] Item1, [XmlEnum("2")] Item2, [XmlEnum("3")] Item3 }
        public class RetornoDrateVioVirtual2 { public string Mensagem; public SituacaoProcessamento SituacaoProcessamento; }
        public class RetornoDrateVioVirtual2Simples { public bool CodigoRetorno; public string DescricaoRetorno; }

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

        [WebMethod]
        public RetornoDrateVioVirtual2Simples CancelamentoDocumentoEletronico(string pChaveAcesso, int pTipoDocumento, int pGrupo, int pEmpresa, int pFilial, int pUnidade,
            string pCnpjCpfCodigoEmissor, int pDiferenciadorNumero, int pSerie, int pNumero, int pCodigoUsuario, string pJustificativa)
        {
            string origem, situacao, chave, emissor = "";
            switch (pTipoDocumento)
            {
                case 6: origem = "conhecimento"; situacao = "situacaocte"; chave = "chaveacessocte"; break;
                case 12: origem = "notafiscalsaida"; situacao = "situacaonfe"; chave = "chaveacessonfe"; emissor = " AND cnpjcpfcodigoemissor = @p7"; break;
                case 142: origem = "manifestoeletronico"; situacao = "situacaomdfe"; chave = "chaveacessomdfe"; break;
                default: return Simples(false, "Tipo de documento " + pTipoDocumento + " não é cancelado por este serviço.");
            }
            if (!ChaveValida(pChaveAcesso, pGrupo, pEmpresa))
                return Simples(false, "Chave de acesso do webservice inválida para o grupo " + pGrupo + ", empresa " + pEmpresa + ".");
            if ((pJustificativa ?? "").Trim().Length < 15)
                return Simples(false, "Rejeição: a justificativa do cancelamento deve ter no mínimo 15 caracteres.");
            string filtro = " WHERE grupo = @p0 AND empresa = @p1 AND filial = @p2 AND unidade = @p3 AND diferenciadornumero = @p4 AND serie = @p5 AND numero = @p6" + emissor;
            var valores = new object[] { pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero, pCnpjCpfCodigoEmissor };
            var encontrado = Consultar("SELECT " + situacao + ", " + chave + ", dtcancelamento FROM " + origem + filtro, valores);
            if (encontrado.Count == 0 || Convert.ToInt32(encontrado[0][0]) != 3)
                return Simples(false, "Rejeição: documento " + pNumero + " série " + pSerie + " não está autorizado.");
            if (encontrado[0][2] != null)
                return Simples(false, "Rejeição: documento " + pNumero + " série " + pSerie + " já cancelado.");
            long protocolo = 135000000000000 + Convert.ToInt64(Consultar("SELECT fnc_sequence('public.cancelamento_protocolo')")[0][0]);
            Banco.Executar("UPDATE " + origem + " SET dtcancelamento = now(), numeroprotocolocancelamento = @p8, motivocancelamento = @p9" + filtro,
                valores.Concat(new object[] { protocolo, pJustificativa }).ToArray());
            return Simples(true, "Cancelamento homologado, chave de acesso " + encontrado[0][1] + ", protocolo " + protocolo + ".");
        }

        [WebMethod]
        public RetornoDrateVioVirtual2Simples DownloadNFeDistribuicaoDFe(int pGrupo, int pEmpresa, int pFilial, string pChaveAcessoDocumento)
        {
            var filial = Consultar("SELECT cnpj FROM filial WHERE grupo = @p0 AND empresa = @p1 AND codigo = @p2 AND cnpj IS NOT NULL", pGrupo, pEmpresa, pFilial);
            if (filial.Count == 0)
                return Simples(false, "Filial " + pFilial + " da empresa " + pEmpresa + " do grupo " + pGrupo + " sem CNPJ cadastrado.");
            string pasta = Path.Combine(DistribuicaoDFe.Pasta, "nfe", (string)filial[0][0]);
            string xml = Directory.Exists(pasta) ? Directory.GetFiles(pasta, "*.xml").Select(File.ReadAllText)
                .FirstOrDefault(c => c.Contains("<nfeProc") && c.Contains("\"NFe" + pChaveAcessoDocumento + "\"")) : null;
            if (xml == null)
                return Simples(false, "217 - Rejeição: NF-e " + pChaveAcessoDocumento + " não consta na base de dados da SEFAZ para o CNPJ " + filial[0][0] + ".");
            GuardarNFe(pGrupo, pEmpresa, pFilial, pChaveAcessoDocumento, xml);
            return Simples(true, "138 - Documento localizado, XML da NF-e " + pChaveAcessoDocumento + " armazenado.");
        }

        /// <summary>Guarda o XML da NF-e baixada na fila de XML recebidos (xmldocumentoeletronico), uma vez por chave de acesso.</summary>
        internal static void GuardarNFe(int pGrupo, int pEmpresa, int pFilial, string pChaveAcesso, string pXml)
        {
            var nfe = XElement.Parse(pXml);
            string emitente = nfe.Descendants().Where(e => e.Name.LocalName == "emit").Elements().Where(e => e.Name.LocalName == "CNPJ" || e.Name.LocalName == "CPF")
                .Select(e => e.Value).FirstOrDefault();
            Banco.Executar("INSERT INTO xmldocumentoeletronico (grupo, empresa, filial, sequencia, dtinc, tipodocumento, cnpjcpfcodigoemissor, versaolayout, chaveacesso, conteudoxml, operacao) " +
                "SELECT @p0, @p1, @p2, fnc_sequence('xmldocumentoeletronico', @p0, @p1, @p2), now(), 12, @p3, @p4, @p5, @p6, 1 " +
                "WHERE NOT EXISTS (SELECT 1 FROM xmldocumentoeletronico WHERE chaveacesso = @p5)",
                pGrupo, pEmpresa, pFilial, emitente, (string)nfe.Attribute("versao"), pChaveAcesso, pXml);
        }

        private static RetornoDrateVioVirtual2Simples Simples(bool codigo, string descricao)
        {
            return new RetornoDrateVioVirtual2Simples { CodigoRetorno = codigo, DescricaoRetorno = descricao };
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
