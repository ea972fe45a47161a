-- Documentos eletrônicos (serviço Ava_E, código 14): o cadastro de grupos, os documentos (CT-e, NF-e, MDF-e,
-- NFS-e, PEF, gerenciamento de risco, vale-pedágio, averbação, REINF), os lotes enviados ao EDIWS, os eventos, a fila de
-- cancelamento, os XML a baixar e as funções do processamento.
SET client_min_messages = warning;

CREATE TABLE IF NOT EXISTS grupo (codigo integer PRIMARY KEY, ativoinativo integer NOT NULL DEFAULT 1);

-- Documentos (CT-e e NF-e em 40_importacaodocumento.sql): situação eletrônica 1 pendente (fora de lote), 2 em lote, 3 autorizado.
-- MDF-e: encerrarautomaticamente 1 aguardando encerramento, 2 encerrado, 3 erro no encerramento, 4 não solicitado.
CREATE TABLE IF NOT EXISTS manifestoeletronico (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, serie integer, numero integer,
    tipodocumento integer NOT NULL DEFAULT 142, tipodocumentoorigem integer, numerolotemdfe bigint, veiculo text, tipoemitentemdfe integer,
    paiscarregamento integer, ufcarregamento text, paisdescarregamento integer, ufdescarregamento text, situacaomdfe integer DEFAULT 1,
    dtcancelamento timestamp, dtencerramento timestamp, dtinc timestamp DEFAULT now(), tipoinclusao integer,
    encerrarautomaticamente integer NOT NULL DEFAULT 4, chaveacessomdfe text, ufemissor text, usuario integer,
    numeroprotocolocancelamento bigint, motivocancelamento text,
    codigousuario integer GENERATED ALWAYS AS (usuario) STORED, -- o nome que o Ava_XMLDISTRIBUICAOService lê
    diferenciadornumeroorigem integer, serieorigem integer, numeroorigem bigint, chaveacessodocumento text, sequenciagerardocumentoautomatico bigint,
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero));
-- NFS-e: situacaonfse 5 a enviar, 1 enviada aguardando retorno, 3 autorizada, 4 cancelada.
CREATE TABLE IF NOT EXISTS notafiscalservico (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, serie integer, numero integer,
    codigousuario integer, situacaonfse integer NOT NULL DEFAULT 5, qtdtentativatransmissao integer NOT NULL DEFAULT 0, tipoinclusao integer,
    dtinc timestamp NOT NULL DEFAULT now(), valorservico numeric(15,2) NOT NULL DEFAULT 0,
    -- AvaProc: emissaoeletronica 1 eletrônica, 2 física; situação dos e-mails e da cópia do PDF (1 pendente, 2 gerado)
    dtemissao timestamp, dtcancelamento timestamp, chaveacesso text, emissaoeletronica integer NOT NULL DEFAULT 1, cnpjcpfcodigotomador text,
    situacaoenvioemail integer NOT NULL DEFAULT 1, situacaoenvioemailcancelamento integer NOT NULL DEFAULT 1,
    situacaoenvioemailpdf integer NOT NULL DEFAULT 1, situacaocopiapdf integer NOT NULL DEFAULT 1,
    cnpjcpfcodigo text GENERATED ALWAYS AS (cnpjcpfcodigotomador) STORED, -- o cliente (Ava_XMLDISTRIBUICAOService)
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero));

-- Lotes enviados ao EDIWS (situacao 1 gerado, 2 transmitido, 3 processado, 4 erro) e os seus documentos
-- (situacao 1 gerado, 2 transmitido, 3 autorizado, 4 rejeitado; sincronizarsefaz 1 sim, 2 não/concluído).
CREATE TABLE IF NOT EXISTS documentoeletronicolote (
    grupo integer, empresa integer, uf text, tipodocumento integer, numerolote bigint, filial integer, unidade integer,
    situacao integer NOT NULL DEFAULT 1, dtinc timestamp NOT NULL DEFAULT now(), dtenvio timestamp, qtdtentativatransmissao integer NOT NULL DEFAULT 0,
    numeroreciboentrega bigint, usuario integer,
    PRIMARY KEY (grupo, empresa, uf, tipodocumento, numerolote));
CREATE TABLE IF NOT EXISTS documentoeletronicolote_documento (
    grupo integer, empresa integer, uf text, tipodocumento integer, numerolote bigint, sequencia integer,
    filialdocumento integer, unidadedocumento integer, diferenciadornumerodocumento integer, seriedocumento integer, numerosequenciadocumento bigint,
    cnpjcpfcodigoemissordocumento text, chaveacesso text, descricaostatusresposta text, situacao integer NOT NULL DEFAULT 1,
    sincronizarsefaz integer NOT NULL DEFAULT 2, tipoinclusao integer, dtinc timestamp NOT NULL DEFAULT now(),
    -- AvaProc: protocolo de autorização; situação dos e-mails, das cópias ao cliente e da cópia do PDF (1 pendente, 2 gerado)
    numeroprotocolo bigint, situacaoenvioemail integer NOT NULL DEFAULT 1, situacaoenvioemailpdf integer NOT NULL DEFAULT 1,
    situacaoenviocopiaxml integer NOT NULL DEFAULT 1, situacaoenviocopiapdf integer NOT NULL DEFAULT 1, situacaocopiapdf integer NOT NULL DEFAULT 1,
    PRIMARY KEY (grupo, empresa, uf, tipodocumento, numerolote, sequencia));
-- Eventos (situacaoevento 1 pendente, 2 processado com avisos, 3 processado), enviados em lotes de tipodocumento 143.
CREATE TABLE IF NOT EXISTS documentoeletronicoeventoregistrado (
    sequencia bigint PRIMARY KEY, numerolote bigint, grupodocumento integer, empresadocumento integer, ufemissordocumento text,
    filialdocumento integer, unidadedocumento integer, numerosequenciadocumento bigint, tipodocumento integer, evento integer, tipoevento integer,
    tipoinclusao integer, situacaoevento integer NOT NULL DEFAULT 1, descricaostatusresposta text, dtinc timestamp NOT NULL DEFAULT now(),
    -- AvaProc (tipoevento 110111 cancelamento, 110110 carta de correção): situação dos e-mails do evento (1 pendente, 2 gerado)
    diferenciadornumerodocumento integer, seriedocumento integer, situacaoenvioemail integer NOT NULL DEFAULT 1,
    situacaoenvioemailpdf integer NOT NULL DEFAULT 1, situacaoenviocopiaxml integer NOT NULL DEFAULT 1, situacaoenviocopiapdf integer NOT NULL DEFAULT 1);

CREATE TABLE IF NOT EXISTS manifesto_composicao (
    grupo integer, empresa integer, sequencia bigint, numero integer, tipodocumento integer, filialdocumento integer, unidadedocumento integer,
    diferenciadornumerodocumento integer, seriedocumento integer, numerodocumento bigint,
    PRIMARY KEY (grupo, empresa, sequencia));

-- PEF (situacao 5 aguardando transmissão, 1 transmitido com CIOT, 3 cancelado) e a sua fila de geração automática.
CREATE TABLE IF NOT EXISTS pagamentoeletronicofrete (
    grupo integer, empresa integer, sequencia bigint, filial integer, unidade integer, codigousuario integer, situacao integer NOT NULL DEFAULT 5,
    tipoinclusao integer, dratevioi integer NOT NULL DEFAULT 1, administradorapef integer, numerociot text, dtencerramento timestamp,
    encerrarautomaticamente integer NOT NULL DEFAULT 2, qtdtentativaencerramento integer NOT NULL DEFAULT 0, dtinc timestamp DEFAULT now(),
    cnpjcpfcontratado text, valorfrete numeric(15,2) NOT NULL DEFAULT 0,
    tipodocumentoorigem integer, diferenciadornumeroorigem integer, serieorigem integer, numeroorigem bigint, sequenciagerardocumentoautomatico bigint,
    PRIMARY KEY (grupo, empresa, sequencia));
CREATE TABLE IF NOT EXISTS gerardocumentoautomatico_pef (
    sequencia bigint PRIMARY KEY, grupo integer, empresa integer, sequenciapef bigint, tentativatransmitir integer NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS administradorapef_mensagem (
    administradorapef integer, codigomensagem text, mensagemauxiliar text, PRIMARY KEY (administradorapef, codigomensagem));

-- Vale-pedágio (situacaointerno 1 aguardando emissão, 2 emitido) e a sua fila de transmissão (situacao 1 pendente, 2 concluído,
-- 4 tentativas excedidas).
CREATE TABLE IF NOT EXISTS valepedagio (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadorsequencia integer, sequencia integer,
    situacaointerno integer NOT NULL DEFAULT 1, valor numeric(15,2) NOT NULL DEFAULT 0, usuarioemissor integer,
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadorsequencia, sequencia));
CREATE TABLE IF NOT EXISTS gerardocumentoautomatico_valepedagio (
    sequencia bigint, grupo integer, empresa integer, filial integer, unidade integer, diferenciadorsequencia integer, sequenciadocumento integer,
    situacao integer NOT NULL DEFAULT 1, tentativatransmitir integer NOT NULL DEFAULT 0,
    PRIMARY KEY (sequencia, grupo, empresa, filial, unidade, diferenciadorsequencia, sequenciadocumento));

-- EFD-REINF: situacao 2 fechamento transmitido aguardando retorno, 3 fechada.
CREATE TABLE IF NOT EXISTS reinf_declaracao (
    idreinfdeclaracao bigint PRIMARY KEY, grupo integer, empresa integer, situacao integer NOT NULL DEFAULT 1, usuarioinclusao bigint,
    qtdtentativatransmissao integer NOT NULL DEFAULT 0, numeroprotocolofechamento text, dtfechamento timestamp);

-- Gerenciamento de risco (situacao 1 pendente, 2 enviado, 3 aprovado) e as gerenciadoras com que a empresa trabalha.
CREATE TABLE IF NOT EXISTS gerenciamentorisco (
    sequencia bigint PRIMARY KEY, grupo integer, empresa integer, situacao integer DEFAULT 1, tipoinclusao integer, dtcancelamento timestamp,
    grupodocumentoorigem integer, empresadocumentoorigem integer, filialdocumentoorigem integer, unidadedocumentoorigem integer,
    qtdtentativatransmissao integer NOT NULL DEFAULT 0, dtinc timestamp DEFAULT now(),
    tipodocumentoorigem integer, diferenciadornumeroorigem integer, serieorigem integer, numeroorigem bigint, veiculo text, motorista text,
    sequenciagerardocumentoautomatico bigint, codigousuario integer, gerenciadorarisco integer);
CREATE TABLE IF NOT EXISTS gerenciadorarisco (
    grupo integer, empresa integer, codigo integer, ativoinativo integer NOT NULL DEFAULT 1, PRIMARY KEY (grupo, empresa, codigo));

-- Fila de cancelamento (situacao 1 pendente, 2 cancelado, 3 erro).
CREATE TABLE IF NOT EXISTS filacancelamento (
    sequencia bigint PRIMARY KEY, grupo integer, empresa integer, filial integer, unidade integer, tipodocumento integer,
    diferenciadornumero integer, serie integer, numero bigint, cnpjcpfcodigoemissor text, usuario integer NOT NULL DEFAULT 1, justificativa text,
    situacao integer NOT NULL DEFAULT 1, mensagem text, dtalt timestamp);

-- XML a baixar pela chave de acesso (situacao 1 pendente, 2 baixado, 3 erro).
CREATE TABLE IF NOT EXISTS manutencao.xmldownload (
    sequencia bigint PRIMARY KEY, grupo integer, empresa integer, filial integer, chaveacesso text, situacao integer NOT NULL DEFAULT 1,
    mensagem text, dtalt timestamp);
CREATE TABLE IF NOT EXISTS dratevioi_empresa_configuracao (grupo integer, empresa integer, chaveacessosim text, PRIMARY KEY (grupo, empresa));

-- Agrupa em lotes novos, de no máximo pqtdporlote documentos por unidade, os CT-e pendentes da filial incluídos nos últimos pdiaanterior
-- dias (com psomentetipoinclusao, só os dos tipos de inclusão do parâmetro TipoInclusaoCTe do Ava_E); devolve os lotes gerados.
CREATE OR REPLACE FUNCTION fnc_documentoeletronicolote_buscarlote(ptipodocumento integer, pgrupo integer, pempresa integer, pfilial integer,
    pqtdporlote integer, pdiaanterior integer, psomentetipoinclusao boolean)
RETURNS TABLE (erro boolean, mensagem text, grupo integer, empresa integer, uf text, tipodocumento integer, numerolote bigint) AS $$
DECLARE
    vuf text;
    vcnpj text;
    vtipos integer[];
    vlote bigint;
    vunidade integer;
    vqtd integer := 0;
    c record;
BEGIN
    IF ptipodocumento <> 6 THEN
        RETURN QUERY SELECT true, format('Tipo de documento %s não é agrupado em lotes por esta função.', ptipodocumento), pgrupo, pempresa, NULL::text, ptipodocumento, NULL::bigint;
        RETURN;
    END IF;
    IF coalesce(pqtdporlote, 0) <= 0 THEN
        RETURN QUERY SELECT true, format('Quantidade de documentos por lote inválida: %s.', pqtdporlote), pgrupo, pempresa, NULL::text, ptipodocumento, NULL::bigint;
        RETURN;
    END IF;
    SELECT f.uf, f.cnpj INTO vuf, vcnpj FROM filial f WHERE f.grupo = pgrupo AND f.empresa = pempresa AND f.codigo = pfilial;
    IF vuf IS NULL THEN
        RETURN QUERY SELECT true, format('Filial %s da empresa %s do grupo %s sem UF cadastrada.', pfilial, pempresa, pgrupo), pgrupo, pempresa, NULL::text, ptipodocumento, NULL::bigint;
        RETURN;
    END IF;
    SELECT array_agg(l.valorparametro::integer) INTO vtipos FROM manutencao.gerenciamentoservico_parametro_lista l
     WHERE l.codigoservico = 14 AND l.nomeparametro = 'TipoInclusaoCTe';

    FOR c IN SELECT * FROM conhecimento k
              WHERE k.grupo = pgrupo AND k.empresa = pempresa AND k.filial = pfilial AND k.situacaocte = 1
                AND k.dtinc >= now() - make_interval(days => pdiaanterior)
                AND (NOT psomentetipoinclusao OR k.tipoinclusao = ANY(vtipos))
              ORDER BY k.unidade, k.diferenciadornumero, k.serie, k.numero
    LOOP
        IF vlote IS NULL OR vqtd >= pqtdporlote OR c.unidade <> vunidade THEN
            vlote := fnc_sequence('public.documentoeletronicolote', pgrupo, pempresa, ptipodocumento);
            vunidade := c.unidade;
            vqtd := 0;
            INSERT INTO documentoeletronicolote (grupo, empresa, uf, tipodocumento, numerolote, filial, unidade, situacao, dtinc, usuario)
            VALUES (pgrupo, pempresa, vuf, ptipodocumento, vlote, pfilial, c.unidade, 1, now(), coalesce(c.codigousuario, 1));
            RETURN QUERY SELECT false, format('Lote %s gerado.', vlote), pgrupo, pempresa, vuf, ptipodocumento, vlote;
        END IF;
        vqtd := vqtd + 1;
        INSERT INTO documentoeletronicolote_documento (grupo, empresa, uf, tipodocumento, numerolote, sequencia, filialdocumento, unidadedocumento,
            diferenciadornumerodocumento, seriedocumento, numerosequenciadocumento, cnpjcpfcodigoemissordocumento, chaveacesso, situacao, tipoinclusao, dtinc)
        VALUES (pgrupo, pempresa, vuf, ptipodocumento, vlote, vqtd, c.filial, c.unidade, c.diferenciadornumero, c.serie, c.numero, vcnpj,
            c.chaveacessocte, 1, c.tipoinclusao, now());
        UPDATE conhecimento k SET situacaocte = 2, numerolote = vlote
         WHERE k.grupo = c.grupo AND k.empresa = c.empresa AND k.filial = c.filial AND k.unidade = c.unidade
           AND k.diferenciadornumero = c.diferenciadornumero AND k.serie = c.serie AND k.numero = c.numero;
    END LOOP;
END;
$$ LANGUAGE plpgsql;

-- Data e hora local da filial, pelo fuso horário da sua UF.
CREATE OR REPLACE FUNCTION fnc_define_horariolocal(pgrupo integer, pempresa integer, pfilial integer) RETURNS timestamp AS $$
DECLARE
    vuf text;
BEGIN
    SELECT f.uf INTO vuf FROM filial f WHERE f.grupo = pgrupo AND f.empresa = pempresa AND f.codigo = pfilial;
    RETURN now() AT TIME ZONE CASE
        WHEN vuf = 'AC' THEN 'America/Rio_Branco'
        WHEN vuf IN ('AM', 'RR', 'RO', 'MT', 'MS') THEN 'America/Manaus'
        ELSE 'America/Sao_Paulo' END;
END;
$$ LANGUAGE plpgsql;

-- Mensagem do retorno da administradora de PEF, precedida do texto auxiliar cadastrado para o código da mensagem.
CREATE OR REPLACE FUNCTION fnc_pef_mensagemauxiliar(padministradorapef integer, pcodigomensagem text, pmensagemcompleta text) RETURNS text AS $$
    SELECT concat_ws(E'\n', (SELECT format('Administradora %s, código %s: %s', m.administradorapef, m.codigomensagem, m.mensagemauxiliar)
                                FROM administradorapef_mensagem m
                               WHERE m.administradorapef = padministradorapef AND m.codigomensagem = pcodigomensagem), pmensagemcompleta);
$$ LANGUAGE sql;

-- Conta a pagar do PEF transmitido: o frete ao contratado, com vencimento na data de hoje (uma por PEF).
CREATE OR REPLACE FUNCTION fnc_contaapagar_pef_compor(pgrupo integer, pempresa integer, psequencia bigint)
RETURNS TABLE (erro boolean, mensagem text) AS $$
DECLARE
    p pagamentoeletronicofrete;
BEGIN
    SELECT * INTO p FROM pagamentoeletronicofrete f WHERE f.grupo = pgrupo AND f.empresa = pempresa AND f.sequencia = psequencia;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('PEF %s não encontrado.', psequencia);
    ELSIF EXISTS (SELECT 1 FROM contapagar c WHERE c.grupo = pgrupo AND c.empresa = pempresa AND c.diferenciadorsequencia = 133 AND c.sequencia = psequencia) THEN
        RETURN QUERY SELECT true, format('Conta a pagar do PEF %s já composta.', psequencia);
    ELSE
        INSERT INTO contapagar (grupo, empresa, filial, unidade, diferenciadorsequencia, sequencia, fornecedor, numero, dtemissao, dtvencimento, valor)
        VALUES (pgrupo, pempresa, p.filial, p.unidade, 133, psequencia, p.cnpjcpfcontratado, psequencia, current_date, current_date, p.valorfrete);
        RETURN QUERY SELECT false, format('Conta a pagar do PEF %s composta, valor %s.', psequencia, p.valorfrete);
    END IF;
END;
$$ LANGUAGE plpgsql;
