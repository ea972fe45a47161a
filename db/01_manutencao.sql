-- Esquema de manutenção dos serviços: cadastro e parâmetros dos serviços, log, numeração e agendamentos de limpeza.

CREATE OR REPLACE FUNCTION fnc_schema_manutencao() RETURNS void AS $$
BEGIN
    CREATE SCHEMA IF NOT EXISTS manutencao;

    CREATE TABLE IF NOT EXISTS manutencao.gerenciamentoservico (
        codigoservico integer PRIMARY KEY,
        descricao text,
        nome text,
        versao text,
        dtultimaexecucao timestamp
    );

    CREATE TABLE IF NOT EXISTS manutencao.gerenciamentoservico_parametro (
        codigoservico integer NOT NULL,
        nomeparametro text NOT NULL,
        descricaoparametro text,
        formatoparametro integer NOT NULL,
        valorparametro text,
        lista integer NOT NULL DEFAULT 2,
        visivel integer NOT NULL DEFAULT 1,
        agrupador text,
        ordenacao integer,
        PRIMARY KEY (codigoservico, nomeparametro)
    );

    CREATE TABLE IF NOT EXISTS manutencao.gerenciamentoservico_parametro_lista (
        codigoservico integer NOT NULL,
        nomeparametro text NOT NULL,
        valorparametro text
    );

    CREATE TABLE IF NOT EXISTS manutencao.logservico (
        sequencia bigint PRIMARY KEY,
        codigoservico integer NOT NULL,
        datahora timestamp NOT NULL,
        tipolog integer NOT NULL,
        rotina text,
        mensagem text,
        contexto text,
        tipodocumento integer,
        grupo integer,
        empresa integer,
        filial integer,
        unidade integer,
        diferenciadornumero integer,
        serie integer,
        numerosequencia bigint,
        cnpjcpfcodigoemissor text,
        dtemissao timestamp,
        chaveacesso text,
        computador text,
        seq_gerardocumentoautomatico bigint
    );

    CREATE TABLE IF NOT EXISTS manutencao.controlesequencia (
        tabela text NOT NULL,
        chave text NOT NULL,
        valor bigint NOT NULL,
        PRIMARY KEY (tabela, chave)
    );

    CREATE TABLE IF NOT EXISTS manutencao.agendamentodelecaoregistro (
        sequencia integer PRIMARY KEY,
        ativoinativo integer NOT NULL DEFAULT 1,
        nometabela text NOT NULL,
        campodatafiltro text NOT NULL,
        qtddiapermanece integer NOT NULL,
        qtddelecaoregistro integer NOT NULL,
        hrexecucaoinicial timestamp NOT NULL,
        hrexecucaofinal timestamp NOT NULL,
        executardomingo integer NOT NULL DEFAULT 1,
        executarsegunda integer NOT NULL DEFAULT 1,
        executarterca integer NOT NULL DEFAULT 1,
        executarquarta integer NOT NULL DEFAULT 1,
        executarquinta integer NOT NULL DEFAULT 1,
        executarsexta integer NOT NULL DEFAULT 1,
        executarsabado integer NOT NULL DEFAULT 1,
        executarvacuumanalyze integer NOT NULL DEFAULT 2,
        executarvacuumfull integer NOT NULL DEFAULT 2,
        executarreindex integer NOT NULL DEFAULT 2
    );
END;
$$ LANGUAGE plpgsql;

SELECT fnc_schema_manutencao();

-- Próximo número da tabela ('schema.tabela') para as chaves informadas (as nulas não contam).
CREATE OR REPLACE FUNCTION fnc_sequence(ptabela text, p1 bigint DEFAULT NULL, p2 bigint DEFAULT NULL, p3 bigint DEFAULT NULL,
    p4 bigint DEFAULT NULL, p5 bigint DEFAULT NULL, p6 bigint DEFAULT NULL) RETURNS bigint AS $$
    INSERT INTO manutencao.controlesequencia AS c (tabela, chave, valor)
    VALUES (ptabela, concat_ws('.', p1, p2, p3, p4, p5, p6), 1)
    ON CONFLICT (tabela, chave) DO UPDATE SET valor = c.valor + 1
    RETURNING c.valor;
$$ LANGUAGE sql;

-- Ação da primeira execução de um serviço (depois da instalação ou atualização): registra-a no log do serviço.
CREATE OR REPLACE FUNCTION fnc_acao_servico(pcodigoservico integer) RETURNS void AS $$
    INSERT INTO manutencao.logservico (sequencia, codigoservico, datahora, tipolog, rotina, mensagem, contexto)
    SELECT fnc_sequence('public.logservico'), pcodigoservico, now(), 1, 'fnc_acao_servico',
           'Primeira execução do serviço ' || coalesce(g.nome, pcodigoservico::text) || ' versão ' || coalesce(g.versao, ''), NULL
      FROM (SELECT 1) x LEFT JOIN manutencao.gerenciamentoservico g ON g.codigoservico = pcodigoservico;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION fnc_gerenciamentoservico_atualizarultimaexecucao(pcodigoservico integer, pdataultimaexecucao timestamp DEFAULT NULL)
RETURNS void AS $$
    UPDATE manutencao.gerenciamentoservico
       SET dtultimaexecucao = coalesce(pdataultimaexecucao, now())
     WHERE codigoservico = pcodigoservico;
$$ LANGUAGE sql;

-- Log de um documento gerado automaticamente: uma linha de logservico ligada ao registro automático.
CREATE OR REPLACE FUNCTION fnc_gerardocumentoautomatico_log_processar(psequenciaautomatica bigint, protinaemissaoautomatica integer,
    pcodigoservico integer, ptipolog integer, protina text, pmensagem text, pusuario integer, ptipodocumento integer, pgrupo integer,
    pempresa integer, pfilial integer, punidade integer, pdiferenciadornumero integer, pserie integer, pnumerosequencia bigint,
    pcnpjcpfcodigoemissor text, pdtemissao timestamp) RETURNS void AS $$
    INSERT INTO manutencao.logservico (sequencia, codigoservico, datahora, tipolog, rotina, mensagem, contexto, tipodocumento, grupo, empresa,
        filial, unidade, diferenciadornumero, serie, numerosequencia, cnpjcpfcodigoemissor, dtemissao, seq_gerardocumentoautomatico)
    VALUES (fnc_sequence('public.logservico'), pcodigoservico, now(), ptipolog, protina, pmensagem,
        'Rotina de emissão automática: ' || protinaemissaoautomatica || '; usuário: ' || pusuario, ptipodocumento, pgrupo, pempresa,
        pfilial, punidade, pdiferenciadornumero, pserie, pnumerosequencia, pcnpjcpfcodigoemissor, pdtemissao, psequenciaautomatica);
$$ LANGUAGE sql;

-- Condição de exclusão do agendamento: registros cujo campo de data é anterior aos dias que devem permanecer.
CREATE OR REPLACE FUNCTION fnc_agendamentodelecaoregistro_montarcondicao(psequencia integer)
RETURNS TABLE (retorno boolean, mensagem text, condicao text) AS $$
DECLARE
    a manutencao.agendamentodelecaoregistro;
BEGIN
    SELECT * INTO a FROM manutencao.agendamentodelecaoregistro WHERE sequencia = psequencia;
    IF NOT FOUND THEN
        RETURN QUERY SELECT false, format('Agendamento %s não encontrado.', psequencia), NULL::text;
    ELSIF to_regclass(a.nometabela) IS NULL THEN
        RETURN QUERY SELECT false, format('Tabela %s não encontrada.', a.nometabela), NULL::text;
    ELSIF NOT EXISTS (SELECT 1 FROM pg_attribute WHERE attrelid = to_regclass(a.nometabela) AND attname = a.campodatafiltro AND NOT attisdropped) THEN
        RETURN QUERY SELECT false, format('Campo %s não encontrado na tabela %s.', a.campodatafiltro, a.nometabela), NULL::text;
    ELSE
        RETURN QUERY SELECT true, 'OK'::text,
            format('%I < %L', a.campodatafiltro, to_char(now() - make_interval(days => a.qtddiapermanece), 'YYYY-MM-DD HH24:MI:SS'));
    END IF;
END;
$$ LANGUAGE plpgsql;

-- Exclui (ou, com pexcluir falso, só conta) até pquantidade registros da tabela mais antigos que pdias pelo campo de data e que atendam a condição.
CREATE OR REPLACE FUNCTION fnc_delecaodinamica_registro(ptabela text, pcampodata text, pdias integer, pquantidade integer, pcondicao text, pexcluir boolean)
RETURNS TABLE (linhasafetadas bigint, retorno boolean, mensagem text) AS $$
DECLARE
    vfiltro text := format('%I < now() - make_interval(days => %s)', pcampodata, pdias);
    vlinhas bigint;
BEGIN
    IF coalesce(pcondicao, '') <> '' THEN
        vfiltro := vfiltro || ' AND (' || pcondicao || ')';
    END IF;
    IF pexcluir THEN
        EXECUTE format('DELETE FROM %s WHERE ctid IN (SELECT ctid FROM %s WHERE %s LIMIT %s)', ptabela, ptabela, vfiltro, pquantidade);
        GET DIAGNOSTICS vlinhas = ROW_COUNT;
    ELSE
        EXECUTE format('SELECT count(*) FROM (SELECT 1 FROM %s WHERE %s LIMIT %s) x', ptabela, vfiltro, pquantidade) INTO vlinhas;
    END IF;
    RETURN QUERY SELECT vlinhas, true, vlinhas || ' registro(s)';
EXCEPTION WHEN OTHERS THEN
    RETURN QUERY SELECT 0::bigint, false, SQLERRM;
END;
$$ LANGUAGE plpgsql;

