/*
 * Database steps for pre_notafiscalsimples rows. verificaNotaImportada, fncProcessaNotaSimples and
 * atualizaProcessada run on the repository's own Contexto. The other steps take a Transacao and
 * run on the context it supplies. Most steps call PostgreSQL fnc_* functions, either mapping the
 * first returned row to a result type or executing them for side effects. atualizaMovimentoPneu
 * chains buscaMarcadorVeiculo and calculaDiferenca before updating. The remaining steps write the
 * payable account, odometer, semaforo and processing timestamp.
 */
using System;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class pre_notafiscalsimplesRepositorio : RepositorioBase<pre_notafiscalsimples>
    {
        public pre_notafiscalsimplesRepositorio() { }
        public pre_notafiscalsimplesRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public pre_notafiscalsimplesRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>true quando já existe pré-nota do fornecedor com o número, a data de emissão e o veículo.</summary>
        public bool verificaNotaImportada(string pFornecedor, int? pNumero, DateTime pDtEmissao, string pVeiculo)
        {
            // IS NOT DISTINCT FROM treats two nulls as equal, so a stored pre-note without numero
            // or veiculo matches a call passing null for them. The ::integer and ::text casts give
            // null parameters a type. Dates are compared by day only, so 10:00 and 18:00 on the
            // same date match. Only the argument fornecedor is trimmed, not the stored one.
            return Convert.ToBoolean(Contexto.ExecutarEscalar("SELECT EXISTS (SELECT 1 FROM public.pre_notafiscalsimples WHERE fornecedor = @p0 " +
                "AND numero IS NOT DISTINCT FROM @p1::integer AND dtemissao::date = @p2::date AND veiculo IS NOT DISTINCT FROM @p3::text)",
                new object[] { pFornecedor?.Trim(), pNumero, pDtEmissao, pVeiculo }));
        }

        /// <summary>Transforma a pré-nota pendente em nota fiscal simples e itens (fnc_processanotasimples).</summary>
        public int? fncProcessaNotaSimples(pre_notafiscalsimples pPreNota, ediprogramacao pProgramacao)
        {
            // The pre-note id is the function's first argument and pProgramacao.cnpjcpfcodigo its
            // second.
            var situacao = Contexto.ExecutarEscalar("SELECT fnc_processanotasimples(@p0, @p1)", new object[] { pPreNota.id, pProgramacao.cnpjcpfcodigo });
            // A SQL null comes back as DBNull and becomes a null int. Any other value goes through
            // Convert.ToInt32.
            return situacao is DBNull ? (int?)null : Convert.ToInt32(situacao);
        }

        /// <summary>
        /// Calls fnc_verifica_bloqueio_contabilidade twice with identical arguments. The first call
        /// maps its mensagem column into the result; the second reads acessoespecial as a scalar
        /// into the special-access property. First throws when the function returns no row.
        /// </summary>
        public fnc_verifica_bloqueio_contabilidade verificaBloqueioContabilidade(Transacao pTransacao, pre_notafiscalsimples pPreNota)
        {
            // A shared FROM clause keeps both queries on the same function with the same four
            // parameters.
            const string funcao = " FROM fnc_verifica_bloqueio_contabilidade(@p0, @p1, @p2, @p3)";
            var valores = new object[] { pPreNota.grupo, pPreNota.empresa, pPreNota.dtemissao, pPreNota.codigousuario };
            var retorno = pTransacao.getContext().Consultar<fnc_verifica_bloqueio_contabilidade>("SELECT mensagem" + funcao, valores).First();
            // The direct string cast requires the scalar to be a string or null; any other type
            // throws.
            retorno.UsuarioPossuiAcessoEspecialDocumentoParaAlterarIgnorandoBloqueioContabilidade = (string)pTransacao.getContext().ExecutarEscalar("SELECT acessoespecial" + funcao, valores);
            return retorno;
        }

        /// <summary>Cavalo (veículo trator) da última viagem da placa.</summary>
        public string buscaCavalo(Transacao pTransacao, pre_notafiscalsimples pPreNota)
        {
            // The vehicle's grupo, empresa, veiculo and dtemissao are the four function arguments,
            // in that order.
            var cavalo = pTransacao.getContext().ExecutarEscalar("SELECT fnc_busca_cavalo(@p0, @p1, @p2, @p3)", new object[] { pPreNota.grupo, pPreNota.empresa, pPreNota.veiculo, pPreNota.dtemissao });
            // The as operator yields null for DBNull or any non-string result instead of throwing.
            return cavalo as string;
        }

        /// <summary>
        /// Only veiculo, dtemissao and hodometro reach fnc_busca_marcador_veiculo; hodometro is
        /// cast to integer so a null still has a type. First throws when the function returns no
        /// row.
        /// </summary>
        public fnc_busca_marcador_veiculo buscaMarcadorVeiculo(Transacao pTransacao, pre_notafiscalsimples pPreNota, int pDiferenciador, int pSequencia)
        {
            return pTransacao.getContext().Consultar<fnc_busca_marcador_veiculo>("SELECT * FROM fnc_busca_marcador_veiculo(@p0, @p1, @p2::integer)",
                new object[] { pPreNota.veiculo, pPreNota.dtemissao, pPreNota.hodometro }).First();
        }

        /// <summary>Diferença entre o hodômetro atual e o anterior.</summary>
        public int? calculaDiferenca(Transacao pTransacao, pre_notafiscalsimples pPreNota, fnc_busca_marcador_veiculo pMarcador)
        {
            // Plain nullable subtraction with no database access: marcador 15300 and
            // marcadoranterior 15000 give 300. If either value is null, the result is null.
            return pMarcador.marcador - pMarcador.marcadoranterior;
        }

        public void verificaMarcacaoBomba(Transacao pTransacao, pre_notafiscalsimples pPreNota, int? pBomba)
        {
            // With no pump the check is skipped. Otherwise the pump and the pre-note's total fuel
            // quantity go to fnc_verifica_marcacao_bomba.
            if (pBomba.HasValue)
                pTransacao.getContext().Executar("SELECT fnc_verifica_marcacao_bomba(@p0, @p1)", new object[] { pBomba, pPreNota.quantidadetotalcombustivel });
        }

        /// <summary>
        /// Looks up the vehicle markers, takes their difference and sends it with pVeiculo.placa to
        /// fnc_atualiza_movimento_pneu. The lookup uses pPreNota.veiculo while the update uses
        /// pVeiculo.placa.
        /// </summary>
        public void atualizaMovimentoPneu(Transacao pTransacao, pre_notafiscalsimples pPreNota, veiculo pVeiculo, int pDiferenciador, int pSequencia, pre_notafiscalsimples_item pItem)
        {
            var marcador = buscaMarcadorVeiculo(pTransacao, pPreNota, pDiferenciador, pSequencia);
            int? km = calculaDiferenca(pTransacao, pPreNota, marcador);
            // A null difference, from a missing current or previous marker, skips the tyre update
            // entirely.
            if (km.HasValue)
                pTransacao.getContext().Executar("SELECT fnc_atualiza_movimento_pneu(@p0, @p1)", new object[] { pVeiculo.placa, km.Value });
        }

        public fnc_calcula_notaFiscalsimplesinterna calculaNotaSimplesInterna(Transacao pTransacao, pre_notafiscalsimples pPreNota, int pDiferenciador, int pSequencia, decimal? pMediaConsumoFabrica, int? pMarcador)
        {
            // When pMarcador is given it replaces the pre-note hodometro as the third argument.
            // pMediaConsumoFabrica may be null and is cast to numeric. First throws when no row is
            // returned.
            return pTransacao.getContext().Consultar<fnc_calcula_notaFiscalsimplesinterna>("SELECT * FROM fnc_calcula_notafiscalsimplesinterna(@p0, @p1, @p2::integer, @p3, @p4::numeric)",
                new object[] { pPreNota.veiculo, pPreNota.dtemissao, pMarcador ?? pPreNota.hodometro, pPreNota.quantidadetotalcombustivel, pMediaConsumoFabrica }).First();
        }

        public fnc_calcula_notafiscalsimplesexterna calculaNotaSimplesExterna(Transacao pTransacao, pre_notafiscalsimples pPreNota, int pDiferenciador, int pSequencia, decimal? pMediaConsumoFabrica, int? pMarcador)
        {
            // The arguments match the internal calculation except the fifth slot, which carries
            // pPreNota.valortotal instead of pMediaConsumoFabrica, still cast to numeric.
            return pTransacao.getContext().Consultar<fnc_calcula_notafiscalsimplesexterna>("SELECT * FROM fnc_calcula_notafiscalsimplesexterna(@p0, @p1, @p2::integer, @p3, @p4::numeric)",
                new object[] { pPreNota.veiculo, pPreNota.dtemissao, pMarcador ?? pPreNota.hodometro, pPreNota.quantidadetotalcombustivel, pPreNota.valortotal }).First();
        }

        /// <summary>Conta a pagar da nota ao fornecedor, com vencimento pelos dias do vínculo.</summary>
        public void geraContaAPagar(Transacao pTransacao, pre_notafiscalsimples pPreNota, int pDiferenciador, int pSequencia, int? pReduzido,
            cadastro_vinculo_parametro pVinculo, cadastro_vinculo_parametrotipodocumento pVinculoTipoDocumento, empresa_parametro pParametroEmpresa)
        {
            // Thirteen values bind as @p0..@p12. @p8 is used twice, so the due date is the
            // emission day plus diasvencimento: day D with 30 days gives D + 30, and a null count
            // gives a null due date. The amount is valorapagar, not valortotal.
            pTransacao.getContext().Executar("INSERT INTO public.contapagar (grupo, empresa, filial, unidade, diferenciadorsequencia, sequencia, fornecedor, numero, " +
                "dtemissao, dtvencimento, valor, formapagamento, reduzido) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p8::date + @p9, @p10, @p11, @p12)",
                new object[] { pPreNota.grupo, pPreNota.empresa, pPreNota.filial, pPreNota.unidade, pDiferenciador, pSequencia, pPreNota.fornecedor, pPreNota.numero,
                    pPreNota.dtemissao, pVinculo.diasvencimento, pPreNota.valorapagar, pVinculoTipoDocumento.formapagamento1, pReduzido });
        }

        public fnc_bloqueia_km_maior bloqueiaKmMaior(Transacao pTransacao, pre_notafiscalsimples pPreNota, int pDiferenciador, int pSequencia, int? pMarcador)
        {
            // The pre-note vehicle is checked against pMarcador, or the pre-note hodometro when
            // that is null. The first returned row is the result.
            return pTransacao.getContext().Consultar<fnc_bloqueia_km_maior>("SELECT * FROM fnc_bloqueia_km_maior(@p0, @p1::integer)",
                new object[] { pPreNota.veiculo, pMarcador ?? pPreNota.hodometro }).First();
        }

        /// <summary>Hodômetro do veículo passa a ser o maior entre o atual e o da nota.</summary>
        public void recalculaHodometro(Transacao pTransacao, pre_notafiscalsimples pPreNota, int pDiferenciador, int pSequencia)
        {
            // greatest with coalesce(hodometro, 0) never lowers the stored reading and fills an
            // empty one: stored 12000 with a note of 11800 keeps 12000. A null note hodometro
            // makes the WHERE false, so nothing changes.
            pTransacao.getContext().Executar("UPDATE public.veiculo SET hodometro = greatest(coalesce(hodometro, 0), @p1) WHERE placa = @p0 AND @p1::integer IS NOT NULL",
                new object[] { pPreNota.veiculo, pPreNota.hodometro });
        }

        /// <summary>Libera o semáforo da pré-nota quando ele está numa das etapas 0, 1, 2, 4 ou 8.</summary>
        public void trocaSemaforo(Transacao pTransacao, pre_notafiscalsimples pPreNota, int pDiferenciador, int pSequencia)
        {
            // Only a semaforo of 0, 1, 2, 4 or 8 is reset to 0. Any other value leaves the row
            // unchanged and raises no error.
            pTransacao.getContext().Executar("UPDATE public.pre_notafiscalsimples SET semaforo = 0 WHERE id = @p0 AND semaforo IN (0, 1, 2, 4, 8)", new object[] { pPreNota.id });
        }

        /// <summary>Alimenta o campo fnc_processa (momento do processamento) da pré-nota.</summary>
        public void fncProcessaNota(Transacao pTransacao, pre_notafiscalsimples pPreNota, int pDiferenciador, int pSequencia)
        {
            // In PostgreSQL now() returns the transaction start time, so every stamp written in
            // one transaction carries the same instant.
            pTransacao.getContext().Executar("UPDATE public.pre_notafiscalsimples SET fnc_processa = now() WHERE id = @p0", new object[] { pPreNota.id });
        }

        public void atualizaProcessada(long pId, int pSituacao)
        {
            // This step runs on the repository's Contexto, not a Transacao. It writes status, not
            // semaforo.
            Contexto.Executar("UPDATE public.pre_notafiscalsimples SET status = @p1 WHERE id = @p0", new object[] { pId, pSituacao });
        }
    }
}
