/*
 * Generic table repository built by reflection. The static constructor reads, once per entity
 * type, the table name, the writable columns, the key columns, the identity key and the columns
 * the database computes. Reads run at once and return materialized rows. Adicionar, Atualizar and
 * Excluir only queue closures holding their SQL, and SaveAll runs that queue in order inside one
 * transaction unless the caller already opened one. DataSemHora rewrites TruncateTime calls so
 * that Get's predicates can run in memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Repositorio.DAL.Contexto;

namespace Repositorio.DAL.Repositorios.Base
{
    /// <summary>
    /// Repositório de uma tabela: a tabela e a chave vêm dos atributos [Table] e [Key, Column(Order)] da entidade;
    /// inclusões, alterações e exclusões ficam pendentes até SaveAll.
    /// </summary>
    public abstract class RepositorioBase<T> : IDisposable where T : class, new()
    {
        /// <summary>
        /// Holds the quoted table name. For example, [Table("conhecimento", Schema = "public")]
        /// gives "public"."conhecimento"; without the attribute the class name is used.
        /// </summary>
        private static readonly string Tabela;
        private static readonly PropertyInfo[] Colunas;
        /// <summary>
        /// The keys are sorted by Column(Order). That order sets the order of Find arguments and of
        /// the key parameters in UPDATE and DELETE.
        /// </summary>
        private static readonly PropertyInfo[] Chaves;
        /// <summary>
        /// The first key marked as Identity, or null. It is left out of INSERT and read back with
        /// RETURNING.
        /// </summary>
        private static readonly PropertyInfo Identidade;
        private static readonly PropertyInfo[] Gravaveis;   // sem as colunas que o banco calcula ([DatabaseGenerated(Computed)])

        private readonly BancoContexto contexto;
        private readonly bool contextoProprio;
        /// <summary>
        /// The queued writes, which SaveAll runs in queue order.
        /// </summary>
        private readonly List<Action> pendentes = new List<Action>();

        static RepositorioBase()
        {
            var tabela = typeof(T).GetCustomAttribute<TableAttribute>();
            Tabela = tabela == null ? Nome(typeof(T).Name) : (tabela.Schema == null ? "" : Nome(tabela.Schema) + ".") + Nome(tabela.Name);
            Colunas = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToArray();
            Chaves = Colunas.Where(p => p.GetCustomAttribute<KeyAttribute>() != null)
                .OrderBy(p => p.GetCustomAttribute<ColumnAttribute>()?.Order ?? 0).ToArray();
            Identidade = Chaves.FirstOrDefault(p => p.GetCustomAttribute<DatabaseGeneratedAttribute>()?.DatabaseGeneratedOption == DatabaseGeneratedOption.Identity);
            Gravaveis = Colunas.Where(p => p.GetCustomAttribute<DatabaseGeneratedAttribute>()?.DatabaseGeneratedOption != DatabaseGeneratedOption.Computed).ToArray();
        }

        private static string Nome(string nome)
        {
            // Double quotes make PostgreSQL keep the exact case, so property and table names must
            // match the case of the database identifiers.
            return "\"" + nome + "\"";
        }

        protected RepositorioBase() : this(new BancoContexto(), true)
        {
        }

        protected RepositorioBase(BancoContexto pContexto) : this(pContexto, false)
        {
        }

        protected RepositorioBase(Action<string> pLog) : this(new BancoContexto { Log = pLog }, true)
        {
        }

        /// <summary>
        /// A context created by a constructor is owned and disposed with the repository; a
        /// passed-in context is shared and left open.
        /// </summary>
        private RepositorioBase(BancoContexto pContexto, bool pContextoProprio)
        {
            contexto = pContexto;
            contextoProprio = pContextoProprio;
        }

        protected BancoContexto Contexto => contexto;

        private List<T> Ler(string filtro, object[] valores)
        {
            // An empty filter reads the whole table, and callers pass a WHERE clause that starts
            // with a space.
            return contexto.Consultar<T>("SELECT * FROM " + Tabela + filtro, valores);
        }

        private string CondicaoChave(int inicio)
        {
            // inicio offsets the parameter numbers. With keys grupo and empresa and inicio 3, this
            // gives "grupo" = @p3 AND "empresa" = @p4.
            return string.Join(" AND ", Chaves.Select((c, i) => Nome(c.Name) + " = @p" + (inicio + i)));
        }

        private object[] ValoresChave(T entidade)
        {
            return Chaves.Select(c => c.GetValue(entidade)).ToArray();
        }

        public IQueryable<T> Get(Expression<Func<T, bool>> predicate)
        {
            // The whole table is loaded, and the compiled predicate filters it in memory.
            // TruncateTime calls are rewritten first because they throw when called directly.
            return Ler("", null).Where(((Expression<Func<T, bool>>)new DataSemHora().Visit(predicate)).Compile()).AsQueryable();
        }

        public IQueryable<T> GetAll()
        {
            return Ler("", null).AsQueryable();
        }

        public T Find(params object[] keyValues)
        {
            // The values are matched to the keys in Column(Order) order; the result is null when
            // no row matches.
            return Ler(" WHERE " + CondicaoChave(0), keyValues).FirstOrDefault();
        }

        /// <summary>Inclusão pendente; a chave gerada pelo banco ([DatabaseGenerated(Identity)]) volta para a entidade no SaveAll.</summary>
        public void Adicionar(T entidade)
        {
            // The identity key is left out so the database generates it; computed columns are
            // already excluded from Gravaveis.
            var colunas = Gravaveis.Where(c => c != Identidade).ToArray();
            string sql = "INSERT INTO " + Tabela + "(" + string.Join(",", colunas.Select(c => Nome(c.Name))) + ") VALUES (" +
                string.Join(",", colunas.Select((c, i) => "@p" + i)) + ")";
            // Column values are read when SaveAll runs, so changes made to the entity before then
            // are written. With an identity key, RETURNING brings back the generated value, which
            // is converted and set on the entity.
            if (Identidade == null)
                pendentes.Add(() => contexto.Executar(sql, colunas.Select(c => c.GetValue(entidade)).ToArray()));
            else
                pendentes.Add(() => Identidade.SetValue(entidade, BancoContexto.Converter(
                    contexto.ExecutarEscalar(sql + " RETURNING " + Nome(Identidade.Name), colunas.Select(c => c.GetValue(entidade)).ToArray()), Identidade.PropertyType)));
        }

        public void Atualizar(T entidade, params string[] campos)
        {
            // With no field names, all writable non-key columns are updated. Given names must
            // equal property names exactly, or First throws InvalidOperationException.
            var alterar = campos == null || campos.Length == 0
                ? Gravaveis.Except(Chaves).ToArray()
                : campos.Select(c => Colunas.First(p => p.Name == c)).ToArray();
            // The SET values take @p0 upward and the key values follow, so with three fields the
            // key starts at @p3.
            string sql = "UPDATE " + Tabela + " SET " + string.Join(",", alterar.Select((c, i) => Nome(c.Name) + " = @p" + i)) +
                " WHERE " + CondicaoChave(alterar.Length);
            // Both the field values and the key values are read when SaveAll runs the closure.
            pendentes.Add(() => contexto.Executar(sql, alterar.Select(c => c.GetValue(entidade)).Concat(ValoresChave(entidade)).ToArray()));
        }

        public void Excluir(Expression<Func<T, bool>> predicate)
        {
            // The matching rows are found now, through Get's full-table read, and one DELETE is
            // queued per row.
            foreach (var entidade in Get(predicate).ToList())
                Excluir(entidade);
        }

        public void Excluir(T entidade)
        {
            string sql = "DELETE FROM " + Tabela + " WHERE " + CondicaoChave(0);
            // The key values are captured now, so later changes to the entity do not change which
            // row is deleted.
            var chave = ValoresChave(entidade);
            pendentes.Add(() => contexto.Executar(sql, chave));
        }

        public void SaveAll()
        {
            // Only this snapshot is removed at the end, so after a failure the whole queue is
            // still pending.
            var executar = pendentes.ToList();
            bool transacaoPropria = !contexto.EmTransacao; // tudo ou nada, como o SaveChanges do EF6
            if (transacaoPropria)
                contexto.Begin();
            try
            {
                foreach (var acao in executar)
                    acao();
                // When the caller already holds a transaction, committing or rolling back is left
                // to the caller.
                if (transacaoPropria)
                    contexto.Commit();
            }
            catch
            {
                if (transacaoPropria)
                    contexto.Rollback();
                // Rethrowing skips RemoveRange, so the queued writes remain.
                throw;
            }
            pendentes.RemoveRange(0, executar.Count);
        }

        /// <summary>Próximo número da tabela (e chaves) por fnc_sequence.</summary>
        public long Sequence(string tabela, string schema, params object[] chaves)
        {
            // Always six key arguments follow the table name, padded with null, and keys beyond
            // six are ignored. For example, keys {1, "A"} give
            // fnc_sequence('schema.tabela',1,'A',null,null,null,null).
            var argumentos = Enumerable.Range(0, 6).Select(i => Literal(chaves != null && i < chaves.Length ? chaves[i] : null));
            return Convert.ToInt64(contexto.ExecutarEscalar("SELECT fnc_sequence('" + schema + "." + tabela + "'," + string.Join(",", argumentos) + ")"));
        }

        private static string Literal(object valor)
        {
            if (valor == null) return "null";
            // Quotes inside strings are doubled to form a SQL literal. Other values use invariant
            // formatting, so 1.5 stays 1.5 rather than 1,5.
            if (valor is string texto) return "'" + texto.Replace("'", "''") + "'";
            return Convert.ToString(valor, CultureInfo.InvariantCulture);
        }

        public long NextVal(string sequence)
        {
            // The sequence name is placed inside a quoted literal for nextval, and the result is
            // converted to long.
            return Convert.ToInt64(contexto.ExecutarEscalar("SELECT nextval('" + sequence + "')"));
        }

        /// <summary>select * from funcao(...) com os argumentos como literais SQL, montados pelo chamador (texto entre aspas, NULL).</summary>
        public IEnumerable<TR> ExecuteProc<TR>(string funcao, params string[] parametros) where TR : new()
        {
            // The arguments are joined verbatim with commas, and a null array gives an empty
            // argument list.
            return contexto.Consultar<TR>("SELECT * FROM " + funcao + "(" + string.Join(",", parametros ?? new string[0]) + ")");
        }

        public void Dispose()
        {
            // Only an owned context is disposed, so a shared one stays open for its other users.
            if (contextoProprio)
                contexto.Dispose();
        }
    }

    /// <summary>DbFunctions.TruncateTime(x) do EF6 (que só se traduz para SQL) vira a data de x, para o filtro em memória.</summary>
    internal class DataSemHora : ExpressionVisitor
    {
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // Only DbFunctions.TruncateTime calls that return DateTime? are replaced; all other
            // calls are visited normally.
            if (node.Method.DeclaringType != typeof(System.Data.Entity.DbFunctions) || node.Method.Name != "TruncateTime" || node.Type != typeof(DateTime?))
                return base.VisitMethodCall(node);
            // The argument is visited first so that nested calls inside it are rewritten too.
            var valor = Visit(node.Arguments[0]);
            // Builds x.HasValue ? (DateTime?)x.Value.Date : null, which keeps null inputs null.
            return Expression.Condition(Expression.Property(valor, "HasValue"),
                Expression.Convert(Expression.Property(Expression.Property(valor, "Value"), "Date"), typeof(DateTime?)), Expression.Constant(null, typeof(DateTime?)));
        }
    }
}
