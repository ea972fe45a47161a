using System;
using System.Configuration;
using Services.WS.Drateviovirtual;
using Xunit;

namespace Repositorio.Services.Tests
{
    /// <summary>Proxy DrateVioVirtual (v1) do EDIWS contra o substituto no hospedeiro de stubs.</summary>
    public class DrateVioVirtualTests
    {
        /// <summary>Chama o proxy noutro domínio: sob o testhost (sem assembly de entrada) o System.Web do Mono troca a
        /// configuração do domínio pela da máquina ao criar um SoapHttpClientProtocol, e os testes seguintes perderiam o ConnDB.</summary>
        public class Chamada : MarshalByRefObject
        {
            /// <summary>
            /// This runs inside the other domain. Only the Tuple crosses back, so the proxy and its
            /// return object stay in that domain.
            /// </summary>
            public Tuple<bool, string> TestarConexaoBanco(string connectionString)
            {
                using (var ws = new DrateVioVirtual())
                {
                    // Set explicitly so the call never depends on a URL from configuration.
                    ws.Url = "http://127.0.0.1:8090/drateVIO/ediws/DrateVioVirtual.asmx";
                    var retorno = ws.TestarConexaoBanco(connectionString);
                    return Tuple.Create(retorno.CodigoRetorno, retorno.DescricaoRetorno);
                }
            }
        }

        [Fact]
        public void TestarConexaoBanco_StringCorretaVerdadeiro_SenhaErradaFalsoComMensagemDoPostgres()
        {
            // Read before any proxy exists, while the domain still has the test configuration.
            var connDB = ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString;
            // Reusing the current SetupInformation lets the new domain load this assembly and read
            // the same configuration file.
            var dominio = AppDomain.CreateDomain("proxy", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Chamada is a MarshalByRefObject, so this returns a proxy and TestarConexaoBanco
                // executes in the new domain.
                var chamada = (Chamada)dominio.CreateInstanceAndUnwrap(typeof(Chamada).Assembly.FullName, typeof(Chamada).FullName);

                var certo = chamada.TestarConexaoBanco(connDB);
                Assert.True(certo.Item1, certo.Item2);

                // This only changes the password if ConnDB contains exactly
                // "Password=repositorio"; otherwise the same string is sent again and Assert.False
                // fails.
                var errado = chamada.TestarConexaoBanco(connDB.Replace("Password=repositorio", "Password=errada"));
                Assert.False(errado.Item1);
                // The PostgreSQL error code for the rejected password must reach the caller in
                // DescricaoRetorno.
                Assert.Contains("28P01", errado.Item2);
            }
            finally
            {
                // Unloading in finally discards the altered domain configuration even when an
                // assertion fails.
                AppDomain.Unload(dominio);
            }
        }
    }
}
