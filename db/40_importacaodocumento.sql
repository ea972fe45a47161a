-- Importação de documentos eletrônicos (IDEEService, BrabeVio.ConsultarImportarDocumento): XMLs baixados de terceiros
-- (Unidocs, MultiCTe, ZENRIVIK), geração do CT-e / nota fiscal de saída do XML emitido fora do sistema, integração
-- Senior (exames de motoristas) e pedidos CYVELOR (coletas). filial e xmldocumentoeletronico estão em 60_distribuicaodfe.sql
-- (xmldocumentoeletronico: tipoinclusao 10 Unidocs, 11 MultiCTe MDF-e, 13 ZENRIVIK; emissaoterceiro 1 = emitido fora do
-- sistema); as funções abaixo as usam, por isso o corpo não é conferido na criação.
SET check_function_bodies = off;

CREATE TABLE IF NOT EXISTS tipodocumento (codigo integer PRIMARY KEY, descricao text NOT NULL);
INSERT INTO tipodocumento VALUES (6, 'CONHECIMENTO DE TRANSPORTE ELETRÔNICO'), (12, 'NOTA FISCAL DE SAÍDA'), (142, 'MANIFESTO ELETRÔNICO DE DOCUMENTOS FISCAIS')
    ON CONFLICT DO NOTHING;

CREATE TABLE IF NOT EXISTS integracaoxmlemitidoterceiro_xml (
    id serial PRIMARY KEY, grupo integer NOT NULL, empresa integer NOT NULL, filial integer NOT NULL, tipointegracao integer NOT NULL,
    ativo integer NOT NULL DEFAULT 1, ambienteemissao integer NOT NULL DEFAULT 1, urlwebserviceproducao text, urlwebservicehomologacao text,
    senha text, consultardataespecifica integer NOT NULL DEFAULT 2, dtdataespecifica date, idsessao text,
    somentedocumentonaoconsultadohbsis integer NOT NULL DEFAULT 2);
CREATE TABLE IF NOT EXISTS integracaoxmlemitidoterceiro_documento (
    id serial PRIMARY KEY, tipodocumento integer NOT NULL, grupo integer NOT NULL, empresa integer NOT NULL, filial integer NOT NULL,
    unidade integer NOT NULL, usuarioemissor integer NOT NULL);
CREATE TABLE IF NOT EXISTS integracaoxmlemitidoterceiro_log (
    id serial PRIMARY KEY, grupo integer, empresa integer, filial integer, unidade integer, chaveacesso text, mensagem text,
    dtinc timestamp NOT NULL DEFAULT now());

-- documentos gerados dos XMLs importados
CREATE TABLE IF NOT EXISTS conhecimento (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, serie integer, numero integer,
    dtemissao timestamp, chaveacessocte text, chaveacessoctesubcontratacao text, cnpjcpfcodigoremetente text,
    cnpjcpfcodigodestinatario text, valortotal numeric(15,2), codigousuario integer, dtcancelamento timestamp,
    numeroprotocolocancelamento bigint, motivocancelamento text,
    tipoinclusao integer, situacaocte integer NOT NULL DEFAULT 1, numerolote bigint, dtinc timestamp NOT NULL DEFAULT now(), chaveacessonfe text,
    cnpjcpfcodigopagadorfrete text, -- tomador (AvaProc: destinatário dos e-mails)
    -- Ava_XMLDISTRIBUICAOService: emissão eletrônica (1) ou física (2); remetente e destinatário pelos nomes que ele lê
    emissaoeletronica integer NOT NULL DEFAULT 1, remetente text GENERATED ALWAYS AS (cnpjcpfcodigoremetente) STORED,
    destinatario text GENERATED ALWAYS AS (cnpjcpfcodigodestinatario) STORED,
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero));
CREATE TABLE IF NOT EXISTS notafiscalsaida (
    grupo integer, empresa integer, filial integer, unidade integer, cnpjcpfcodigoemissor text, diferenciadornumero integer,
    serie integer, numero integer, dtemissao timestamp, chaveacesso text, cnpjcpfcodigodestinatario text, valortotal numeric(15,2),
    codigousuario integer, dtcancelamento timestamp, numeroprotocolocancelamento bigint, motivocancelamento text,
    tipoinclusao integer, situacaonfe integer NOT NULL DEFAULT 1, dtinc timestamp NOT NULL DEFAULT now(), chaveacessonfe text,
    cnpjcpfcodigo text GENERATED ALWAYS AS (cnpjcpfcodigodestinatario) STORED, -- o cliente (Ava_XMLDISTRIBUICAOService)
    PRIMARY KEY (grupo, empresa, filial, unidade, cnpjcpfcodigoemissor, diferenciadornumero, serie, numero));
CREATE TABLE IF NOT EXISTS averbacaoseguro (
    grupo integer, empresa integer, sequencia bigint, tipodocumento integer, filialdocumento integer, unidadedocumento integer,
    diferenciadornumerodocumento integer, seriedocumento integer, numerodocumento integer, evento integer,
    situacao integer NOT NULL DEFAULT 1, filialaverbacao integer, unidadeaverbacao integer, cnpjcpfcodigoemissordocumento text,
    dtemissaodocumento timestamp, usuarioemissor integer, xmlretorno text, qtdtentativatransmissao integer NOT NULL DEFAULT 0,
    PRIMARY KEY (grupo, empresa, sequencia));

-- ZENRIVIK: CT-e recebidos (downloadxmlnfe / enviarctesubcontratacao: 1 pendente, 2 concluído) e envios/retornos gravados
CREATE TABLE IF NOT EXISTS xmlintegracaovblog (
    chaveacessocte text PRIMARY KEY, downloadxmlnfe integer NOT NULL, enviarctesubcontratacao integer NOT NULL,
    dtinc timestamp NOT NULL, dtalt timestamp);
CREATE TABLE IF NOT EXISTS integracaovblog_retorno (
    sequencia bigint PRIMARY KEY, tipoconsulta integer, nsuconsulta text, xmlenvio text, xmlretorno text, dtinc timestamp);

-- Senior: exames liberados a enviar (situacaoenvio 1 pendente, 2 enviado, 3 recusado)
CREATE TABLE IF NOT EXISTS integracaomotoristamedsegsenior (
    id bigserial PRIMARY KEY, situacaoenvio integer NOT NULL DEFAULT 1, dtinc timestamp NOT NULL DEFAULT now(), dtliberacao timestamp NOT NULL,
    cnpjcpfcodigo text NOT NULL, tipochecagem integer NOT NULL, mensagemretorno text, dtenvio timestamp, dtalt timestamp,
    xmlenvio text, xmlretorno text);

-- CYVELOR: pedidos importados (situacao 1 pendente, 2 coleta gerada e informada, 3 erro) e a coleta gerada de cada um
CREATE TABLE IF NOT EXISTS integracaocyvelor_pedido (
    id text PRIMARY KEY, jsonpedido text NOT NULL, situacao integer NOT NULL DEFAULT 1, mensagem text, grupo integer, empresa integer,
    filial integer, unidade integer, diferenciadornumero integer, serie integer, numero integer, dtinc timestamp NOT NULL, dtalt timestamp);
CREATE TABLE IF NOT EXISTS coleta (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, serie integer, numero integer,
    dtinc timestamp NOT NULL DEFAULT now(), cnpjcpfcodigoremetente text, cnpjcpfcodigodestinatario text, valormercadoria numeric(15,2),
    peso numeric(15,3), dtbloqueadoservico timestamp, chaveacesso text, cnpjcpfcodigoredespachante text, veiculo text, motorista text,
    trajeto integer, codigoadministradorapef integer, codigousuario integer,
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero));

-- Texto do primeiro elemento de nome ptag (em qualquer namespace) dentro do primeiro elemento pgrupo do XML.
CREATE OR REPLACE FUNCTION fnc_xml_texto(pxml xml, pgrupo text, ptag text) RETURNS text AS $$
    SELECT (xpath(format('(//*[local-name()=%L]//*[local-name()=%L])[1]/text()', pgrupo, ptag), pxml))[1]::text;
$$ LANGUAGE sql IMMUTABLE;

-- Gera o CT-e (conhecimento) do XML emitido fora do sistema e a sua averbação pendente; marca o XML como gerado.
CREATE OR REPLACE FUNCTION fnc_conhecimento_importarxml_gerarcte(pgrupo integer, pempresa integer, pfilial integer, punidade integer,
    pusuarioemissor integer, pchaveacesso text, pid integer)
RETURNS TABLE (erro boolean, mensagem text, grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer,
    serie integer, numero integer) AS $$
#variable_conflict use_column
DECLARE
    x xmldocumentoeletronico;
    doc xml;
    vdiferenciador integer;
    vserie integer;
    vnumero integer;
BEGIN
    SELECT * INTO x FROM xmldocumentoeletronico WHERE chaveacesso = pchaveacesso AND tipodocumento = 6 ORDER BY sequencia LIMIT 1;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('XML do CT-e %s não encontrado.', pchaveacesso), NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int;
        RETURN;
    END IF;
    doc := xmlparse(document x.conteudoxml);
    vserie := fnc_xml_texto(doc, 'ide', 'serie')::integer;
    vnumero := fnc_xml_texto(doc, 'ide', 'nCT')::integer;
    vdiferenciador := coalesce((SELECT diferenciadornumeropadrao FROM unidade_parametro WHERE grupo = pgrupo AND empresa = pempresa
        AND filial = pfilial AND unidade = punidade AND tipodocumento = 6), 1);
    IF EXISTS (SELECT 1 FROM conhecimento WHERE grupo = pgrupo AND empresa = pempresa AND filial = pfilial AND unidade = punidade
            AND diferenciadornumero = vdiferenciador AND serie = vserie AND numero = vnumero) THEN
        RETURN QUERY SELECT true, format('Já existe o CT-e série %s número %s na unidade %s.', vserie, vnumero, punidade),
            NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int;
        RETURN;
    END IF;

    INSERT INTO conhecimento (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, dtemissao, chaveacessocte,
        chaveacessoctesubcontratacao, cnpjcpfcodigoremetente, cnpjcpfcodigodestinatario, valortotal, codigousuario)
    VALUES (pgrupo, pempresa, pfilial, punidade, vdiferenciador, vserie, vnumero, left(fnc_xml_texto(doc, 'ide', 'dhEmi'), 19)::timestamp,
        pchaveacesso, fnc_xml_texto(doc, 'infDocAnt', 'chCTe'), fnc_xml_texto(doc, 'rem', 'CNPJ'), fnc_xml_texto(doc, 'dest', 'CNPJ'),
        fnc_xml_texto(doc, 'vPrest', 'vTPrest')::numeric, pusuarioemissor);
    INSERT INTO averbacaoseguro (grupo, empresa, sequencia, tipodocumento, filialdocumento, unidadedocumento, diferenciadornumerodocumento,
        seriedocumento, numerodocumento, evento)
    VALUES (pgrupo, pempresa, fnc_sequence('averbacaoseguro', pgrupo, pempresa), 6, pfilial, punidade, vdiferenciador, vserie, vnumero, 1);
    UPDATE xmldocumentoeletronico SET geradodocumentoidee = 1, dtalt = now()
     WHERE grupo = x.grupo AND empresa = x.empresa AND filial = x.filial AND sequencia = x.sequencia;

    RETURN QUERY SELECT false, format('CT-e série %s número %s gerado.', vserie, vnumero), pgrupo, pempresa, pfilial, punidade, vdiferenciador, vserie, vnumero;
END;
$$ LANGUAGE plpgsql;

-- Gera a nota fiscal de saída do XML da NF-e emitida fora do sistema; marca o XML como gerado.
CREATE OR REPLACE FUNCTION fnc_notafiscalsaida_importarxml_gerarnfs(pgrupo integer, pempresa integer, pfilial integer, punidade integer,
    pusuarioemissor integer, pchaveacesso text, pid integer)
RETURNS TABLE (erro boolean, mensagem text, grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer,
    serie integer, numero integer) AS $$
#variable_conflict use_column
DECLARE
    x xmldocumentoeletronico;
    doc xml;
    vdiferenciador integer;
    vserie integer;
    vnumero integer;
BEGIN
    SELECT * INTO x FROM xmldocumentoeletronico WHERE chaveacesso = pchaveacesso AND tipodocumento = 12 ORDER BY sequencia LIMIT 1;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('XML da NF-e %s não encontrado.', pchaveacesso), NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int;
        RETURN;
    END IF;
    doc := xmlparse(document x.conteudoxml);
    vserie := fnc_xml_texto(doc, 'ide', 'serie')::integer;
    vnumero := fnc_xml_texto(doc, 'ide', 'nNF')::integer;
    vdiferenciador := coalesce((SELECT diferenciadornumeropadrao FROM unidade_parametro WHERE grupo = pgrupo AND empresa = pempresa
        AND filial = pfilial AND unidade = punidade AND tipodocumento = 12), 1);
    IF EXISTS (SELECT 1 FROM notafiscalsaida WHERE grupo = pgrupo AND empresa = pempresa AND filial = pfilial AND unidade = punidade
            AND cnpjcpfcodigoemissor = x.cnpjcpfcodigoemissor AND diferenciadornumero = vdiferenciador AND serie = vserie AND numero = vnumero) THEN
        RETURN QUERY SELECT true, format('Já existe a nota fiscal série %s número %s na unidade %s.', vserie, vnumero, punidade),
            NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int;
        RETURN;
    END IF;

    INSERT INTO notafiscalsaida (grupo, empresa, filial, unidade, cnpjcpfcodigoemissor, diferenciadornumero, serie, numero, dtemissao,
        chaveacesso, cnpjcpfcodigodestinatario, valortotal, codigousuario)
    VALUES (pgrupo, pempresa, pfilial, punidade, x.cnpjcpfcodigoemissor, vdiferenciador, vserie, vnumero,
        left(fnc_xml_texto(doc, 'ide', 'dhEmi'), 19)::timestamp, pchaveacesso,
        coalesce(fnc_xml_texto(doc, 'dest', 'CNPJ'), fnc_xml_texto(doc, 'dest', 'CPF')), fnc_xml_texto(doc, 'ICMSTot', 'vNF')::numeric,
        pusuarioemissor);
    UPDATE xmldocumentoeletronico SET geradodocumentoidee = 1, dtalt = now()
     WHERE grupo = x.grupo AND empresa = x.empresa AND filial = x.filial AND sequencia = x.sequencia;

    RETURN QUERY SELECT false, format('Nota fiscal série %s número %s gerada.', vserie, vnumero), pgrupo, pempresa, pfilial, punidade, vdiferenciador, vserie, vnumero;
END;
$$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION fnc_integracaoxmlemitidoterceiro_log(pgrupo integer, pempresa integer, pfilial integer, punidade integer,
    pchaveacesso text, pmensagem text) RETURNS void AS $$
    INSERT INTO integracaoxmlemitidoterceiro_log (grupo, empresa, filial, unidade, chaveacesso, mensagem)
    VALUES (pgrupo, pempresa, pfilial, punidade, pchaveacesso, pmensagem);
$$ LANGUAGE sql;

-- Cancela o documento gerado do XML importado cujo cancelamento foi recebido e marca o cancelamento do XML como aplicado.
CREATE OR REPLACE FUNCTION fnc_cancelar_documento_importadoxml(ptipodocumento integer, pchaveacesso text, pdtcancelamento timestamp,
    pnumeroprotocolocancelamento bigint, pmotivocancelamento text) RETURNS TABLE (erro boolean, mensagem text) AS $$
DECLARE
    vlinhas integer := 0;
BEGIN
    IF ptipodocumento = 6 THEN
        UPDATE conhecimento SET dtcancelamento = coalesce(pdtcancelamento, now()), numeroprotocolocancelamento = pnumeroprotocolocancelamento,
               motivocancelamento = pmotivocancelamento
         WHERE chaveacessocte = pchaveacesso AND dtcancelamento IS NULL;
        GET DIAGNOSTICS vlinhas = ROW_COUNT;
    ELSIF ptipodocumento = 12 THEN
        UPDATE notafiscalsaida SET dtcancelamento = coalesce(pdtcancelamento, now()), numeroprotocolocancelamento = pnumeroprotocolocancelamento,
               motivocancelamento = pmotivocancelamento
         WHERE chaveacesso = pchaveacesso AND dtcancelamento IS NULL;
        GET DIAGNOSTICS vlinhas = ROW_COUNT;
    END IF;
    IF vlinhas = 0 THEN
        RETURN QUERY SELECT true, format('Documento (tipo %s) da chave %s não encontrado ou já cancelado.', ptipodocumento, pchaveacesso);
        RETURN;
    END IF;
    UPDATE xmldocumentoeletronico SET cancelardocumentoidee = 2, dtalt = now() WHERE chaveacesso = pchaveacesso;
    RETURN QUERY SELECT false, format('Documento (tipo %s) da chave %s cancelado.', ptipodocumento, pchaveacesso);
END;
$$ LANGUAGE plpgsql;

-- XML do documento eletrônico: com pcomprotocolo 1, só o autorizado (com o protocolo); com pcancelado 0, só se não cancelado.
CREATE OR REPLACE FUNCTION fnc_documentoeletronico_exportarxml(ptipodocumento integer, pchaveacesso text, pcomprotocolo integer,
    pcancelado integer, ptipoxml text) RETURNS TABLE (chaveacesso text, conteudoxml text) AS $$
    SELECT d.chaveacesso, d.conteudoxml FROM xmldocumentoeletronico d
     WHERE d.tipodocumento = ptipodocumento AND d.chaveacesso = pchaveacesso AND (pcancelado = 1 OR d.dtcancelamento IS NULL)
       AND (pcomprotocolo = 0 OR ptipoxml <> 'PROC' OR d.conteudoxml ~ '<prot(CTe|NFe|MDFe)[ >]')
     ORDER BY d.sequencia LIMIT 1;
$$ LANGUAGE sql;

-- Gera (uma vez) a coleta do pedido CYVELOR na filial da transportadora do pedido (unidade, diferenciador e série 1).
CREATE OR REPLACE FUNCTION fnc_integracaocyvelor_gerarcoleta(pid text)
RETURNS TABLE (erro boolean, mensagem text, grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer,
    serie integer, numero integer) AS $$
#variable_conflict use_column
DECLARE
    p integracaocyvelor_pedido;
    j jsonb;
    f filial;
    vnumero integer;
BEGIN
    SELECT * INTO p FROM integracaocyvelor_pedido WHERE id = pid;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('Pedido %s não encontrado.', pid), NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int;
        RETURN;
    END IF;
    IF p.numero IS NOT NULL THEN
        RETURN QUERY SELECT false, format('Coleta %s do pedido %s já gerada.', p.numero, pid), p.grupo, p.empresa, p.filial, p.unidade,
            p.diferenciadornumero, p.serie, p.numero;
        RETURN;
    END IF;
    j := p.jsonpedido::jsonb;
    SELECT * INTO f FROM filial WHERE cnpj = j->>'carrierDocument' ORDER BY grupo, empresa, codigo LIMIT 1;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('Filial da transportadora %s do pedido %s não encontrada.', j->>'carrierDocument', pid),
            NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int, NULL::int;
        RETURN;
    END IF;
    vnumero := fnc_sequence('coleta', f.grupo, f.empresa, f.codigo);
    INSERT INTO coleta (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, cnpjcpfcodigoremetente, cnpjcpfcodigodestinatario,
        valormercadoria, peso)
    VALUES (f.grupo, f.empresa, f.codigo, 1, 1, 1, vnumero, j->>'shipperDocument', j->>'receiverDocument', (j->>'value')::numeric,
        (j->>'weight')::numeric);
    UPDATE integracaocyvelor_pedido SET grupo = f.grupo, empresa = f.empresa, filial = f.codigo, unidade = 1, diferenciadornumero = 1,
           serie = 1, numero = vnumero
     WHERE id = pid;
    RETURN QUERY SELECT false, format('Coleta %s gerada do pedido %s.', vnumero, pid), f.grupo, f.empresa, f.codigo, 1, 1, 1, vnumero;
END;
$$ LANGUAGE plpgsql;
