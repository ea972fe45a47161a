-- Geração automática de documentos (serviço FensaBex): monitor de faturamento (gerardocumentoautomatico), documentos gerados
-- a partir dele (conhecimento, nota fiscal de serviço, manifesto, MDF-e, PEF, afretamento, transporte, redespacho, programação de
-- embarque, gerenciamento de risco) e as filas independentes (scripts, coleta por XML, despesa operacional, baixa de fatura,
-- nota fiscal de entrada, nota fiscal WMS). Flags gerarX: 1 = gerar, 2 = gerado (AvaProc: gerarconhecimento 9 = registro concluído).
-- redespachocontratado: situacaoenvioemail 1 e-mail pendente, 2 gerado (AvaProc).

-- Cadastros, XML armazenados (xmldocumentoeletronico), coleta, conhecimento e os documentos do Ava_E estão em 10_, 40_ e 60_.

-- Monitor de faturamento
CREATE TABLE IF NOT EXISTS gerardocumentoautomatico (
    sequencia bigint PRIMARY KEY, usuariocodigoemissor integer NOT NULL, tipodocumento integer NOT NULL,
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, serie integer, numero integer,
    origem integer NOT NULL DEFAULT 1, agrupador integer NOT NULL DEFAULT 2, dratevioi integer NOT NULL DEFAULT 2,
    gerardocumentoapartirxmlmdfe integer NOT NULL DEFAULT 2, chaveacesso text, dtinc timestamp NOT NULL DEFAULT now(),
    gerarconhecimento integer NOT NULL DEFAULT 0, gerarnotafiscalservico integer NOT NULL DEFAULT 0, gerarredespachorecebido integer NOT NULL DEFAULT 0,
    gerarmanifesto integer NOT NULL DEFAULT 0, gerarmdfe integer NOT NULL DEFAULT 0, gerarpef integer NOT NULL DEFAULT 0,
    gerarafretamento integer NOT NULL DEFAULT 0, gerartransporte integer NOT NULL DEFAULT 0, gerarredespacho integer NOT NULL DEFAULT 0,
    gerarprogramacaoembarque integer NOT NULL DEFAULT 0, gerarprogramacaoembarquevazio integer NOT NULL DEFAULT 3,
    gerargerenciamentorisco integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS gerardocumentoautomatico_coleta (sequencia bigint, grupo integer, empresa integer, filial integer, unidade integer,
    diferenciadornumero integer, serie integer, numero integer, PRIMARY KEY (sequencia, grupo, empresa, filial, unidade, diferenciadornumero, serie, numero));
CREATE TABLE IF NOT EXISTS gerardocumentoautomatico_conhecimento (LIKE gerardocumentoautomatico_coleta INCLUDING ALL);
CREATE TABLE IF NOT EXISTS gerardocumentoautomatico_notafiscalservico (LIKE gerardocumentoautomatico_coleta INCLUDING ALL);
CREATE TABLE IF NOT EXISTS gerardocumentoautomatico_manifesto (LIKE gerardocumentoautomatico_coleta INCLUDING ALL);

-- Documentos
CREATE TABLE IF NOT EXISTS afretamento (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, numero integer, veiculo text, motorista text,
    dtemissao timestamp, valorvalepedagio numeric(15,2), sequenciagerardocumentoautomatico bigint, usuarioemissor integer,
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadornumero, numero));
CREATE TABLE IF NOT EXISTS transporte (
    grupo integer, empresa integer, diferenciadortransporte integer, numerotransporte bigint, filial integer, unidade integer, veiculo text,
    motorista text, sequenciagerardocumentoautomatico bigint, codigousuario integer, dtinc timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY (grupo, empresa, diferenciadortransporte, numerotransporte));
CREATE TABLE IF NOT EXISTS redespachocontratado (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, numero bigint, cnpjcpfcodigoredespachante text,
    diferenciadornumerocoleta integer, seriecoleta integer, numerocoleta integer, sequenciagerardocumentoautomatico bigint, codigousuario integer,
    dtemissao timestamp, dtinc timestamp NOT NULL DEFAULT now(), situacaoenvioemail integer NOT NULL DEFAULT 1,
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadornumero, numero));
CREATE TABLE IF NOT EXISTS programacaoembarque (
    grupo integer, empresa integer, diferenciadorprogramacaoembarque integer, numeroprogramacaoembarque bigint, filial integer, unidade integer,
    veiculo text, sequenciagerardocumentoautomatico bigint, codigousuario integer, dtinc timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY (grupo, empresa, diferenciadorprogramacaoembarque, numeroprogramacaoembarque));

-- Filas independentes
CREATE TABLE IF NOT EXISTS manutencao.filaexecucaoscript (
    id bigserial PRIMARY KEY, identificadorthread text, idprocesso bigint, ordemexecucao integer NOT NULL DEFAULT 1,
    bloquearproximo integer NOT NULL DEFAULT 2, sqlcommand text NOT NULL, situacao integer NOT NULL DEFAULT 1,
    tentativasrealizadas integer NOT NULL DEFAULT 0, quantidadetentativas integer NOT NULL DEFAULT 1, dtprocessar timestamp NOT NULL DEFAULT now(),
    dtexecucao timestamp, tempoexecucao interval);
CREATE TABLE IF NOT EXISTS manutencao.filaexecucaoscript_log (
    id bigint PRIMARY KEY, idfilaexecucaoscript bigint NOT NULL, mensagem text, tipolog integer NOT NULL, dtinc timestamp NOT NULL);
CREATE TABLE IF NOT EXISTS gerarcoletaautomatico (
    id bigserial PRIMARY KEY, grupo integer, empresa integer, filial integer, unidade integer, chaveacesso text, codigousuario integer,
    situacao integer NOT NULL DEFAULT 1, dtinc timestamp NOT NULL DEFAULT now(), mensagemretorno text, acaoexecutada integer,
    grupocoleta integer, empresacoleta integer, filialcoleta integer, unidadecoleta integer, diferenciadornumerocoleta integer,
    seriecoleta integer, numerocoleta bigint, dtprocessado timestamp);
CREATE TABLE IF NOT EXISTS despesaoperacional (
    id bigserial PRIMARY KEY, grupo integer, empresa integer, filialdocumento integer, unidadedocumento integer, fornecedor text,
    valor numeric(15,2), dtdespesa date, dtvencimento date, situacao integer NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS filadespesaoperacional (
    iddespesaoperacional bigint PRIMARY KEY, usuariocodigo integer, situacao integer NOT NULL DEFAULT 1, dtinc timestamp NOT NULL DEFAULT now(), mensagem text);
-- fatura: composicao 1 rascunho (Ava_XMLDISTRIBUICAOService); situacao 2 liquidada (baixa do FensaBex).
CREATE TABLE IF NOT EXISTS fatura (
    grupo integer, empresa integer, filial integer, unidade integer, sequencia integer, numero integer, composicao integer NOT NULL DEFAULT 2,
    dtcancelamento timestamp, codigousuario integer, valor numeric(15,2) NOT NULL DEFAULT 0, valorpago numeric(15,2) NOT NULL DEFAULT 0,
    situacao integer NOT NULL DEFAULT 1, dtliquidacao date, PRIMARY KEY (grupo, empresa, filial, unidade, sequencia));
CREATE TABLE IF NOT EXISTS fatura_baixalote (
    id bigserial PRIMARY KEY, grupo integer, empresa integer, filialdocumento integer, unidadedocumento integer, filial integer, unidade integer,
    numerofatura integer, valorbaixa numeric(15,2), dtbaixa date, codigousuario integer, situacao integer NOT NULL DEFAULT 1, mensagem text);
CREATE TABLE IF NOT EXISTS manifestacaodestinatario_parametro (
    grupo integer, empresa integer, filial integer, unidadeimportacaonotafiscalentrada integer, notafiscalentradaautomaticousuarioemissor integer,
    PRIMARY KEY (grupo, empresa, filial));
CREATE TABLE IF NOT EXISTS xmlemissaonotafiscalentrada (
    sequencia bigserial PRIMARY KEY, chaveacesso text, codigousuario integer, situacaoemissao integer NOT NULL DEFAULT 1,
    situacaoexcluir integer NOT NULL DEFAULT 0, mensagem text, dtinc timestamp NOT NULL DEFAULT now());
CREATE TABLE IF NOT EXISTS xmlimportacaoautomaticawms (
    id bigserial PRIMARY KEY, grupo integer, empresa integer, filial integer, unidade integer, chaveacesso text,
    situacao integer NOT NULL DEFAULT 1, mensagem text, dtinc timestamp NOT NULL DEFAULT now());
CREATE TABLE IF NOT EXISTS notafiscalwms (
    id bigserial PRIMARY KEY, grupo integer, empresa integer, filial integer, unidade integer, chaveacesso text, numero integer, serie integer,
    cnpjcpfcodigoemitente text, dtemissao timestamp, codigousuario integer, dtinc timestamp NOT NULL DEFAULT now());

-- Valor de um caminho ('emit/CNPJ') do XML, sem depender do namespace.
CREATE OR REPLACE FUNCTION fnc_xml_valor(pxml text, pcaminho text) RETURNS text AS $$
    SELECT (xpath('//' || string_agg('*[local-name()="' || p || '"]', '/' ORDER BY n) || '/text()', pxml::xml))[1]::text
      FROM unnest(string_to_array(pcaminho, '/')) WITH ORDINALITY AS c(p, n);
$$ LANGUAGE sql;

-- Coletas do registro automático: a sua própria ou, quando agrupador = 1, as coletas aglutinadas.
CREATE OR REPLACE FUNCTION fnc_gerardocumentoautomatico_coletas(psequencia bigint)
RETURNS TABLE (grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, serie integer, numero integer,
    chaveacesso text, cnpjcpfcodigoremetente text, cnpjcpfcodigodestinatario text, cnpjcpfcodigoredespachante text, valormercadoria numeric,
    veiculo text, motorista text, trajeto integer, codigoadministradorapef integer) AS $$
BEGIN
    RETURN QUERY SELECT c.grupo, c.empresa, c.filial, c.unidade, c.diferenciadornumero, c.serie, c.numero, c.chaveacesso, c.cnpjcpfcodigoremetente,
           c.cnpjcpfcodigodestinatario, c.cnpjcpfcodigoredespachante, c.valormercadoria, c.veiculo, c.motorista, c.trajeto, c.codigoadministradorapef
      FROM gerardocumentoautomatico g JOIN coleta c
        ON (g.agrupador <> 1 AND (c.grupo, c.empresa, c.filial, c.unidade, c.diferenciadornumero, c.serie, c.numero) =
                                 (g.grupo, g.empresa, g.filial, g.unidade, g.diferenciadornumero, g.serie, g.numero))
        OR (g.agrupador = 1 AND EXISTS (SELECT 1 FROM gerardocumentoautomatico_coleta a WHERE a.sequencia = g.sequencia
            AND (a.grupo, a.empresa, a.filial, a.unidade, a.diferenciadornumero, a.serie, a.numero) =
                (c.grupo, c.empresa, c.filial, c.unidade, c.diferenciadornumero, c.serie, c.numero)))
     WHERE g.sequencia = psequencia ORDER BY c.numero;
END;
$$ LANGUAGE plpgsql;

-- Gera o conhecimento (CT-e) ou a nota fiscal de serviço na filial/unidade, com os dados do remetente e destinatário; liga-o ao registro.
CREATE OR REPLACE FUNCTION fnc_gerardocumentoautomatico_gerardocumento(psequencia bigint, pnfse boolean, pgrupo integer, pempresa integer,
    pfilial integer, punidade integer, premetente text, pdestinatario text, pvalor numeric, pchavenfe text, pusuario integer) RETURNS integer AS $$
DECLARE
    vnumero integer;
BEGIN
    IF pnfse THEN
        vnumero := fnc_sequence('public.notafiscalservico', pgrupo, pempresa, pfilial, punidade);
        INSERT INTO notafiscalservico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, valorservico, codigousuario)
        VALUES (pgrupo, pempresa, pfilial, punidade, 0, 1, vnumero, coalesce(pvalor, 0), pusuario);
        INSERT INTO gerardocumentoautomatico_notafiscalservico VALUES (psequencia, pgrupo, pempresa, pfilial, punidade, 0, 1, vnumero);
        UPDATE gerardocumentoautomatico SET gerarnotafiscalservico = 2 WHERE sequencia = psequencia;
    ELSE
        vnumero := fnc_sequence('public.conhecimento', pgrupo, pempresa, pfilial, punidade);
        INSERT INTO conhecimento (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, dtemissao, chaveacessonfe,
            cnpjcpfcodigoremetente, cnpjcpfcodigodestinatario, valortotal, codigousuario)
        VALUES (pgrupo, pempresa, pfilial, punidade, 0, 1, vnumero, now(), pchavenfe, premetente, pdestinatario, pvalor, pusuario);
        INSERT INTO gerardocumentoautomatico_conhecimento VALUES (psequencia, pgrupo, pempresa, pfilial, punidade, 0, 1, vnumero);
        UPDATE gerardocumentoautomatico SET gerarconhecimento = CASE WHEN gerarconhecimento = 1 THEN 2 ELSE gerarconhecimento END,
            gerarredespachorecebido = CASE WHEN gerarredespachorecebido = 1 THEN 2 ELSE gerarredespachorecebido END WHERE sequencia = psequencia;
    END IF;
    RETURN vnumero;
END;
$$ LANGUAGE plpgsql;

-- CT-e/NFS-e a partir da(s) coleta(s) do registro automático.
CREATE OR REPLACE FUNCTION fnc_gerar_cte_apartir_coleta(pgrupo integer, pempresa integer, pfilial integer, punidade integer, pdiferenciadornumero integer,
    pserie integer, pnumero integer, pusuario integer, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text, geradoconhecimento boolean, exceptioncontext text, grupo integer, empresa integer, filial integer,
    unidade integer, diferenciadornumero integer, serie integer, numero bigint) AS $$
#variable_conflict use_column
DECLARE
    g gerardocumentoautomatico;
    c record;
    vvalor numeric;
    vnfse boolean;
    vnumero integer;
BEGIN
    SELECT * INTO g FROM gerardocumentoautomatico WHERE sequencia = psequencia;
    SELECT * INTO c FROM fnc_gerardocumentoautomatico_coletas(psequencia) LIMIT 1;
    IF c.numero IS NULL THEN
        RETURN QUERY SELECT true, 'Coleta do registro automático não encontrada.', false, NULL::text, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::bigint;
        RETURN;
    END IF;
    SELECT sum(x.valormercadoria) INTO vvalor FROM fnc_gerardocumentoautomatico_coletas(psequencia) x;
    FOREACH vnfse IN ARRAY ARRAY[false, true] LOOP
        CONTINUE WHEN (vnfse AND g.gerarnotafiscalservico <> 1) OR (NOT vnfse AND g.gerarconhecimento <> 1 AND g.gerarredespachorecebido <> 1);
        vnumero := fnc_gerardocumentoautomatico_gerardocumento(psequencia, vnfse, pgrupo, pempresa, pfilial, punidade, c.cnpjcpfcodigoremetente,
            c.cnpjcpfcodigodestinatario, vvalor, c.chaveacesso, pusuario);
        RETURN QUERY SELECT false, format('%s %s gerado(a) a partir da coleta %s.', CASE WHEN vnfse THEN 'Nota fiscal de serviço' ELSE 'Conhecimento' END, vnumero, c.numero),
            true, NULL::text, pgrupo, pempresa, pfilial, punidade, 0, 1, vnumero::bigint;
    END LOOP;
    IF vnumero IS NULL THEN
        RETURN QUERY SELECT true, 'Nenhum documento a gerar.', false, NULL::text, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::bigint;
    END IF;
END;
$$ LANGUAGE plpgsql;

-- CT-e/NFS-e a partir do XML da nota fiscal do cliente (xmldocumentoeletronico de sequência pnumero na filial).
CREATE OR REPLACE FUNCTION fnc_gerar_cte_apartir_notafiscalclientexml(pgrupo integer, pempresa integer, pfilial integer, punidade integer, pnumero integer,
    pfilialdestino integer, punidadedestino integer, pusuario integer, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text, geradoconhecimento boolean, exceptioncontext text, grupo integer, empresa integer, filial integer,
    unidade integer, diferenciadornumero integer, serie integer, numero bigint) AS $$
#variable_conflict use_column
DECLARE
    x record;
    k record;
    vnfse boolean;
    vnumero integer;
BEGIN
    SELECT * INTO x FROM xmldocumentoeletronico WHERE grupo = pgrupo AND empresa = pempresa AND filial = pfilial AND sequencia = pnumero;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('XML da nota fiscal do cliente %s não encontrado.', pnumero), false, NULL::text, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::bigint;
        RETURN;
    END IF;
    SELECT * INTO k FROM conhecimento WHERE grupo = pgrupo AND empresa = pempresa AND chaveacessonfe = x.chaveacesso AND dtcancelamento IS NULL;
    IF FOUND THEN
        RETURN QUERY SELECT true, format('Já existe o conhecimento %s para a nota fiscal %s.', k.numero, x.chaveacesso), true, NULL::text,
            k.grupo, k.empresa, k.filial, k.unidade, k.diferenciadornumero, k.serie, k.numero::bigint;
        RETURN;
    END IF;
    SELECT gerarnotafiscalservico = 1 INTO vnfse FROM gerardocumentoautomatico WHERE sequencia = psequencia;
    vnumero := fnc_gerardocumentoautomatico_gerardocumento(psequencia, coalesce(vnfse, false), pgrupo, pempresa, pfilialdestino, punidadedestino,
        fnc_xml_valor(x.conteudoxml, 'emit/CNPJ'), fnc_xml_valor(x.conteudoxml, 'dest/CNPJ'), fnc_xml_valor(x.conteudoxml, 'ICMSTot/vNF')::numeric, x.chaveacesso, pusuario);
    RETURN QUERY SELECT false, format('Documento %s gerado a partir da nota fiscal %s.', vnumero, x.chaveacesso), true, NULL::text,
        pgrupo, pempresa, pfilialdestino, punidadedestino, 0, 1, vnumero::bigint;
END;
$$ LANGUAGE plpgsql;

-- CT-e a partir do XML armazenado (chave de acesso do registro automático de origem XML).
CREATE OR REPLACE FUNCTION fnc_gerar_cte_apartir_xml(pgrupo integer, pempresa integer, pfilial integer, punidade integer, pchaveacesso text,
    pusuario integer, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text, exceptioncontext text, grupo integer, empresa integer, filial integer, unidade integer,
    diferenciadornumero integer, serie integer, numero bigint) AS $$
#variable_conflict use_column
DECLARE
    x record;
    vnumero integer;
BEGIN
    SELECT * INTO x FROM xmldocumentoeletronico WHERE grupo = pgrupo AND empresa = pempresa AND chaveacesso = pchaveacesso ORDER BY dtinc DESC LIMIT 1;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('XML da chave %s não encontrado.', pchaveacesso), NULL::text, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::bigint;
    ELSIF EXISTS (SELECT 1 FROM conhecimento WHERE grupo = pgrupo AND empresa = pempresa AND chaveacessonfe = pchaveacesso AND dtcancelamento IS NULL) THEN
        RETURN QUERY SELECT true, format('Já existe conhecimento para a chave %s.', pchaveacesso), NULL::text, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::bigint;
    ELSE
        vnumero := fnc_gerardocumentoautomatico_gerardocumento(psequencia, false, pgrupo, pempresa, pfilial, punidade, fnc_xml_valor(x.conteudoxml, 'emit/CNPJ'),
            fnc_xml_valor(x.conteudoxml, 'dest/CNPJ'), fnc_xml_valor(x.conteudoxml, 'ICMSTot/vNF')::numeric, pchaveacesso, pusuario);
        RETURN QUERY SELECT false, format('Conhecimento %s gerado a partir do XML %s.', vnumero, pchaveacesso), NULL::text, pgrupo, pempresa, pfilial, punidade, 0, 1, vnumero::bigint;
    END IF;
END;
$$ LANGUAGE plpgsql;

-- Afretamento do registro: veículo e motorista da coleta; liga os manifestos do registro a ele.
CREATE OR REPLACE FUNCTION fnc_gerardocumentoautomatico_criar_afretamento(psequencia bigint, pusuario integer) RETURNS afretamento AS $$
DECLARE
    g gerardocumentoautomatico;
    c record;
    a afretamento;
BEGIN
    SELECT * INTO g FROM gerardocumentoautomatico WHERE sequencia = psequencia;
    SELECT * INTO c FROM fnc_gerardocumentoautomatico_coletas(psequencia) LIMIT 1;
    INSERT INTO afretamento (grupo, empresa, filial, unidade, diferenciadornumero, numero, veiculo, motorista, dtemissao, sequenciagerardocumentoautomatico, usuarioemissor)
    VALUES (g.grupo, g.empresa, g.filial, g.unidade, 0, fnc_sequence('public.afretamento', g.grupo, g.empresa, g.filial, g.unidade), c.veiculo, c.motorista, now(), psequencia, pusuario)
    RETURNING * INTO a;
    UPDATE manifesto m SET filialafretamento = a.filial, unidadeafretamento = a.unidade, diferenciadornumeroafretamento = a.diferenciadornumero, numeroafretamento = a.numero
      FROM gerardocumentoautomatico_manifesto gm
     WHERE gm.sequencia = psequencia AND (m.grupo, m.empresa, m.filial, m.unidade, m.diferenciadornumero, m.serie, m.numero) =
           (gm.grupo, gm.empresa, gm.filial, gm.unidade, gm.diferenciadornumero, gm.serie, gm.numero);
    UPDATE gerardocumentoautomatico SET gerarafretamento = 2 WHERE sequencia = psequencia;
    RETURN a;
END;
$$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION fnc_gerardocumentoautomatico_processar_afretamento(pusuario integer, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text) AS $$
DECLARE
    a afretamento;
BEGIN
    IF EXISTS (SELECT 1 FROM afretamento WHERE sequenciagerardocumentoautomatico = psequencia) THEN
        RETURN QUERY SELECT true, 'Afretamento já gerado para o registro automático.';
        RETURN;
    END IF;
    a := fnc_gerardocumentoautomatico_criar_afretamento(psequencia, pusuario);
    RETURN QUERY SELECT false, format('Afretamento %s gerado.', a.numero);
END;
$$ LANGUAGE plpgsql;

-- Manifesto a partir da(s) coleta(s); com gerarafretamento = 1 gera também o afretamento. Indica se o vale-pedágio deve ser buscado na administradora.
CREATE OR REPLACE FUNCTION fnc_gerar_manifesto_apartir_coleta(pgrupo integer, pempresa integer, pfilial integer, punidade integer, pdiferenciadornumero integer,
    pserie integer, pnumero integer, pfilialdestino integer, punidadedestino integer, pusuario integer, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text, exceptioncontext text, mensagemadvertencia text, mensagemerro text, mensagemadvertenciaafretamento text,
    mensagemerroafretamento text, buscarpedagioadministradora boolean, categoriaveiculoadministradora integer, grupo integer, empresa integer,
    filial integer, unidade integer, diferenciadornumero integer, serie integer, numero bigint) AS $$
#variable_conflict use_column
DECLARE
    g gerardocumentoautomatico;
    c record;
    a afretamento;
    vnumero integer;
BEGIN
    SELECT * INTO g FROM gerardocumentoautomatico WHERE sequencia = psequencia;
    SELECT * INTO c FROM fnc_gerardocumentoautomatico_coletas(psequencia) LIMIT 1;
    IF c.numero IS NULL THEN
        RETURN QUERY SELECT true, 'Coleta do registro automático não encontrada.', NULL::text, NULL::text, NULL::text, NULL::text, NULL::text, false, 0,
            NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::bigint;
        RETURN;
    END IF;
    vnumero := fnc_sequence('public.manifesto', pgrupo, pempresa, pfilialdestino, punidadedestino);
    INSERT INTO manifesto (grupo, empresa, sequencia, filial, unidade, diferenciadornumero, serie, numero, numerosequencia, veiculo, motorista, dtemissao,
        trajeto, codigoadministradorapef, codigousuario)
    VALUES (pgrupo, pempresa, fnc_sequence('public.manifesto.sequencia', pgrupo, pempresa), pfilialdestino, punidadedestino, 0, 1, vnumero, vnumero, c.veiculo,
        c.motorista, now(), c.trajeto, c.codigoadministradorapef, pusuario);
    INSERT INTO gerardocumentoautomatico_manifesto VALUES (psequencia, pgrupo, pempresa, pfilialdestino, punidadedestino, 0, 1, vnumero);
    UPDATE gerardocumentoautomatico SET gerarmanifesto = 2 WHERE sequencia = psequencia;
    IF g.gerarafretamento = 1 THEN
        a := fnc_gerardocumentoautomatico_criar_afretamento(psequencia, pusuario);
    END IF;
    RETURN QUERY SELECT false, format('Manifesto %s gerado.', vnumero), NULL::text,
        CASE WHEN c.veiculo IS NULL THEN 'Coleta sem veículo informado.' END, NULL::text,
        CASE WHEN a.numero IS NOT NULL THEN format('Afretamento %s gerado.', a.numero) END, NULL::text,
        a.numero IS NOT NULL AND c.trajeto IS NOT NULL AND c.codigoadministradorapef IS NOT NULL,
        coalesce((SELECT v.tipoveiculo FROM veiculo v WHERE v.placa = c.veiculo), 0),
        pgrupo, pempresa, pfilialdestino, punidadedestino, 0, 1, vnumero::bigint;
END;
$$ LANGUAGE plpgsql;

-- MDF-e de um documento (23 = manifesto) do registro automático.
CREATE OR REPLACE FUNCTION fnc_gerar_mdfe(ptipodocumento integer, pgrupo integer, pempresa integer, pfilial integer, punidade integer, pdiferenciadornumero integer,
    pserie integer, pnumero integer, pchaveacesso text, pusuario integer, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text, exceptioncontext text) AS $$
DECLARE
    m manifesto;
BEGIN
    SELECT * INTO m FROM manifesto WHERE (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero) =
        (pgrupo, pempresa, pfilial, punidade, pdiferenciadornumero, pserie, pnumero);
    IF ptipodocumento <> 23 OR NOT FOUND OR m.dtcancelamento IS NOT NULL THEN
        RETURN QUERY SELECT true, format('Documento %s/%s não encontrado ou cancelado.', ptipodocumento, pnumero), NULL::text;
    ELSIF EXISTS (SELECT 1 FROM manifestoeletronico e WHERE e.grupo = pgrupo AND e.empresa = pempresa AND e.tipodocumentoorigem = 23 AND e.filial = pfilial
            AND e.unidade = punidade AND e.diferenciadornumeroorigem = pdiferenciadornumero AND e.serieorigem = pserie AND e.numeroorigem = pnumero AND e.dtcancelamento IS NULL) THEN
        RETURN QUERY SELECT true, format('Já existe MDF-e para o manifesto %s.', pnumero), NULL::text;
    ELSE
        INSERT INTO manifestoeletronico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, tipodocumentoorigem, diferenciadornumeroorigem,
            serieorigem, numeroorigem, chaveacessodocumento, veiculo, sequenciagerardocumentoautomatico, usuario)
        VALUES (pgrupo, pempresa, pfilial, punidade, 0, 1, fnc_sequence('public.manifestoeletronico', pgrupo, pempresa, pfilial, punidade), 23,
            pdiferenciadornumero, pserie, pnumero, pchaveacesso, m.veiculo, psequencia, pusuario);
        UPDATE gerardocumentoautomatico SET gerarmdfe = 2 WHERE sequencia = psequencia;
        RETURN QUERY SELECT false, format('MDF-e do manifesto %s gerado.', pnumero), NULL::text;
    END IF;
END;
$$ LANGUAGE plpgsql;

-- MDF-e a partir dos XML do registro automático (fluxo do transporte).
CREATE OR REPLACE FUNCTION fnc_manifestoeletronico_importarxml_gerarmdfe(pgrupo integer, pempresa integer, pfilial integer, punidade integer, pusuario integer,
    pchaveacesso text, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text, chaveacesso text, encerradotrocatrajeto integer) AS $$
#variable_conflict use_column
DECLARE
    vchave text := coalesce(pchaveacesso, (SELECT chaveacesso FROM gerardocumentoautomatico WHERE sequencia = psequencia));
    x record;
BEGIN
    SELECT * INTO x FROM xmldocumentoeletronico WHERE grupo = pgrupo AND empresa = pempresa AND chaveacesso = vchave ORDER BY dtinc DESC LIMIT 1;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('XML da chave %s não encontrado.', vchave), vchave, 0;
        RETURN;
    END IF;
    INSERT INTO manifestoeletronico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, tipodocumentoorigem, chaveacessodocumento,
        sequenciagerardocumentoautomatico, usuario)
    VALUES (pgrupo, pempresa, pfilial, punidade, 0, 1, fnc_sequence('public.manifestoeletronico', pgrupo, pempresa, pfilial, punidade), x.tipodocumento, vchave, psequencia, pusuario);
    UPDATE gerardocumentoautomatico SET gerarmdfe = 2 WHERE sequencia = psequencia;
    RETURN QUERY SELECT false, format('MDF-e gerado a partir do XML %s.', vchave), vchave, 0;
END;
$$ LANGUAGE plpgsql;

-- MDF-e do transporte do registro automático.
CREATE OR REPLACE FUNCTION fnc_gerardocumentoautomatico_processar_mdfe(pusuario integer, psequencia bigint) RETURNS TABLE (erro boolean, mensagem text) AS $$
DECLARE
    t transporte;
BEGIN
    SELECT * INTO t FROM transporte WHERE sequenciagerardocumentoautomatico = psequencia;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, 'Transporte do registro automático não encontrado.';
        RETURN;
    END IF;
    INSERT INTO manifestoeletronico (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, tipodocumentoorigem, diferenciadornumeroorigem,
        numeroorigem, veiculo, sequenciagerardocumentoautomatico, usuario)
    VALUES (t.grupo, t.empresa, t.filial, t.unidade, 0, 1, fnc_sequence('public.manifestoeletronico', t.grupo, t.empresa, t.filial, t.unidade), 201,
        t.diferenciadortransporte, t.numerotransporte, t.veiculo, psequencia, pusuario);
    UPDATE gerardocumentoautomatico SET gerarmdfe = 2 WHERE sequencia = psequencia;
    RETURN QUERY SELECT false, format('MDF-e do transporte %s gerado.', t.numerotransporte);
END;
$$ LANGUAGE plpgsql;

-- PEF (pagamento eletrônico de frete) de um documento (23 = manifesto, 24 = afretamento) do registro automático.
CREATE OR REPLACE FUNCTION fnc_gerardocumentoautomatico_incluir_pef(psequencia bigint, pusuario integer, ptipodocumento integer, pgrupo integer, pempresa integer,
    pfilial integer, punidade integer, pdiferenciadornumero integer, pserie integer, pnumero bigint) RETURNS void AS $$
    INSERT INTO pagamentoeletronicofrete (grupo, empresa, sequencia, filial, unidade, tipodocumentoorigem, diferenciadornumeroorigem, serieorigem, numeroorigem,
        sequenciagerardocumentoautomatico, codigousuario)
    VALUES (pgrupo, pempresa, fnc_sequence('public.pagamentoeletronicofrete', pgrupo, pempresa), pfilial, punidade, ptipodocumento, pdiferenciadornumero,
        pserie, pnumero, psequencia, pusuario);
    UPDATE gerardocumentoautomatico SET gerarpef = 2 WHERE sequencia = psequencia;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION fnc_gerar_pef(ptipodocumento integer, pgrupo integer, pempresa integer, pfilial integer, punidade integer, pdiferenciadornumero integer,
    pserie integer, pnumero integer, pchaveacesso text, pusuario integer, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text, exceptioncontext text) AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM pagamentoeletronicofrete p WHERE p.grupo = pgrupo AND p.empresa = pempresa AND p.tipodocumentoorigem = ptipodocumento
            AND p.filial = pfilial AND p.unidade = punidade AND p.diferenciadornumeroorigem = pdiferenciadornumero AND p.serieorigem = pserie AND p.numeroorigem = pnumero) THEN
        RETURN QUERY SELECT true, format('Já existe PEF para o documento %s/%s.', ptipodocumento, pnumero), NULL::text;
    ELSE
        PERFORM fnc_gerardocumentoautomatico_incluir_pef(psequencia, pusuario, ptipodocumento, pgrupo, pempresa, pfilial, punidade, pdiferenciadornumero, pserie, pnumero);
        RETURN QUERY SELECT false, format('PEF do documento %s/%s gerado.', ptipodocumento, pnumero), NULL::text;
    END IF;
END;
$$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION fnc_gerardocumentoautomatico_processar_pef(pusuario integer, psequencia bigint) RETURNS TABLE (erro boolean, mensagem text) AS $$
DECLARE
    a afretamento;
BEGIN
    SELECT * INTO a FROM afretamento WHERE sequenciagerardocumentoautomatico = psequencia;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, 'Afretamento do registro automático não encontrado.';
    ELSE
        PERFORM fnc_gerardocumentoautomatico_incluir_pef(psequencia, pusuario, 24, a.grupo, a.empresa, a.filial, a.unidade, a.diferenciadornumero, 0, a.numero);
        RETURN QUERY SELECT false, format('PEF do afretamento %s gerado.', a.numero);
    END IF;
END;
$$ LANGUAGE plpgsql;

-- Transporte do registro automático (veículo e motorista da coleta).
CREATE OR REPLACE FUNCTION fnc_gerardocumentoautomatico_processar_transporte(pusuario integer, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text, grupo integer, empresa integer, diferenciadortransporte integer, numerotransporte bigint) AS $$
#variable_conflict use_column
DECLARE
    g gerardocumentoautomatico;
    c record;
    t transporte;
BEGIN
    SELECT * INTO t FROM transporte WHERE sequenciagerardocumentoautomatico = psequencia;
    IF FOUND THEN
        RETURN QUERY SELECT true, 'Transporte já gerado para o registro automático.', t.grupo, t.empresa, t.diferenciadortransporte, t.numerotransporte;
        RETURN;
    END IF;
    SELECT * INTO g FROM gerardocumentoautomatico WHERE sequencia = psequencia;
    SELECT * INTO c FROM fnc_gerardocumentoautomatico_coletas(psequencia) LIMIT 1;
    INSERT INTO transporte (grupo, empresa, diferenciadortransporte, numerotransporte, filial, unidade, veiculo, motorista, sequenciagerardocumentoautomatico, codigousuario)
    VALUES (g.grupo, g.empresa, 0, fnc_sequence('public.transporte', g.grupo, g.empresa), g.filial, g.unidade, c.veiculo, c.motorista, psequencia, pusuario)
    RETURNING * INTO t;
    UPDATE gerardocumentoautomatico SET gerartransporte = 2 WHERE sequencia = psequencia;
    RETURN QUERY SELECT false, format('Transporte %s gerado.', t.numerotransporte), t.grupo, t.empresa, t.diferenciadortransporte, t.numerotransporte;
END;
$$ LANGUAGE plpgsql;

-- Redespacho contratado de cada coleta do registro automático (para o redespachante da coleta).
CREATE OR REPLACE FUNCTION fnc_gerar_redespacho_apartir_coleta(pgrupo integer, pempresa integer, pfilial integer, punidade integer, pdiferenciadornumero integer,
    pserie integer, pnumero integer, pfilialdestino integer, punidadedestino integer, pusuario integer, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text, exceptioncontext text, grupo integer, empresa integer, filial integer, unidade integer,
    diferenciadornumero integer, numero bigint) AS $$
#variable_conflict use_column
DECLARE
    c record;
    r redespachocontratado;
    verro boolean := false;
BEGIN
    FOR c IN SELECT * FROM fnc_gerardocumentoautomatico_coletas(psequencia) LOOP
        SELECT * INTO r FROM redespachocontratado WHERE grupo = c.grupo AND empresa = c.empresa AND diferenciadornumerocoleta = c.diferenciadornumero
            AND seriecoleta = c.serie AND numerocoleta = c.numero;
        IF FOUND THEN
            verro := true;
            RETURN QUERY SELECT true, format('Já existe o redespacho %s para a coleta %s.', r.numero, c.numero), NULL::text, r.grupo, r.empresa, r.filial, r.unidade, r.diferenciadornumero, r.numero;
        ELSIF c.cnpjcpfcodigoredespachante IS NULL THEN
            verro := true;
            RETURN QUERY SELECT true, format('Coleta %s sem redespachante.', c.numero), NULL::text, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::bigint;
        ELSE
            INSERT INTO redespachocontratado (grupo, empresa, filial, unidade, diferenciadornumero, numero, cnpjcpfcodigoredespachante, diferenciadornumerocoleta,
                seriecoleta, numerocoleta, sequenciagerardocumentoautomatico, codigousuario, dtemissao)
            VALUES (pgrupo, pempresa, pfilialdestino, punidadedestino, 0, fnc_sequence('public.redespachocontratado', pgrupo, pempresa, pfilialdestino, punidadedestino),
                c.cnpjcpfcodigoredespachante, c.diferenciadornumero, c.serie, c.numero, psequencia, pusuario, now()) RETURNING * INTO r;
            RETURN QUERY SELECT false, format('Redespacho %s gerado para a coleta %s.', r.numero, c.numero), NULL::text, r.grupo, r.empresa, r.filial, r.unidade, r.diferenciadornumero, r.numero;
        END IF;
    END LOOP;
    IF NOT verro AND FOUND THEN
        UPDATE gerardocumentoautomatico SET gerarredespacho = 2 WHERE sequencia = psequencia;
    END IF;
END;
$$ LANGUAGE plpgsql;

-- Programação de embarque do registro automático.
CREATE OR REPLACE FUNCTION fnc_gerardocumentoautomatico_processar_programacaoembarque(pusuario integer, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text, grupo integer, empresa integer, diferenciadorprogramacaoembarque integer, numeroprogramacaoembarque bigint) AS $$
#variable_conflict use_column
DECLARE
    g gerardocumentoautomatico;
    c record;
    p programacaoembarque;
BEGIN
    SELECT * INTO p FROM programacaoembarque WHERE sequenciagerardocumentoautomatico = psequencia;
    IF FOUND THEN
        RETURN QUERY SELECT true, 'Programação de embarque já gerada para o registro automático.', p.grupo, p.empresa, p.diferenciadorprogramacaoembarque, p.numeroprogramacaoembarque;
        RETURN;
    END IF;
    SELECT * INTO g FROM gerardocumentoautomatico WHERE sequencia = psequencia;
    SELECT * INTO c FROM fnc_gerardocumentoautomatico_coletas(psequencia) LIMIT 1;
    INSERT INTO programacaoembarque (grupo, empresa, diferenciadorprogramacaoembarque, numeroprogramacaoembarque, filial, unidade, veiculo, sequenciagerardocumentoautomatico, codigousuario)
    VALUES (g.grupo, g.empresa, 0, fnc_sequence('public.programacaoembarque', g.grupo, g.empresa), g.filial, g.unidade, c.veiculo, psequencia, pusuario)
    RETURNING * INTO p;
    UPDATE gerardocumentoautomatico SET gerarprogramacaoembarque = 2 WHERE sequencia = psequencia;
    RETURN QUERY SELECT false, format('Programação de embarque %s gerada.', p.numeroprogramacaoembarque), p.grupo, p.empresa, p.diferenciadorprogramacaoembarque, p.numeroprogramacaoembarque;
END;
$$ LANGUAGE plpgsql;

-- Gerenciamento de risco de cada manifesto do registro automático.
CREATE OR REPLACE FUNCTION fnc_gerardocumentoautomatico_processar_gerenciamentorisco(pusuario integer, psequencia bigint) RETURNS TABLE (erro boolean, mensagem text) AS $$
DECLARE
    vqtd integer;
BEGIN
    INSERT INTO gerenciamentorisco (sequencia, grupo, empresa, grupodocumentoorigem, empresadocumentoorigem, filialdocumentoorigem, unidadedocumentoorigem,
        tipodocumentoorigem, diferenciadornumeroorigem, serieorigem, numeroorigem, veiculo, motorista, sequenciagerardocumentoautomatico, codigousuario)
    SELECT fnc_sequence('public.gerenciamentorisco'), m.grupo, m.empresa, m.grupo, m.empresa, m.filial, m.unidade, 23, m.diferenciadornumero, m.serie, m.numero,
           m.veiculo, m.motorista, psequencia, pusuario
      FROM gerardocumentoautomatico_manifesto gm JOIN manifesto m USING (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero)
     WHERE gm.sequencia = psequencia AND m.dtcancelamento IS NULL
       AND NOT EXISTS (SELECT 1 FROM gerenciamentorisco r WHERE r.sequenciagerardocumentoautomatico = psequencia AND r.numeroorigem = m.numero);
    GET DIAGNOSTICS vqtd = ROW_COUNT;
    IF vqtd = 0 THEN
        RETURN QUERY SELECT true, 'Nenhum manifesto do registro automático para o gerenciamento de risco.';
    ELSE
        UPDATE gerardocumentoautomatico SET gerargerenciamentorisco = 2 WHERE sequencia = psequencia;
        RETURN QUERY SELECT false, format('%s gerenciamento(s) de risco gerado(s).', vqtd);
    END IF;
END;
$$ LANGUAGE plpgsql;

-- Coleta a partir do XML recebido (chave de acesso); uma chave já importada não gera outra coleta.
CREATE OR REPLACE FUNCTION fnc_coleta_processar_importarxml(pgrupo integer, pempresa integer, pfilial integer, punidade integer, pchaveacesso text,
    pusuario integer, pid bigint)
RETURNS TABLE (erro boolean, mensagem text, exceptioncontext text, numero bigint, acaoexecutada integer, grupo integer, empresa integer, filial integer,
    unidade integer, diferenciadornumero integer, serie integer) AS $$
#variable_conflict use_column
DECLARE
    x record;
    c record;
BEGIN
    SELECT * INTO c FROM coleta WHERE grupo = pgrupo AND empresa = pempresa AND chaveacesso = pchaveacesso;
    IF FOUND THEN
        RETURN QUERY SELECT true, format('XML %s já importado na coleta %s.', pchaveacesso, c.numero), NULL::text, c.numero::bigint, 2, c.grupo, c.empresa, c.filial, c.unidade, c.diferenciadornumero, c.serie;
        RETURN;
    END IF;
    SELECT * INTO x FROM xmldocumentoeletronico WHERE grupo = pgrupo AND empresa = pempresa AND chaveacesso = pchaveacesso ORDER BY dtinc DESC LIMIT 1;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('XML da chave %s não encontrado.', pchaveacesso), NULL::text, NULL::bigint, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int;
        RETURN;
    END IF;
    INSERT INTO coleta (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, chaveacesso, cnpjcpfcodigoremetente, cnpjcpfcodigodestinatario,
        valormercadoria, codigousuario)
    VALUES (pgrupo, pempresa, pfilial, punidade, 0, 1, fnc_sequence('public.coleta', pgrupo, pempresa, pfilial, punidade), pchaveacesso,
        fnc_xml_valor(x.conteudoxml, 'emit/CNPJ'), fnc_xml_valor(x.conteudoxml, 'dest/CNPJ'), fnc_xml_valor(x.conteudoxml, 'ICMSTot/vNF')::numeric, pusuario)
    RETURNING * INTO c;
    RETURN QUERY SELECT false, format('Coleta %s incluída a partir do XML %s.', c.numero, pchaveacesso), NULL::text, c.numero::bigint, 1, c.grupo, c.empresa, c.filial, c.unidade, c.diferenciadornumero, c.serie;
END;
$$ LANGUAGE plpgsql;

-- Baixa (liquidação) da fatura do lote.
CREATE OR REPLACE FUNCTION fnc_fatura_baixalote_processar(pacao text, pusuario integer, pgrupo integer, pempresa integer, pfilial integer, punidade integer, pid bigint)
RETURNS TABLE (erro boolean, mensagem text) AS $$
#variable_conflict use_column
DECLARE
    l fatura_baixalote;
    f fatura;
    vmensagem text;
BEGIN
    SELECT * INTO l FROM fatura_baixalote WHERE id = pid;
    SELECT * INTO f FROM fatura WHERE grupo = pgrupo AND empresa = pempresa AND filial = pfilial AND unidade = punidade AND numero = l.numerofatura;
    IF pacao <> 'LIQUIDACAO' THEN
        vmensagem := format('Ação %s não prevista.', pacao);
    ELSIF f.numero IS NULL THEN
        vmensagem := format('Fatura %s não encontrada.', l.numerofatura);
    ELSIF f.situacao = 2 THEN
        vmensagem := format('Fatura %s já liquidada.', f.numero);
    ELSE
        UPDATE fatura SET valorpago = valorpago + coalesce(l.valorbaixa, valor - valorpago), dtliquidacao = coalesce(l.dtbaixa, current_date),
            situacao = CASE WHEN valorpago + coalesce(l.valorbaixa, valor - valorpago) >= valor THEN 2 ELSE 1 END
         WHERE (grupo, empresa, filial, unidade, sequencia) = (f.grupo, f.empresa, f.filial, f.unidade, f.sequencia);
        UPDATE fatura_baixalote SET situacao = 2, mensagem = format('Fatura %s baixada pelo usuário %s.', f.numero, pusuario) WHERE id = pid;
        RETURN QUERY SELECT false, format('Fatura %s baixada.', f.numero);
        RETURN;
    END IF;
    UPDATE fatura_baixalote SET situacao = 3, mensagem = vmensagem WHERE id = pid;
    RETURN QUERY SELECT true, vmensagem;
END;
$$ LANGUAGE plpgsql;

-- Despesa operacional da fila: gera a conta a pagar da despesa.
CREATE OR REPLACE FUNCTION fnc_despesaoperacional_processar_servico(pusuario integer, pgrupo integer, pempresa integer, pfilial integer, punidade integer, pid bigint)
RETURNS TABLE (erro boolean, mensagem text) AS $$
DECLARE
    d despesaoperacional;
BEGIN
    SELECT * INTO d FROM despesaoperacional WHERE id = pid;
    IF d.fornecedor IS NULL OR d.valor IS NULL THEN
        UPDATE filadespesaoperacional SET situacao = 3, mensagem = 'Despesa sem fornecedor ou valor.' WHERE iddespesaoperacional = pid;
        RETURN QUERY SELECT true, format('Despesa operacional %s sem fornecedor ou valor.', pid);
        RETURN;
    END IF;
    INSERT INTO contapagar (grupo, empresa, filial, unidade, diferenciadorsequencia, sequencia, fornecedor, numero, dtemissao, dtvencimento, valor)
    VALUES (pgrupo, pempresa, pfilial, punidade, 0, fnc_sequence('public.contapagar', pgrupo, pempresa, pfilial, punidade), d.fornecedor, pid,
        coalesce(d.dtdespesa, current_date), coalesce(d.dtvencimento, d.dtdespesa, current_date), d.valor);
    UPDATE despesaoperacional SET situacao = 2 WHERE id = pid;
    UPDATE filadespesaoperacional SET situacao = 2, mensagem = format('Conta a pagar gerada pelo usuário %s.', pusuario) WHERE iddespesaoperacional = pid;
    RETURN QUERY SELECT false, format('Conta a pagar da despesa operacional %s gerada.', pid);
END;
$$ LANGUAGE plpgsql;

-- Nota fiscal de entrada a partir do XML da chave (acao BUSCAR); a chave já lançada devolve a nota existente como erro.
CREATE OR REPLACE FUNCTION fnc_dratevioi_notafiscalentrada_buscarxml(pgrupo integer, pempresa integer, pfilial integer, punidade integer, pchaveacesso text,
    pusuario integer, pacao text, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text, exceptioncontext text, cnpjcpfcodigo text, grupo integer, empresa integer, serie integer, numero bigint, dtemissao timestamp) AS $$
#variable_conflict use_column
DECLARE
    x record;
    n notafiscalentrada;
BEGIN
    SELECT * INTO n FROM notafiscalentrada WHERE grupo = pgrupo AND empresa = pempresa AND chaveacesso = pchaveacesso;
    IF FOUND THEN
        UPDATE manifestacaodestinatario SET situacaonotafiscalentrada = 2 WHERE chaveacesso = pchaveacesso;
        RETURN QUERY SELECT true, format('Nota fiscal de entrada %s já lançada para a chave %s.', n.numero, pchaveacesso), NULL::text, n.fornecedor, n.grupo, n.empresa, n.serie, n.numero::bigint, n.dtemissao::timestamp;
        RETURN;
    END IF;
    SELECT * INTO x FROM xmldocumentoeletronico WHERE chaveacesso = pchaveacesso ORDER BY dtinc DESC LIMIT 1;
    IF pacao <> 'BUSCAR' OR NOT FOUND THEN
        RETURN QUERY SELECT true, format('XML da chave %s não encontrado.', pchaveacesso), NULL::text, NULL::text, NULL::int, NULL::int, NULL::int, NULL::bigint, NULL::timestamp;
        RETURN;
    END IF;
    INSERT INTO notafiscalentrada (grupo, empresa, filial, unidade, fornecedor, numero, serie, dtemissao, chaveacesso, codigousuario)
    VALUES (pgrupo, pempresa, pfilial, punidade, fnc_xml_valor(x.conteudoxml, 'emit/CNPJ'), fnc_xml_valor(x.conteudoxml, 'ide/nNF')::integer,
        fnc_xml_valor(x.conteudoxml, 'ide/serie')::integer, left(fnc_xml_valor(x.conteudoxml, 'ide/dhEmi'), 10)::date, pchaveacesso, pusuario)
    RETURNING * INTO n;
    UPDATE manifestacaodestinatario SET situacaonotafiscalentrada = 2 WHERE chaveacesso = pchaveacesso;
    RETURN QUERY SELECT false, format('Nota fiscal de entrada %s lançada.', n.numero), NULL::text, n.fornecedor, n.grupo, n.empresa, n.serie, n.numero::bigint, n.dtemissao::timestamp;
END;
$$ LANGUAGE plpgsql;

-- Grupo/empresa/filial destinatária da chave (CNPJ do destinatário do XML), unidade do parâmetro da manifestação do destinatário.
CREATE OR REPLACE FUNCTION fnc_chaveacesso_buscargefu(pchaveacesso text)
RETURNS TABLE (erro boolean, mensagem text, grupo integer, empresa integer, filial integer, unidade integer) AS $$
#variable_conflict use_column
DECLARE
    f record;
BEGIN
    SELECT fi.* INTO f FROM filial fi
     WHERE fi.cnpj = (SELECT fnc_xml_valor(conteudoxml, 'dest/CNPJ') FROM xmldocumentoeletronico WHERE chaveacesso = pchaveacesso ORDER BY dtinc DESC LIMIT 1);
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('Filial destinatária da chave %s não encontrada.', pchaveacesso), NULL::int, NULL::int, NULL::int, NULL::int;
    ELSE
        RETURN QUERY SELECT false, 'OK'::text, f.grupo, f.empresa, f.codigo,
            coalesce((SELECT p.unidadeimportacaonotafiscalentrada FROM manifestacaodestinatario_parametro p WHERE (p.grupo, p.empresa, p.filial) = (f.grupo, f.empresa, f.codigo)), 1);
    END IF;
END;
$$ LANGUAGE plpgsql;

-- Exclusão da nota fiscal de entrada lançada pela fila de emissão (situacaoexcluir 3 = excluída).
CREATE OR REPLACE FUNCTION fnc_xmlemissaonotafiscalentrada_processar_exclusao(pusuario integer, psequencia bigint) RETURNS TABLE (erro boolean, mensagem text) AS $$
DECLARE
    vchave text := (SELECT chaveacesso FROM xmlemissaonotafiscalentrada WHERE sequencia = psequencia);
BEGIN
    DELETE FROM notafiscalentrada WHERE chaveacesso = vchave;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('Nota fiscal de entrada da chave %s não encontrada.', vchave);
    ELSE
        UPDATE xmlemissaonotafiscalentrada SET situacaoexcluir = 3, mensagem = format('Nota fiscal excluída pelo usuário %s.', pusuario) WHERE sequencia = psequencia;
        RETURN QUERY SELECT false, format('Nota fiscal de entrada da chave %s excluída.', vchave);
    END IF;
END;
$$ LANGUAGE plpgsql;

-- XML pendentes de importação para nota fiscal WMS.
CREATE OR REPLACE FUNCTION fnc_xmlimportacaoautomaticawms_verificapendencia(pgrupo integer, pempresa integer, pfilial integer, punidade integer, pchaveacesso text)
RETURNS TABLE (erro boolean, mensagem text, id bigint, grupo integer, empresa integer, filial integer, unidade integer, chaveacesso text) AS $$
    SELECT false, NULL::text, w.id, w.grupo, w.empresa, w.filial, w.unidade, w.chaveacesso FROM xmlimportacaoautomaticawms w
     WHERE w.situacao = 1 AND w.grupo = pgrupo AND w.empresa = pempresa AND (pfilial IS NULL OR w.filial = pfilial)
       AND (punidade IS NULL OR w.unidade = punidade) AND (pchaveacesso IS NULL OR w.chaveacesso = pchaveacesso) ORDER BY w.id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION fnc_xmlimportacaoautomaticawms_importar(pid bigint, pusuario integer) RETURNS TABLE (erro boolean, mensagem text, numero bigint) AS $$
DECLARE
    w xmlimportacaoautomaticawms;
    x record;
    vnumero integer;
BEGIN
    SELECT * INTO w FROM xmlimportacaoautomaticawms WHERE id = pid;
    SELECT * INTO x FROM xmldocumentoeletronico WHERE chaveacesso = w.chaveacesso ORDER BY dtinc DESC LIMIT 1;
    IF NOT FOUND THEN
        UPDATE xmlimportacaoautomaticawms SET situacao = 3, mensagem = 'XML não encontrado.' WHERE id = pid;
        RETURN QUERY SELECT true, format('XML da chave %s não encontrado.', w.chaveacesso), NULL::bigint;
        RETURN;
    END IF;
    vnumero := fnc_xml_valor(x.conteudoxml, 'ide/nNF')::integer;
    INSERT INTO notafiscalwms (grupo, empresa, filial, unidade, chaveacesso, numero, serie, cnpjcpfcodigoemitente, dtemissao, codigousuario)
    VALUES (w.grupo, w.empresa, w.filial, w.unidade, w.chaveacesso, vnumero, fnc_xml_valor(x.conteudoxml, 'ide/serie')::integer,
        fnc_xml_valor(x.conteudoxml, 'emit/CNPJ'), left(fnc_xml_valor(x.conteudoxml, 'ide/dhEmi'), 19)::timestamp, pusuario);
    UPDATE xmlimportacaoautomaticawms SET situacao = 2, mensagem = format('Nota fiscal WMS %s importada.', vnumero) WHERE id = pid;
    RETURN QUERY SELECT false, format('Nota fiscal WMS %s importada.', vnumero), vnumero::bigint;
END;
$$ LANGUAGE plpgsql;
