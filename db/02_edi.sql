-- Importação de EDI (serviço AvaImportEdi): programações, log, arquivos processados, NOTFIS (notas de clientes)
-- e nota fiscal simples (combustível/CTF e pedágio) com os cadastros e as funções que o processamento usa.
SET client_min_messages = warning;


CREATE TABLE IF NOT EXISTS ediprogramacao (
    sequencia integer PRIMARY KEY,
    ativoinativo integer NOT NULL DEFAULT 1,
    tipoimportacao integer NOT NULL,            -- 1 NOTFIS, 3 combustível (CTF), 4 pedágio
    origemimportacao integer NOT NULL,          -- 1 pasta local, 2 FTP
    codigoedi integer NOT NULL DEFAULT 0,       -- layout da nota simples: 2000 ou 2010
    diretorioorigemimportacao text,             -- pasta de origem ou servidor FTP
    usuarioftpimportacao text,
    senhaftpimportacao text,
    portaftpimportacao integer NOT NULL DEFAULT 21,
    caminhopastaftp text,
    mascaraarquivo text,
    diretoriodestino text,
    diretoriobackup text,
    cnpjcpfcodigo text,
    grupo integer NOT NULL DEFAULT 0,
    empresa integer NOT NULL DEFAULT 0,
    filial integer NOT NULL DEFAULT 0,
    unidade integer NOT NULL DEFAULT 0,
    usuarioimportacao integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ediprogramacao_log (
    id bigserial PRIMARY KEY,
    sequencia integer NOT NULL,
    mensagem text,
    dtinc timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS ediprocessado (
    identificador text PRIMARY KEY,
    dtinc timestamp NOT NULL DEFAULT now()
);

-- NOTFIS: notas fiscais dos clientes antes e depois do processamento
CREATE TABLE IF NOT EXISTS pre_notafiscalcliente (
    id bigserial PRIMARY KEY,
    sequenciaprogramacao integer NOT NULL,
    identificador text,
    grupo integer NOT NULL, empresa integer NOT NULL, filial integer NOT NULL, unidade integer NOT NULL,
    cnpjremetente text, cnpjdestinatario text, razaodestinatario text, cidadedestinatario text, ufdestinatario text,
    serie text, numero integer NOT NULL, dtemissao date NOT NULL,
    volumes numeric(15,2), peso numeric(15,2), valortotal numeric(15,2),
    status integer NOT NULL DEFAULT 1,          -- 1 pendente, 2 processada, 3 erro
    mensagem text,
    dtinc timestamp NOT NULL DEFAULT now()
);

CREATE TABLE IF NOT EXISTS notafiscalcliente (
    grupo integer NOT NULL, empresa integer NOT NULL,
    cnpjremetente text NOT NULL, serie text NOT NULL, numero integer NOT NULL,
    filial integer, unidade integer, cnpjdestinatario text, dtemissao date,
    volumes numeric(15,2), peso numeric(15,2), valortotal numeric(15,2), idprenota bigint,
    PRIMARY KEY (grupo, empresa, cnpjremetente, serie, numero)
);

-- cadastros usados pela nota fiscal simples
CREATE TABLE IF NOT EXISTS cadastro (cnpjcpfcodigo text PRIMARY KEY, razaosocial text, cidade text, uf text, codigointegracao text,
    codigosistemaexterno text,
    -- e-mail dos documentos (AvaProc); cópia do XML/PDF ao cliente (1 sim, 2 não); e-mails na AvaExportação bloqueados para envio automático (1)
    email text, enviarxmlcliente integer, enviarpdfcliente integer, desabilitarenvioautomaticoavaexportacao integer);
CREATE TABLE IF NOT EXISTS unidade_parametro (
    grupo integer, empresa integer, filial integer, unidade integer, tipodocumento integer,
    condicaopagamento integer, diferenciadornumeropadrao integer,
    encerrarsetiveranterioremaberto integer NOT NULL DEFAULT 2,
    -- documento eletrônico (AvaProc): ambiente (1 homologação, 2 produção); envio do XML/PDF após a autorização (0 não, 1 homologação,
    -- 2 produção, 3 ambos), também para a CC-e; PDF em e-mail à parte, PDF do MDF-e junto (1 sim, 2 não); tipo do e-mail (1 texto, 2 HTML)
    emitirdocumentoeletronico integer NOT NULL DEFAULT 0, emitirdocumentoeletronicocce integer, enviarxmlaposautorizacao integer,
    enviarxmlaposautorizacaocce integer, enviarpdfaposautorizacao integer, enviarpdfaposautorizacaocce integer,
    enviarpdfseparadamente integer NOT NULL DEFAULT 2, enviarpdfmdfe integer NOT NULL DEFAULT 2, tipoemailenvio integer NOT NULL DEFAULT 2,
    PRIMARY KEY (grupo, empresa, filial, unidade, tipodocumento));
CREATE TABLE IF NOT EXISTS empresa_parametro (
    grupo integer, empresa integer, tipodocumento integer,
    buscarmotorista integer NOT NULL DEFAULT 1, utilizarcentrocustoedictf integer NOT NULL DEFAULT 1,
    valorutilizaredictf integer NOT NULL DEFAULT 1, reduzido1 integer,
    PRIMARY KEY (grupo, empresa, tipodocumento));
CREATE TABLE IF NOT EXISTS empresa_configuracao (
    grupo integer, empresa integer, checarduplicidadenotafiscalentrada integer NOT NULL DEFAULT 1,
    chaveacessowebservicedocumentoeletronico text, prazocteaguardandoprocessarchaveacesso integer NOT NULL DEFAULT 0,
    importacaoxmlsefaz integer NOT NULL DEFAULT 1, numeroserialcertificadodigital text, emailretornodocumentoeletronico text,
    PRIMARY KEY (grupo, empresa));
CREATE TABLE IF NOT EXISTS cadastro_vinculo_parametro (
    grupo integer, empresa integer, cnpjcpfcodigo text, tipovinculo integer, diasvencimento integer NOT NULL DEFAULT 0,
    PRIMARY KEY (grupo, empresa, cnpjcpfcodigo, tipovinculo));
CREATE TABLE IF NOT EXISTS cadastro_vinculo_parametrotipodocumento (
    grupo integer, empresa integer, cnpjcpfcodigo text, tipovinculo integer, tipodocumento integer,
    formapagamento1 integer, produtopadraoimportacaopedagio text, grupoprodutopadraoimportacaopedagio integer,
    subgrupoprodutopadraoimportacaopedagio integer, baseparaimportacaopedagio integer, reduzidoimportacaopedagio integer,
    centrocustoimportacaopedagio integer,
    PRIMARY KEY (grupo, empresa, cnpjcpfcodigo, tipovinculo, tipodocumento));
CREATE TABLE IF NOT EXISTS veiculo (
    placa text PRIMARY KEY, tipoveiculo integer, empresalocado integer, filiallocado integer, unidadelocado integer,
    tipofrota integer, proprietario text, filial integer, centrocusto integer, mediaconsumofabrica numeric(15,4),
    hodometro integer);
CREATE TABLE IF NOT EXISTS tipoveiculo_centrocusto (
    tipoveiculo integer, empresalocado integer, filiallocado integer, unidadelocado integer, centrocusto integer,
    PRIMARY KEY (tipoveiculo, empresalocado, filiallocado, unidadelocado));
CREATE TABLE IF NOT EXISTS veiculo_motorista (grupo integer, empresa integer, veiculo text, motorista text, PRIMARY KEY (grupo, empresa, veiculo));
CREATE TABLE IF NOT EXISTS manifesto (
    grupo integer, empresa integer, sequencia integer, veiculo text, carreta text, motorista text, dtemissao timestamp,
    filial integer, unidade integer, diferenciadornumero integer, serie integer, numero integer, dtcancelamento timestamp,
    numerosequencia bigint,
    filialafretamento integer, unidadeafretamento integer, diferenciadornumeroafretamento integer, numeroafretamento integer,
    trajeto integer, codigoadministradorapef integer, codigousuario integer,
    PRIMARY KEY (grupo, empresa, sequencia));
CREATE TABLE IF NOT EXISTS veiculo_pneu (veiculo text, posicao text, kmrodado integer NOT NULL DEFAULT 0, PRIMARY KEY (veiculo, posicao));
CREATE TABLE IF NOT EXISTS bombacombustivel (bombacombustivel integer PRIMARY KEY, encerrante numeric(15,3) NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS produto (grupo integer, empresa integer, codigo text, descricao text, tipocombustivel integer NOT NULL DEFAULT 0,
    PRIMARY KEY (grupo, empresa, codigo));
CREATE TABLE IF NOT EXISTS produto_clifor_fornecedor (grupo integer, empresa integer, cnpjcpfcodigo text, produtoorigem text, produto text,
    PRIMARY KEY (grupo, empresa, cnpjcpfcodigo, produtoorigem));
CREATE TABLE IF NOT EXISTS produto_agrupamento (grupo integer, empresa integer, produto text, grupoproduto integer, subgrupoproduto integer,
    reduzido integer, centrocusto integer, basepara integer, PRIMARY KEY (grupo, empresa, produto));
CREATE TABLE IF NOT EXISTS planoconta_habilitado_centrocusto (grupo integer, empresa integer, reduzido integer, centrocusto integer,
    PRIMARY KEY (grupo, empresa, reduzido, centrocusto));
CREATE TABLE IF NOT EXISTS moeda_cambio (moeda integer, data date, valor numeric(15,6) NOT NULL, PRIMARY KEY (moeda, data));
CREATE TABLE IF NOT EXISTS notafiscalentrada (id bigserial PRIMARY KEY, grupo integer, empresa integer, fornecedor text, numero integer, dtemissao date,
    filial integer, unidade integer, serie integer, chaveacesso text, codigousuario integer);
CREATE TABLE IF NOT EXISTS bloqueiocontabilidade (grupo integer, empresa integer, dtbloqueio date, PRIMARY KEY (grupo, empresa));
CREATE TABLE IF NOT EXISTS bloqueiocontabilidade_usuario (grupo integer, empresa integer, usuario integer, PRIMARY KEY (grupo, empresa, usuario));
CREATE TABLE IF NOT EXISTS contapagar (
    id bigserial PRIMARY KEY, grupo integer, empresa integer, filial integer, unidade integer, diferenciadorsequencia integer,
    sequencia integer, fornecedor text, numero integer, dtemissao date, dtvencimento date, valor numeric(15,2),
    formapagamento integer, reduzido integer);

-- nota fiscal simples: pré-nota importada, itens, erros; nota e itens processados
CREATE SEQUENCE IF NOT EXISTS pre_notafiscalsimples_seq;
CREATE TABLE IF NOT EXISTS pre_notafiscalsimples (
    id bigint PRIMARY KEY,
    grupo integer NOT NULL, empresa integer NOT NULL, filial integer NOT NULL, unidade integer NOT NULL,
    fornecedor text, numero integer, dtemissao timestamp NOT NULL, veiculo text, hodometro integer,
    condicaopagamento integer, diferenciadorsequencia integer, formapagamento integer, motorista text,
    tipofrota integer, empresalocado integer, filiallocado integer, unidadelocado integer, filialproprietaria integer,
    cnpjcpfcodigoveiculo text, dtinc timestamp NOT NULL, dtentrada timestamp NOT NULL,
    tipodocumento integer NOT NULL, codigousuario integer NOT NULL, usuarioemissor integer NOT NULL,
    semaforo integer NOT NULL DEFAULT 0, moedautilizada integer NOT NULL DEFAULT 1,
    status integer NOT NULL DEFAULT 1,          -- 1 pendente, 2 processada, 3 com erro / não processada
    valorapagar numeric(15,2), valortotal numeric(15,2), valordesconto numeric(15,2), valorunitario numeric(15,4),
    quantidadetotalcombustivel numeric(15,3) NOT NULL DEFAULT 0, complementodescricaoproduto text, tipocombustivel integer,
    fnc_processa timestamp);
CREATE TABLE IF NOT EXISTS pre_notafiscalsimples_item (
    idnota bigint, sequenciaitem integer,
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadorsequencia integer, dtinc timestamp,
    produto text, grupoproduto integer, subgrupoproduto integer, basepara integer, reduzido integer, centrocusto integer,
    complementodescricaoproduto text, quantidade numeric(15,3) NOT NULL DEFAULT 0, valorunitario numeric(15,4),
    valortotal numeric(15,2), valordesconto numeric(15,2) NOT NULL DEFAULT 0, tipocombustivel integer, bombacombustivel integer,
    PRIMARY KEY (idnota, sequenciaitem));
CREATE TABLE IF NOT EXISTS pre_notafiscalsimples_erro (
    id bigserial PRIMARY KEY, idnota bigint NOT NULL, mensagem text, tipo integer, tiporegra integer, dtinc timestamp NOT NULL DEFAULT now());
CREATE TABLE IF NOT EXISTS notafiscalsimples (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadorsequencia integer, sequencia integer,
    idprenota bigint, tipodocumento integer, fornecedor text, numero integer, dtemissao timestamp, dtentrada timestamp,
    veiculo text, motorista text, hodometro integer, marcador integer, condicaopagamento integer, formapagamento integer,
    valortotal numeric(15,2), valorapagar numeric(15,2), quantidadetotalcombustivel numeric(15,3),
    kmrodado integer, mediaconsumo numeric(15,4), custokm numeric(15,4),
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadorsequencia, sequencia));
CREATE TABLE IF NOT EXISTS notafiscalsimples_item (
    grupo integer, empresa integer, filial integer, unidade integer, diferenciadorsequencia integer, sequencia integer, sequenciaitem integer,
    produto text, grupoproduto integer, subgrupoproduto integer, basepara integer, reduzido integer, centrocusto integer,
    complementodescricaoproduto text, quantidade numeric(15,3), valorunitario numeric(15,4), valortotal numeric(15,2),
    valordesconto numeric(15,2), tipocombustivel integer, bombacombustivel integer,
    PRIMARY KEY (grupo, empresa, filial, unidade, diferenciadorsequencia, sequencia, sequenciaitem));

-- NOTFIS: a nota do cliente pendente vira notafiscalcliente (2); nota já existente fica com erro (3)
CREATE OR REPLACE FUNCTION fnc_processa_notafiscalcliente(pid bigint) RETURNS integer AS $$
DECLARE
    p pre_notafiscalcliente%ROWTYPE;
BEGIN
    SELECT * INTO p FROM pre_notafiscalcliente WHERE id = pid AND status = 1;
    IF NOT FOUND THEN RETURN NULL; END IF;
    IF EXISTS (SELECT 1 FROM notafiscalcliente WHERE grupo = p.grupo AND empresa = p.empresa AND cnpjremetente = p.cnpjremetente
               AND serie = p.serie AND numero = p.numero) THEN
        UPDATE pre_notafiscalcliente SET status = 3, mensagem = 'Nota fiscal já cadastrada' WHERE id = pid;
        RETURN 3;
    END IF;
    INSERT INTO cadastro (cnpjcpfcodigo, razaosocial, cidade, uf)
    SELECT p.cnpjdestinatario, p.razaodestinatario, p.cidadedestinatario, p.ufdestinatario WHERE p.cnpjdestinatario IS NOT NULL ON CONFLICT DO NOTHING;
    INSERT INTO notafiscalcliente (grupo, empresa, cnpjremetente, serie, numero, filial, unidade, cnpjdestinatario, dtemissao, volumes, peso, valortotal, idprenota)
    VALUES (p.grupo, p.empresa, p.cnpjremetente, p.serie, p.numero, p.filial, p.unidade, p.cnpjdestinatario, p.dtemissao, p.volumes, p.peso, p.valortotal, p.id);
    UPDATE pre_notafiscalcliente SET status = 2, mensagem = NULL WHERE id = pid;
    RETURN 2;
END $$ LANGUAGE plpgsql;

-- Nota fiscal simples: a pré-nota pendente vira notafiscalsimples + itens (2); faltando veículo ou parâmetros, erro (3)
CREATE OR REPLACE FUNCTION fnc_processanotasimples(pid bigint, pcnpjcpfcodigo text) RETURNS integer AS $$
DECLARE
    p pre_notafiscalsimples%ROWTYPE;
    vdif integer;
    vseq integer;
    verro text;
BEGIN
    SELECT * INTO p FROM pre_notafiscalsimples WHERE id = pid AND status = 1 FOR UPDATE;
    IF NOT FOUND THEN RETURN NULL; END IF;
    DELETE FROM pre_notafiscalsimples_erro WHERE idnota = pid;
    SELECT diferenciadornumeropadrao INTO vdif FROM unidade_parametro
     WHERE grupo = p.grupo AND empresa = p.empresa AND filial = p.filial AND unidade = p.unidade AND tipodocumento = p.tipodocumento;
    IF NOT EXISTS (SELECT 1 FROM veiculo WHERE placa = p.veiculo) THEN
        verro := 'Veículo não cadastrado. ';
    ELSIF vdif IS NULL THEN
        verro := 'Parâmetros da unidade não definidos. ';
    ELSIF NOT EXISTS (SELECT 1 FROM pre_notafiscalsimples_item WHERE idnota = pid) THEN
        verro := 'Pré-nota sem itens. ';
    END IF;
    IF verro IS NOT NULL THEN
        INSERT INTO pre_notafiscalsimples_erro (idnota, mensagem, tipo, tiporegra) VALUES (pid, verro, 1, 99);
        UPDATE pre_notafiscalsimples SET status = 3 WHERE id = pid;
        RETURN 3;
    END IF;
    SELECT coalesce(max(sequencia), 0) + 1 INTO vseq FROM notafiscalsimples
     WHERE grupo = p.grupo AND empresa = p.empresa AND filial = p.filial AND unidade = p.unidade AND diferenciadorsequencia = vdif;
    INSERT INTO notafiscalsimples (grupo, empresa, filial, unidade, diferenciadorsequencia, sequencia, idprenota, tipodocumento,
        fornecedor, numero, dtemissao, dtentrada, veiculo, motorista, hodometro, marcador, condicaopagamento, formapagamento,
        valortotal, valorapagar, quantidadetotalcombustivel)
    VALUES (p.grupo, p.empresa, p.filial, p.unidade, vdif, vseq, p.id, p.tipodocumento, coalesce(p.fornecedor, pcnpjcpfcodigo),
        p.numero, p.dtemissao, p.dtentrada, p.veiculo, p.motorista, p.hodometro, p.hodometro, p.condicaopagamento, p.formapagamento,
        p.valortotal, p.valorapagar, p.quantidadetotalcombustivel);
    INSERT INTO notafiscalsimples_item (grupo, empresa, filial, unidade, diferenciadorsequencia, sequencia, sequenciaitem, produto,
        grupoproduto, subgrupoproduto, basepara, reduzido, centrocusto, complementodescricaoproduto, quantidade, valorunitario,
        valortotal, valordesconto, tipocombustivel, bombacombustivel)
    SELECT p.grupo, p.empresa, p.filial, p.unidade, vdif, vseq, i.sequenciaitem, i.produto, i.grupoproduto, i.subgrupoproduto,
        i.basepara, i.reduzido, i.centrocusto, i.complementodescricaoproduto, i.quantidade, i.valorunitario, i.valortotal,
        i.valordesconto, i.tipocombustivel, i.bombacombustivel
      FROM pre_notafiscalsimples_item i WHERE i.idnota = pid;
    UPDATE veiculo SET hodometro = greatest(coalesce(hodometro, 0), p.hodometro) WHERE placa = p.veiculo AND p.hodometro IS NOT NULL;
    UPDATE pre_notafiscalsimples SET status = 2, fnc_processa = now() WHERE id = pid;
    RETURN 2;
END $$ LANGUAGE plpgsql;

-- Bloqueio contábil da data da nota: acessoespecial 'S' quando não há bloqueio ou o usuário pode ignorá-lo; mensagem quando há bloqueio
CREATE OR REPLACE FUNCTION fnc_verifica_bloqueio_contabilidade(pgrupo integer, pempresa integer, pdata timestamp, pusuario integer)
RETURNS TABLE (acessoespecial text, mensagem text) AS $$
    SELECT CASE WHEN b.grupo IS NULL OR EXISTS (SELECT 1 FROM bloqueiocontabilidade_usuario u WHERE u.grupo = b.grupo AND u.empresa = b.empresa AND u.usuario = pusuario)
                THEN 'S' ELSE 'N' END,
           'Período contábil bloqueado até ' || to_char(b.dtbloqueio, 'DD/MM/YYYY')
      FROM (SELECT pgrupo AS grupo, pempresa AS empresa) c
      LEFT JOIN bloqueiocontabilidade b ON b.grupo = c.grupo AND b.empresa = c.empresa AND b.dtbloqueio >= pdata::date
$$ LANGUAGE sql;

-- Cavalo (veículo trator) da última viagem em que a placa rodou até a data
CREATE OR REPLACE FUNCTION fnc_busca_cavalo(pgrupo integer, pempresa integer, pplaca text, pdata timestamp) RETURNS text AS $$
    SELECT veiculo FROM manifesto WHERE grupo = pgrupo AND empresa = pempresa AND (veiculo = pplaca OR carreta = pplaca) AND dtemissao <= pdata
     ORDER BY dtemissao DESC LIMIT 1
$$ LANGUAGE sql;

-- Marcador (hodômetro) informado e o último marcador registrado do veículo antes da data
CREATE OR REPLACE FUNCTION fnc_busca_marcador_veiculo(pplaca text, pdata timestamp, pmarcador integer)
RETURNS TABLE (marcador integer, marcadoranterior integer) AS $$
    SELECT pmarcador, (SELECT n.marcador FROM notafiscalsimples n WHERE n.veiculo = pplaca AND n.dtemissao <= pdata AND n.marcador IS NOT NULL
                        ORDER BY n.dtemissao DESC, n.marcador DESC LIMIT 1)
$$ LANGUAGE sql;

-- Consumo do abastecimento interno: km rodado desde o último marcador, média (km/l) e diferença para a média de fábrica
CREATE OR REPLACE FUNCTION fnc_calcula_notafiscalsimplesinterna(pplaca text, pdata timestamp, pmarcador integer, pquantidade numeric, pmediafabrica numeric)
RETURNS TABLE (kmrodado integer, mediaconsumo numeric, diferencamedia numeric) AS $$
    SELECT k.km, round(k.km / nullif(pquantidade, 0), 4), round(k.km / nullif(pquantidade, 0) - pmediafabrica, 4)
      FROM (SELECT pmarcador - m.marcadoranterior AS km FROM fnc_busca_marcador_veiculo(pplaca, pdata, pmarcador) m) k
$$ LANGUAGE sql;

-- Consumo do abastecimento externo (posto): km rodado, média (km/l) e custo por km
CREATE OR REPLACE FUNCTION fnc_calcula_notafiscalsimplesexterna(pplaca text, pdata timestamp, pmarcador integer, pquantidade numeric, pvalor numeric)
RETURNS TABLE (kmrodado integer, mediaconsumo numeric, custokm numeric) AS $$
    SELECT k.km, round(k.km / nullif(pquantidade, 0), 4), round(pvalor / nullif(k.km, 0), 4)
      FROM (SELECT pmarcador - m.marcadoranterior AS km FROM fnc_busca_marcador_veiculo(pplaca, pdata, pmarcador) m) k
$$ LANGUAGE sql;

-- Km informado menor que o maior já registrado do veículo: mensagem de bloqueio
CREATE OR REPLACE FUNCTION fnc_bloqueia_km_maior(pplaca text, pmarcador integer) RETURNS TABLE (mensagem text) AS $$
    SELECT CASE WHEN pmarcador < v.hodometro THEN 'Km informado ' || pmarcador || ' menor que o maior já registrado ' || v.hodometro END
      FROM (SELECT 1) x LEFT JOIN veiculo v ON v.placa = pplaca
$$ LANGUAGE sql;

-- Soma o km rodado aos pneus do veículo
CREATE OR REPLACE FUNCTION fnc_atualiza_movimento_pneu(pplaca text, pkmrodado integer) RETURNS void AS $$
    UPDATE veiculo_pneu SET kmrodado = kmrodado + pkmrodado WHERE veiculo = pplaca AND pkmrodado > 0
$$ LANGUAGE sql;

-- Soma a quantidade abastecida ao encerrante da bomba
CREATE OR REPLACE FUNCTION fnc_verifica_marcacao_bomba(pbomba integer, pquantidade numeric) RETURNS void AS $$
    UPDATE bombacombustivel SET encerrante = encerrante + pquantidade WHERE bombacombustivel = pbomba
$$ LANGUAGE sql;
