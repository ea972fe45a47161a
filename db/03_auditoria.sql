-- Auditoria detalhada (serviço AvaAuditoria, código 19): versão do sistema, tabelas auditadas, cópia das alterações e auditoria detalhada.
-- Uma tabela auditada (linha de autoria.auditoriadetalhe_controle) tem um gatilho que copia cada INSERT/UPDATE/DELETE para
-- autoria_copia.<tabela> (numerado pela sequência da tabela); fnc_autoria_detalhe passa essas cópias para autoria.auditoriadetalhe,
-- uma linha por campo, com o valor anterior e o novo.

CREATE TABLE IF NOT EXISTS public.aboutjetclass (
    versaosistema text,
    releasesistema text,
    subreleasesistema text,
    urlwsimpressao text -- servidor de impressão (DratevioIWS), que sincroniza o armazenamento (Ava_XMLDISTRIBUICAOService)
);

CREATE OR REPLACE FUNCTION fnc_schema_auditoria() RETURNS void AS $$
BEGIN
    CREATE SCHEMA IF NOT EXISTS autoria;
    CREATE SCHEMA IF NOT EXISTS autoria_copia;

    CREATE TABLE IF NOT EXISTS autoria.auditoriadetalhe_controle (
        tabela text PRIMARY KEY,
        schematabela text NOT NULL DEFAULT 'public',
        ativo boolean NOT NULL DEFAULT true,
        modificado boolean NOT NULL DEFAULT true,
        ultimasequencia bigint NOT NULL DEFAULT 0
    );

    CREATE TABLE IF NOT EXISTS autoria.auditoriadetalhe (
        tabela text NOT NULL,
        sequencia bigint NOT NULL,
        campo text NOT NULL,
        schematabela text NOT NULL,
        operacao char(1) NOT NULL,
        datahora timestamp NOT NULL,
        usuario text,
        valoranterior text,
        valornovo text,
        comandosql text,
        PRIMARY KEY (tabela, sequencia, campo)
    );
END;
$$ LANGUAGE plpgsql;

SELECT fnc_schema_auditoria();

-- Gatilho das tabelas auditadas: copia a linha anterior e a nova para autoria_copia.<tabela>.
CREATE OR REPLACE FUNCTION autoria.fnc_auditoria_copiar() RETURNS trigger AS $$
BEGIN
    EXECUTE format('INSERT INTO autoria_copia.%I (operacao, registroanterior, registronovo) VALUES ($1, $2, $3)', TG_TABLE_NAME)
        USING left(TG_OP, 1),
              CASE WHEN TG_OP <> 'INSERT' THEN to_jsonb(OLD) END,
              CASE WHEN TG_OP <> 'DELETE' THEN to_jsonb(NEW) END;
    RETURN NULL;
END;
$$ LANGUAGE plpgsql;

-- (Re)cria o que a auditoria da tabela precisa: a tabela de cópia (com a sua sequência) e o gatilho, que sai quando a tabela
-- não está mais ativa no controle; depois desmarca "modificado".
CREATE OR REPLACE FUNCTION fnc_atualizar_esquema_auditoria(ptabela text, pschematabela text)
RETURNS TABLE (erro boolean, mensagem text) AS $$
DECLARE
    vativo boolean;
    vgatilho text := 'trg_auditoria_' || ptabela;
BEGIN
    SELECT c.ativo INTO vativo FROM autoria.auditoriadetalhe_controle c WHERE c.tabela = ptabela;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('Tabela %s não está no controle de auditoria.', ptabela);
        RETURN;
    END IF;
    IF to_regclass(format('%I.%I', pschematabela, ptabela)) IS NULL THEN
        RETURN QUERY SELECT true, format('Tabela %s.%s não encontrada.', pschematabela, ptabela);
        RETURN;
    END IF;

    EXECUTE format('CREATE TABLE IF NOT EXISTS autoria_copia.%I (sequencia bigserial PRIMARY KEY, operacao char(1) NOT NULL, '
                   'datahora timestamp NOT NULL DEFAULT now(), usuario text DEFAULT current_user, comandosql text DEFAULT current_query(), '
                   'registroanterior jsonb, registronovo jsonb)', ptabela);
    EXECUTE format('DROP TRIGGER IF EXISTS %I ON %I.%I', vgatilho, pschematabela, ptabela);
    IF vativo THEN
        EXECUTE format('CREATE TRIGGER %I AFTER INSERT OR UPDATE OR DELETE ON %I.%I FOR EACH ROW EXECUTE FUNCTION autoria.fnc_auditoria_copiar()',
                       vgatilho, pschematabela, ptabela);
    END IF;
    UPDATE autoria.auditoriadetalhe_controle SET modificado = false WHERE tabela = ptabela;

    RETURN QUERY SELECT false, format('Auditoria da tabela %s.%s %s.', pschematabela, ptabela, CASE WHEN vativo THEN 'atualizada' ELSE 'desativada' END);
END;
$$ LANGUAGE plpgsql;

-- Passa até 1000 cópias pendentes da tabela, a partir de psequencia, para a auditoria detalhada (uma linha por campo; o comando SQL
-- de origem só com pgravarcomandosql); com pexcluircopia exclui as cópias passadas e com patualizarcontrole avança
-- auditoriadetalhe_controle.ultimasequencia. Devolve a próxima sequência pendente, ou 0 quando não resta nenhuma.
CREATE OR REPLACE FUNCTION fnc_autoria_detalhe(psequencia bigint, ptabela text, patualizarcontrole boolean, pexcluircopia boolean,
    pgravarcomandosql boolean, pschematabela text) RETURNS TABLE (proximasequencia bigint) AS $$
DECLARE
    vultima bigint;
    vmaxima bigint;
BEGIN
    SELECT c.ultimasequencia INTO vultima FROM autoria.auditoriadetalhe_controle c WHERE c.tabela = ptabela;
    IF to_regclass(format('autoria_copia.%I', ptabela)) IS NULL THEN
        RETURN QUERY SELECT 0::bigint;
        RETURN;
    END IF;

    EXECUTE format($f$
        WITH lote AS (SELECT * FROM autoria_copia.%I WHERE sequencia >= $1 AND sequencia > $2 ORDER BY sequencia LIMIT 1000),
        detalhe AS (
            INSERT INTO autoria.auditoriadetalhe (tabela, sequencia, campo, schematabela, operacao, datahora, usuario, valoranterior, valornovo, comandosql)
            SELECT $3, l.sequencia, c.campo, $4, l.operacao, l.datahora, l.usuario, l.registroanterior ->> c.campo, l.registronovo ->> c.campo,
                   CASE WHEN $5 THEN l.comandosql END
              FROM lote l CROSS JOIN LATERAL jsonb_object_keys(coalesce(l.registronovo, l.registroanterior)) AS c(campo)
            ON CONFLICT DO NOTHING)
        SELECT max(sequencia) FROM lote $f$, ptabela)
        INTO vmaxima USING psequencia, coalesce(vultima, 0), ptabela, pschematabela, pgravarcomandosql;

    IF vmaxima IS NULL THEN
        RETURN QUERY SELECT 0::bigint;
        RETURN;
    END IF;
    IF pexcluircopia THEN
        EXECUTE format('DELETE FROM autoria_copia.%I WHERE sequencia BETWEEN $1 AND $2', ptabela) USING psequencia, vmaxima;
    END IF;
    IF patualizarcontrole THEN
        UPDATE autoria.auditoriadetalhe_controle SET ultimasequencia = greatest(ultimasequencia, vmaxima) WHERE tabela = ptabela;
    END IF;

    RETURN QUERY EXECUTE format('SELECT coalesce(min(sequencia), 0) FROM autoria_copia.%I WHERE sequencia > $1', ptabela) USING vmaxima;
END;
$$ LANGUAGE plpgsql;
