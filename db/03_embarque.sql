-- Exportação KnLogin (serviço KnLogin, código 28): as alterações auditadas (autoria.auditoriadetalhe) das tabelas de
-- embarque_tabela que atendem à condição da tabela viram embarque_shipment, cujo XML é gerado depois.
-- embarque_shipment.situacaoxml: 2 = XML pendente, 3 = XML gerado, 6 = XML a gerar de novo.

CREATE TABLE IF NOT EXISTS public.embarque_tabela (
    tabela text PRIMARY KEY,
    ativo boolean NOT NULL DEFAULT true,
    ordemexecucao integer NOT NULL DEFAULT 0,
    condicao text,
    ultimasequenciaauditoria bigint NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS public.embarque_shipment (
    sequencia bigserial PRIMARY KEY,
    tabela text NOT NULL,
    sequenciaauditoria bigint NOT NULL,
    operacao char(1) NOT NULL,
    situacaoxml integer NOT NULL DEFAULT 2,
    xml text,
    dtinclusao timestamp NOT NULL DEFAULT now(),
    dtgeracaoxml timestamp,
    UNIQUE (tabela, sequenciaauditoria)
);

-- Registro auditado (tabela, sequência) como jsonb: os valores novos, ou os anteriores numa exclusão.
CREATE OR REPLACE FUNCTION fnc_shipment_registro(ptabela text, psequencia bigint)
RETURNS TABLE (schematabela text, operacao char(1), registro jsonb) AS $$
    SELECT d.schematabela, d.operacao, jsonb_object_agg(d.campo, CASE WHEN d.operacao = 'D' THEN d.valoranterior ELSE d.valornovo END)
      FROM autoria.auditoriadetalhe d
     WHERE d.tabela = ptabela AND d.sequencia = psequencia
     GROUP BY d.schematabela, d.operacao;
$$ LANGUAGE sql;

-- Cria o embarque_shipment da alteração auditada psequencia da tabela quando o registro atende à condição da tabela
-- (expressão SQL sobre as colunas da tabela; vazia = toda alteração). Devolve a sequência do shipment, ou null.
CREATE OR REPLACE FUNCTION fnc_shipment_verifica_condicao(psequencia bigint, ptabela text) RETURNS bigint AS $$
DECLARE
    vcondicao text;
    r record;
    vatende boolean;
    vshipment bigint;
BEGIN
    SELECT e.condicao INTO vcondicao FROM public.embarque_tabela e WHERE e.tabela = ptabela;
    SELECT * INTO r FROM fnc_shipment_registro(ptabela, psequencia);
    IF r.registro IS NULL THEN
        RETURN NULL;
    END IF;

    EXECUTE format('SELECT EXISTS (SELECT 1 FROM jsonb_populate_record(NULL::%I.%I, $1) WHERE %s)', r.schematabela, ptabela,
                   coalesce(nullif(trim(vcondicao), ''), 'true'))
        INTO vatende USING r.registro;
    IF NOT vatende THEN
        RETURN NULL;
    END IF;

    INSERT INTO public.embarque_shipment (tabela, sequenciaauditoria, operacao)
    VALUES (ptabela, psequencia, r.operacao)
    ON CONFLICT (tabela, sequenciaauditoria) DO NOTHING
    RETURNING sequencia INTO vshipment;
    RETURN vshipment;
END;
$$ LANGUAGE plpgsql;

-- Gera o XML do shipment a partir do registro auditado e marca-o como gerado.
CREATE OR REPLACE FUNCTION fnc_shipment_geraxml(psequencia bigint) RETURNS void AS $$
DECLARE
    s public.embarque_shipment;
    vxml xml;
BEGIN
    SELECT * INTO s FROM public.embarque_shipment WHERE sequencia = psequencia;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Shipment % não encontrado.', psequencia;
    END IF;

    SELECT xmlelement(name shipment,
               xmlattributes(s.sequencia AS sequencia, s.tabela AS tabela, s.operacao AS operacao, s.sequenciaauditoria AS sequenciaauditoria),
               (SELECT xmlagg(xmlelement(name campo, xmlattributes(j.key AS nome), j.value) ORDER BY j.key)
                  FROM jsonb_each_text(r.registro) j))
      INTO vxml
      FROM fnc_shipment_registro(s.tabela, s.sequenciaauditoria) r;
    IF vxml IS NULL THEN
        RAISE EXCEPTION 'Registro auditado % da tabela % não encontrado para o shipment %.', s.sequenciaauditoria, s.tabela, psequencia;
    END IF;

    UPDATE public.embarque_shipment SET xml = vxml::text, situacaoxml = 3, dtgeracaoxml = now() WHERE sequencia = psequencia;
END;
$$ LANGUAGE plpgsql;
