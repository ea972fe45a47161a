/*
 * Tests the repository base over gerenciamentoservico_parametro with service code 9002. Pending
 * additions, updates and deletions reach the database only on SaveAll. Inside an open Transacao
 * they stay unseen outside it until Commit and are undone by Rollback. Without a transaction,
 * SaveAll writes all or nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Xunit;

namespace Repositorio.Services.Tests
{
    public class RepositorioBaseTests
    {
        private const string Apagar = "DELETE FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 9002";

        private static gerenciamentoservico_parametro Novo(string nome, string valor)
        {
            // The key is codigoservico plus nomeparametro, as Find(9002, name) shows; the other
            // fields are fixed.
            return new gerenciamentoservico_parametro { codigoservico = 9002, nomeparametro = nome, formatoparametro = 1, valorparametro = valor, lista = 2, visivel = 1 };
        }

        [Fact]
        public void Transacao_AplicaInclusaoAlteracaoExclusao_NoCommit_EDescartaNoRollback()
        {
            Banco.Valor(Apagar);
            try
            {
                var sql = new List<string>();
                // The callback collects each SQL statement issued, and the UPDATE text is checked
                // after the block.
                using (var tr = new Transacao(sql.Add))
                using (var rep = new gerenciamentoservico_parametroRepositorio(tr.getContext()))
                {
                    tr.Begin();
                    rep.Adicionar(Novo("a", "1"));
                    rep.Adicionar(Novo("b", "2"));
                    Assert.Null(rep.Find(9002, "a"));          // pendente até SaveAll
                    rep.SaveAll();

                    var a = rep.Find(9002, "a");
                    a.valorparametro = "10";
                    a.descricaoparametro = "não gravada";
                    // Only valorparametro is named, so the change to descricaoparametro is not
                    // written and the reread below still has null there.
                    rep.Atualizar(a, "valorparametro");
                    rep.Excluir(x => x.codigoservico == 9002 && x.nomeparametro == "b");
                    rep.SaveAll();

                    var lidos = rep.Get(x => x.codigoservico == 9002).ToList();
                    Assert.Equal("10", lidos.Single().valorparametro);
                    Assert.Null(lidos.Single().descricaoparametro);
                    // Counted outside the open transaction, the table still shows no rows before
                    // Commit.
                    Assert.Equal(0L, Banco.Contar("SELECT count(*) FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 9002"));
                    tr.Commit();

                    tr.Begin();
                    rep.Excluir(rep.Find(9002, "a"));
                    rep.SaveAll();
                    // Rollback undoes the deletion of a, and calling it a second time must not
                    // throw.
                    tr.Rollback();
                    tr.Rollback();
                }
                Assert.Contains(sql, s => s.StartsWith("UPDATE \"manutencao\".\"gerenciamentoservico_parametro\" SET \"valorparametro\""));
                // A repository without a transaction confirms that the committed value 10 survived
                // the rollback.
                using (var rep = new gerenciamentoservico_parametroRepositorio())
                    Assert.Equal("10", rep.Find(9002, "a").valorparametro);
            }
            finally
            {
                Banco.Valor(Apagar);
            }
        }

        [Fact]
        public void SaveAll_SemTransacaoAberta_GravaTudoOuNada()
        {
            Banco.Valor(Apagar);
            try
            {
                using (var rep = new gerenciamentoservico_parametroRepositorio())
                {
                    rep.Adicionar(Novo("a", "1"));
                    // The duplicate key makes SaveAll fail; the zero count afterwards shows the
                    // first row was not kept either.
                    rep.Adicionar(Novo("a", "2"));   // a mesma chave
                    Assert.ThrowsAny<Exception>(() => rep.SaveAll());
                }
                Assert.Equal(0L, Banco.Contar("SELECT count(*) FROM manutencao.gerenciamentoservico_parametro WHERE codigoservico = 9002"));
            }
            finally
            {
                Banco.Valor(Apagar);
            }
        }
    }
}
