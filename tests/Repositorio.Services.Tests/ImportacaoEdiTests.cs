/*
 * Integration tests for EDI import. Some tests run the AvaImportEdi service through
 * Banco.ExecutarPartida against ediprogramacao schedules for group 94. These schedules read NOTFIS
 * and fuel-invoice files from local folders or the local FTP, and the tests check the note tables,
 * the schedule log and the work and backup folders. Other tests call
 * PelvivioImportaNotaFiscalSimples directly: executeImport loads a fuel file into
 * pre_notafiscalsimples, and processaNotaSimples turns a pre-note into notafiscalsimples, its item
 * and a contapagar row. The constructor clears old data and inserts the supplier, parameter,
 * product and vehicle setup; Dispose clears again.
 */
using System;
using System.IO;
using System.Linq;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using Repositorio.Services.PelvivioImportaNotaFiscalSimples;
using Xunit;

namespace Repositorio.Services.Tests
{
    public class ImportacaoEdiTests : IDisposable
    {
        /// <summary>
        /// Supplier document used as cnpjcpfcodigo throughout. Apagar's prefix 9400000000 covers it
        /// and the other documents these tests create.
        /// </summary>
        private const string Fornecedor = "94000000000353";
        private static readonly string Pasta = Path.Combine(Path.GetTempPath(), "teste-edi-94");
        /// <summary>
        /// FTP folder behind caminhopastaftp edi9403, written and checked directly by the FTP test.
        /// </summary>
        private const string PastaFtp = "/var/tmp/repositorio-ftp/edi9403";

        /// <summary>
        /// Data is deleted by group 94, by schedule sequence, by identifiers containing TESTE94 and
        /// by the TST94 plate prefix. Error rows go through their pre-note ids before the pre-notes
        /// are deleted.
        /// </summary>
        private const string Apagar =
            "DELETE FROM ediprogramacao WHERE sequencia BETWEEN 9401 AND 9409; DELETE FROM ediprogramacao_log WHERE sequencia BETWEEN 9401 AND 9409; " +
            "DELETE FROM ediprocessado WHERE identificador LIKE '%TESTE94%'; DELETE FROM pre_notafiscalcliente WHERE grupo = 94; DELETE FROM notafiscalcliente WHERE grupo = 94; " +
            "DELETE FROM pre_notafiscalsimples_erro WHERE idnota IN (SELECT id FROM pre_notafiscalsimples WHERE grupo = 94); " +
            "DELETE FROM pre_notafiscalsimples_item WHERE grupo = 94; DELETE FROM pre_notafiscalsimples WHERE grupo = 94; DELETE FROM notafiscalsimples WHERE grupo = 94; " +
            "DELETE FROM notafiscalsimples_item WHERE grupo = 94; DELETE FROM contapagar WHERE grupo = 94; DELETE FROM cadastro WHERE cnpjcpfcodigo LIKE '9400000000%'; " +
            "DELETE FROM unidade_parametro WHERE grupo = 94; DELETE FROM empresa_parametro WHERE grupo = 94; DELETE FROM cadastro_vinculo_parametro WHERE grupo = 94; " +
            "DELETE FROM cadastro_vinculo_parametrotipodocumento WHERE grupo = 94; DELETE FROM produto_clifor_fornecedor WHERE grupo = 94; " +
            "DELETE FROM produto_agrupamento WHERE grupo = 94; DELETE FROM veiculo WHERE placa LIKE 'TST94%'; DELETE FROM veiculo_motorista WHERE grupo = 94; " +
            "DELETE FROM planoconta_habilitado_centrocusto WHERE grupo = 94; DELETE FROM bloqueiocontabilidade WHERE grupo = 94; DELETE FROM bloqueiocontabilidade_usuario WHERE grupo = 94";

        /// <summary>
        /// Group 94, company 1 setup: supplier cadastro, unit and company parameters with
        /// tipodocumento 30, and the supplier link with payment form 1. It also maps supplier
        /// product code '1' to DIESEL, whose grouping carries 4101 and 300 (300 is the centrocusto
        /// a later test reads back), and adds vehicle TST9401 owned by the supplier.
        /// </summary>
        private const string Cadastros =
            "INSERT INTO cadastro (cnpjcpfcodigo, razaosocial) VALUES ('" + Fornecedor + "', 'POSTO TESTE'); " +
            "INSERT INTO unidade_parametro VALUES (94, 1, 1, 1, 30, 1, 5); INSERT INTO empresa_parametro (grupo, empresa, tipodocumento) VALUES (94, 1, 30); " +
            "INSERT INTO cadastro_vinculo_parametro VALUES (94, 1, '" + Fornecedor + "', 2, 30); " +
            "INSERT INTO cadastro_vinculo_parametrotipodocumento (grupo, empresa, cnpjcpfcodigo, tipovinculo, tipodocumento, formapagamento1) VALUES (94, 1, '" + Fornecedor + "', 2, 30, 1); " +
            "INSERT INTO produto_clifor_fornecedor VALUES (94, 1, '" + Fornecedor + "', '1', 'DIESEL'); INSERT INTO produto_agrupamento VALUES (94, 1, 'DIESEL', 10, 11, 4101, 300, 1); " +
            "INSERT INTO veiculo (placa, tipoveiculo, empresalocado, filiallocado, unidadelocado, proprietario, mediaconsumofabrica) VALUES ('TST9401', 1, 1, 1, 1, '" + Fornecedor + "', 2.5); ";

        public ImportacaoEdiTests()
        {
            Limpar();
            Banco.Valor(Cadastros);
        }

        public void Dispose()
        {
            Limpar();
        }

        private static void Limpar()
        {
            Banco.Valor(Apagar);
            if (Directory.Exists(Pasta)) Directory.Delete(Pasta, true);
            if (Directory.Exists(PastaFtp)) Directory.Delete(PastaFtp, true);
        }

        /// <summary>
        /// tipo fills tipoimportacao (1 for NOTFIS, 3 for fuel in these tests) and origem fills
        /// origemimportacao (1 folder, 2 FTP). For FTP, pastaOrigem holds the host. Work and backup
        /// folders sit under Pasta. Files end in subfolders named sequence plus supplier, for
        /// example 9401 + Fornecedor. The FTP fields are filled even for folder origins.
        /// </summary>
        private static string Agenda(int sequencia, int tipo, int origem, string pastaOrigem, string mascara = "*.txt", int codigoedi = 2000)
        {
            return "INSERT INTO ediprogramacao (sequencia, tipoimportacao, origemimportacao, codigoedi, diretorioorigemimportacao, usuarioftpimportacao, senhaftpimportacao, " +
                   "portaftpimportacao, caminhopastaftp, mascaraarquivo, diretoriodestino, diretoriobackup, cnpjcpfcodigo, grupo, empresa, filial, unidade, usuarioimportacao) " +
                   $"VALUES ({sequencia}, {tipo}, {origem}, {codigoedi}, '{pastaOrigem}', 'edi', 'edi', 2121, 'edi9403', '{mascara}', '{Path.Combine(Pasta, "trabalho")}', " +
                   $"'{Path.Combine(Pasta, "backup")}', '{Fornecedor}', 94, 1, 1, 1, 7)";
        }

        /// <summary>Registro NOTFIS de 320 posições com os campos nas posições (1 = primeira) informadas.</summary>
        private static string Notfis(string registro, params object[] posicaoValor)
        {
            // Pads the record code to 320 characters, then overwrites each (position, text) pair
            // in place. For example, (4, "EMBARCADORA TESTE") fills columns 4 to 20. Pairs must
            // alternate int and string, and text running past column 320 makes CopyTo throw.
            var linha = (registro + new string(' ', 320)).ToCharArray(0, 320);
            for (int i = 0; i < posicaoValor.Length; i += 2)
                ((string)posicaoValor[i + 1]).CopyTo(0, linha, (int)posicaoValor[i] - 1, ((string)posicaoValor[i + 1]).Length);
            return new string(linha);
        }

        private static string ArquivoNotfis(string identificador, params int[] notas)
        {
            // Header 000 with the identificador at column 84, then records 310, 311 and 312
            // (destination name, document, city, state), then one 313 per note number zero-padded
            // to eight digits at column 33, joined with CRLF. Each 313 carries the same remaining
            // fields.
            return string.Join("\r\n", new[] {
                Notfis("000", 4, "EMBARCADORA TESTE", 39, "TRANSPORTADORA", 74, "101226", 80, "1200", 84, identificador),
                Notfis("310", 4, "NOTFI101212001"),
                Notfis("311", 4, "94000000000191"),
                Notfis("312", 4, "CLIENTE DESTINO LTDA", 44, "94000000000272", 133, "CURITIBA", 186, "PR") }
                .Concat(notas.Select(n => Notfis("313", 30, "1", 33, n.ToString("00000000"), 41, "10122026", 79, "0000500", 86, "000000000150000", 101, "0012050"))));
        }

        /// <summary>Nota no layout 2000: fornecedor, número, emissão, placa, hodômetro, combustível, quantidade (3 dec.), unitário (4 dec.), total (2 dec.).</summary>
        private static string Nota2000(string fornecedor, int numero, string placa, int hodometro)
        {
            // Fields in order: record 001, supplier padded to 14, number to 9 digits, date, plate
            // to 7, odometer to 10 digits, code 001, then quantity, unit price and total, and a
            // 40-character description. With the listed decimals, 00000100000 is 100.000, and
            // 000000059900 is 5.9900 as unit price and 599.00 as total (100 × 5.99).
            return "001" + fornecedor.PadRight(14) + numero.ToString("000000000") + "20261210" + placa.PadRight(7) + hodometro.ToString("0000000000") + "001" +
                   "00000100000" + "000000059900" + "000000059900" + "DIESEL S10".PadRight(40);
        }

        /// <summary>
        /// Creates the folder if needed and writes with File.WriteAllText's default UTF-8. The
        /// returned FileInfo is what the direct executeImport calls take.
        /// </summary>
        private static FileInfo Gravar(string pasta, string nome, string conteudo)
        {
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, nome), conteudo);
            return new FileInfo(Path.Combine(pasta, nome));
        }

        [Fact]
        public void Notfis_PelaPartida_ImportaProcessaEMoveParaBackup()
        {
            // Two files with distinct header identifiers and three notes in total.
            Gravar(Path.Combine(Pasta, "entrada"), "notfis1.txt", ArquivoNotfis("NOTTESTE9401", 1234, 1235));
            Gravar(Path.Combine(Pasta, "entrada"), "notfis2.txt", ArquivoNotfis("NOTTESTE9411", 1236));
            Banco.Valor(Agenda(9401, 1, 1, Path.Combine(Pasta, "entrada")));

            // Waits until all three notes exist.
            bool processou = Banco.ExecutarPartida("AvaImportEdi", () => Banco.Contar("SELECT count(*) FROM notafiscalcliente WHERE grupo = 94") == 3);

            Assert.True(processou, "as notas do NOTFIS não foram processadas");
            Assert.Equal(1500m, Banco.Valor("SELECT valortotal FROM notafiscalcliente WHERE grupo = 94 AND numero = 1234"));
            // The import also creates the destination cadastro with the city from record 312.
            Assert.Equal("CURITIBA", Banco.Valor("SELECT cidade FROM cadastro WHERE cnpjcpfcodigo = '94000000000272'"));
            Assert.Equal(3L, Banco.Contar("SELECT count(*) FROM ediprogramacao_log WHERE sequencia = 9401 AND mensagem LIKE '%importada'"));
            // Both source files end in backup under sequence plus supplier, and the matching work
            // subfolder is left empty.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Pasta, "backup", "9401" + Fornecedor)).Length);
            Assert.Empty(Directory.GetFiles(Path.Combine(Pasta, "trabalho", "9401" + Fornecedor)));
        }

        [Fact]
        public void Combustivel_PelaPartida_NotaBoaViraNotaSimplesENotaRuimFicaComErro()
        {
            // The second note's supplier has no cadastro. The 999 line closes the file.
            Gravar(Path.Combine(Pasta, "entrada"), "ctf.txt", "000TESTE9402    20261210\r\n" + Nota2000(Fornecedor, 501, "TST9401", 120000) + "\r\n" +
                Nota2000("94000000009999", 502, "TST9401", 120300) + "\r\n999");
            Banco.Valor(Agenda(9402, 3, 1, Path.Combine(Pasta, "entrada")));

            // Waits for the single good note; the bad one stays only as a pre-note.
            bool processou = Banco.ExecutarPartida("AvaImportEdi", () => Banco.Contar("SELECT count(*) FROM notafiscalsimples WHERE grupo = 94") == 1);

            Assert.True(processou, "a nota simples não foi gerada");
            Assert.Equal(501L, Banco.Contar("SELECT numero FROM notafiscalsimples WHERE grupo = 94"));
            Assert.Equal("DIESEL", Banco.Valor("SELECT produto FROM notafiscalsimples_item WHERE grupo = 94"));
            Assert.Equal(300, Banco.Valor("SELECT centrocusto FROM notafiscalsimples_item WHERE grupo = 94"));   // do produto: o arquivo não traz
            // Contar returns the status column: 2 for the processed pre-note and 3 for the one
            // with an error.
            Assert.Equal(2L, Banco.Contar("SELECT status FROM pre_notafiscalsimples WHERE grupo = 94 AND numero = 501"));
            Assert.Equal(3L, Banco.Contar("SELECT status FROM pre_notafiscalsimples WHERE grupo = 94 AND numero = 502"));
            // The expected text ends with a space. string_agg would join several errors with |, so
            // equality also shows there is exactly one.
            Assert.Equal("Fornecedor: 94000000009999 não cadastrado ", Banco.Valor("SELECT string_agg(e.mensagem, '|') FROM pre_notafiscalsimples_erro e JOIN pre_notafiscalsimples p ON p.id = e.idnota WHERE p.grupo = 94"));
            Assert.True(File.Exists(Path.Combine(Pasta, "backup", "9402" + Fornecedor, "ctf.txt")));
        }

        [Fact]
        public void Combustivel_PelaPartida_ArquivoIlegivelGravaOErroENaoFicaComoImportado()
        {
            Gravar(Path.Combine(Pasta, "entrada"), "ctf.txt", "000TESTE9407    20261210\r\n" + Nota2000(Fornecedor, 901, "TST9401", 120000) + "\r\n" +
                Nota2000(Fornecedor, 902, "TST9401", 120300).Replace("20261210", "10/12/26") + "\r\n999");
            Gravar(Path.Combine(Pasta, "entrada2"), "ctf.txt", "000TESTE9408    20261210\r\n" + Nota2000(Fornecedor, 903, "TST9401", 120000));
            Banco.Valor(Agenda(9407, 3, 1, Path.Combine(Pasta, "entrada")) + "; " + Agenda(9408, 3, 1, Path.Combine(Pasta, "entrada2"), codigoedi: 1999));

            // Waits for two log rows across both schedules.
            bool gravou = Banco.ExecutarPartida("AvaImportEdi", () => Banco.Contar("SELECT count(*) FROM ediprogramacao_log WHERE sequencia IN (9407, 9408)") == 2);

            Assert.True(gravou, "a falha dos arquivos não foi gravada no log da programação");
            Assert.StartsWith("Arquivo: ctf.txt linha 3: ", (string)Banco.Valor("SELECT mensagem FROM ediprogramacao_log WHERE sequencia = 9407"));
            Assert.Equal(0L, Banco.Contar("SELECT count(*) FROM ediprocessado WHERE identificador LIKE 'TESTE94%'"));   // o arquivo corrigido será importado
            Assert.Equal(0L, Banco.Contar("SELECT count(*) FROM pre_notafiscalsimples WHERE grupo = 94"));
        }

        [Fact]
        public void Ftp_PelaPartida_BaixaOsArquivosDaMascaraImportaEMoveParaBackup()
        {
            // notfis.txt matches the default *.txt mask and outro.dat does not.
            Gravar(PastaFtp, "notfis.txt", ArquivoNotfis("NOTTESTE9403", 77));
            Gravar(PastaFtp, "outro.dat", "fora da máscara");
            // With origem 2, pastaOrigem is the FTP host and the remote folder comes from
            // caminhopastaftp.
            Banco.Valor(Agenda(9403, 1, 2, "127.0.0.1"));

            bool processou = Banco.ExecutarPartida("AvaImportEdi", () => Banco.Contar("SELECT count(*) FROM notafiscalcliente WHERE grupo = 94 AND numero = 77") == 1);

            Assert.True(processou, "a nota do arquivo do FTP não foi processada");
            // The downloaded file is gone from the FTP folder, the unmatched one stays, and a copy
            // ends in backup.
            Assert.False(File.Exists(Path.Combine(PastaFtp, "notfis.txt")));
            Assert.True(File.Exists(Path.Combine(PastaFtp, "outro.dat")));
            Assert.True(File.Exists(Path.Combine(Pasta, "backup", "9403" + Fornecedor, "notfis.txt")));
        }

        private static ediprogramacao AgendaCombustivel()
        {
            // In-memory schedule for the direct calls: sequence 9404, fuel import with codigoedi
            // 2010, whose test files are semicolon-separated.
            return new ediprogramacao { sequencia = 9404, tipoimportacao = 3, codigoedi = 2010, cnpjcpfcodigo = Fornecedor, grupo = 94, empresa = 1, filial = 1, unidade = 1 };
        }

        [Fact]
        public void Combustivel_ArquivoJaImportado_ERecusado()
        {
            // The data line ends with 80.5, 5.99 and 482.20. The test reads 482.20 back as
            // valortotal.
            var arquivo = Gravar(Pasta, "ctf2010.txt", "000;TESTE9404;20261210\r\n001;" + Fornecedor + ";601;20261210;TST9401;130000;1;80.5;5.99;482.20;\r\n999");
            var importacao = new PelvivioImportaNotaFiscalSimples.PelvivioImportaNotaFiscalSimples(new LogIncluir(Enums.enuCodigoServico.AvaImportEdi, "AvaImportEdi", "Teste"));

            // The first call returns no errors. The second, on the same file, returns one error
            // naming the file and adds no second pre-note.
            Assert.Empty(importacao.executeImport(arquivo, AgendaCombustivel()));
            var segunda = importacao.executeImport(arquivo, AgendaCombustivel());

            Assert.Equal("Arquivo: ctf2010.txt já importado", Assert.Single(segunda).mensagem);
            Assert.Equal(482.20m, Banco.Valor("SELECT valortotal FROM pre_notafiscalsimples WHERE grupo = 94"));
            Assert.Equal(1L, Banco.Contar("SELECT count(*) FROM pre_notafiscalsimples WHERE grupo = 94"));
        }

        [Fact]
        public void Combustivel_VeiculoDesconhecido_GravaErro()
        {
            // Plate TST9499 is not in veiculo.
            var arquivo = Gravar(Pasta, "ctf2010.txt", "000;TESTE9405;20261210\r\n001;" + Fornecedor + ";701;20261210;TST9499;1000;1;10;6;60;");
            var importacao = new PelvivioImportaNotaFiscalSimples.PelvivioImportaNotaFiscalSimples(new LogIncluir(Enums.enuCodigoServico.AvaImportEdi, "AvaImportEdi", "Teste"));

            importacao.executeImport(arquivo, AgendaCombustivel());

            // The pre-note is still written, with status 3 and one error naming the plate.
            Assert.Equal(3L, Banco.Contar("SELECT status FROM pre_notafiscalsimples WHERE grupo = 94 AND numero = 701"));
            Assert.Equal("Veículo: TST9499 não cadastrado ", Banco.Valor("SELECT e.mensagem FROM pre_notafiscalsimples_erro e JOIN pre_notafiscalsimples p ON p.id = e.idnota WHERE p.grupo = 94"));
        }

        [Fact]
        public void ProcessaNotaSimples_GeraNotaItemEContaAPagar()
        {
            // Driver for the vehicle, and the account and cost-centre pair 4101/300 that the
            // product grouping carries.
            Banco.Valor("INSERT INTO veiculo_motorista VALUES (94, 1, 'TST9401', 'MOTORISTA TESTE'); INSERT INTO planoconta_habilitado_centrocusto VALUES (94, 1, 4101, 300)");
            // período contábil bloqueado, mas o usuário da importação (0) pode ignorar o bloqueio
            Banco.Valor("INSERT INTO bloqueiocontabilidade VALUES (94, 1, '2026-12-31'); INSERT INTO bloqueiocontabilidade_usuario VALUES (94, 1, 0)");
            var arquivo = Gravar(Pasta, "ctf2010.txt", "000;TESTE9406;20261210\r\n001;" + Fornecedor + ";801;20261210;TST9401;130000;1;80;6;480;");
            var importacao = new PelvivioImportaNotaFiscalSimples.PelvivioImportaNotaFiscalSimples(new LogIncluir(Enums.enuCodigoServico.AvaImportEdi, "AvaImportEdi", "Teste"));
            // executeImport stores the pre-note. It is then read back through the repository and
            // passed to processaNotaSimples.
            importacao.executeImport(arquivo, AgendaCombustivel());
            var prenota = new Repositorio.DAL.Repositorios.pre_notafiscalsimplesRepositorio((Action<string>)null).Get(x => x.grupo == 94).Single();

            importacao.processaNotaSimples(prenota, AgendaCombustivel());

            Assert.Equal(2L, Banco.Contar("SELECT status FROM pre_notafiscalsimples WHERE grupo = 94"));
            Assert.Equal(801L, Banco.Contar("SELECT numero FROM notafiscalsimples WHERE grupo = 94 AND diferenciadorsequencia = 5"));
            Assert.Equal(480m, Banco.Valor("SELECT valortotal FROM notafiscalsimples_item WHERE grupo = 94"));
            // The total 480 (80 × 6) must reach both the note item and the payable.
            Assert.Equal(480m, Banco.Valor("SELECT valor FROM contapagar WHERE grupo = 94"));
        }
    }
}
