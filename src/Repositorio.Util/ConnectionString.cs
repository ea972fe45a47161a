/*
 * Splits a connection string into server, port, database, user and password by loading it into a
 * DbConnectionStringBuilder. Each property takes the value of the first key that is present from a
 * list of common aliases.
 */
using System.Data.Common;

namespace Repositorio.Util
{
    /// <summary>Partes de uma connection string (servidor, porta, banco, usuário, senha).</summary>
    public class ConnectionString
    {
        public ConnectionString(string pProviderName, string pConnectionString)
        {
            var partes = new DbConnectionStringBuilder { ConnectionString = pConnectionString };
            // The aliases are tried in order, so "Host" wins over "Server" when both are present.
            // For "Server=db;Port=5432", Servidor is "db" and Porta is "5432".
            Servidor = Valor(partes, "Host", "Server", "Data Source");
            Porta = Valor(partes, "Port");
            NomeBanco = Valor(partes, "Database", "Initial Catalog");
            Usuario = Valor(partes, "Username", "User Id", "User", "Uid");
            Senha = Valor(partes, "Password", "Pwd");
        }

        private static string Valor(DbConnectionStringBuilder pPartes, params string[] pChaves)
        {
            foreach (var chave in pChaves)
                if (pPartes.TryGetValue(chave, out object valor))
                    return valor.ToString();
            // A part whose aliases are all absent stays null.
            return null;
        }

        public string Servidor { get; set; }
        public string Porta { get; set; }
        public string NomeBanco { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
    }
}
