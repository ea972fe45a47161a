-- Fila de e-mail dos documentos eletrônicos (serviço AvaProc, código 20): a composição do MDF-e, a CC-e e o CRT com a situação dos
-- seus e-mails e cópias (1 pendente, 2 gerado; as dos CT-e, NF-e, NFS-e e eventos ficam nas suas tabelas, em 10_ e 40_), os e-mails
-- gerados (logemailenviado e anexos), os modelos de e-mail do banco, os redespachos contratados e as funções que os leem e escrevem.
SET client_min_messages = warning;
-- as funções leem filial e xmldocumentoeletronico, de 60_distribuicaodfe.sql (carregado depois deste)
SET check_function_bodies = false;

-- Documentos de um MDF-e: o e-mail do MDF-e vai ao destinatário de cada um.
CREATE TABLE IF NOT EXISTS manifestoeletronico_composicao (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, serie integer, numero integer,
    tipodocumento integer, filialdocumento integer, unidadedocumento integer, diferenciadornumerodocumento integer, seriedocumento integer,
    numerodocumento integer, situacaoenvioemailxml integer NOT NULL DEFAULT 1, situacaoenvioemailpdf integer NOT NULL DEFAULT 1,
    situacaoenvioemailcancelamento integer NOT NULL DEFAULT 1,
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, tipodocumento, filialdocumento, unidadedocumento,
        diferenciadornumerodocumento, seriedocumento, numerodocumento));
-- CC-e de um CT-e ou NF-e (da mesma filial e unidade); ideventocce = 'ID110110' + chave do documento + sequência.
CREATE TABLE IF NOT EXISTS cartacorrecao (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, numero integer, ideventocce text,
    sequenciaevento bigint, tipodocumentoorigem integer, diferenciadornumerodocumentoorigem integer, seriedocumentoorigem integer,
    numerosequenciadocumentoorigem integer, codigousuario integer, dtinc timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadornumero, numero));
CREATE TABLE IF NOT EXISTS crt (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, numero integer, dtemissao timestamp,
    codigousuario integer, dtinc timestamp NOT NULL DEFAULT now(), situacaocopiapdf integer NOT NULL DEFAULT 1,
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadornumero, numero));

-- E-mails a enviar (situacao 1 pendente) e os seus anexos.
CREATE TABLE IF NOT EXISTS logemailenviado (
    sequencia bigint PRIMARY KEY, dtinc timestamp NOT NULL DEFAULT now(), grupo integer NOT NULL, empresa integer NOT NULL, filial integer,
    unidade integer, diferenciadornumero integer, serie integer, numerosequencia bigint, cnpjcpfcodigo text, emailsdestinatarios text,
    emailretorno text, titulo text, texto text, prioridade integer NOT NULL DEFAULT 1, usuarioinclusao integer NOT NULL DEFAULT 0,
    dtenvio timestamp, situacao integer NOT NULL DEFAULT 1, tipoemail integer NOT NULL DEFAULT 2, tipodocumento integer NOT NULL DEFAULT 0,
    identificadordocumento text, finalidadeemail smallint NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS logemailenviado_anexo (
    sequencia bigint, nomearquivo text, conteudoarquivo bytea, PRIMARY KEY (sequencia, nomearquivo));

-- Modelo de e-mail do banco por tipo de documento e finalidade: vale no lugar do arquivo de mail/; {coluna} = coluna do documento.
CREATE TABLE IF NOT EXISTS conteudoemail_configuracao (
    tipodocumento integer, idconteudoemailfinalidade integer, assunto text, conteudoemail text,
    PRIMARY KEY (tipodocumento, idconteudoemailfinalidade));

-- Redespacho contratado (situacaoenvioemail 1 pendente, 2 gerado), o seu e-mail por unidade e o registro da geração automática que o gerou.
CREATE TABLE IF NOT EXISTS redespachocontratado_parametro (
    grupo integer, empresa integer, filial integer, unidade integer, enviaremail integer NOT NULL DEFAULT 2,
    tituloemailredespachocontratado text, conteudoemailredespachocontratadohtml text, PRIMARY KEY (grupo, empresa, filial, unidade));
-- redespachocontratado e o monitor gerardocumentoautomatico (dratevioi 1 = fila do DratevioI; gerarconhecimento 9 = registro concluído)
-- estão em 20_gerardocumentoautomatico.sql.

-- Documentos do tipo com o e-mail da finalidade pendente (situação diferente de 2; 1 emissão, 2 cancelamento, 4 PDF à parte quando a unidade o separa, 6/7 cópia
-- do XML/PDF da emissão e do cancelamento ao remetente do CT-e que a quer, 5 cópia do PDF), incluídos desde a data, com o destinatário
-- (o tomador; o remetente nas cópias), as preferências da unidade e os nomes do modelo; quantidade 0 = todos.
CREATE OR REPLACE FUNCTION fnc_avaproc_filaemail(ptipodocumento integer, pdatainicial timestamp, pfinalidade integer, pquantidade integer)
RETURNS TABLE (tipodocumento integer, grupo integer, empresa integer, filial integer, unidade integer, diferenciadornumero integer, serie integer,
    numerosequencia integer, chaveacesso text, cnpjcpfcodigoemissor text, dtemissao timestamp, codigousuario integer, emissaoeletronica integer,
    tipodocumentocce integer, numerodocumentocce integer, ideventocce text, numeroprotocolo bigint, destinatarioemail text,
    enviarxml_cliente integer, enviarpdf_cliente integer, enviarpdf_separadamente integer, enviarpdfmdfe integer, filialmdfe integer,
    unidademdfe integer, diferenciadornumeromdfe integer, seriemdfe integer, numeromdfe integer, codigousuariomdfe integer,
    emissaoeletronicamdfe integer, tipodocumentoorigem integer, filialorigem integer, unidadeorigem integer, diferenciadornumeroorigem integer,
    serieorigem integer, numerosequenciaorigem integer, chaveacessoorigem text, ufemissor text, numerolote bigint, sequenciadocumentolote bigint,
    sequencialogemailenviado bigint, tipoemailenvio integer, desabilitarenvioautomaticoavaexportacao integer, filialrazaosocial text,
    remetenterazaosocial text, destinatariorazaosocial text, tomadorrazaosocial text) AS $$
WITH d AS (
    -- CT-e e NF-e autorizados em lote; nos cancelamentos, o evento de cancelamento do documento
    SELECT l.tipodocumento, l.grupo, l.empresa, l.filialdocumento AS filial, l.unidadedocumento AS unidade, l.diferenciadornumerodocumento AS dif,
           l.seriedocumento AS serie, l.numerosequenciadocumento::int AS numero, l.chaveacesso AS chave, n.cnpjcpfcodigoemissor AS emissor,
           coalesce(c.dtemissao, n.dtemissao, l.dtinc) AS dtemissao, coalesce(c.codigousuario, n.codigousuario) AS usuario, 1 AS eletronica,
           NULL::int AS tipocce, NULL::int AS numerocce, NULL::text AS idcce, l.numeroprotocolo AS protocolo, l.uf, l.numerolote AS lote,
           coalesce(ev.sequencia, l.sequencia) AS seqlote, c.cnpjcpfcodigoremetente AS remetente,
           coalesce(c.cnpjcpfcodigodestinatario, n.cnpjcpfcodigodestinatario) AS destinatario,
           coalesce(c.cnpjcpfcodigopagadorfrete, n.cnpjcpfcodigodestinatario) AS tomador,
           NULL::int AS tipoorig, NULL::int AS filorig, NULL::int AS uniorig, NULL::int AS diforig, NULL::int AS serorig, NULL::int AS numorig,
           NULL::text AS chaveorig, md.filial AS mfilial, md.unidade AS munidade, md.diferenciadornumero AS mdif, md.serie AS mserie,
           md.numero AS mnumero, md.usuario AS musuario, coalesce(ev.dtinc, l.dtinc) AS dtinc,
           l.situacao = 3 AND CASE pfinalidade WHEN 1 THEN l.situacaoenvioemail <> 2 WHEN 4 THEN l.situacaoenvioemail = 2 AND l.situacaoenvioemailpdf <> 2
               WHEN 5 THEN l.situacaocopiapdf <> 2 WHEN 2 THEN ev.situacaoenvioemail <> 2
               WHEN 6 THEN (cr.enviarxmlcliente = 1 AND l.situacaoenviocopiaxml <> 2) OR (cr.enviarpdfcliente = 1 AND l.situacaoenviocopiapdf <> 2)
               WHEN 7 THEN (cr.enviarxmlcliente = 1 AND ev.situacaoenviocopiaxml <> 2) OR (cr.enviarpdfcliente = 1 AND ev.situacaoenviocopiapdf <> 2) END AS pendente
      FROM documentoeletronicolote_documento l
      LEFT JOIN conhecimento c ON l.tipodocumento = 6 AND (c.grupo, c.empresa, c.filial, c.unidade, c.diferenciadornumero, c.serie, c.numero)
           = (l.grupo, l.empresa, l.filialdocumento, l.unidadedocumento, l.diferenciadornumerodocumento, l.seriedocumento, l.numerosequenciadocumento)
      LEFT JOIN notafiscalsaida n ON l.tipodocumento = 12 AND (n.grupo, n.empresa, n.filial, n.unidade, n.diferenciadornumero, n.serie, n.numero)
           = (l.grupo, l.empresa, l.filialdocumento, l.unidadedocumento, l.diferenciadornumerodocumento, l.seriedocumento, l.numerosequenciadocumento)
      LEFT JOIN cadastro cr ON cr.cnpjcpfcodigo = c.cnpjcpfcodigoremetente
      LEFT JOIN documentoeletronicoeventoregistrado ev ON pfinalidade IN (2, 7) AND ev.tipoevento = 110111 AND ev.situacaoevento IN (2, 3)
           AND (ev.grupodocumento, ev.empresadocumento, ev.tipodocumento, ev.filialdocumento, ev.unidadedocumento, ev.diferenciadornumerodocumento,
                ev.seriedocumento, ev.numerosequenciadocumento)
             = (l.grupo, l.empresa, l.tipodocumento, l.filialdocumento, l.unidadedocumento, l.diferenciadornumerodocumento, l.seriedocumento,
                l.numerosequenciadocumento)
      LEFT JOIN LATERAL (SELECT m.* FROM manifestoeletronico_composicao mc JOIN manifestoeletronico m USING (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero)
                          WHERE l.tipodocumento = 6 AND m.situacaomdfe = 3 AND (mc.grupo, mc.empresa, mc.tipodocumento, mc.filialdocumento, mc.unidadedocumento,
                                mc.diferenciadornumerodocumento, mc.seriedocumento, mc.numerodocumento) = (l.grupo, l.empresa, 6, l.filialdocumento,
                                l.unidadedocumento, l.diferenciadornumerodocumento, l.seriedocumento, l.numerosequenciadocumento)
                          ORDER BY m.dtinc DESC LIMIT 1) md ON true
     WHERE l.tipodocumento = ptipodocumento AND ptipodocumento IN (6, 12)
    UNION ALL
    -- NFS-e autorizadas (e canceladas)
    SELECT 10, s.grupo, s.empresa, s.filial, s.unidade, s.diferenciadornumero, s.serie, s.numero, s.chaveacesso, NULL, coalesce(s.dtemissao, s.dtinc),
           s.codigousuario, s.emissaoeletronica, NULL, NULL, NULL, 0, NULL, 0, 0, NULL, s.cnpjcpfcodigotomador, s.cnpjcpfcodigotomador,
           NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, s.dtinc,
           s.situacaonfse = 3 AND CASE pfinalidade WHEN 1 THEN s.situacaoenvioemail <> 2 WHEN 4 THEN s.situacaoenvioemail = 2 AND s.situacaoenvioemailpdf <> 2
               WHEN 5 THEN s.situacaocopiapdf <> 2 WHEN 2 THEN s.dtcancelamento IS NOT NULL AND s.situacaoenvioemailcancelamento <> 2 END
      FROM notafiscalservico s WHERE ptipodocumento = 10
    UNION ALL
    -- MDF-e autorizados: um por documento do manifesto
    SELECT 142, m.grupo, m.empresa, m.filial, m.unidade, m.diferenciadornumero, m.serie, m.numero, m.chaveacessomdfe, NULL, m.dtinc, m.usuario, 1,
           NULL, NULL, NULL, 0, m.ufemissor, 0, 0, oc.cnpjcpfcodigoremetente, coalesce(oc.cnpjcpfcodigodestinatario, onf.cnpjcpfcodigodestinatario),
           coalesce(oc.cnpjcpfcodigopagadorfrete, onf.cnpjcpfcodigodestinatario), mc.tipodocumento, mc.filialdocumento, mc.unidadedocumento,
           mc.diferenciadornumerodocumento, mc.seriedocumento, mc.numerodocumento, coalesce(oc.chaveacessocte, onf.chaveacessonfe),
           NULL, NULL, NULL, NULL, NULL, NULL, m.dtinc,
           m.situacaomdfe = 3 AND CASE pfinalidade WHEN 1 THEN mc.situacaoenvioemailxml <> 2 WHEN 4 THEN mc.situacaoenvioemailxml = 2 AND mc.situacaoenvioemailpdf <> 2
               WHEN 2 THEN m.dtcancelamento IS NOT NULL AND mc.situacaoenvioemailcancelamento <> 2 END
      FROM manifestoeletronico m JOIN manifestoeletronico_composicao mc USING (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero)
      LEFT JOIN conhecimento oc ON mc.tipodocumento = 6 AND (oc.grupo, oc.empresa, oc.filial, oc.unidade, oc.diferenciadornumero, oc.serie, oc.numero)
           = (mc.grupo, mc.empresa, mc.filialdocumento, mc.unidadedocumento, mc.diferenciadornumerodocumento, mc.seriedocumento, mc.numerodocumento)
      LEFT JOIN notafiscalsaida onf ON mc.tipodocumento = 12 AND (onf.grupo, onf.empresa, onf.filial, onf.unidade, onf.diferenciadornumero, onf.serie, onf.numero)
           = (mc.grupo, mc.empresa, mc.filialdocumento, mc.unidadedocumento, mc.diferenciadornumerodocumento, mc.seriedocumento, mc.numerodocumento)
     WHERE ptipodocumento = 142
    UNION ALL
    -- CC-e com o evento processado; o destinatário é o do documento corrigido
    SELECT 59, cc.grupo, cc.empresa, cc.filial, cc.unidade, cc.diferenciadornumero, NULL, cc.numero, substr(cc.ideventocce, 9, 44), NULL, cc.dtinc,
           cc.codigousuario, 1, cc.tipodocumentoorigem, cc.numerosequenciadocumentoorigem, cc.ideventocce, 0, NULL, 0, ev.sequencia,
           oc.cnpjcpfcodigoremetente, coalesce(oc.cnpjcpfcodigodestinatario, onf.cnpjcpfcodigodestinatario),
           coalesce(oc.cnpjcpfcodigopagadorfrete, onf.cnpjcpfcodigodestinatario), cc.tipodocumentoorigem, cc.filial, cc.unidade,
           cc.diferenciadornumerodocumentoorigem, cc.seriedocumentoorigem, cc.numerosequenciadocumentoorigem, substr(cc.ideventocce, 9, 44),
           NULL, NULL, NULL, NULL, NULL, NULL, ev.dtinc,
           ev.situacaoevento IN (2, 3) AND CASE pfinalidade WHEN 1 THEN ev.situacaoenvioemail <> 2 WHEN 4 THEN ev.situacaoenvioemail = 2 AND ev.situacaoenvioemailpdf <> 2 END
      FROM cartacorrecao cc JOIN documentoeletronicoeventoregistrado ev ON ev.sequencia = cc.sequenciaevento
      LEFT JOIN conhecimento oc ON cc.tipodocumentoorigem = 6 AND (oc.grupo, oc.empresa, oc.filial, oc.unidade, oc.diferenciadornumero, oc.serie, oc.numero)
           = (cc.grupo, cc.empresa, cc.filial, cc.unidade, cc.diferenciadornumerodocumentoorigem, cc.seriedocumentoorigem, cc.numerosequenciadocumentoorigem)
      LEFT JOIN notafiscalsaida onf ON cc.tipodocumentoorigem = 12 AND (onf.grupo, onf.empresa, onf.filial, onf.unidade, onf.diferenciadornumero, onf.serie, onf.numero)
           = (cc.grupo, cc.empresa, cc.filial, cc.unidade, cc.diferenciadornumerodocumentoorigem, cc.seriedocumentoorigem, cc.numerosequenciadocumentoorigem)
     WHERE ptipodocumento = 59
    UNION ALL
    -- CRT: só a cópia do PDF
    SELECT 13, r.grupo, r.empresa, r.filial, r.unidade, r.diferenciadornumero, NULL, r.numero, NULL, NULL, coalesce(r.dtemissao, r.dtinc), r.codigousuario, 1,
           NULL, NULL, NULL, 0, NULL, 0, 0, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, r.dtinc,
           pfinalidade = 5 AND r.situacaocopiapdf <> 2
      FROM crt r WHERE ptipodocumento = 13
)
SELECT d.tipodocumento, d.grupo, d.empresa, d.filial, d.unidade, d.dif, d.serie, d.numero, d.chave, coalesce(d.emissor, f.cnpj), d.dtemissao,
       coalesce(d.usuario, 0), d.eletronica, d.tipocce, d.numerocce, d.idcce, coalesce(d.protocolo, 0),
       CASE WHEN pfinalidade IN (6, 7) THEN r.email ELSE t.email END,
       CASE WHEN pfinalidade IN (6, 7) THEN coalesce(r.enviarxmlcliente, 2) ELSE 0 END,
       CASE WHEN pfinalidade IN (6, 7) THEN coalesce(r.enviarpdfcliente, 2) ELSE 0 END,
       coalesce(up.enviarpdfseparadamente, 2), CASE WHEN d.mnumero IS NULL THEN 2 ELSE coalesce(up.enviarpdfmdfe, 2) END,
       d.mfilial, d.munidade, d.mdif, d.mserie, d.mnumero, coalesce(d.musuario, 0), 1, d.tipoorig, d.filorig, d.uniorig, d.diforig, d.serorig,
       d.numorig, d.chaveorig, d.uf, coalesce(d.lote, 0), coalesce(d.seqlote, 0), 0::bigint, coalesce(up.tipoemailenvio, 2),
       coalesce(CASE WHEN pfinalidade IN (6, 7) THEN r.desabilitarenvioautomaticoavaexportacao ELSE t.desabilitarenvioautomaticoavaexportacao END, 2),
       f.razaosocial, r.razaosocial, de.razaosocial, t.razaosocial
  FROM d
  LEFT JOIN filial f ON (f.grupo, f.empresa, f.codigo) = (d.grupo, d.empresa, d.filial)
  LEFT JOIN cadastro r ON r.cnpjcpfcodigo = d.remetente
  LEFT JOIN cadastro de ON de.cnpjcpfcodigo = d.destinatario
  LEFT JOIN cadastro t ON t.cnpjcpfcodigo = d.tomador
  LEFT JOIN unidade_parametro up ON (up.grupo, up.empresa, up.filial, up.unidade) = (d.grupo, d.empresa, d.filial, d.unidade)
       AND up.tipodocumento = CASE WHEN d.tipodocumento = 59 THEN d.tipocce ELSE d.tipodocumento END
 WHERE d.pendente AND d.dtinc >= pdatainicial AND (pfinalidade <> 4 OR up.enviarpdfseparadamente = 1)
 ORDER BY d.grupo, d.empresa, d.filial, d.unidade, d.numero
 LIMIT nullif(pquantidade, 0);
$$ LANGUAGE sql;

-- Texto do modelo do banco com cada {coluna} trocada pelo valor da coluna do documento (CT-e, NFS-e, NF-e, MDF-e ou CC-e).
CREATE OR REPLACE FUNCTION fnc_conteudoemail_substituirvariaveis(ptexto text, ptipodocumento integer, pgrupo integer, pempresa integer,
    pfilial integer, punidade integer, pdiferenciadornumero integer, pserie integer, pnumero integer, pcnpjcpfcodigoemissor text) RETURNS text AS $$
DECLARE
    vdocumento jsonb;
    v record;
    vtexto text := ptexto;
BEGIN
    vdocumento := CASE ptipodocumento
        WHEN 6 THEN (SELECT to_jsonb(x) FROM conhecimento x WHERE (x.grupo, x.empresa, x.filial, x.unidade, x.diferenciadornumero, x.serie, x.numero)
                     = (pgrupo, pempresa, pfilial, punidade, pdiferenciadornumero, pserie, pnumero))
        WHEN 10 THEN (SELECT to_jsonb(x) FROM notafiscalservico x WHERE (x.grupo, x.empresa, x.filial, x.unidade, x.diferenciadornumero, x.serie, x.numero)
                     = (pgrupo, pempresa, pfilial, punidade, pdiferenciadornumero, pserie, pnumero))
        WHEN 12 THEN (SELECT to_jsonb(x) FROM notafiscalsaida x WHERE (x.grupo, x.empresa, x.filial, x.unidade, x.diferenciadornumero, x.serie, x.numero)
                     = (pgrupo, pempresa, pfilial, punidade, pdiferenciadornumero, pserie, pnumero))
        WHEN 142 THEN (SELECT to_jsonb(x) FROM manifestoeletronico x WHERE (x.grupo, x.empresa, x.filial, x.unidade, x.diferenciadornumero, x.serie, x.numero)
                     = (pgrupo, pempresa, pfilial, punidade, pdiferenciadornumero, pserie, pnumero))
        WHEN 59 THEN (SELECT to_jsonb(x) FROM cartacorrecao x WHERE (x.grupo, x.empresa, x.filial, x.unidade, x.diferenciadornumero, x.numero)
                     = (pgrupo, pempresa, pfilial, punidade, pdiferenciadornumero, pnumero)) END;
    FOR v IN SELECT * FROM jsonb_each_text(coalesce(vdocumento, '{}')) LOOP
        vtexto := replace(vtexto, '{' || v.key || '}', coalesce(v.value, ''));
    END LOOP;
    RETURN vtexto;
END;
$$ LANGUAGE plpgsql;

-- XML do documento (evento 0) ou o do seu evento (110111 cancelamento, 110110 CC-e): o último gravado para a chave de acesso.
CREATE OR REPLACE FUNCTION fnc_documentoeletronico_exportarxml(ptipodocumento integer, pchaveacesso text, ptipoevento integer)
RETURNS TABLE (chaveacesso text, conteudoxml text) AS $$
    SELECT x.chaveacesso, x.conteudoxml FROM xmldocumentoeletronico x
     WHERE x.tipodocumento = ptipodocumento AND x.chaveacesso = pchaveacesso AND x.tipoevento = ptipoevento
     ORDER BY x.dtinc DESC, x.sequencia DESC LIMIT 1;
$$ LANGUAGE sql;

-- Redespachos contratados da unidade com e-mail pendente incluídos desde a data: uma linha por registro da geração automática que os
-- gerou, e uma (sequencia 0) com os demais em JSON.
CREATE OR REPLACE FUNCTION fnc_redespachocontratado_email_pendente(pgrupo integer, pempresa integer, pfilial integer, punidade integer,
    pdatainicial timestamp) RETURNS TABLE (sequencia bigint, dratevioi integer, jsondocumentos text) AS $$
    SELECT r.sequenciagerardocumentoautomatico, coalesce(max(g.dratevioi), 2), NULL::text
      FROM redespachocontratado r LEFT JOIN gerardocumentoautomatico g ON g.sequencia = r.sequenciagerardocumentoautomatico
     WHERE (r.grupo, r.empresa, r.filial, r.unidade) = (pgrupo, pempresa, pfilial, punidade) AND r.situacaoenvioemail <> 2
       AND r.dtinc >= pdatainicial AND r.sequenciagerardocumentoautomatico IS NOT NULL
     GROUP BY r.sequenciagerardocumentoautomatico
    UNION ALL
    SELECT 0, 2, json_agg(json_build_object('grupo', r.grupo, 'empresa', r.empresa, 'filial', r.filial, 'unidade', r.unidade,
               'diferenciadornumero', r.diferenciadornumero, 'numero', r.numero, 'dtemissao', r.dtemissao) ORDER BY r.numero)::text
      FROM redespachocontratado r
     WHERE (r.grupo, r.empresa, r.filial, r.unidade) = (pgrupo, pempresa, pfilial, punidade) AND r.situacaoenvioemail <> 2
       AND r.dtinc >= pdatainicial AND r.sequenciagerardocumentoautomatico IS NULL
    HAVING count(*) > 0;
$$ LANGUAGE sql;

-- Situação do registro da geração automática (fila clássica / fila do DratevioI); sem registro, gerarconhecimento nulo.
CREATE OR REPLACE FUNCTION fnc_fila_monitoramento(psequencia bigint) RETURNS TABLE (gerarconhecimento integer) AS $$
    SELECT (SELECT g.gerarconhecimento FROM gerardocumentoautomatico g WHERE g.sequencia = psequencia AND g.dratevioi <> 1);
$$ LANGUAGE sql;
CREATE OR REPLACE FUNCTION fnc_fila_200_monitoramento(psequencia bigint) RETURNS TABLE (gerarconhecimento integer) AS $$
    SELECT (SELECT g.gerarconhecimento FROM gerardocumentoautomatico g WHERE g.sequencia = psequencia AND g.dratevioi = 1);
$$ LANGUAGE sql;

-- Grava em logemailenviado o e-mail do redespacho para o redespachante, com o título e o conteúdo do parâmetro da unidade ({coluna} =
-- coluna do redespacho), e o marca gerado; devolve vazio, ou o motivo de não gravar.
CREATE OR REPLACE FUNCTION fnc_redespachocontratado_enviaremail(pgrupo integer, pempresa integer, pfilial integer, punidade integer,
    pdiferenciadornumero integer, pnumero bigint) RETURNS text AS $$
DECLARE
    r redespachocontratado;
    p redespachocontratado_parametro;
    vemail text;
    vtitulo text;
    vtexto text;
    v record;
BEGIN
    SELECT * INTO r FROM redespachocontratado x WHERE (x.grupo, x.empresa, x.filial, x.unidade, x.diferenciadornumero, x.numero)
        = (pgrupo, pempresa, pfilial, punidade, pdiferenciadornumero, pnumero);
    IF NOT FOUND THEN
        RETURN format('Redespacho %s não encontrado.', pnumero);
    END IF;
    SELECT * INTO p FROM redespachocontratado_parametro x WHERE (x.grupo, x.empresa, x.filial, x.unidade) = (pgrupo, pempresa, pfilial, punidade);
    SELECT c.email INTO vemail FROM cadastro c WHERE c.cnpjcpfcodigo = r.cnpjcpfcodigoredespachante;
    IF coalesce(vemail, '') = '' THEN
        RETURN format('Redespachante %s sem e-mail.', r.cnpjcpfcodigoredespachante);
    END IF;
    vtitulo := p.tituloemailredespachocontratado;
    vtexto := p.conteudoemailredespachocontratadohtml;
    FOR v IN SELECT * FROM jsonb_each_text(to_jsonb(r)) LOOP
        vtitulo := replace(vtitulo, '{' || v.key || '}', coalesce(v.value, ''));
        vtexto := replace(vtexto, '{' || v.key || '}', coalesce(v.value, ''));
    END LOOP;
    INSERT INTO logemailenviado (sequencia, dtinc, grupo, empresa, filial, unidade, diferenciadornumero, numerosequencia, cnpjcpfcodigo,
        emailsdestinatarios, emailretorno, titulo, texto, prioridade, usuarioinclusao, situacao, tipoemail, tipodocumento, finalidadeemail)
    SELECT fnc_sequence('public.logemailenviado'), now(), r.grupo, r.empresa, r.filial, r.unidade, r.diferenciadornumero, r.numero,
           r.cnpjcpfcodigoredespachante, vemail, coalesce(nullif(ec.emailretornodocumentoeletronico, ''), u.nomecontaemail), vtitulo, vtexto, 1,
           coalesce(r.codigousuario, 0), 1, 2, 67, 1
      FROM (SELECT 1) x
      LEFT JOIN empresa_configuracao ec ON (ec.grupo, ec.empresa) = (r.grupo, r.empresa)
      LEFT JOIN unidade u ON (u.grupo, u.empresa, u.filial, u.codigo) = (r.grupo, r.empresa, r.filial, r.unidade);
    UPDATE redespachocontratado x SET situacaoenvioemail = 2
     WHERE (x.grupo, x.empresa, x.filial, x.unidade, x.diferenciadornumero, x.numero) = (r.grupo, r.empresa, r.filial, r.unidade, r.diferenciadornumero, r.numero);
    RETURN '';
END;
$$ LANGUAGE plpgsql;

-- E-mails dos redespachos pendentes gerados pelo registro automático; devolve os motivos dos que não foram gravados, ou vazio.
CREATE OR REPLACE FUNCTION fnc_redespachocontratadoautomatico_enviaremail(psequencia bigint) RETURNS text AS $$
    SELECT coalesce(string_agg(nullif(fnc_redespachocontratado_enviaremail(r.grupo, r.empresa, r.filial, r.unidade, r.diferenciadornumero, r.numero), ''), ' '), '')
      FROM redespachocontratado r WHERE r.sequenciagerardocumentoautomatico = psequencia AND r.situacaoenvioemail <> 2;
$$ LANGUAGE sql;
