-- Distribuição de XML (serviço Ava_XMLDISTRIBUICAOService, código 8): a fila dos XML a gravar em pasta e a enviar por FTP e
-- dos PDF a copiar, as solicitações de download do SAC com os seus documentos e falhas, os itens do armazenamento a sincronizar
-- pelo servidor de impressão e os documentos que só este serviço lê (afretamento, fatura).
SET client_min_messages = warning;

-- Fila: tipo 1 emissão, 2 cancelamento (o XML do evento sequenciaevento); situacao e situacaopdf 1 pendente, 2 sucesso, 3 erro,
-- 4 forçado; cada envio (pasta, FTP) 1 pendente, 2 em processamento (o serviço o põe pendente ou desabilitado conforme os seus
-- parâmetros), 3 enviado, 4 erro, 5 desabilitado. O documento é o da chave (filial, unidade, diferenciador, série e número) ou,
-- sem eles, o do lote (uf, numerolote); pastadestino substitui XMLDistribuicao_Caminho.
CREATE TABLE IF NOT EXISTS manutencao.filaxmldistribuicao (
    sequencia bigserial PRIMARY KEY, tipodocumento integer NOT NULL, tipo integer NOT NULL DEFAULT 1, grupo integer NOT NULL,
    empresa integer NOT NULL, filial integer, unidade integer, diferenciadornumero integer, serie integer, numero integer,
    cnpjcpfcodigoemissor text, chaveacesso text, uf text, numerolote bigint, sequenciaevento bigint, pastadestino text,
    situacao integer NOT NULL DEFAULT 1, situacaoenviodiretorio integer NOT NULL DEFAULT 2, situacaoenvioftp integer NOT NULL DEFAULT 2,
    situacaopdf integer NOT NULL DEFAULT 1, mensagemretorno text, dtinc timestamp NOT NULL DEFAULT now());

-- Download do SAC: a solicitação (excluída ao expirar, com os seus documentos e falhas), os documentos (situação de cada arquivo:
-- 1 pendente, 2 processado, 3 erro, 4 forçado = não se aplica) e as falhas (lido 1 sim, 2 não).
CREATE TABLE IF NOT EXISTS manutencao.sac_solicitacaodownload (
    id bigserial PRIMARY KEY, dtexpira timestamp NOT NULL, dtinc timestamp NOT NULL DEFAULT now());
CREATE TABLE IF NOT EXISTS manutencao.sac_solicitacaodownloaddocumento (
    id bigserial PRIMARY KEY, idsolicitacao bigint NOT NULL REFERENCES manutencao.sac_solicitacaodownload ON DELETE CASCADE,
    tipodocumento integer NOT NULL, grupo integer NOT NULL, empresa integer NOT NULL, filial integer NOT NULL, unidade integer NOT NULL,
    diferenciadornumero integer, serie integer, numero integer, chaveacesso text,
    situacaoxml integer NOT NULL DEFAULT 1, situacaoxmlcancelamento integer NOT NULL DEFAULT 1, situacaopdf integer NOT NULL DEFAULT 1,
    situacaofatura integer NOT NULL DEFAULT 1, nomearquivoxml text, conteudoarquivoxml text, nomearquivoxmlcancelamento text,
    conteudoarquivoxmlcancelamento text, nomearquivopdfdocumento text, conteudoarquivopdfdocumento bytea, nomearquivopdffatura text,
    conteudoarquivopdffatura bytea, filialfatura integer, unidadefatura integer, diferenciadornumerofatura integer, sequenciafatura integer,
    numerofatura integer);
CREATE TABLE IF NOT EXISTS manutencao.sac_solicitacaodownloadlog (
    id bigint PRIMARY KEY, idsolicitacaodownload bigint NOT NULL REFERENCES manutencao.sac_solicitacaodownload ON DELETE CASCADE,
    idsolicitacaodownloaddoc bigint REFERENCES manutencao.sac_solicitacaodownloaddocumento ON DELETE CASCADE, tipolog integer,
    mensagem text, lido integer NOT NULL DEFAULT 2, dtinc timestamp NOT NULL DEFAULT now());

-- Itens do armazenamento a sincronizar (situacao 1 pendente, 2 sincronizado pelo servidor de impressão em dtsincronizacao).
CREATE TABLE IF NOT EXISTS armazenamentosincronizacao (
    id bigserial PRIMARY KEY, situacao integer NOT NULL DEFAULT 1, dtinc timestamp NOT NULL DEFAULT now(), dtsincronizacao timestamp);

-- afretamento (usuarioemissor) está em 20_gerardocumentoautomatico.sql.

-- Fatura (composicao 1 rascunho, sem PDF).
-- fatura está em 20_gerardocumentoautomatico.sql.
