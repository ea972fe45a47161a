-- Exportação de documento, pré-exportação e e-mail de ocorrência (MelbeLixSvc3): as tabelas que estas rotinas leem e que
-- 30_exportacaoarquivo.sql não cria.

-- Posições dos veículos recebidas da rastreadora (a última vai no e-mail de ocorrência, {? POSICAOVEICULO}).
CREATE TABLE IF NOT EXISTS public.veiculo_posicao (
    sequencia bigserial PRIMARY KEY, placa text NOT NULL, dtposicao timestamp NOT NULL, latitude numeric(10,6),
    longitude numeric(10,6), localizacao text
);
