/*
 * Tests the KnLogin export from the detailed audit into public.embarque_shipment. Preparar builds
 * an audited table with two captured inserts and registers it in embarque_tabela with a condition.
 * Each test then runs the export, either as a started service or directly, and counts shipments by
 * table name.
 */
using Repositorio.Services.KnLogin;
using Repositorio.Services.PelvivioAuditoria;
using Xunit;

namespace Repositorio.Services.Tests
{
    public class KnLoginTests
    {
        /// <summary>Tabela auditada com duas alterações já na auditoria detalhada (só a segunda atende à condição) e a sua linha em embarque_tabela.</summary>
        private static void Preparar(string tabela)
        {
            AuditoriaTests.CriarTabelaAuditada(tabela);
            new Auditoria_Detalhada().ExecutarProcedimento();
            Banco.Valor($"INSERT INTO public.{tabela} VALUES (1, 'A'), (2, 'F')");
            new Auditoria_Detalhada().ExecutarProcedimento();
            // The doubled quotes escape the SQL literal, so the stored condition is situacao =
            // 'F', which only row (2, 'F') meets.
            Banco.Valor($"INSERT INTO public.embarque_tabela (tabela, ativo, ordemexecucao, condicao) VALUES ('{tabela}', true, 0, 'situacao = ''F''')");
        }

        /// <summary>
        /// The default "true" counts every shipment of the table; callers may pass a narrower SQL
        /// predicate such as situacaoxml = 3.
        /// </summary>
        private static long Shipments(string tabela, string condicao = "true")
        {
            return Banco.Contar($"SELECT count(*) FROM public.embarque_shipment WHERE tabela = '{tabela}' AND {condicao}");
        }

        [Fact]
        public void KnLogin_PelaPartida_AlteracaoQueAtendeCondicaoViraShipmentComXml()
        {
            const string tabela = "teste_knlogin_partida";
            Preparar(tabela);
            try
            {
                Assert.True(Banco.ExecutarPartida("KnLogin", () => Shipments(tabela, "situacaoxml = 3") == 1), "o shipment com XML não foi gerado");

                Assert.Equal(1L, Shipments(tabela));
                string xml = (string)Banco.Valor($"SELECT xml FROM public.embarque_shipment WHERE tabela = '{tabela}'");
                Assert.Contains("<campo nome=\"id\">2</campo>", xml);
                Assert.Contains("<campo nome=\"situacao\">F</campo>", xml);
                // The export's saved audit position in embarque_tabela must equal the audit's last
                // sequence for this table.
                Assert.Equal(Banco.Contar($"SELECT ultimasequencia FROM autoria.auditoriadetalhe_controle WHERE tabela = '{tabela}'"),
                             Banco.Contar($"SELECT ultimasequenciaauditoria FROM public.embarque_tabela WHERE tabela = '{tabela}'"));
            }
            finally
            {
                AuditoriaTests.Apagar(tabela);
            }
        }

        [Fact]
        public void SequenciaJaExportada_NaoEExportadaDeNovo()
        {
            const string tabela = "teste_knlogin_exportada";
            Preparar(tabela);
            try
            {
                var exportacao = new KnLoginExportacao();
                exportacao.ExecutarProcedimento();
                Assert.Equal(1L, Shipments(tabela));

                // With the shipment deleted, a second run still adds none, so skipping relies on
                // the saved position and not on the shipments already present.
                Banco.Valor($"DELETE FROM public.embarque_shipment WHERE tabela = '{tabela}'");
                exportacao.ExecutarProcedimento();
                Assert.Equal(0L, Shipments(tabela));
            }
            finally
            {
                AuditoriaTests.Apagar(tabela);
            }
        }
    }
}
