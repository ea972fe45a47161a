using System;
using System.IO;
using Xunit;

namespace Repositorio.Services.Tests
{
    /// <summary>
    /// CalteLio (distribuição DF-e) pela partida, contra o stand-in da sefaz do host de stubs, que entrega os documentos postos em
    /// /var/tmp/repositorio-sefaz/&lt;nfe|cte&gt;/&lt;CNPJ&gt;/&lt;NSU&gt;.xml. Empresa 150/1 com o certificado de teste do .ci/setup
    /// e as filiais 1 e 2; TempoPadraoProcessamento 0: as threads do serviço consultam sem pausa enquanto a partida roda.
    /// (No Mono, criar um proxy SOAP no processo dos testes troca a configuração do AppDomain e some o ConnDB: o serviço só roda na partida.)
    /// </summary>
    public class DistribuicaoDFeTests : IDisposable
    {
        private const string Pasta = "/var/tmp/repositorio-sefaz";
        private const string CnpjA = "15000000000101", CnpjB = "15000000000102";

        public DistribuicaoDFeTests()
        {
            // Clearing first removes leftovers from an aborted earlier run, which would otherwise
            // violate the inserts below or skew the counts.
            Apagar();
            // Filial 1 (CnpjA, SP) and filial 2 (CnpjB, RJ) belong to company 150/1, which has
            // importacaoxmlsefaz 1 and a certificate serial. The ignore test later changes exactly
            // these values.
            Banco.Valor("INSERT INTO empresa (grupo, codigo, ativoinativo) VALUES (150, 1, 1);" +
                        "INSERT INTO empresa_configuracao (grupo, empresa, importacaoxmlsefaz, numeroserialcertificadodigital) VALUES (150, 1, 1, '0A1B15');" +
                        $"INSERT INTO filial (grupo, empresa, codigo, ativoinativo, cnpj, uf, pais) VALUES (150, 1, 1, 1, '{CnpjA}', 'SP', 'BRA'), (150, 1, 2, 1, '{CnpjB}', 'RJ', 'BRA');" +
                        "INSERT INTO filial_configuracao (grupo, empresa, filial) VALUES (150, 1, 1), (150, 1, 2)");
            Parametro("urlWSNFeDistribuicao_Producao", 1, "http://127.0.0.1:8090/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx");
            Parametro("urlWSCTeDistribuicao_Producao", 1, "http://127.0.0.1:8090/CTeDistribuicaoDFe/CTeDistribuicaoDFe.asmx");
            Parametro("ambienteEmissao", 1, "producao");
            Parametro("HabilitarNFeDistribuicaoDFe", 3, "true");
            Parametro("HabilitarCTeDistribuicaoDFe", 3, "true");
            Parametro("InclurMDeUtilizandoResumoNFe", 3, "true");
            Parametro("TempoPadraoProcessamento", 2, "0");
            Parametro("logDebug", 3, "true");
        }

        public void Dispose()
        {
            Apagar();
        }

        private static void Apagar()
        {
            // Child tables are deleted before their parents. The range 150 to 159 also covers the
            // companies 151 and 152 added by the ignore test. Parked events are matched by CNPJ
            // prefix, which catches all three test CNPJs.
            Banco.Valor("DELETE FROM manutencao.logservico WHERE codigoservico = 6 AND grupo BETWEEN 150 AND 159;" +
                        "DELETE FROM xmldocumentoeletronico WHERE grupo BETWEEN 150 AND 159; DELETE FROM manifestacaodestinatario WHERE grupo BETWEEN 150 AND 159;" +
                        "DELETE FROM manutencao.xmldistribuicaodfe WHERE cnpjcpf LIKE '1500000000%'; DELETE FROM filial_configuracao WHERE grupo BETWEEN 150 AND 159;" +
                        "DELETE FROM filial WHERE grupo BETWEEN 150 AND 159; DELETE FROM empresa_configuracao WHERE grupo BETWEEN 150 AND 159;" +
                        "DELETE FROM empresa WHERE grupo BETWEEN 150 AND 159");
            // Only the CnpjA and CnpjB folders are removed here. The test that uses a third CNPJ
            // deletes its own folder in a finally block.
            foreach (string modelo in new[] { "nfe", "cte" })
                foreach (string cnpj in new[] { CnpjA, CnpjB })
                    if (Directory.Exists(Path.Combine(Pasta, modelo, cnpj)))
                        Directory.Delete(Path.Combine(Pasta, modelo, cnpj), true);
        }

        private static void Parametro(string nome, int formato, string valor)
        {
            // The upsert on (codigoservico, nomeparametro) lets every test constructor overwrite
            // values left by earlier runs. Values are interpolated directly into the SQL, so they
            // must not contain a single quote.
            Banco.Valor("INSERT INTO manutencao.gerenciamentoservico_parametro (codigoservico, nomeparametro, formatoparametro, valorparametro) " +
                        $"VALUES (6, '{nome}', {formato}, '{valor}') ON CONFLICT (codigoservico, nomeparametro) DO UPDATE SET valorparametro = EXCLUDED.valorparametro");
        }

        /// <summary>Põe o documento na pasta do CNPJ no stand-in da sefaz, com o NSU informado.</summary>
        private static void Documento(string modelo, string cnpj, int nsu, string xml)
        {
            Directory.CreateDirectory(Path.Combine(Pasta, modelo, cnpj));
            // The file name is the NSU plus .xml, so nsu 3 becomes 3.xml in the CNPJ's folder.
            File.WriteAllText(Path.Combine(Pasta, modelo, cnpj, nsu + ".xml"), xml);
        }

        private static string Chave(int numero)
        {
            // The number is padded to ten digits after a fixed 34-character prefix, giving a
            // 44-character key. For example, Chave(1) ends in 0000000001.
            return "3526121122233300018155001000000000" + numero.ToString("D10");
        }

        private static string ProcNFe(string chave)
        {
            return "<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><NFe><infNFe Id=\"NFe" + chave + "\" versao=\"4.00\">" +
                   "<emit><CNPJ>11222333000181</CNPJ><xNome>Emitente</xNome></emit></infNFe></NFe>" +
                   "<protNFe versao=\"4.00\"><infProt><chNFe>" + chave + "</chNFe><cStat>100</cStat></infProt></protNFe></nfeProc>";
        }

        private static string ResNFe(string chave)
        {
            return "<resNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.01\"><chNFe>" + chave + "</chNFe><CNPJ>11222333000181</CNPJ>" +
                   "<xNome>Emitente</xNome><dhEmi>2026-12-01T10:00:00-03:00</dhEmi><tpNF>1</tpNF><vNF>150.00</vNF><cSitNFe>1</cSitNFe></resNFe>";
        }

        private static string CancelamentoNFe(string chave)
        {
            return "<procEventoNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.00\"><evento versao=\"1.00\"><infEvento Id=\"ID110111" + chave + "01\">" +
                   "<chNFe>" + chave + "</chNFe><dhEvento>2026-12-02T11:30:00-03:00</dhEvento><tpEvento>110111</tpEvento>" +
                   "<detEvento versao=\"1.00\"><descEvento>Cancelamento</descEvento><nProt>135260000000001</nProt><xJust>Nota emitida com erro</xJust></detEvento>" +
                   "</infEvento></evento></procEventoNFe>";
        }

        private static long Contar(string condicao)
        {
            return Banco.Contar("SELECT count(*) FROM xmldocumentoeletronico WHERE grupo = 150 AND " + condicao);
        }

        private static long Nsu(int filial, string campo = "ultimonsu")
        {
            // coalesce makes a NULL NSU read as 0, so polling conditions can compare numbers
            // before the service first writes the column. campo is ultimonsu by default, or
            // ultimonsucte for CT-e.
            return Banco.Contar($"SELECT coalesce({campo}, '0')::bigint FROM filial_configuracao WHERE grupo = 150 AND empresa = 1 AND filial = {filial}");
        }

        private static long Log(int filial, string mensagem)
        {
            // mensagem is used as a LIKE pattern, so callers pass their own % wildcards.
            return Banco.Contar($"SELECT count(*) FROM manutencao.logservico WHERE codigoservico = 6 AND grupo = 150 AND filial = {filial} AND mensagem LIKE '{mensagem}'");
        }

        [Fact]
        public void CalteLio_PelaPartida_NFe_GuardaDocumentos_AplicaCancelamento_CriaManifestacao_AvancaNSU()
        {
            // Filial 1 receives a full NFe, a summary and then a cancellation of the first key,
            // while filial 2 receives one full NFe. The wait condition therefore expects NSU 3 and
            // NSU 1.
            Documento("nfe", CnpjA, 1, ProcNFe(Chave(1)));
            Documento("nfe", CnpjA, 2, ResNFe(Chave(2)));
            Documento("nfe", CnpjA, 3, CancelamentoNFe(Chave(1)));
            Documento("nfe", CnpjB, 1, ProcNFe(Chave(3)));

            Assert.True(Banco.ExecutarPartida("CalteLio", () => Nsu(1) == 3 && Nsu(2) == 1), "o NSU das filiais não avançou");

            // The cancellation read at NSU 3 is applied to the row stored from NSU 1. The
            // timestamp is dhEvento with its offset dropped, and the protocol and reason come from
            // nProt and xJust.
            Assert.Equal(1L, Contar($"filial = 1 AND tipodocumento = 12 AND chaveacesso = '{Chave(1)}' AND cnpjcpfcodigoemissor = '11222333000181' " +
                                    "AND dtcancelamento = '2026-12-02 11:30:00' AND numeroprotocolocancelamento = 135260000000001 AND motivocancelamento = 'Nota emitida com erro'"));
            Assert.Equal(1L, Contar($"filial = 2 AND chaveacesso = '{Chave(3)}' AND dtcancelamento IS NULL AND conteudoxml LIKE '<nfeProc%'"));
            // Only the two full documents become rows in xmldocumentoeletronico. The resNFe
            // summary becomes a manifestacaodestinatario row instead, with valortotal taken from
            // its vNF.
            Assert.Equal(2L, Contar("true"));
            Assert.Equal(1L, Banco.Contar($"SELECT count(*) FROM manifestacaodestinatario WHERE grupo = 150 AND empresa = 1 AND filial = 1 AND chaveacesso = '{Chave(2)}' AND valortotal = 150"));
        }

        [Fact]
        public void CalteLio_PelaPartida_CTe_GuardaDocumento_AplicaCancelamento_AvancaNSU()
        {
            // The two characters at positions 20 and 21 are replaced with 57. The key keeps its
            // 44-character length but differs from the NFe keys.
            string chave = Chave(4).Substring(0, 20) + "57" + Chave(4).Substring(22);
            Documento("cte", CnpjB, 1, "<cteProc xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"3.00\"><CTe><infCte Id=\"CTe" + chave + "\" versao=\"3.00\">" +
                "<emit><CNPJ>11222333000181</CNPJ></emit></infCte></CTe><protCTe versao=\"3.00\"><infProt><chCTe>" + chave + "</chCTe></infProt></protCTe></cteProc>");
            Documento("cte", CnpjB, 2, "<procEventoCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"3.00\"><eventoCTe versao=\"3.00\"><infEvento Id=\"ID110111" + chave + "01\">" +
                "<chCTe>" + chave + "</chCTe><dhEvento>2026-12-03T08:00:00-03:00</dhEvento><tpEvento>110111</tpEvento><detEvento versaoEvento=\"3.00\"><evCancCTe>" +
                "<descEvento>Cancelamento</descEvento><nProt>135260000000002</nProt><xJust>Frete cancelado pelo cliente</xJust></evCancCTe></detEvento></infEvento></eventoCTe></procEventoCTe>");

            // CT-e progress is tracked in ultimonsucte, separately from the NFe column, and 2 is
            // the NSU of the cancellation file.
            Assert.True(Banco.ExecutarPartida("CalteLio", () => Nsu(2, "ultimonsucte") == 2), "o NSU de CT-e da filial não avançou");

            Assert.Equal(1L, Contar($"filial = 2 AND tipodocumento = 6 AND chaveacesso = '{chave}' AND versaolayout = '3.00' " +
                                    "AND dtcancelamento = '2026-12-03 08:00:00' AND motivocancelamento = 'Frete cancelado pelo cliente'"));
        }

        [Fact]
        public void DocumentoJaGuardado_NaoEGuardadoDeNovo()
        {
            // The same key arrives twice for filial 1 and once for filial 2. A single row across
            // grupo 150 shows that the existing-key check spans both filiais, not just repeated
            // NSUs.
            Documento("nfe", CnpjA, 1, ProcNFe(Chave(5)));
            Documento("nfe", CnpjA, 2, ProcNFe(Chave(5)));
            Documento("nfe", CnpjB, 1, ProcNFe(Chave(5)));

            Assert.True(Banco.ExecutarPartida("CalteLio", () => Nsu(1) == 2 && Nsu(2) == 1), "o NSU das filiais não avançou");

            Assert.Equal(1L, Contar($"chaveacesso = '{Chave(5)}'"));
        }

        [Fact]
        public void CancelamentoAntesDoDocumento_FicaGuardado_EEAplicadoQuandoODocumentoChega()
        {
            Documento("nfe", CnpjA, 1, CancelamentoNFe(Chave(6)));
            string guardado = $"SELECT count(*) FROM manutencao.xmldistribuicaodfe WHERE cnpjcpf = '{CnpjA}' AND chaveacesso = '{Chave(6)}' AND tipoevento = '110111'";

            // The callback runs on the test thread at every poll. Once the cancellation is parked
            // in xmldistribuicaodfe and nothing has been stored yet, it writes the document at NSU
            // 2. The file-existence check ensures that happens only once.
            Assert.True(Banco.ExecutarPartida("CalteLio", () =>
            {
                if (Banco.Contar(guardado) == 1 && Contar("true") == 0 && !File.Exists(Path.Combine(Pasta, "nfe", CnpjA, "2.xml")))
                    Documento("nfe", CnpjA, 2, ProcNFe(Chave(6)));
                // Success requires that the cancellation parked earlier has been copied onto the
                // document row when that row is created.
                return Contar($"chaveacesso = '{Chave(6)}' AND dtcancelamento = '2026-12-02 11:30:00' AND motivocancelamento = 'Nota emitida com erro'") == 1;
            }), "o cancelamento guardado não foi aplicado ao documento");
        }

        [Fact]
        public void ConsumoIndevido656_BloqueiaOCnpjPorUmaHora()
        {
            Documento("nfe", CnpjA, 1, ProcNFe(Chave(7)));
            // While this marker file exists, the test waits for filial 1 to log a cStat 656 reply.
            string marca = Path.Combine(Pasta, "nfe", CnpjA, "consumo-indevido");
            File.WriteAllText(marca, "");
            long consultasB = 0;

            // bloqueado o CNPJ da filial 1, a marca sai; a filial 2 ainda é consultada duas vezes e a 1 não
            Assert.True(Banco.ExecutarPartida("CalteLio", () =>
            {
                // Once the 656 log appears, the marker is removed and filial 2's current send
                // count is recorded. The test then requires two more sends from filial 2, proving
                // the service keeps running for other filiais.
                if (File.Exists(marca) && Log(1, "%cStat: 656%") == 1)
                {
                    File.Delete(marca);
                    consultasB = Log(2, "NFeDistribuicaoDFe Enviando%");
                }
                return !File.Exists(marca) && Log(2, "NFeDistribuicaoDFe Enviando%") >= consultasB + 2;
            }), "a sefaz não respondeu 656");
            Assert.Equal(0L, Contar("true"));
            // Despite the marker being gone, filial 1 was sent exactly once, stored nothing and
            // kept NSU 0, so its CNPJ stayed blocked for the rest of that run.
            Assert.Equal(0L, Nsu(1));
            Assert.Equal(1L, Log(1, "NFeDistribuicaoDFe Enviando%"));

            // outro serviço (o bloqueio é do serviço em execução) já busca o documento
            Assert.True(Banco.ExecutarPartida("CalteLio", () => Contar($"chaveacesso = '{Chave(7)}'") == 1), "o documento não foi buscado depois do bloqueio");
        }

        [Fact]
        public void EmpresaSemCertificadoOuComImportacaoDaSefazDesligada_EIgnorada()
        {
            // empresas 150 (importação da sefaz desligada), 151 (sem certificado) e 152 (a que é consultada), nessa ordem
            Banco.Valor("UPDATE empresa_configuracao SET importacaoxmlsefaz = 2 WHERE grupo = 150;" +
                        "INSERT INTO empresa (grupo, codigo, ativoinativo) VALUES (151, 1, 1), (152, 1, 1);" +
                        "INSERT INTO empresa_configuracao (grupo, empresa, importacaoxmlsefaz, numeroserialcertificadodigital) VALUES (151, 1, 1, NULL), (152, 1, 1, '0A1B15');" +
                        "UPDATE filial SET grupo = 151 WHERE grupo = 150 AND codigo = 2; UPDATE filial_configuracao SET grupo = 151 WHERE grupo = 150 AND filial = 2;" +
                        "INSERT INTO filial (grupo, empresa, codigo, ativoinativo, cnpj, uf, pais) VALUES (152, 1, 1, 1, '15000000000103', 'PR', 'BRA');" +
                        "INSERT INTO filial_configuracao (grupo, empresa, filial) VALUES (152, 1, 1)");
            Documento("nfe", CnpjA, 1, ProcNFe(Chave(8)));
            Documento("nfe", CnpjB, 1, ProcNFe(Chave(9)));
            Documento("nfe", "15000000000103", 1, ProcNFe(Chave(10)));
            try
            {
                Assert.True(Banco.ExecutarPartida("CalteLio", () => Banco.Contar("SELECT count(*) FROM xmldocumentoeletronico WHERE grupo = 152") == 1), "a empresa 152 não foi consultada");

                Assert.Equal(0L, Banco.Contar("SELECT count(*) FROM xmldocumentoeletronico WHERE grupo IN (150, 151)"));
            }
            finally
            {
                // Apagar does not cover this CNPJ's folder, so it is removed here even if an
                // assertion fails.
                Directory.Delete(Path.Combine(Pasta, "nfe", "15000000000103"), true);
            }
        }

        [Fact]
        public void MaisDeUmLote_BuscaAteOUltimoNSU()
        {
            // Each of the 51 summaries yields one manifestation row. Reaching NSU 51 with 51 rows
            // shows that no NSU was skipped.
            for (int nsu = 1; nsu <= 51; nsu++)
                Documento("nfe", CnpjA, nsu, ResNFe(Chave(100 + nsu)));

            Assert.True(Banco.ExecutarPartida("CalteLio", () => Nsu(1) == 51), "o NSU não chegou ao último lote");

            Assert.Equal(51L, Banco.Contar("SELECT count(*) FROM manifestacaodestinatario WHERE grupo = 150 AND filial = 1"));
        }
    }
}
