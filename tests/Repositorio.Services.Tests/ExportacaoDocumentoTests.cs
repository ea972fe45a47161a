/*
 * Integration tests for the MelbeLixSvc3 service. Each test seeds rows only in groups 115–119 and
 * ids 12000–12999, uses Rotina to switch on one service routine, runs the service through
 * Banco.ExecutarPartida until a completion condition holds, and then checks what was written to
 * the export queue, the status tables and the SMTP pickup folder. The constructor and Dispose both
 * call Limpar, so every test starts and ends without leftover rows, files or mails from these
 * ranges. The insert helpers build the inputs. SituacaoStatus, SituacaoPacote, SituacaoOcorrencia,
 * ArquivoNaFila and ArquivosDoPacote read the results back.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Repositorio.Services.Tests
{
    /// <summary>
    /// MelbeLixSvc3: exportação de documento agendada, pré-exportação e e-mail de ocorrência, que enfileiram em
    /// arquivo.exportacaoarquivo (grupos 115-119, ids 12000-12999), contra os substitutos WebRPT, NFSe, Latromi e DratevioI.
    /// </summary>
    public class ExportacaoDocumentoTests : IDisposable
    {
        /// <summary>
        /// Folder where delivered mails land as files. Limpar and Emails pick out this suite's
        /// mails by content, because every subject used here starts with "Teste 115".
        /// </summary>
        private const string PastaSmtp = "/var/tmp/repositorio-smtp/new";
        /// <summary>
        /// Target folder for directory destinations and packages. Limpar deletes it recursively, so
        /// tests that deliver files recreate it first.
        /// </summary>
        private static readonly string Pasta = Path.Combine(Path.GetTempPath(), "teste-exportacao-115");
        /// <summary>
        /// Subquery text placed after IN, selecting the queue entries of groups 115–119. Used by
        /// the cleanup script and by assertions that count queued items.
        /// </summary>
        private const string Fila = "(SELECT id FROM arquivo.exportacaoarquivo WHERE grupo BETWEEN 115 AND 119)";
        /// <summary>
        /// Subquery text for the execution status ids of destinations 12000–12999. Used to delete
        /// their parameter rows and to scope status counts.
        /// </summary>
        private const string Status = "(SELECT id FROM exportacaodocumento_destino_horario_status WHERE idexportacaodocumentodestino BETWEEN 12000 AND 12999)";

        /// <summary>
        /// Cleanup script that deletes child rows before their parents. Queue logs and binaries go
        /// before queue entries, status parameters before statuses, destinations and schedule
        /// parameters before schedules, and composition files before compositions. The binaries
        /// named in a composition's pdf and text columns are found through unnest and deleted
        /// before the compositions are deleted, because the subquery reads those composition rows.
        /// The last statement removes the service log lines left by the pending-package test.
        /// </summary>
        private const string Apagar =
            "DELETE FROM arquivo.exportacaoarquivo_log WHERE idexportacaoarquivo IN " + Fila + "; " +
            "DELETE FROM arquivo.exportacaoarquivo_arquivobinario WHERE idexportacaoarquivo IN " + Fila + "; " +
            "DELETE FROM arquivo.exportacaoarquivo WHERE grupo BETWEEN 115 AND 119; " +
            "DELETE FROM exportacaodocumento_destino_horario_status_parametro WHERE idexportdocdesthorstat IN " + Status + "; " +
            "DELETE FROM exportacaodocumento_destino_horario_status WHERE idexportacaodocumentodestino BETWEEN 12000 AND 12999; " +
            "DELETE FROM exportacaodocumento_horario_parametro WHERE idexportacaodocumentohorario BETWEEN 12000 AND 12999; " +
            "DELETE FROM exportacaodocumento_destino WHERE id BETWEEN 12000 AND 12999; DELETE FROM exportacaodocumento_horario WHERE id BETWEEN 12000 AND 12999; " +
            "DELETE FROM exportacaodocumento WHERE id BETWEEN 12000 AND 12999; DELETE FROM loteexportacaoedi WHERE grupo BETWEEN 115 AND 119; " +
            "DELETE FROM relatorio_upload WHERE id BETWEEN 12000 AND 12999; DELETE FROM relatorio WHERE id BETWEEN 12000 AND 12999; " +
            "DELETE FROM arquivobinario WHERE id BETWEEN 12000 AND 12999 OR id IN (SELECT unnest(ARRAY[idarquivobinariopdf, idarquivobinariotext]) " +
            "FROM preexportacaoarquivo_composicao WHERE id BETWEEN 12000 AND 12999); " +
            "DELETE FROM preexportacaoarquivo_composicao_arquivo WHERE idpreexportacaoarquivocomp BETWEEN 12000 AND 12999; " +
            "DELETE FROM preexportacaoarquivo_composicao WHERE id BETWEEN 12000 AND 12999; DELETE FROM preexportacaoarquivo WHERE id BETWEEN 12000 AND 12999; " +
            "DELETE FROM ocorrencia_filaemail_arquivobinario WHERE idocorrencia_filaemail BETWEEN 12000 AND 12999; " +
            "DELETE FROM ocorrencia_filaemail WHERE id BETWEEN 12000 AND 12999; DELETE FROM ocorrencia_emailconfiguracao WHERE grupo BETWEEN 115 AND 119; " +
            "DELETE FROM manifesto WHERE grupo BETWEEN 115 AND 119; DELETE FROM notafiscalservico WHERE grupo BETWEEN 115 AND 119; DELETE FROM veiculo_posicao WHERE placa = 'TST1A17'; " +
            "DELETE FROM public.unidade WHERE grupo BETWEEN 115 AND 119; DELETE FROM manutencao.logservico WHERE mensagem LIKE 'Processo Abortado! ID 12%'";

        /// <summary>
        /// Cleans first, so rows left by an interrupted run don't collide with the fixed ids. Then
        /// it points service 35's parameters at the local substitute endpoints and inserts two
        /// units of group 115.
        /// </summary>
        public ExportacaoDocumentoTests()
        {
            Limpar();
            // Format 1 is used for these URL texts, while Rotina stores its flags with format 3.
            Parametro("AvaWebRPT_Url", 1, "http://127.0.0.1:8090/dratevio/ediws/WebRPT.asmx");
            Parametro("EDIWS_RaizUrl", 1, "http://127.0.0.1:8090");
            Parametro("DratevioI_Url", 1, "http://127.0.0.1:8090/DratevioI/DratevioI.ashx");
            // Unit 1 holds the SMTP account, server, port 2525 and flags used for mail delivery.
            // Unit 2 has only a contact address and shows up as the second row of the first test's
            // report.
            Banco.Valor("INSERT INTO public.unidade (grupo, empresa, filial, codigo, email, nomecontaemail, senhacontaemail, servidorsmtp, servidorsmtpporta, autenticacaossl, autenticacaosmtp) " +
                        "VALUES (115, 1, 1, 1, 'contato@empresa115.example', 'exportacao@empresa115.example', 'senha', '127.0.0.1', 2525, 2, 2), " +
                        "(115, 1, 1, 2, 'filial@empresa115.example', NULL, NULL, NULL, NULL, 2, 2)");
        }

        /// <summary>
        /// xUnit calls Dispose after each test because the class implements IDisposable. Cleaning
        /// again leaves the shared database and folders free for other suites.
        /// </summary>
        public void Dispose()
        {
            Limpar();
        }

        private static void Limpar()
        {
            // Runs the whole delete script in a single call.
            Banco.Valor(Apagar);
            if (Directory.Exists(Pasta)) Directory.Delete(Pasta, true);
            // A missing folder yields an empty array, so the loop doesn't throw. Only mails
            // containing "Teste 115" are deleted, and other files in the folder stay.
            foreach (var arquivo in Directory.Exists(PastaSmtp) ? Directory.GetFiles(PastaSmtp) : new string[0])
                if (File.ReadAllText(arquivo).Contains("Teste 115")) File.Delete(arquivo);
        }

        private static void Parametro(string nome, int formato, string valor)
        {
            // Upsert keyed on (codigoservico, nomeparametro). A second call for the same name
            // replaces only valorparametro, and the format from the first insert is kept. Calls
            // repeated across tests therefore just overwrite the value.
            Banco.Valor("INSERT INTO manutencao.gerenciamentoservico_parametro (codigoservico, nomeparametro, formatoparametro, valorparametro) " +
                        $"VALUES (35, '{nome}', {formato}, '{valor}') ON CONFLICT (codigoservico, nomeparametro) DO UPDATE SET valorparametro = EXCLUDED.valorparametro");
        }

        /// <summary>Liga só a rotina informada do MelbeLixSvc3.</summary>
        private static void Rotina(string flag)
        {
            // Writes all five flags on every call: the one named by flag becomes "true" and the
            // rest "false". Calling it again, as the first test does before delivery, turns the
            // previous routine off.
            foreach (var nome in new[] { "ProcessarExportacaoArquivo", "ProcessarExportacaoDocumento", "ProcessarPreExportacaoArquivo", "ProcessarGeracaoEmailOcorrencia", "ProcessarRemoverArquivosAntigos" })
                Parametro(nome, 3, nome == flag ? "true" : "false");
        }

        /// <summary>Agendamento (id = horário) às 00:00 do grupo 115; colunas/valores extras da exportacaodocumento.</summary>
        private static void Agendamento(long id, int tipoexportacao, string nomearquivo, string colunas, string valores)
        {
            // Inserts the schedule and its one time row, using id both as the time row's id and as
            // its parent. colunas is appended after the fixed columns and valores after the fixed
            // values, so they must list the same number of items. For example, "geraedi,
            // idrelatorio, idrelatorioupload" pairs with "1, 12001, 12001".
            Banco.Valor("INSERT INTO exportacaodocumento (id, grupo, empresa, filial, unidade, cnpjcpfcodigo, descricao, tipoexportacao, nomearquivo, " + colunas + ") " +
                        $"VALUES ({id}, 115, 1, 1, 1, '11222333000181', 'Agendamento {id}', {tipoexportacao}, '{nomearquivo}', {valores}); " +
                        $"INSERT INTO exportacaodocumento_horario VALUES ({id}, {id}, '00:00')");
        }

        private static void Relatorio(long id, string rpt)
        {
            // The report name is Relatorio{id}.rpt, and the upload row reuses id as its own id and
            // its report id. The definition text is stored as UTF8 bytes, with single quotes
            // doubled so SQL literals inside rpt survive the outer literal.
            Banco.Valor($"INSERT INTO relatorio VALUES ({id}, 'Relatorio{id}.rpt'); INSERT INTO relatorio_upload VALUES ({id}, {id}, convert_to('{rpt.Replace("'", "''")}', 'UTF8'))");
        }

        private static void Destino(long id, long agendamento, int tipodestino, string colunas, string valores)
        {
            // In these tests, tipodestino 2 is paired with diretoriodestino and tipodestino 1 with
            // the email columns.
            Banco.Valor($"INSERT INTO exportacaodocumento_destino (id, idexportacaodocumento, tipodestino, {colunas}) VALUES ({id}, {agendamento}, {tipodestino}, {valores})");
        }

        /// <summary>
        /// A null scalar casts to a null string. ArquivoNaFila and the Assert.Null checks depend on
        /// this.
        /// </summary>
        private static string Texto(string sql) { return (string)Banco.Valor(sql); }

        private static string[] Emails(string assunto)
        {
            // Reads each mail file whole and keeps only those whose text contains the subject. If
            // the folder doesn't exist yet, the result is an empty array.
            return Directory.Exists(PastaSmtp) ? Directory.GetFiles(PastaSmtp).Select(File.ReadAllText).Where(x => x.Contains(assunto)).ToArray() : new string[0];
        }

        private static long SituacaoStatus(long destino)
        {
            // Highest situacaoarquivo among today's executions of the destination, or -1 when none
            // exist yet. This keeps a poll made before the first run from matching the awaited
            // values: 2 for success, 1 for an empty report and 3 for an error.
            return Banco.Contar($"SELECT coalesce(max(situacaoarquivo), -1) FROM exportacaodocumento_destino_horario_status WHERE idexportacaodocumentodestino = {destino} AND dthoraexecucao = current_date");
        }

        private static string ArquivoNaFila(long destino)
        {
            // Returns "name.extension:content" for the binary queued by the destination's
            // execution. For the link-only destination no binary row joins, and the test expects
            // null.
            return Texto("SELECT a.nomearquivo || '.' || a.extensao || ':' || convert_from(a.conteudoarquivo, 'UTF8') FROM exportacaodocumento_destino_horario_status s " +
                         $"JOIN arquivo.exportacaoarquivo_arquivobinario a ON a.idexportacaoarquivo = s.idexportacaoarquivo WHERE s.idexportacaodocumentodestino = {destino}");
        }

        /// <summary>
        /// Generation and delivery run as two separate runs. The first run renders the report once
        /// per schedule and queues a copy per destination. The second run switches to the delivery
        /// routine and checks the written file and the mail.
        /// </summary>
        [Fact]
        public void ExportacaoDocumento_PelaPartida_GeraORelatorioEnfileiraParaCadaDestinoEOsEnviosEntregam()
        {
            Rotina("ProcessarExportacaoDocumento");
            Relatorio(12001, "SELECT codigo, email FROM unidade WHERE grupo = @grupo::int ORDER BY codigo");
            // {GRUPO}, {AAAA}, {MM} and {DD} are expected to become 115 and today's date, giving
            // the name built in nome below.
            Agendamento(12001, 1, "UNI{GRUPO}_{AAAA}{MM}{DD}.txt", "geraedi, idrelatorio, idrelatorioupload", "1, 12001, 12001");
            // Schedule parameter 'grupo' with value '{GRUPO}' and type 6. The report query reads
            // it as @grupo::int, and the count below expects the resolved '115' stored for both
            // destinations.
            Banco.Valor("INSERT INTO exportacaodocumento_horario_parametro (idexportacaodocumentohorario, nomeparametro, valorparametro, tipoparametro) VALUES (12001, 'grupo', '{GRUPO}', 6)");
            Destino(12001, 12001, 2, "diretoriodestino", $"'{Pasta}'");
            // Email destination with attachment mode 1. {NOMEARQUIVO} is expected to become the
            // name without its extension, as the subject and body assertions show.
            Destino(12002, 12001, 1, "emaildestinatario, emailassunto, emailtexto, emailmodoenvioanexo",
                "'cliente@destino.example', 'Teste 115 {NOMEARQUIVO}', '<p>Segue {NOMEARQUIVO}</p>', 1");
            // Recreated because Limpar deleted the folder.
            Directory.CreateDirectory(Pasta);
            string nome = "UNI115_" + DateTime.Today.ToString("yyyyMMdd");

            // Waits until both destinations have today's status at 2.
            bool gerou = Banco.ExecutarPartida("MelbeLixSvc3", () => SituacaoStatus(12001) == 2 && SituacaoStatus(12002) == 2);

            Assert.True(gerou, "as execuções não foram gravadas: " + Texto("SELECT string_agg(mensagemerro, ' | ') FROM exportacaodocumento_destino_horario_status WHERE idexportacaodocumentodestino BETWEEN 12000 AND 12999"));
            // Expected content, lines joined with CRLF: the report file name, the resolved
            // parameter, then one "code;email" row per unit in code order.
            string conteudo = nome + ".txt:Relatorio12001.rpt\r\ngrupo=115\r\n1;contato@empresa115.example\r\n2;filial@empresa115.example";
            Assert.Equal(conteudo, ArquivoNaFila(12001));
            Assert.Equal(conteudo, ArquivoNaFila(12002));
            // The directory destination is queued with tipoenvio 2 and the folder path.
            Assert.Equal($"2|{Pasta}", Texto("SELECT e.tipoenvio || '|' || e.diretorioexportacao FROM arquivo.exportacaoarquivo e JOIN exportacaodocumento_destino_horario_status s ON s.idexportacaoarquivo = e.id WHERE s.idexportacaodocumentodestino = 12001"));
            Assert.Equal($"1|Teste 115 {nome}|<p>Segue {nome}</p>", Texto("SELECT e.tipoenvio || '|' || e.emailassunto || '|' || e.emailconteudo FROM arquivo.exportacaoarquivo e JOIN exportacaodocumento_destino_horario_status s ON s.idexportacaoarquivo = e.id WHERE s.idexportacaodocumentodestino = 12002"));
            Assert.Equal(2L, Banco.Contar($"SELECT count(*) FROM exportacaodocumento_destino_horario_status_parametro WHERE nome = 'grupo' AND valor = '115' AND idexportdocdesthorstat IN {Status}"));
            // geraedi is 1, so exactly one EDI batch row must be linked to the status through
            // group, company and sequence, and named after the file.
            Assert.Equal(1L, Banco.Contar("SELECT count(*) FROM loteexportacaoedi l JOIN exportacaodocumento_destino_horario_status s ON s.grupoloteexportacaoedi = l.grupo " +
                                          $"AND s.empresaloteexportacaoedi = l.empresa AND s.idloteexportacaoedi = l.sequencia WHERE s.idexportacaodocumentodestino = 12001 AND l.nomearquivo = '{nome}.txt'"));

            Rotina("ProcessarExportacaoArquivo");
            // Both queue entries of the range must reach situacao 2.
            bool entregou = Banco.ExecutarPartida("MelbeLixSvc3", () => Banco.Contar($"SELECT count(*) FROM arquivo.exportacaoarquivo WHERE situacao = 2 AND id IN {Fila}") == 2);

            Assert.True(entregou, "a fila não foi entregue: " + Texto($"SELECT string_agg(mensagem, ' | ') FROM arquivo.exportacaoarquivo_log WHERE idexportacaoarquivo IN {Fila}"));
            // Strips the "name.txt:" prefix. The name has 7 + 8 = 15 characters, so the content
            // starts after 20 characters.
            Assert.Equal(conteudo.Substring(nome.Length + 5), File.ReadAllText(Path.Combine(Pasta, nome + ".txt")));
            // Assert.Single fails if the mail was sent twice or not at all.
            Assert.Contains(nome + ".txt", Assert.Single(Emails("Teste 115 " + nome)));
        }

        /// <summary>
        /// Two URL schedules (tipoexportacao 2). One downloads a CSV file into the folder. The
        /// other only mails a link, which must be swapped for a DratevioI key link.
        /// </summary>
        [Fact]
        public void ExportacaoDocumento_Latromi_BaixaOArquivoDaUrlOuEnviaOLinkCifrado()
        {
            Rotina("ProcessarExportacaoDocumento");
            // The file name has day-then-month placeholders and expects a .csv extension from
            // urltipoarquivogerado.
            Agendamento(12011, 2, "vendas_{DD}{MM}", "url, urltipoarquivogerado", "'http://127.0.0.1:8090/Latromi/Latromi.ashx?relatorio=vendas&_sessao=x', 'csv'");
            // {EMPRESA} is expected to resolve to 1 and to reach the substitute, which echoes it
            // as "empresa;1".
            Banco.Valor("INSERT INTO exportacaodocumento_horario_parametro (idexportacaodocumentohorario, nomeparametro, valorparametro, tipoparametro) VALUES (12011, 'empresa', '{EMPRESA}', 6)");
            Destino(12011, 12011, 2, "diretoriodestino", $"'{Pasta}'");
            Agendamento(12012, 2, "vendaslink", "url, urltipoarquivogerado", "'http://127.0.0.1:8090/Latromi/Latromi.ashx?relatorio=vendas', 'pdf'");
            // Mode 2 sends the link through {URL} in the body instead of attaching a file.
            Destino(12012, 12012, 1, "emaildestinatario, emailassunto, emailtexto, emailmodoenvioanexo", "'cliente@destino.example', 'Teste 115 link', 'Baixe em {URL}', 2");

            bool gerou = Banco.ExecutarPartida("MelbeLixSvc3", () => SituacaoStatus(12011) == 2 && SituacaoStatus(12012) == 2);

            Assert.True(gerou, "as execuções não foram gravadas: " + Texto("SELECT string_agg(mensagemerro, ' | ') FROM exportacaodocumento_destino_horario_status WHERE idexportacaodocumentodestino BETWEEN 12000 AND 12999"));
            // The _sessao query parameter must not appear among the echoed parameters, only the
            // report name and the schedule parameter.
            Assert.Equal("vendas_" + DateTime.Today.ToString("ddMM") + ".csv:relatorio;vendas\r\nempresa;1", ArquivoNaFila(12011));
            string link = "http://127.0.0.1:8090/Latromi/Latromi.ashx?relatorio=vendas&exportNow=PDF";
            // The stored link gets exportNow=PDF from the pdf file type.
            Assert.Equal(link, Texto("SELECT urllatromi FROM exportacaodocumento_destino_horario_status WHERE idexportacaodocumentodestino = 12012"));
            // Link mode queues no binary.
            Assert.Null(ArquivoNaFila(12012));
            string texto = Texto("SELECT e.emailconteudo FROM arquivo.exportacaoarquivo e JOIN exportacaodocumento_destino_horario_status s ON s.idexportacaoarquivo = e.id WHERE s.idexportacaodocumentodestino = 12012");
            // The body's {URL} must become a DratevioI Arquivo.aspx key link, and the original
            // report address must not appear anywhere in the text.
            Assert.StartsWith("Baixe em http://127.0.0.1:8090/DratevioI/DratevioI.ashx/web/Arquivo.aspx?k=", texto);
            Assert.DoesNotContain("Latromi", texto);
        }

        /// <summary>
        /// An empty result and a failed connection must each record a status and queue nothing.
        /// </summary>
        [Fact]
        public void ExportacaoDocumento_RelatorioVazioOuComErro_GravaASituacaoENaoEnfileira()
        {
            Rotina("ProcessarExportacaoDocumento");
            // Group 119 has no units, so this query returns no rows.
            Relatorio(12021, "SELECT codigo FROM unidade WHERE grupo = 119");
            Agendamento(12021, 1, "vazio.pdf", "idrelatorio, idrelatorioupload", "12021, 12021");
            Destino(12021, 12021, 2, "diretoriodestino", $"'{Pasta}'");
            // Same report, but through an alternative connection with a wrong password. The
            // password error is expected to be stored in mensagemerro.
            Agendamento(12022, 1, "erro.pdf", "idrelatorio, idrelatorioupload, odbcalternativonome, odbcalternativoporta, odbcalternativonomedatabase, odbcalternativousuario, odbcalternativosenha",
                "12021, 12021, '127.0.0.1', 5432, 'repositorio', 'repositorio', 'senhaerrada'");
            Destino(12022, 12022, 2, "diretoriodestino", $"'{Pasta}'");

            // Waits for situation 1 (empty) on the first destination and 3 (error) on the second.
            bool gravou = Banco.ExecutarPartida("MelbeLixSvc3", () => SituacaoStatus(12021) == 1 && SituacaoStatus(12022) == 3);

            Assert.True(gravou, "as situações não foram gravadas: " + Texto("SELECT string_agg(situacaoarquivo || ' ' || coalesce(mensagemerro, ''), ' | ') FROM exportacaodocumento_destino_horario_status WHERE idexportacaodocumentodestino BETWEEN 12000 AND 12999"));
            Assert.Contains("password authentication failed", Texto("SELECT mensagemerro FROM exportacaodocumento_destino_horario_status WHERE idexportacaodocumentodestino = 12022"));
            // Neither status may point at a queue entry, and the range must contain no queue rows.
            Assert.Equal(0L, Banco.Contar($"SELECT count(*) FROM exportacaodocumento_destino_horario_status WHERE idexportacaoarquivo IS NOT NULL AND id IN {Status}"));
            Assert.Equal(0L, Banco.Contar($"SELECT count(*) FROM arquivo.exportacaoarquivo WHERE id IN {Fila}"));
        }

        /// <summary>Pré-exportação (grupo 116) com os destinos informados ("coluna, ..." e "valor, ...").</summary>
        private static void Pacote(long id, int tipoenvio, int agruparpdf, int compactar, string colunas, string valores)
        {
            // A new package is pending (situacao 1), with document type 6 and sequence id − 12000,
            // so 12101 becomes 101. colunas and valores add the destination columns.
            Banco.Valor("INSERT INTO preexportacaoarquivo (id, grupo, empresa, filial, unidade, tipodocumento, numerosequencia, descricao, tipoenvio, situacao, agruparpdf, compactar, identificadordownload, " + colunas + ") " +
                        $"VALUES ({id}, 116, 1, 1, 1, 6, {id - 12000}, 'Pacote {id}', {tipoenvio}, 1, {agruparpdf}, {compactar}, 'pacote{id}', {valores})");
        }

        /// <summary>Documento de um pacote: NFS-e eletrônica autorizada (DANFSe pelo EDIWS) quando relatorio é nulo, senão o relatório com os parâmetros JSON.</summary>
        private static void Composicao(long id, long pacote, int tipoarmazenamento, long? relatorio, int tipodocumentogerar = 1)
        {
            // A null relatorio makes a type-10 electronic NFS-e (emissaoeletronica 1, no report).
            // Otherwise it makes a type-6 document rendered from the report (emissaoeletronica 2).
            // Braces are doubled so the interpolated string emits the JSON array with numero = id
            // − 12000.
            Banco.Valor("INSERT INTO preexportacaoarquivo_composicao (id, idpreexportacaoarquivo, situacao, tipoarmazenamento, grupo, empresa, filial, unidade, tipodocumento, " +
                        "diferenciadornumero, serie, numerosequencia, chaveacesso, emissaoeletronica, tipodocumentogerar, idrelatorio, parametro) " +
                        $"VALUES ({id}, {pacote}, 1, {tipoarmazenamento}, 116, 1, 1, 1, {(relatorio == null ? 10 : 6)}, 0, 1, {id - 12000}, 'CH{id}', {(relatorio == null ? 1 : 2)}, " +
                        $"{tipodocumentogerar}, {(relatorio == null ? "NULL" : relatorio.ToString())}, '[{{\"nome\":\"numero\",\"valor\":\"{id - 12000}\"}}]')");
            // Matching NFS-e row with the same number, situacaonfse 3 and service value 150.
            if (relatorio == null)
                Banco.Valor($"INSERT INTO notafiscalservico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, situacaonfse, valorservico) VALUES (116, 1, 1, 1, 0, 1, {id - 12000}, 3, 150)");
        }

        private static long SituacaoPacote(long id) { return Banco.Contar($"SELECT situacao FROM preexportacaoarquivo WHERE id = {id}"); }

        private static string ArquivosDoPacote(long id)
        {
            // Lists a package's queued file names, with any trailing lowercase extension removed
            // from nomearquivo and the extension column appended. Names are sorted and joined with
            // ", ".
            return Texto("SELECT string_agg(regexp_replace(a.nomearquivo, '[.][a-z]+$', '') || '.' || a.extensao, ', ' ORDER BY a.nomearquivo) FROM preexportacaoarquivo p " +
                         $"JOIN arquivo.exportacaoarquivo_arquivobinario a ON a.idexportacaoarquivo = p.idexportacaoarquivo WHERE p.id = {id}");
        }

        /// <summary>
        /// Three packages. 12101 merges its documents into one PDF for a folder. 12102 zips them
        /// for mail. 12103 references a missing report and must abort without queueing.
        /// </summary>
        [Fact]
        public void PreExportacao_PelaPartida_GeraAsComposicoesEEnfileiraOPacoteAgrupadoOuCompactado()
        {
            Rotina("ProcessarPreExportacaoArquivo");
            Relatorio(12101, "DACTE");
            // agruparpdf 1 and compactar 2: a single merged Documentos.pdf is expected.
            Pacote(12101, 2, 1, 2, "diretorioexportacao", $"'{Pasta}'");
            Composicao(12101, 12101, 1, null);
            Composicao(12102, 12101, 2, 12101);
            // agruparpdf 2 and compactar 1: a zip named DOC6_102.zip is expected.
            Pacote(12102, 1, 2, 1, "emaildestinatario, emailassunto, emailconteudo", "'cliente@destino.example', 'Teste 115 pacote', '<p>Documentos</p>'");
            // tipodocumentogerar 4 is expected to produce an entry named with the EDI_103_ prefix
            // inside the zip.
            Composicao(12103, 12102, 1, 12101, 4);
            Composicao(12104, 12102, 2, null);
            Pacote(12103, 2, 2, 2, "diretorioexportacao", $"'{Pasta}'");
            // Report 12999 is never inserted.
            Composicao(12105, 12103, 2, 12999);

            // Waits for 12101 and 12102 to be queued (2) and 12103 to be aborted (3).
            bool gerou = Banco.ExecutarPartida("MelbeLixSvc3", () => SituacaoPacote(12101) == 2 && SituacaoPacote(12102) == 2 && SituacaoPacote(12103) == 3);

            Assert.True(gerou, "os pacotes não terminaram: " + Texto("SELECT string_agg(id || ' ' || situacao || ' ' || coalesce(mensagem, ''), ' | ') FROM preexportacaoarquivo_composicao WHERE id BETWEEN 12000 AND 12999"));
            Assert.Equal("2|" + Pasta + "|Documentos.pdf", Texto("SELECT e.tipoenvio || '|' || e.diretorioexportacao FROM arquivo.exportacaoarquivo e JOIN preexportacaoarquivo p ON p.idexportacaoarquivo = e.id WHERE p.id = 12101") + "|" + ArquivosDoPacote(12101));
            string pdf = Texto("SELECT convert_from(a.conteudoarquivo, 'LATIN1') FROM preexportacaoarquivo p JOIN arquivo.exportacaoarquivo_arquivobinario a ON a.idexportacaoarquivo = p.idexportacaoarquivo WHERE p.id = 12101");
            // The merged PDF, read as LATIN1, must declare two pages and contain text from both
            // the NFS-e and the report document.
            Assert.Contains("/Count 2", pdf);
            Assert.Contains("mero 101) ' (Valor dos servi", pdf);
            Assert.Contains("(numero=102)", pdf);
            Assert.Equal("1|Teste 115 pacote|DOC6_102.zip", Texto("SELECT e.tipoenvio || '|' || e.emailassunto FROM arquivo.exportacaoarquivo e JOIN preexportacaoarquivo p ON p.idexportacaoarquivo = e.id WHERE p.id = 12102") + "|" + ArquivosDoPacote(12102));
            // Each position test adds 1 when a name is found in the zip bytes, so 2 means both
            // entries are present.
            Assert.Equal(2L, Banco.Contar("SELECT (position(convert_to('NFS-e_CH12104.pdf', 'UTF8') IN a.conteudoarquivo) > 0)::int + (position(convert_to('EDI_103_', 'UTF8') IN a.conteudoarquivo) > 0)::int " +
                                          "FROM preexportacaoarquivo p JOIN arquivo.exportacaoarquivo_arquivobinario a ON a.idexportacaoarquivo = p.idexportacaoarquivo WHERE p.id = 12102"));
            Assert.Null(Banco.Valor("SELECT idexportacaoarquivo FROM preexportacaoarquivo WHERE id = 12103"));
            Assert.Equal("3 Processo Abortado! Relatório não encontrado.", Texto("SELECT situacao || ' ' || mensagem FROM preexportacaoarquivo_composicao WHERE id = 12105"));
            // No composition file rows may remain for the range after packaging.
            Assert.Equal(0L, Banco.Contar("SELECT count(*) FROM preexportacaoarquivo_composicao_arquivo WHERE idpreexportacaoarquivocomp BETWEEN 12000 AND 12999"));
        }

        /// <summary>
        /// A composition that can't be saved must keep its package pending. Once the trigger is
        /// gone, a second run queues the package.
        /// </summary>
        [Fact]
        public void PreExportacao_ComposicaoPendente_PacoteAguardaAteTodasGeradas()
        {
            Rotina("ProcessarPreExportacaoArquivo");
            Pacote(12111, 2, 2, 2, "diretorioexportacao", $"'{Pasta}'");
            Composicao(12111, 12111, 1, null);
            Composicao(12112, 12111, 1, null);
            // a gravação do documento 12112 falha (ele continua pendente) até o gatilho ser removido
            Banco.Valor("CREATE OR REPLACE FUNCTION teste_falha_12112() RETURNS trigger AS $$ BEGIN RAISE EXCEPTION 'falha ao gravar o documento'; END $$ LANGUAGE plpgsql; " +
                        "CREATE TRIGGER teste_falha_12112 BEFORE UPDATE ON preexportacaoarquivo_composicao FOR EACH ROW WHEN (OLD.id = 12112) EXECUTE FUNCTION teste_falha_12112()");
            // The finally block drops the trigger even when an assertion fails. Otherwise it would
            // go on blocking updates to row 12112 in later runs.
            try
            {
                // Completion is signalled by the service log line that reports pending records for
                // package 12111.
                bool aguardou = Banco.ExecutarPartida("MelbeLixSvc3", () => Banco.Contar("SELECT count(*) FROM manutencao.logservico WHERE mensagem = 'Processo Abortado! ID 12111 existem registro pendentes.'") > 0);

                Assert.True(aguardou, "o pacote não aguardou o documento pendente");
                // Ordered by id: 12111 was generated (2) and 12112 is still pending (1).
                Assert.Equal("2 1", Texto("SELECT string_agg(situacao::text, ' ' ORDER BY id) FROM preexportacaoarquivo_composicao WHERE idpreexportacaoarquivo = 12111"));
                Assert.Equal(1L, SituacaoPacote(12111));
                Assert.Equal(0L, Banco.Contar($"SELECT count(*) FROM arquivo.exportacaoarquivo WHERE id IN {Fila}"));
            }
            finally
            {
                Banco.Valor("DROP TRIGGER IF EXISTS teste_falha_12112 ON preexportacaoarquivo_composicao; DROP FUNCTION IF EXISTS teste_falha_12112()");
            }

            // Second run without the trigger. Both compositions can now be generated, so the
            // package is queued.
            bool enfileirou = Banco.ExecutarPartida("MelbeLixSvc3", () => SituacaoPacote(12111) == 2);

            Assert.True(enfileirou, "o pacote não foi enfileirado depois de gerados os documentos");
            // Both NFS-e PDFs are named after their access keys.
            Assert.Equal("NFS-e_CH12111.pdf, NFS-e_CH12112.pdf", ArquivosDoPacote(12111));
        }

        /// <summary>Item da fila de e-mail de ocorrência (grupo 117, documento de origem CT-e 900) do manifesto 2/345.</summary>
        private static void ItemOcorrencia(long id, int ocorrencia, string assunto, string conteudo, int enviarcomprovante = 2)
        {
            // The queue item starts open (situacaoemail 1). It has source document 900 and points
            // to manifest series 2, number 345. enviarcomprovante defaults to 2, and the first
            // mail test passes 1 to attach the proofs.
            Banco.Valor("INSERT INTO ocorrencia_filaemail (id, grupo, empresa, ocorrencia, tipodocumentoorigem, situacaoemail, emaildestinatario, emailassunto, emailconteudo, " +
                        "enviarcomprovante, compactararquivo, filialdocumentoorigem, unidadedocumentoorigem, numerosequenciadocumentoorigem, grupomanifesto, empresamanifesto, " +
                        "filialmanifesto, unidademanifesto, diferenciadornumeromanifesto, seriemanifesto, numerosequenciamanifesto) " +
                        $"VALUES ({id}, 117, 1, {ocorrencia}, 6, 1, 'cliente@destino.example', '{assunto}', '{conteudo}', {enviarcomprovante}, 1, 1, 1, 900, 117, 1, 1, 1, 0, 2, 345)");
        }

        private static string SituacaoOcorrencia(long id)
        {
            // Returns the situation alone when logenvio is null, otherwise the situation, a space
            // and the log.
            return Texto($"SELECT situacaoemail || coalesce(' ' || logenvio, '') FROM ocorrencia_filaemail WHERE id = {id}");
        }

        /// <summary>
        /// The mail must resolve PARAM, QUERY and POSICAOVEICULO placeholders, replace the proof
        /// link with a key link, and zip both attached images.
        /// </summary>
        [Fact]
        public void EmailOcorrencia_PelaPartida_MontaOEmailComConsultaPosicaoELinkCifradoEAnexaOsComprovantes()
        {
            Rotina("ProcessarGeracaoEmailOcorrencia");
            // Two manifests share number 345 but differ in series, so the configured query must
            // filter by series to get the first vehicle. The vehicle has two positions, and the
            // expected text uses the later one. The configuration for occurrence 10 holds the
            // query with PARAM placeholders.
            Banco.Valor("INSERT INTO manifesto (grupo, empresa, sequencia, veiculo, motorista, dtemissao, filial, unidade, diferenciadornumero, serie, numerosequencia) " +
                        "VALUES (117, 1, 1, 'TST1A17', 'JOAO DA SILVA', now(), 1, 1, 0, 2, 345), (117, 1, 2, 'OUT9Z99', 'OUTRO', now(), 1, 1, 0, 3, 345); " +
                        "INSERT INTO veiculo_posicao (placa, dtposicao, latitude, longitude, localizacao) VALUES " +
                        "('TST1A17', '2026-12-01 08:00', -22.9, -43.2, 'Rio de Janeiro/RJ'), ('TST1A17', '2026-12-01 14:30', -23.55, -46.63, 'São Paulo/SP'); " +
                        "INSERT INTO ocorrencia_emailconfiguracao VALUES (117, 1, 10, 6, 1, NULL, 'SELECT veiculo, motorista FROM manifesto WHERE grupo = {? PARAM grupomanifesto} " +
                        "AND serie = {? PARAM seriemanifesto} AND numerosequencia = {? PARAM numerosequenciamanifesto}'); " +
                        "INSERT INTO arquivobinario VALUES (12201, 'canhoto1.jpg', 'jpg', 3, 'abc', now()), (12202, 'canhoto2.jpg', 'jpg', 3, 'def', now())");
            // The subject resolves to series/number, giving "2/345". The body draws vehicle and
            // driver from the query, then the position, then a proof link that must be rewritten.
            ItemOcorrencia(12201, 10, "Teste 115 entrega MDF-e {? PARAM seriemanifesto}/{? PARAM numerosequenciamanifesto}",
                "Veículo {? QUERY veiculo}, motorista {? QUERY motorista}: {? POSICAOVEICULO}. Comprovante: http://127.0.0.1:8090/DratevioI/DratevioI.ashx/web/comprovante?cte=900 ", 1);
            Banco.Valor("INSERT INTO ocorrencia_filaemail_arquivobinario VALUES (12201, 12201), (12201, 12202)");

            // Waits until the item leaves situation 1.
            bool gerou = Banco.ExecutarPartida("MelbeLixSvc3", () => SituacaoOcorrencia(12201) != "1");

            Assert.True(gerou, "o item continuou aberto");
            // "2" with no log means success and a null logenvio.
            Assert.Equal("2", SituacaoOcorrencia(12201));
            Assert.Equal("1|OCORRENCIA|Teste 115 entrega MDF-e 2/345", Texto("SELECT e.tipoenvio || '|' || e.descricao || '|' || e.emailassunto FROM arquivo.exportacaoarquivo e JOIN ocorrencia_filaemail o ON o.idexportacaoarquivo = e.id WHERE o.id = 12201"));
            string texto = Texto("SELECT e.emailconteudo FROM arquivo.exportacaoarquivo e JOIN ocorrencia_filaemail o ON o.idexportacaoarquivo = e.id WHERE o.id = 12201");
            // The position is rendered with six-decimal coordinates and the time of the later
            // record.
            Assert.StartsWith("Veículo TST1A17, motorista JOAO DA SILVA: TST1A17 em São Paulo/SP (-23.550000, -46.630000) às 01/12/2026 14:30. " +
                              "Comprovante: http://127.0.0.1:8090/DratevioI/DratevioI.ashx/web/Arquivo.aspx?k=", texto);
            Assert.DoesNotContain("cte=900", texto);
            // The zip name combines the source document number and the item id.
            Assert.Equal("Comprovante_900_12201.zip", Texto("SELECT a.nomearquivo FROM arquivo.exportacaoarquivo_arquivobinario a JOIN ocorrencia_filaemail o ON o.idexportacaoarquivo = a.idexportacaoarquivo WHERE o.id = 12201"));
            Assert.Equal(2L, Banco.Contar("SELECT (position(convert_to('canhoto1.jpg', 'UTF8') IN a.conteudoarquivo) > 0)::int + (position(convert_to('canhoto2.jpg', 'UTF8') IN a.conteudoarquivo) > 0)::int " +
                                          "FROM arquivo.exportacaoarquivo_arquivobinario a JOIN ocorrencia_filaemail o ON o.idexportacaoarquivo = a.idexportacaoarquivo WHERE o.id = 12201"));
        }

        /// <summary>
        /// Items 12211 and 12212 must end in situation 4 with a JSON log and queue nothing. 12211
        /// has no configuration at all, and 12212's configuration is expected to count as inactive.
        /// </summary>
        [Fact]
        public void EmailOcorrencia_ConfiguracaoAusenteOuInativa_TerminaNaSituacao4SemEnfileirar()
        {
            Rotina("ProcessarGeracaoEmailOcorrencia");
            // The only configuration row is for occurrence 12, with its fifth value 2 and a date
            // one day in the past.
            Banco.Valor("INSERT INTO ocorrencia_emailconfiguracao VALUES (117, 1, 12, 6, 2, now() - interval '1 day', 'SELECT 1')");
            ItemOcorrencia(12211, 11, "Teste 115 sem configuração", "x");
            ItemOcorrencia(12212, 12, "Teste 115 configuração inativa", "x");

            bool terminou = Banco.ExecutarPartida("MelbeLixSvc3", () => SituacaoOcorrencia(12211) != "1" && SituacaoOcorrencia(12212) != "1");

            Assert.True(terminou, "os itens continuaram abertos");
            // The log is a JSON object keyed "999" holding the abort message.
            Assert.Equal("4 { \"999\" : \"Processo Abortado! Erro ao buscar configuração, nenhuma configuração encontrada.\"}", SituacaoOcorrencia(12211));
            Assert.Equal("4 { \"999\" : \"Processo Abortado! Erro ao buscar configuração, configuração inativa.\"}", SituacaoOcorrencia(12212));
            // No queue entry may be created for either item.
            Assert.Equal(0L, Banco.Contar($"SELECT count(*) FROM arquivo.exportacaoarquivo WHERE id IN {Fila}"));
        }
    }
}
