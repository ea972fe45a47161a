/*
 * Looks up an ODBC data source name in INI files and returns its host, port, database, user and
 * password. The user's ~/.odbc.ini is read first, then odbc.ini in ODBCSYSINI or /etc. The first
 * file that contains the section wins. Found is false when neither file has it.
 */
using System;
using System.IO;
using System.Linq;

namespace Repositorio.Util
{
    /// <summary>Dados de conexão de um DSN de ODBC.</summary>
    public class Connection
    {
        public bool Found { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string Database { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public static class ODBC
    {
        /// <summary>Procura o DSN no odbc.ini do usuário e no do sistema (unixODBC: ~/.odbc.ini, ODBCSYSINI ou /etc/odbc.ini).</summary>
        public static Connection findDSN(string pDsn)
        {
            var arquivos = new[] {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".odbc.ini"),
                Path.Combine(Environment.GetEnvironmentVariable("ODBCSYSINI") ?? "/etc", "odbc.ini") };
            foreach (var arquivo in arquivos.Where(File.Exists))
            {
                string secao = null;
                // One Connection per file. Its Found flag also marks whether the lines being read
                // belong to the wanted section.
                var conexao = new Connection();
                foreach (var linha in File.ReadAllLines(arquivo).Select(l => l.Trim()))
                {
                    if (linha.StartsWith("["))
                    {
                        // A new section header after the match ends that section, so the values
                        // collected so far are returned.
                        if (conexao.Found) return conexao;
                        secao = linha.Trim('[', ']');
                        // Section names are compared without regard to case, so "[Erp]" matches
                        // "erp".
                        conexao.Found = string.Equals(secao, pDsn, StringComparison.OrdinalIgnoreCase);
                        continue;
                    }
                    int igual = linha.IndexOf('=');
                    // Lines outside the wanted section, and lines without '=' (such as blanks or
                    // comments), are ignored.
                    if (!conexao.Found || igual < 0) continue;
                    // Keys are lowercased so "Server", "SERVER" and "server" all match. Values
                    // keep their case. A missing or non-numeric port leaves Port at 0.
                    string chave = linha.Substring(0, igual).Trim().ToLower(), valor = linha.Substring(igual + 1).Trim();
                    if (chave == "servername" || chave == "server" || chave == "host") conexao.Host = valor;
                    else if (chave == "port" && int.TryParse(valor, out int porta)) conexao.Port = porta;
                    else if (chave == "database") conexao.Database = valor;
                    else if (chave == "username" || chave == "user" || chave == "uid") conexao.Username = valor;
                    else if (chave == "password" || chave == "pwd") conexao.Password = valor;
                }
                // The wanted section was the last one in the file.
                if (conexao.Found) return conexao;
            }
            return new Connection { Found = false };
        }
    }
}
