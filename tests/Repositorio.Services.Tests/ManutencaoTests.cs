/*
 * Tests the service maintenance layer against the manutencao tables. Constructing a parameter
 * class such as CleanService registers the service and its default parameters.
 * ConsultaParametro.RetornaValorLista reads list parameters, and LogIncluir writes log entries
 * filtered by per-service flags. Each test deletes the rows it touches before starting and again
 * in finally.
 */
using System;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Services.Maintenance;
using Xunit;

namespace Repositorio.Services.Tests
{
    public class ManutencaoTests
    {
        /// <summary>
        /// Clears both the parameters and the service row of code 2, so the constructor must insert
        /// the registration from nothing.
        /// </summary>
        private const string ApagarCleanService =
            "DELETE FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 2; DELETE FROM manutencao.gerenciamentoservico WHERE codigoservico = 2";

        [Fact]
        public void ClasseDeParametros_RegistraServico_InsereParametrosPadrao_ELeValorAlterado()
        {
            Banco.Valor(ApagarCleanService);
            // logArquivo is seeded as an obsolete parameter; the zero count below shows the
            // constructor removed it.
            Banco.Valor("INSERT INTO manutencao.gerenciamentoservico_parametro (codigoservico, nomeparametro, formatoparametro, valorparametro) VALUES (2, 'logArquivo', 3, 'true')");
            try
            {
                // The constructor alone does the registration. The asserts that follow read the
                // name, the version and the default TempoPadraoProcessamento of 15 straight from
                // the database.
                var parametros = new CleanService("CleanService", "ServicoLimpeza");

                Assert.Equal("AvaCleanService", Banco.Valor("SELECT nome FROM manutencao.gerenciamentoservico WHERE codigoservico = 2"));
                Assert.Equal("1.0.0", Banco.Valor("SELECT versao FROM manutencao.gerenciamentoservico WHERE codigoservico = 2"));
                Assert.Equal(15, parametros.TempoPadraoProcessamento);
                Assert.Equal("15", Banco.Valor("SELECT valorparametro FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 2 AND nomeparametro = 'TempoPadraoProcessamento'"));
                // primeira execução: a ação do serviço roda uma vez, os parâmetros obsoletos saem e as marcas voltam a false
                Assert.Equal("false", Banco.Valor("SELECT valorparametro FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 2 AND nomeparametro = 'primeiraExecucao'"));
                Assert.Equal("false", Banco.Valor("SELECT valorparametro FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 2 AND nomeparametro = 'AtualizarInformacoesServico'"));
                Assert.Equal(0L, Banco.Contar("SELECT count(*) FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 2 AND nomeparametro = 'logArquivo'"));

                // The stored value is changed behind the object. The assert after
                // CarregarParametros shows the property follows the database once parameters are
                // loaded again through a new context.
                Banco.Valor("UPDATE manutencao.gerenciamentoservico_parametro SET valorparametro = '7' WHERE codigoservico = 2 AND nomeparametro = 'TempoPadraoProcessamento'");
                using (var tr = new Transacao())
                    parametros.CarregarParametros(tr.getContext());
                Assert.Equal(7, parametros.TempoPadraoProcessamento);
            }
            finally
            {
                Banco.Valor(ApagarCleanService);
            }
        }

        [Fact]
        public void RetornaValorLista_InsereValorPadrao_ELeTodosOsValoresTipados()
        {
            // Service code 9001 is used only here; both the parameter row and its list values are
            // removed.
            const string apagar = "DELETE FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 9001; DELETE FROM manutencao.gerenciamentoservico_parametro_lista WHERE codigoservico = 9001";
            Banco.Valor(apagar);
            try
            {
                var consulta = new ConsultaParametro();
                // With no row yet, the default "5" is inserted and returned as an int, and the new
                // parameter row is flagged with lista = 1.
                Assert.Equal(new object[] { 5 }, consulta.RetornaValorLista(9001, Enums.enuFormatoCampo.Integer, "Filiais", "Filiais processadas.", "5"));
                Assert.Equal(1, Banco.Contar("SELECT lista FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 9001 AND nomeparametro = 'Filiais'"));

                // After a second list value is added directly, the call must return both 5 and 8
                // typed as ints. No order is assumed, so the values are sorted before comparing.
                Banco.Valor("INSERT INTO manutencao.gerenciamentoservico_parametro_lista VALUES (9001, 'Filiais', '8')");
                var valores = consulta.RetornaValorLista(9001, Enums.enuFormatoCampo.Integer, "Filiais", "Filiais processadas.", "5");
                Assert.Equal(new[] { 5, 8 }, valores.Cast<int>().OrderBy(v => v));
            }
            finally
            {
                Banco.Valor(apagar);
            }
        }

        [Fact]
        public void LogIncluir_GravaSoOsNiveisHabilitados_ESemRegistrarOsProprioComandos()
        {
            const int codigo = (int)Enums.enuCodigoServico.AvaMobile;
            string apagar = $"DELETE FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = {codigo}; DELETE FROM manutencao.logservico WHERE codigoservico = {codigo}";
            Banco.Valor(apagar);
            // Enables debug and SQL logging and disables warnings for AvaMobile; no flag row is
            // inserted for errors.
            Banco.Valor($"INSERT INTO manutencao.gerenciamentoservico_parametro (codigoservico, nomeparametro, formatoparametro, valorparametro) VALUES " +
                        $"({codigo}, 'logDebug', 3, 'true'), ({codigo}, 'logWarning', 3, 'false'), ({codigo}, 'logSQL', 3, 'true')");
            try
            {
                using (var tr = new Transacao())
                {
                    var log = new LogIncluir(Enums.enuCodigoServico.AvaMobile, "Teste", "Teste", tr.getContext());
                    // Routing the transaction's SQL into log.GravaLog is what feeds the SQL log
                    // entries checked below.
                    tr.SetProcedureLog(log.GravaLog);
                    log.GravarLog(Enums.enuTipoLog.Information, "Teste.Debug", "mensagem de depuração");
                    log.GravarLog(Enums.enuTipoLog.Alerta, "Teste.Warning", "mensagem de advertência");
                    log.GravarLog(Enums.enuTipoLog.Error, "Teste.Error", new InvalidOperationException("falha de teste"));
                    // A repository query on the same context produces the SELECT that the SQL log
                    // must hold.
                    using (var rep = new gerenciamentoservicoRepositorio(tr.getContext()))
                        rep.Find(codigo);
                }

                // Exactly one row holds the information message under tipolog 1, and none have
                // tipolog 2 or 3; this is how the test checks that the alert and the error were
                // not written.
                Assert.Equal(1L, Banco.Contar($"SELECT count(*) FROM manutencao.logservico WHERE codigoservico = {codigo} AND tipolog = 1 AND mensagem = 'mensagem de depuração'"));
                Assert.Equal(0L, Banco.Contar($"SELECT count(*) FROM manutencao.logservico WHERE codigoservico = {codigo} AND tipolog IN (2, 3)"));
                // o SELECT do repositório chega ao log de SQL; os comandos do próprio log não
                Assert.Equal(1L, Banco.Contar($"SELECT count(*) FROM manutencao.logservico WHERE codigoservico = {codigo} AND tipolog = 4 AND mensagem LIKE 'SELECT * FROM \"manutencao\".\"gerenciamentoservico\"%'"));
                // No SQL entry mentions logservico or fnc_sequence, so the statements the log
                // itself issues are not fed back into it.
                Assert.Equal(0L, Banco.Contar($"SELECT count(*) FROM manutencao.logservico WHERE codigoservico = {codigo} AND tipolog = 4 AND (mensagem LIKE '%logservico%' OR mensagem LIKE '%fnc_sequence%')"));
            }
            finally
            {
                Banco.Valor(apagar);
            }
        }
    }
}
