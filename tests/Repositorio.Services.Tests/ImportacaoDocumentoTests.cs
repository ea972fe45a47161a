using System;
using System.IO;
using Xunit;

namespace Repositorio.Services.Tests
{
    /// <summary>IDEEService (BrabeVio.ConsultarImportarDocumento) pela partida, contra os substitutos de terceiros (grupos 130-139).</summary>
    public class ImportacaoDocumentoTests : IDisposable
    {
        /// <summary>
        /// Files the tests write before each run and the files the run leaves (recebidos,
        /// processados). Limpar deletes the whole tree.
        /// </summary>
        private const string Terceiros = "/var/tmp/repositorio-terceiros/";
        private const string Stubs = "http://127.0.0.1:8090/";
        /// <summary>
        /// Fixed once per process. It feeds dhEmi and the dated folders, while other dates in the
        /// tests call DateTime.Today again.
        /// </summary>
        private static readonly string Hoje = DateTime.Today.ToString("yyyy-MM-dd");

        public ImportacaoDocumentoTests()
        {
            Limpar();
        }

        public void Dispose()
        {
            Limpar();
        }

        private static void Limpar()
        {
            // Parameters and logs of service 5 are removed for every grupo, and
            // integracaovblog_retorno is emptied whole. Each test must therefore set all its own
            // parameters. '412612133%' matches keys built by Chave from CNPJs starting with 133.
            Banco.Valor("DELETE FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 5; DELETE FROM filial WHERE grupo BETWEEN 130 AND 139; " +
                "DELETE FROM xmldocumentoeletronico WHERE grupo BETWEEN 130 AND 139; DELETE FROM integracaoxmlemitidoterceiro_xml WHERE grupo BETWEEN 130 AND 139; " +
                "DELETE FROM integracaoxmlemitidoterceiro_documento WHERE grupo BETWEEN 130 AND 139; DELETE FROM integracaoxmlemitidoterceiro_log WHERE grupo BETWEEN 130 AND 139; " +
                "DELETE FROM conhecimento WHERE grupo BETWEEN 130 AND 139; DELETE FROM notafiscalsaida WHERE grupo BETWEEN 130 AND 139; " +
                "DELETE FROM averbacaoseguro WHERE grupo BETWEEN 130 AND 139; DELETE FROM empresa_configuracao WHERE grupo BETWEEN 130 AND 139; " +
                "DELETE FROM xmlintegracaovblog WHERE chaveacessocte LIKE '412612133%'; DELETE FROM integracaovblog_retorno; " +
                "DELETE FROM integracaomotoristamedsegsenior WHERE cnpjcpfcodigo LIKE '134%'; DELETE FROM cadastro WHERE cnpjcpfcodigo LIKE '134000%'; " +
                "DELETE FROM integracaocyvelor_pedido WHERE id LIKE 'PED135%'; DELETE FROM coleta WHERE grupo BETWEEN 130 AND 139; " +
                "DELETE FROM manutencao.logservico WHERE codigoservico = 5");
            // Recursive delete, so files from one test are never read by the next.
            if (Directory.Exists(Terceiros)) Directory.Delete(Terceiros, true);
        }

        private static void Parametros(params string[] nomeValor)
        {
            // Expects name/value pairs. An odd length throws IndexOutOfRangeException at
            // nomeValor[i + 1]. formatoparametro is always 1 here.
            for (int i = 0; i < nomeValor.Length; i += 2)
                Banco.Valor("INSERT INTO manutencao.gerenciamentoservico_parametro (codigoservico, nomeparametro, formatoparametro, valorparametro) " +
                            $"VALUES (5, '{nomeValor[i]}', 1, '{nomeValor[i + 1]}') ON CONFLICT (codigoservico, nomeparametro) DO UPDATE SET valorparametro = EXCLUDED.valorparametro");
        }

        private static void Arquivo(string caminho, string conteudo)
        {
            // Creates missing folders. WriteAllText replaces an existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(Terceiros + caminho));
            File.WriteAllText(Terceiros + caminho, conteudo);
        }

        /// <summary>
        /// The cast needs a text result; numeric columns are turned into text with || in the
        /// queries.
        /// </summary>
        private static string Texto(string sql) { return (string)Banco.Valor(sql); }

        private static long Contar(string sql) { return Banco.Contar(sql); }

        // ---- XMLs de documentos (só as tags que o serviço e os substitutos leem) ----

        private static string Chave(string cnpj, int modelo, int numero)
        {
            // 6 + 14 + 2 + 3 + 9 + 1 + 8 + 1 = 44 characters. For example, cnpj 13000000000101
            // with modelo 57 and numero 1 gives "412612" "13000000000101" "57" "001" "000000001"
            // "1" "00000001" "0". Distinct numero values give distinct keys.
            return $"412612{cnpj}{modelo:00}001{numero:000000000}1{numero:00000000}0";
        }

        private static string CTe(string chave, string cnpjEmitente, int numero, string extra = "", string ns = "http://www.portalfiscal.inf.br/cte")
        {
            // extra is inserted inside infCte after vPrest. vTPrest 150.00 is the valortotal
            // asserted for a generated CT-e. nProt is "1" followed by numero padded to 14 digits.
            return $"<cteProc xmlns=\"{ns}\" versao=\"3.00\"><CTe><infCte Id=\"CTe{chave}\" versao=\"3.00\"><ide><serie>1</serie><nCT>{numero}</nCT>" +
                   $"<dhEmi>{Hoje}T10:00:00-03:00</dhEmi></ide><emit><CNPJ>{cnpjEmitente}</CNPJ></emit><rem><CNPJ>13900000000100</CNPJ></rem>" +
                   $"<dest><CNPJ>13900000000200</CNPJ></dest><vPrest><vTPrest>150.00</vTPrest></vPrest>{extra}</infCte></CTe>" +
                   $"<protCTe versao=\"3.00\"><infProt><chCTe>{chave}</chCTe><nProt>1{numero:00000000000000}</nProt></infProt></protCTe></cteProc>";
        }

        private static string NFe(string chave, string cnpjEmitente, int numero)
        {
            return $"<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><NFe><infNFe Id=\"NFe{chave}\" versao=\"4.00\"><ide><serie>1</serie>" +
                   $"<nNF>{numero}</nNF><dhEmi>{Hoje}T09:00:00-03:00</dhEmi></ide><emit><CNPJ>{cnpjEmitente}</CNPJ></emit><dest><CNPJ>13900000000300</CNPJ></dest>" +
                   "<total><ICMSTot><vNF>980.50</vNF></ICMSTot></total></infNFe></NFe></nfeProc>";
        }

        private static string MDFe(string chave, string cnpjEmitente)
        {
            // References the NFe key with modelo 55 and numero 99 from the same emitter.
            return $"<mdfeProc xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"3.00\"><MDFe><infMDFe Id=\"MDFe{chave}\" versao=\"3.00\">" +
                   $"<emit><CNPJ>{cnpjEmitente}</CNPJ></emit><infDoc><infMunDescarga><infNFe><chNFe>{Chave(cnpjEmitente, 55, 99)}</chNFe></infNFe></infMunDescarga></infDoc>" +
                   "</infMDFe></MDFe></mdfeProc>";
        }

        private static string CancelamentoCTe(string chave, string protocolo)
        {
            // Carries two protocols: the fixed nProt inside evCancCTe and the protocolo argument
            // in retEventoCTe. The MultiCTe test expects 141260000000001, while the ZENRIVIK test
            // expects the argument (141260000000444).
            return "<procEventoCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"3.00\"><eventoCTe><infEvento>" +
                   $"<chCTe>{chave}</chCTe><dhEvento>{Hoje}T11:30:00-03:00</dhEvento><tpEvento>110111</tpEvento><detEvento><evCancCTe>" +
                   "<nProt>141260000000001</nProt><xJust>CANCELADO POR ERRO DE DIGITACAO</xJust></evCancCTe></detEvento></infEvento></eventoCTe>" +
                   $"<retEventoCTe><infEvento><nProt>{protocolo}</nProt></infEvento></retEventoCTe></procEventoCTe>";
        }

        [Fact]
        public void Unidocs_PelaPartida_BaixaOsXmlsDaDataEspecifica_ClassificaPelaTag_UmaVezCada_EAvancaAData()
        {
            const string cnpj = "13000000000101";
            string ontem = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
            string cte = Chave(cnpj, 57, 1), nfe = Chave(cnpj, 55, 2), mdfe = Chave(cnpj, 58, 3);
            Arquivo($"unidocs/{cnpj}/senha", "segredo");
            Arquivo($"unidocs/{cnpj}/{ontem}/a.xml", CTe(cte, cnpj, 1));
            // Same key as a.xml, so 3 documents are expected from 4 files.
            Arquivo($"unidocs/{cnpj}/{ontem}/b.xml", CTe(cte, cnpj, 1));   // o mesmo CT-e de novo
            Arquivo($"unidocs/{cnpj}/{ontem}/c.xml", NFe(nfe, cnpj, 2));
            Arquivo($"unidocs/{cnpj}/{ontem}/d.xml", MDFe(mdfe, cnpj));
            Parametros("UrlProducaoWSUnidocsAutenticacao", Stubs + "Unidocs/WsAutenticacao.asmx", "UrlProducaoWSUnidocsConsultaDownloadCTe", Stubs + "Unidocs/WsConsultaDownloadCTe.asmx");
            // Only filial 1's senha matches the file, so filial 2 fails authentication and its
            // date stays on yesterday.
            Banco.Valor($"INSERT INTO filial (grupo, empresa, codigo, cnpj) VALUES (130, 1, 1, '{cnpj}'), (130, 1, 2, '13000000000102'); INSERT INTO integracaoxmlemitidoterceiro_xml (grupo, empresa, filial, tipointegracao, senha, " +
                        $"consultardataespecifica, dtdataespecifica) VALUES (130, 1, 1, 2, 'segredo', 1, '{ontem}'), (130, 1, 2, 2, 'errada', 1, '{ontem}')");

            Assert.True(Banco.ExecutarPartida("IDEEService", () => Contar("SELECT count(*) FROM integracaoxmlemitidoterceiro_xml WHERE grupo = 130 AND filial = 1 AND dtdataespecifica = current_date") == 1 &&
                Contar("SELECT count(*) FROM manutencao.logservico WHERE codigoservico = 5 AND grupo = 130 AND filial = 2 AND mensagem LIKE '%autenticar a sessão%'") > 0),
                "a data específica não avançou");

            Assert.Equal(DateTime.Today.AddDays(-1), (DateTime)Banco.Valor("SELECT dtdataespecifica FROM integracaoxmlemitidoterceiro_xml WHERE grupo = 130 AND filial = 2"));   // sem sessão, o dia fica para a próxima

            Assert.Equal(3L, Contar("SELECT count(*) FROM xmldocumentoeletronico WHERE grupo = 130 AND tipoinclusao = 10 AND emissaoterceiro = 1"));
            // Modelo 57 is expected as tipodocumento 6, 55 as 12 and 58 as 142.
            Assert.Equal(6L, Contar($"SELECT tipodocumento FROM xmldocumentoeletronico WHERE chaveacesso = '{cte}'"));
            Assert.Equal(12L, Contar($"SELECT tipodocumento FROM xmldocumentoeletronico WHERE chaveacesso = '{nfe}'"));
            Assert.Equal(142L, Contar($"SELECT tipodocumento FROM xmldocumentoeletronico WHERE chaveacesso = '{mdfe}'"));
            Assert.NotEmpty(Texto("SELECT idsessao FROM integracaoxmlemitidoterceiro_xml WHERE grupo = 130 AND filial = 1"));
        }

        [Fact]
        public void MultiCTe_PelaPartida_BaixaCTeEMDFe_EAplicaOCancelamentoAoCTeGuardado()
        {
            const string cnpj = "13100000000101";
            string cte = Chave(cnpj, 57, 11), mdfe = Chave(cnpj, 58, 12);
            Arquivo($"multicte/cte/{cnpj}/senha", "s131");
            Arquivo($"multicte/cte/{cnpj}/{Hoje}/1001.xml", CTe(cte, cnpj, 11));
            // The cancellation sits in the same day folder as the CT-e it cancels.
            Arquivo($"multicte/cte/{cnpj}/{Hoje}/1002.xml", CancelamentoCTe(cte, "141260000000999"));
            Arquivo($"multicte/mdfe/{cnpj}/senha", "s131");
            Arquivo($"multicte/mdfe/{cnpj}/{Hoje}/2001.xml", MDFe(mdfe, cnpj));
            Banco.Valor($"INSERT INTO filial (grupo, empresa, codigo, cnpj) VALUES (131, 1, 1, '{cnpj}'); INSERT INTO integracaoxmlemitidoterceiro_xml (grupo, empresa, filial, tipointegracao, senha, urlwebserviceproducao) " +
                        $"VALUES (131, 1, 1, 1, 's131', '{Stubs}MultiCTe/CTe.asmx/definitions?singlewsdl'), (131, 1, 1, 3, 's131', '{Stubs}MultiCTe/MDFe.asmx')");

            Assert.True(Banco.ExecutarPartida("IDEEService", () => Contar($"SELECT count(*) FROM xmldocumentoeletronico WHERE chaveacesso = '{mdfe}' AND tipoinclusao = 11 AND tipodocumento = 142") == 1 &&
                Contar($"SELECT count(*) FROM xmldocumentoeletronico WHERE chaveacesso = '{cte}' AND dtcancelamento IS NOT NULL") == 1), "o CT-e cancelado e o MDF-e não foram baixados");

            Assert.Equal(141260000000001L, Contar($"SELECT numeroprotocolocancelamento FROM xmldocumentoeletronico WHERE chaveacesso = '{cte}'"));
            Assert.Equal("CANCELADO POR ERRO DE DIGITACAO", Texto($"SELECT motivocancelamento FROM xmldocumentoeletronico WHERE chaveacesso = '{cte}'"));
            Assert.Equal(1L, Contar($"SELECT cancelardocumentoidee FROM xmldocumentoeletronico WHERE chaveacesso = '{cte}'"));
        }

        [Fact]
        public void ImportacaoEmissaoTerceiro_PelaPartida_GeraCTeENotaFiscal_RegistraOErro_AverbaECancelaOGerado()
        {
            const string cnpj = "13200000000101";
            string cteNovo = Chave(cnpj, 57, 21), cteRepetido = Chave(cnpj, 57, 22), nfe = Chave(cnpj, 55, 23), cteCancelado = Chave(cnpj, 57, 24);
            Parametros("EDIWS_RaizUrl", Stubs, "logDebug", "true");
            // The filial 9 row has no filial record and is expected to log "Filial não encontrada"
            // once. The existing CT-e 22 under key 'OUTRA' makes cteRepetido clash by série and
            // número.
            Banco.Valor($"INSERT INTO filial (grupo, empresa, codigo, cnpj) VALUES (132, 1, 1, '{cnpj}'); INSERT INTO empresa_configuracao (grupo, empresa, chaveacessowebservicedocumentoeletronico) VALUES (132, 1, 'CHAVE132'); " +
                "INSERT INTO integracaoxmlemitidoterceiro_documento (tipodocumento, grupo, empresa, filial, unidade, usuarioemissor) VALUES (6, 132, 1, 9, 1, 7), (6, 132, 1, 1, 1, 7), (12, 132, 1, 1, 1, 7); " +
                "INSERT INTO conhecimento (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, chaveacessocte) VALUES (132, 1, 1, 1, 1, 1, 22, 'OUTRA'), " +
                $"(132, 1, 1, 1, 1, 1, 24, '{cteCancelado}')");
            string xml = "INSERT INTO xmldocumentoeletronico (grupo, empresa, filial, sequencia, dtinc, tipodocumento, cnpjcpfcodigoemissor, chaveacesso, conteudoxml, tipoinclusao, " +
                         "geradodocumentoidee, cancelardocumentoidee, emissaoterceiro, dtalt, dtcancelamento, numeroprotocolocancelamento, motivocancelamento) VALUES ";
            // XMLs are spliced into single-quoted literals; the templates contain no single quote.
            // Rows 1 to 3 are pending generation. Row 4 carries the cancellation (protocol 777,
            // 'DESACORDO') for the CT-e 24 already in conhecimento.
            Banco.Valor(xml + $"(132, 1, 1, 1, now(), 6, '{cnpj}', '{cteNovo}', '{CTe(cteNovo, cnpj, 21)}', 10, 2, 2, 1, NULL, NULL, NULL, NULL), " +
                $"(132, 1, 1, 2, now(), 6, '{cnpj}', '{cteRepetido}', '{CTe(cteRepetido, cnpj, 22)}', 10, 2, 2, 1, NULL, NULL, NULL, NULL), " +
                $"(132, 1, 1, 3, now(), 12, '{cnpj}', '{nfe}', '{NFe(nfe, cnpj, 23)}', 10, 2, 2, 1, NULL, NULL, NULL, NULL), " +
                $"(132, 1, 1, 4, now(), 6, '{cnpj}', '{cteCancelado}', '{CTe(cteCancelado, cnpj, 24)}', 10, 1, 1, 1, now(), now(), 141260000000777, 'DESACORDO')");

            Assert.True(Banco.ExecutarPartida("IDEEService", () => Contar($"SELECT count(*) FROM conhecimento WHERE chaveacessocte = '{cteNovo}'") == 1 &&
                Contar($"SELECT count(*) FROM notafiscalsaida WHERE chaveacesso = '{nfe}'") == 1 && Contar("SELECT count(*) FROM integracaoxmlemitidoterceiro_log WHERE grupo = 132") == 1 &&
                Contar($"SELECT count(*) FROM conhecimento WHERE chaveacessocte = '{cteCancelado}' AND dtcancelamento IS NOT NULL") == 1 &&
                Contar("SELECT count(*) FROM manutencao.logservico WHERE codigoservico = 5 AND grupo = 132 AND rotina LIKE '%AverbarDocumento'") == 1), "os documentos não foram gerados");

            Assert.Equal(150.00m, (decimal)Banco.Valor($"SELECT valortotal FROM conhecimento WHERE chaveacessocte = '{cteNovo}'"));
            Assert.Equal(21L, Contar("SELECT numerodocumento FROM averbacaoseguro WHERE grupo = 132 AND tipodocumento = 6 AND evento = 1"));
            Assert.Equal(2L, Contar("SELECT situacao FROM averbacaoseguro WHERE grupo = 132 AND tipodocumento = 6 AND evento = 1"));   // averbada pelo EDIWS
            Assert.Equal(23L, Contar($"SELECT numero FROM notafiscalsaida WHERE chaveacesso = '{nfe}'"));
            // Rows 1 and 3 moved from 2 to 1, while the clashing row 2 stays at 2 (next
            // assertion).
            Assert.Equal(2L, Contar("SELECT count(*) FROM xmldocumentoeletronico WHERE grupo = 132 AND sequencia IN (1, 3) AND geradodocumentoidee = 1"));
            Assert.Equal(2L, Contar("SELECT geradodocumentoidee FROM xmldocumentoeletronico WHERE grupo = 132 AND sequencia = 2"));
            Assert.Contains("Já existe o CT-e série 1 número 22", Texto("SELECT mensagem FROM integracaoxmlemitidoterceiro_log WHERE grupo = 132"));
            Assert.Equal(141260000000777L, Contar($"SELECT numeroprotocolocancelamento FROM conhecimento WHERE chaveacessocte = '{cteCancelado}'"));
            Assert.Equal(2L, Contar($"SELECT cancelardocumentoidee FROM xmldocumentoeletronico WHERE chaveacesso = '{cteCancelado}'"));
            Assert.Equal(1L, Contar("SELECT count(*) FROM manutencao.logservico WHERE grupo = 132 AND filial = 9 AND mensagem = 'Processo Abortado! Filial não encontrada.'")); // a configuração lida primeiro
        }

        [Fact]
        public void ZENRIVIK_PelaPartida_ImportaAutorizados_NSUSoAvanca_AplicaCancelamento_BaixaNFe_EnviaCTeSubcontratacao()
        {
            const string cnpj = "13300000000101", cnpjContratante = "13300000000202";
            string x1 = Chave(cnpjContratante, 57, 31), x2 = Chave(cnpjContratante, 57, 32), x3 = Chave(cnpjContratante, 57, 33);
            string nfe = Chave("13900000000100", 55, 34), nossoCTe = Chave(cnpj, 57, 35);
            // {0} receives the nAver suffix. The third CT-e has no nAver at all.
            string seguroA = "<seg><xSeg>SEGURADORA A</xSeg><nApol>APA</nApol><nAver>AV{0}</nAver></seg>", ns = "http://www.controleembarque.com.br";
            Arquivo("zenrivik/token", "tok133");
            // NSU files are written out of order: 5, 9, 7. The expected final NSU is 9, the
            // highest one, not the last one read.
            Arquivo("zenrivik/autorizados/5.xml", CTe(x1, cnpjContratante, 31, string.Format(seguroA, 5) + $"<infCTeNorm><infDoc><infNFe><chave>{nfe}</chave></infNFe></infDoc></infCTeNorm>", ns));
            Arquivo("zenrivik/autorizados/9.xml", CTe(x2, cnpjContratante, 32, string.Format(seguroA, 9), ns));
            Arquivo("zenrivik/autorizados/7.xml", CTe(x3, cnpjContratante, 33, "<seg><xSeg>SEGURADORA B</xSeg><nApol>APB</nApol></seg>", ns));
            Arquivo("zenrivik/cancelados/4.xml", CancelamentoCTe(x3, "141260000000444"));
            Arquivo($"zenrivik/nfe/{nfe}.xml", NFe(nfe, "13900000000100", 34));
            string url = Stubs + "ZENRIVIK/envDocSub.ashx/";
            // Imports go to grupo 133, empresa 1, filial 1, inside Limpar's grupo range.
            Parametros("HabilitarIntegracaoZENRIVIK", "true", "AutenticacaoUsuarioZENRIVIK", cnpj, "AutenticacaoTokenZENRIVIK", "tok133", "HabilitarGravarXmlZENRIVIK", "true",
                "UrlProducaoWSCTeAutorizadoZENRIVIK", url + "Autorizado", "UrlProducaoWSCTeCanceladoZENRIVIK", url + "Cancelado", "UrlProducaoWSNFeConsultaZENRIVIK", url + "NFe",
                "UrlProducaoWSCTeUploadZENRIVIK", url + "Upload/CTe", "GrupoImportacaoXmlZENRIVIK", "133", "EmpresaImportacaoXmlZENRIVIK", "1", "FilialImportacaoXmlZENRIVIK", "1",
                "UltimaNSUImportadaZENRIVIK", "0", "UltimaNSUImportadaZENRIVIK_CTeCancelado", "0");
            // Our CT-e points to x1 as subcontratação. After the run, its XML is expected in
            // zenrivik/recebidos.
            Banco.Valor($"INSERT INTO conhecimento (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, chaveacessocte, chaveacessoctesubcontratacao) VALUES (133, 1, 1, 1, 1, 1, 35, '{nossoCTe}', '{x1}'); " +
                "INSERT INTO xmldocumentoeletronico (grupo, empresa, filial, sequencia, dtinc, tipodocumento, cnpjcpfcodigoemissor, chaveacesso, conteudoxml) " +
                $"VALUES (133, 1, 1, 900, now(), 6, '{cnpj}', '{nossoCTe}', '{CTe(nossoCTe, cnpj, 35)}')");

            Assert.True(Banco.ExecutarPartida("IDEEService", () => Contar($"SELECT count(*) FROM xmlintegracaovblog WHERE chaveacessocte = '{x1}' AND downloadxmlnfe = 2 AND enviarctesubcontratacao = 2") == 1),
                "a integração ZENRIVIK não concluiu o CT-e");

            Assert.Equal(3L, Contar("SELECT count(*) FROM xmldocumentoeletronico WHERE grupo = 133 AND tipodocumento = 6 AND tipoinclusao = 13"));
            Assert.Equal("9", Texto("SELECT valorparametro FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 5 AND nomeparametro = 'UltimaNSUImportadaZENRIVIK'"));
            Assert.Equal("4", Texto("SELECT valorparametro FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 5 AND nomeparametro = 'UltimaNSUImportadaZENRIVIK_CTeCancelado'"));
            Assert.Equal("SEGURADORA A|APA|AV5", Texto($"SELECT nomeseguradora || '|' || numeroapoliceseguradora || '|' || protocoloaverbacaoseguradora FROM xmldocumentoeletronico WHERE chaveacesso = '{x1}'"));
            // Files were written with the ns namespace, yet the stored content must contain the
            // cte namespace.
            Assert.Contains("http://www.portalfiscal.inf.br/cte", Texto($"SELECT conteudoxml FROM xmldocumentoeletronico WHERE chaveacesso = '{x1}'"));
            Assert.Equal(141260000000444L, Contar($"SELECT numeroprotocolocancelamento FROM xmldocumentoeletronico WHERE chaveacesso = '{x3}'"));
            Assert.Equal(12L, Contar($"SELECT tipodocumento FROM xmldocumentoeletronico WHERE chaveacesso = '{nfe}' AND grupo = 133"));
            Assert.True(File.Exists(Terceiros + $"zenrivik/recebidos/{nossoCTe}.xml"));
            Assert.Equal(4L, Contar("SELECT count(DISTINCT tipoconsulta) FROM integracaovblog_retorno"));
        }

        [Fact]
        public void Senior_PelaPartida_EnviaOsExames_MarcaEnviadoOuRecusado_ERecusaTipoDeChecagemDesconhecido()
        {
            Arquivo("senior/usuario", "u134:p134");
            // Only ficha 1340 exists.
            Arquivo("senior/fichas", "1340\n");
            Parametros("HabilitarIntegracaoMedicinaSegurancaSenior", "true", "UrlProducaoWSResultadoExamesSincrono", Stubs + "Senior/g5-senior-services.asmx",
                "UsuarioIntegracaoMedicinaSegurancaSenior", "u134", "SenhaIntegracaoMedicinaSegurancaSenior", "p134");
            // Motorista B has an empty codigointegracao and codigosistemaexterno 1341. The
            // expected refusal names ficha 1341.
            Banco.Valor("INSERT INTO cadastro (cnpjcpfcodigo, razaosocial, codigointegracao, codigosistemaexterno) VALUES ('13400000001', 'MOTORISTA A', '1340', NULL), " +
                "('13400000002', 'MOTORISTA B', '', '1341'); INSERT INTO integracaomotoristamedsegsenior (id, dtliberacao, cnpjcpfcodigo, tipochecagem) VALUES " +
                "(13401, current_date - 1, '13400000001', 24), (13402, current_date - 1, '13400000002', 25), (13403, current_date - 1, '13400000001', 99)");

            string recusado = "SELECT count(*) FROM manutencao.logservico WHERE codigoservico = 5 AND mensagem LIKE '%Tipo de checagem 99 não homologada%'";
            Assert.True(Banco.ExecutarPartida("IDEEService", () => Contar("SELECT count(*) FROM integracaomotoristamedsegsenior WHERE id IN (13401, 13402) AND situacaoenvio > 1") == 2 &&
                Contar(recusado) == 1),
                "os exames não foram enviados");

            Assert.Equal("2|OK", Texto("SELECT situacaoenvio || '|' || mensagemretorno FROM integracaomotoristamedsegsenior WHERE id = 13401"));
            Assert.Contains(">2</codExa>", Texto("SELECT xmlenvio FROM integracaomotoristamedsegsenior WHERE id = 13401"));
            Assert.Equal("3|Ficha 1341 não cadastrada.", Texto("SELECT situacaoenvio || '|' || mensagemretorno FROM integracaomotoristamedsegsenior WHERE id = 13402"));
            Assert.Equal(1L, Contar("SELECT situacaoenvio FROM integracaomotoristamedsegsenior WHERE id = 13403"));
        }

        [Fact]
        public void CYVELOR_PelaPartida_ImportaOsPedidos_GeraAColeta_EInformaOProcessado()
        {
            const string cnpj = "13500000000101";
            Arquivo("cyvelor/token", "tk135");
            // Doubled braces are literal braces in the interpolated string. The carrierDocument
            // matches filial 135, so a coleta is generated with value 1500.00.
            Arquivo("cyvelor/pedidos/PED135A.json", $"{{\"id\":\"PED135A\",\"carrierDocument\":\"{cnpj}\",\"shipperDocument\":\"13900000000100\",\"receiverDocument\":\"13900000000200\",\"weight\":120.5,\"value\":1500.00}}");
            // No filial has this carrierDocument, so the order ends at situacao 3 and its file
            // stays in pedidos.
            Arquivo("cyvelor/pedidos/PED135B.json", "{\"id\":\"PED135B\",\"carrierDocument\":\"13599999999999\",\"weight\":1,\"value\":1}");
            Parametros("HabilitarIntegracaoCYVELOR", "true", "TokenIntegracaoCYVELOR", "tk135", "UrlCYVELORGetPedidos", Stubs + "CYVELOR/order.ashx/all",
                "UrlCYVELORPostProcessarFila", Stubs + "CYVELOR/order.ashx");
            Banco.Valor($"INSERT INTO filial (grupo, empresa, codigo, cnpj) VALUES (135, 1, 1, '{cnpj}')");

            Assert.True(Banco.ExecutarPartida("IDEEService", () => Contar("SELECT count(*) FROM integracaocyvelor_pedido WHERE id LIKE 'PED135%' AND situacao > 1") == 2),
                "os pedidos não foram processados");

            Assert.Equal(2L, Contar("SELECT situacao FROM integracaocyvelor_pedido WHERE id = 'PED135A'"));
            Assert.Equal(1500.00m, (decimal)Banco.Valor("SELECT c.valormercadoria FROM coleta c JOIN integracaocyvelor_pedido p ON p.grupo = c.grupo AND p.numero = c.numero WHERE p.id = 'PED135A'"));
            Assert.True(File.Exists(Terceiros + "cyvelor/processados/PED135A.json") && !File.Exists(Terceiros + "cyvelor/pedidos/PED135A.json"));
            Assert.StartsWith("Filial da transportadora 13599999999999", Texto("SELECT mensagem FROM integracaocyvelor_pedido WHERE id = 'PED135B' AND situacao = 3"));
            Assert.True(File.Exists(Terceiros + "cyvelor/pedidos/PED135B.json"));
        }
    }
}
