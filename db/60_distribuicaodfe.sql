-- Distribuição de DF-e da sefaz (serviço CalteLio, código 6): empresas e filiais com o último NSU recebido, a fila de XML
-- de documentos eletrônicos recebidos, os XML da distribuição guardados por CNPJ e NSU e a manifestação do destinatário
-- criada a partir do resumo da NF-e.
SET client_min_messages = warning;

CREATE TABLE IF NOT EXISTS empresa (
    grupo integer, codigo integer, ativoinativo integer NOT NULL DEFAULT 1, PRIMARY KEY (grupo, codigo));

CREATE TABLE IF NOT EXISTS filial (
    grupo integer, empresa integer, codigo integer, ativoinativo integer NOT NULL DEFAULT 1, cnpj text, uf text, pais text, razaosocial text,
    PRIMARY KEY (grupo, empresa, codigo));

CREATE TABLE IF NOT EXISTS filial_configuracao (
    grupo integer, empresa integer, filial integer, ultimonsu text, ultimonsucte text, PRIMARY KEY (grupo, empresa, filial));

-- XML recebido (tipodocumento 12 NF-e, 6 CT-e), na fila da importação; o cancelamento fica em dtcancelamento e seguintes.
CREATE TABLE IF NOT EXISTS xmldocumentoeletronico (
    grupo integer, empresa integer, filial integer, sequencia bigint,
    dtinc timestamp NOT NULL, dtalt timestamp, tipodocumento integer NOT NULL, cnpjcpfcodigoemissor text, versaolayout text,
    chaveacesso text NOT NULL, conteudoxml text, tipoinclusao integer, operacao integer, geradodocumentoidee integer NOT NULL DEFAULT 2,
    cancelardocumentoidee integer NOT NULL DEFAULT 2, dtcancelamento timestamp, numeroprotocolocancelamento bigint, motivocancelamento text,
    emissaoterceiro integer NOT NULL DEFAULT 2, cnpjcpfcodigoseguradora text, nomeseguradora text, numeroapoliceseguradora text,
    protocoloaverbacaoseguradora text, tipoevento integer NOT NULL DEFAULT 0, -- 0 o documento; o tipo do evento no XML de um evento (AvaProc)
    PRIMARY KEY (grupo, empresa, filial, sequencia));
CREATE INDEX IF NOT EXISTS xmldocumentoeletronico_chaveacesso ON xmldocumentoeletronico (chaveacesso);

CREATE TABLE IF NOT EXISTS manutencao.xmldistribuicaodfe (
    cnpjcpf text, nsu text, nomeschema text, chaveacesso text, versaolayout text, tipoevento text, conteudoxml text,
    dtinc timestamp NOT NULL, PRIMARY KEY (cnpjcpf, nsu));

-- NF-e destinada à filial, a manifestar (dados do resumo resNFe).
CREATE TABLE IF NOT EXISTS manifestacaodestinatario (
    sequencia bigint PRIMARY KEY, grupo integer NOT NULL, empresa integer NOT NULL, filial integer NOT NULL, chaveacesso text NOT NULL,
    cnpjcpfemitente text, nomeemitente text, dtemissao timestamp, valortotal numeric(15,2), situacaonfe integer, tpamb integer,
    dtinc timestamp NOT NULL, unidade integer, efetuadordownloadxml integer NOT NULL DEFAULT 2, qtdtentativadownloadxml integer NOT NULL DEFAULT 0,
    situacaonotafiscalentrada integer NOT NULL DEFAULT 1, UNIQUE (grupo, empresa, filial, chaveacesso));

-- Inclui a manifestação do destinatário a partir do resumo da NF-e (resNFe) recebido pela filial; uma por chave de acesso.
CREATE OR REPLACE FUNCTION fnc_manifestacaodestinatario_incluir(pgrupo integer, pempresa integer, pfilial integer, pxml text, ptpamb integer)
RETURNS TABLE (erro boolean, mensagem text) AS $$
DECLARE
    vcampos text[];
BEGIN
    -- chNFe, CNPJ, CPF, xNome, dhEmi, vNF e cSitNFe do resumo
    SELECT array_agg((xpath('/*[local-name()="resNFe"]/*[local-name()="' || n || '"]/text()', x))[1]::text ORDER BY i)
      INTO vcampos
      FROM (SELECT regexp_replace(pxml, '^<\?xml[^>]*\?>', '')::xml) r(x),
           unnest(ARRAY['chNFe', 'CNPJ', 'CPF', 'xNome', 'dhEmi', 'vNF', 'cSitNFe']) WITH ORDINALITY c(n, i);
    IF vcampos[1] IS NULL THEN
        RETURN QUERY SELECT true, 'O xml não é um resumo de NF-e (resNFe com chNFe).'::text;
    ELSIF EXISTS (SELECT 1 FROM manifestacaodestinatario m
                   WHERE m.grupo = pgrupo AND m.empresa = pempresa AND m.filial = pfilial AND m.chaveacesso = vcampos[1]) THEN
        RETURN QUERY SELECT false, format('Manifestação da chave %s já incluída.', vcampos[1]);
    ELSE
        INSERT INTO manifestacaodestinatario (sequencia, grupo, empresa, filial, chaveacesso, cnpjcpfemitente, nomeemitente, dtemissao,
            valortotal, situacaonfe, tpamb, dtinc)
        VALUES (fnc_sequence('public.manifestacaodestinatario'), pgrupo, pempresa, pfilial, vcampos[1], coalesce(vcampos[2], vcampos[3]),
            vcampos[4], left(vcampos[5], 19)::timestamp, vcampos[6]::numeric, vcampos[7]::integer, ptpamb, now());
        RETURN QUERY SELECT false, format('Manifestação da chave %s incluída.', vcampos[1]);
    END IF;
EXCEPTION WHEN OTHERS THEN
    RETURN QUERY SELECT true, SQLERRM;
END;
$$ LANGUAGE plpgsql;
