/*
 * Wraps one PostgreSQL connection, built from the ConnDB connection string, with at most one open
 * transaction and an optional log sink. Every positional command goes through Comando, which opens
 * the connection on demand, logs the SQL, binds the values as @p0, @p1, ... and enlists the
 * command in the current transaction. Begin, Commit and Rollback manage that single transaction.
 * Consultar maps reader rows onto objects, and ConsultarDinamico maps them into dictionaries.
 * Dispose rolls back whatever is still open and releases the connection, after which Begin and
 * every command throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using Npgsql;
using NpgsqlTypes;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Contexto
{
    /// <summary>
    /// Conexão com o banco (connection string "ConnDB"), a transação aberta e o log de SQL.
    /// </summary>
    public class BancoContexto : IDisposable
    {
        /// <summary>
        /// Dispose sets this to null, and Abrir treats that null as the disposed marker.
        /// </summary>
        private NpgsqlConnection conexao;
        /// <summary>
        /// Null when no transaction is open; every command built while it is set joins it.
        /// </summary>
        private NpgsqlTransaction transacao;

        /// <summary>Recebe o texto de cada comando executado (como o Database.Log do EF6).</summary>
        public Action<string> Log { get; set; }

        public BancoContexto()
        {
            // The connection is only created here; Abrir opens it on the first command.
            conexao = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
        }

        /// <summary>Parâmetros do e-mail de redespacho contratado das unidades (lidos ao consultar).</summary>
        public IQueryable<redespachocontratado_parametro> redespachocontratado_parametro =>
            Consultar<redespachocontratado_parametro>("SELECT * FROM public.redespachocontratado_parametro").AsQueryable();

        /// <summary>
        /// SaveAll in RepositorioBase reads this to decide whether it owns the transaction.
        /// </summary>
        public bool EmTransacao => transacao != null;

        public void Begin()
        {
            Abrir();
            // A second Begin while a transaction is open reuses it instead of nesting, so
            // EmTransacao stays true until Commit or Rollback.
            if (transacao == null)
                transacao = conexao.BeginTransaction();
        }

        public void Commit()
        {
            // Without an open transaction this does nothing. The field is cleared afterwards so
            // that Begin can start a new transaction.
            if (transacao == null) return;
            transacao.Commit();
            transacao.Dispose();
            transacao = null;
        }

        public void Rollback()
        {
            if (transacao == null) return;
            transacao.Rollback();
            transacao.Dispose();
            transacao = null;
        }

        private void Abrir()
        {
            if (conexao == null) throw new ObjectDisposedException(nameof(BancoContexto));
            // Any state other than Open, such as a connection that was closed, leads to Open being
            // called again.
            if (conexao.State != ConnectionState.Open)
                conexao.Open();
        }

        /// <summary>Monta o comando com os parâmetros @p0, @p1, ... (null e valores marcados como desconhecidos vão sem tipo).</summary>
        private NpgsqlCommand Comando(string sql, object[] valores, bool semTipo)
        {
            Abrir();
            Log?.Invoke(sql);
            var cmd = new NpgsqlCommand(sql, conexao, transacao);
            for (int i = 0; i < (valores?.Length ?? 0); i++)
            {
                // The names p0, p1, ... match the @p0, @p1 placeholders by position, and a null
                // value is sent as DBNull.
                var p = new NpgsqlParameter("p" + i, valores[i] ?? DBNull.Value);
                // Unknown leaves the type to the server, so a string argument can reach a function
                // parameter of another type, such as integer.
                if (valores[i] == null || semTipo)
                    p.NpgsqlDbType = NpgsqlDbType.Unknown;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        public int Executar(string sql, object[] valores = null, bool semTipo = false)
        {
            // Returns the row count reported by the server.
            using (var cmd = Comando(sql, valores, semTipo))
                return cmd.ExecuteNonQuery();
        }

        public object ExecutarEscalar(string sql, object[] valores = null)
        {
            // Returns the first column of the first row, or null when there is no row.
            using (var cmd = Comando(sql, valores, false))
                return cmd.ExecuteScalar();
        }

        /// <summary>Executa a consulta e copia cada coluna para a propriedade de mesmo nome do tipo de retorno.</summary>
        public List<TR> Consultar<TR>(string sql, object[] valores = null, bool semTipo = false) where TR : new()
        {
            var lista = new List<TR>();
            // Only public writable properties are targets. They are keyed case-insensitively, so a
            // column named ID fills a property named Id.
            var propriedades = typeof(TR).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            using (var cmd = Comando(sql, valores, semTipo))
            using (var leitor = cmd.ExecuteReader())
            {
                while (leitor.Read())
                {
                    var item = new TR();
                    for (int i = 0; i < leitor.FieldCount; i++)
                    {
                        // Columns without a matching property are ignored, and NULL columns leave
                        // the property at its default.
                        if (propriedades.TryGetValue(leitor.GetName(i), out var prop) && !leitor.IsDBNull(i))
                            prop.SetValue(item, Converter(leitor.GetValue(i), prop.PropertyType));
                    }
                    lista.Add(item);
                }
            }
            return lista;
        }

        /// <summary>Consulta com parâmetros nomeados (@nome); cada linha como dicionário coluna → valor.</summary>
        public List<IDictionary<string, object>> ConsultarDinamico(string sql, IDictionary<string, object> parametros)
        {
            Abrir();
            Log?.Invoke(sql);
            var lista = new List<IDictionary<string, object>>();
            using (var cmd = new NpgsqlCommand(sql, conexao, transacao))
            {
                // A null dictionary means no parameters, and a leading @ in a key is dropped
                // before binding.
                foreach (var parametro in parametros ?? new Dictionary<string, object>())
                    cmd.Parameters.AddWithValue(parametro.Key.TrimStart('@'), parametro.Value ?? DBNull.Value);
                using (var leitor = cmd.ExecuteReader())
                    while (leitor.Read())
                        lista.Add(Enumerable.Range(0, leitor.FieldCount).ToDictionary(i => leitor.GetName(i), i => leitor.IsDBNull(i) ? null : leitor.GetValue(i)));
            }
            return lista;
        }

        public static object Converter(object valor, Type tipo)
        {
            // A nullable target converts to its underlying type. For example, a bigint 5 read into
            // an int? property goes from long to int in ChangeType and gives 5.
            var destino = Nullable.GetUnderlyingType(tipo) ?? tipo;
            // Null values, and values already of the target type, are returned unchanged.
            if (valor == null || destino.IsInstanceOfType(valor)) return valor;
            // Enum targets take the numeric value, so 2 read into Ati_processanota gives
            // Processada.
            if (destino.IsEnum) return Enum.ToObject(destino, valor);
            // The invariant culture keeps string conversions independent of the machine's decimal
            // separator.
            return Convert.ChangeType(valor, destino, System.Globalization.CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            if (conexao == null) return;
            // Any open transaction is rolled back, and errors from that rollback are swallowed so
            // the connection is still released.
            try { Rollback(); } catch { }
            conexao.Dispose();
            // Setting null makes a second Dispose do nothing and makes later commands fail in
            // Abrir.
            conexao = null;
        }
    }
}
