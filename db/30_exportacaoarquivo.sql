-- Exportação de arquivos (MelbeLixSvc3): a fila arquivo.exportacaoarquivo e os seus arquivos, o que os envios leem
-- (unidade e a sua conta de e-mail, logotipo da empresa) e as tabelas das exportações de documento, pré-exportações e
-- e-mails de ocorrência que geram registros na fila.
CREATE SCHEMA IF NOT EXISTS arquivo;

-- Fila de exportação de arquivos: cada registro é entregue pelo seu tipoenvio (e-mail, diretório, FTP, SFTP, web service).
CREATE TABLE IF NOT EXISTS arquivo.exportacaoarquivo (
    id bigint NOT NULL, grupo integer, empresa integer, filial integer, unidade integer, tipodocumento integer,
    diferenciadornumero integer, serie integer, numerosequencia bigint, cnpjcpfcodigo text, dtemissao timestamp,
    descricao text, usuarioinclusao integer, tipoenvio integer NOT NULL DEFAULT 0, situacao integer NOT NULL DEFAULT 0,
    bloqueado integer NOT NULL DEFAULT 0, envioarquivook integer NOT NULL DEFAULT 0, registropai integer,
    idexportacaoarquivopai bigint, numerotentativaenvio integer, dtinc timestamp NOT NULL DEFAULT now(),
    dtalt timestamp, dtenvio timestamp, emaildestinatario text, emailfinalidadeenvio integer, emailcopia text, emailcopiaoculta text,
    emailretorno text, emailassunto text, emailconteudo text, emailtipo integer NOT NULL DEFAULT 0,
    emailenviaurlanexo integer, obrigatorioanexoemail integer, emailidmensagem text, diretorioexportacao text,
    ftpservidor text, ftpporta integer, ftpusuario text, ftpsenha text, ftpcaminhopasta text, ftptipoconexao integer,
    wsurlenvio text, wsresourseenvio text, wsmetodoenvio integer, wstipoautenticacao integer, wsusuario text,
    wssenha text, wsidarquivobinariocertificado bigint, wssenhacertificado text, wscodigoidentificadorcertificado text,
    wstipoconteudo integer, wstipoconteudoretorno integer, wstipoclient integer, PRIMARY KEY (id)
);

-- Arquivo de um registro da fila: no próprio registro (tipoarmazenamento 2) ou em arquivobinario (1).
CREATE TABLE IF NOT EXISTS arquivo.exportacaoarquivo_arquivobinario (
    id bigserial PRIMARY KEY, idexportacaoarquivo bigint NOT NULL DEFAULT 0, tipoarquivo integer NOT NULL DEFAULT 0,
    situacao integer NOT NULL DEFAULT 0, tipoarmazenamento integer NOT NULL DEFAULT 0, idarquivobinario bigint,
    nomearquivo text, extensao text, tamanho integer, conteudoarquivo bytea, dtinc timestamp NOT NULL DEFAULT now()
);

-- Parâmetro enviado com o arquivo ao web service.
CREATE TABLE IF NOT EXISTS arquivo.exportacaoarquivo_parametro (
    id bigserial PRIMARY KEY, idexportacaoarquivo bigint NOT NULL DEFAULT 0, nome text, valor text, tipo integer
);

-- Mensagem do envio de um registro da fila.
CREATE TABLE IF NOT EXISTS arquivo.exportacaoarquivo_log (
    id bigserial PRIMARY KEY, idexportacaoarquivo bigint NOT NULL DEFAULT 0, mensagem text,
    dtinc timestamp NOT NULL DEFAULT now()
);

-- Arquivo armazenado no banco; a cópia do PDF de um documento (AvaProc) leva a chave do documento e o tipoarquivo (1 XML, 2 PDF da NFS-e física).
CREATE TABLE IF NOT EXISTS public.arquivobinario (
    id bigint NOT NULL, nomearquivo text, extensao text, tamanho integer, conteudoarquivo bytea,
    dtinc timestamp NOT NULL DEFAULT now(), tipodocumento integer, grupo integer, empresa integer, filial integer, unidade integer,
    diferenciadornumero integer, serie integer, numerosequencia bigint, cnpjcpfcodigoemissor text, dtemissao timestamp, tipoarquivo integer,
    PRIMARY KEY (id)
);

-- Unidade, com a conta de e-mail (SMTP) de onde saem os e-mails.
CREATE TABLE IF NOT EXISTS public.unidade (
    grupo integer NOT NULL, empresa integer NOT NULL, filial integer NOT NULL, codigo integer NOT NULL, email text,
    nomecontaemail text, senhacontaemail text, servidorsmtp text, servidorsmtpporta integer, autenticacaossl integer,
    autenticacaosmtp integer, PRIMARY KEY (grupo, empresa, filial, codigo)
);

-- Protocolos SSL (valores de SslProtocols) habilitados para o SMTP da unidade.
CREATE TABLE IF NOT EXISTS public.unidade_sslprotocols (
    grupo integer NOT NULL, empresa integer NOT NULL, filial integer NOT NULL, unidade integer NOT NULL,
    idsslprotocols integer NOT NULL, PRIMARY KEY (grupo, empresa, filial, unidade, idsslprotocols)
);

-- Logotipo da empresa (vai no e-mail).
CREATE TABLE IF NOT EXISTS public.blob_empresa (
    grupo integer NOT NULL, codigo integer NOT NULL, arquivo bytea, PRIMARY KEY (grupo, codigo)
);

-- Parâmetro do relatório num horário de exportação de documento.
CREATE TABLE IF NOT EXISTS public.exportacaodocumento_horario_parametro (
    id bigserial PRIMARY KEY, idexportacaodocumentohorario bigint NOT NULL DEFAULT 0, nomeparametro text,
    valorparametro text, tipoparametro integer, tipodata integer, quantidadedias integer, mascaradata text
);

-- Parâmetro enviado ao web service de um destino de exportação de documento.
CREATE TABLE IF NOT EXISTS public.exportacaodocumento_destino_parametro (
    id bigserial PRIMARY KEY, idexportacaodocumentodestino bigint NOT NULL DEFAULT 0, nomeparametro text,
    valorparametro text, tipoparametro integer, tipodata integer, quantidadedias integer, mascaradata text,
    tipoparametroenvio integer
);

-- Situação da execução de um horário de exportação de documento para um destino.
CREATE TABLE IF NOT EXISTS public.exportacaodocumento_destino_horario_status (
    id bigint NOT NULL, idexportacaodocumentodestino bigint NOT NULL DEFAULT 0,
    idexportacaodocumentohorario bigint NOT NULL DEFAULT 0, idexportacaoarquivo bigint, dthoraexecucao timestamp,
    dthoraexecucaoregeracao timestamp, nomearquivo text, idrelatorio bigint, idrelatorioupload bigint, urllatromi text,
    grupoloteexportacaoedi integer, empresaloteexportacaoedi integer, idloteexportacaoedi bigint,
    situacaoarquivo integer NOT NULL DEFAULT 0, regerar integer NOT NULL DEFAULT 0,
    visualizado integer NOT NULL DEFAULT 0, mensagemerro text, dtinc timestamp, dtalt timestamp, PRIMARY KEY (id)
);

-- Valor de parâmetro usado numa execução de exportação de documento.
CREATE TABLE IF NOT EXISTS public.exportacaodocumento_destino_horario_status_parametro (
    id bigserial PRIMARY KEY, idexportdocdesthorstat bigint NOT NULL DEFAULT 0, nome text, valor text
);

-- Lote de geração de EDI.
CREATE TABLE IF NOT EXISTS public.loteexportacaoedi (
    grupo integer NOT NULL, empresa integer NOT NULL, sequencia bigint NOT NULL, filial integer NOT NULL DEFAULT 0,
    unidade integer NOT NULL DEFAULT 0, usuarioinclusao integer NOT NULL DEFAULT 0, nomearquivo text,
    origem integer NOT NULL DEFAULT 0, tipoarquivo integer, tipogeracao integer NOT NULL DEFAULT 0,
    situacao integer NOT NULL DEFAULT 0, dtinc timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY (grupo, empresa, sequencia)
);

-- Relatório (RPT).
CREATE TABLE IF NOT EXISTS public.relatorio (
    id bigint NOT NULL, nomerelatorio text, PRIMARY KEY (id)
);

-- Arquivo RPT de um relatório.
CREATE TABLE IF NOT EXISTS public.relatorio_upload (
    id bigint NOT NULL, idrelatorio bigint, conteudoarquivo bytea, PRIMARY KEY (id)
);

-- Pré-exportação: conjunto de documentos a gerar e exportar juntos.
CREATE TABLE IF NOT EXISTS public.preexportacaoarquivo (
    id bigint NOT NULL, grupo integer NOT NULL DEFAULT 0, empresa integer NOT NULL DEFAULT 0,
    filial integer NOT NULL DEFAULT 0, unidade integer NOT NULL DEFAULT 0, tipodocumento integer,
    diferenciadornumero integer, serie integer, numerosequencia bigint, cnpjcpfcodigo text, dtemissao timestamp,
    usuarioinclusao integer, descricao text, tipoenvio integer NOT NULL DEFAULT 0, situacao integer NOT NULL DEFAULT 0,
    idexportacaoarquivo bigint, agruparpdf integer, compactar integer, identificadordownload text,
    emaildestinatario text, emailretorno text, emailassunto text, emailconteudo text, emailcopia text,
    emailcopiaoculta text, enviarurl integer, diretorioexportacao text, ftpservidor text, ftpporta integer,
    ftpusuario text, ftpsenha text, ftpcaminhopasta text, ftptipoconexao integer,
    dtinc timestamp NOT NULL DEFAULT now(), dtalt timestamp, PRIMARY KEY (id)
);

-- Documento de uma pré-exportação.
CREATE TABLE IF NOT EXISTS public.preexportacaoarquivo_composicao (
    id bigint NOT NULL, idpreexportacaoarquivo bigint NOT NULL DEFAULT 0, situacao integer NOT NULL DEFAULT 0,
    mensagem text, tipoarmazenamento integer NOT NULL DEFAULT 0, grupo integer, empresa integer, filial integer,
    unidade integer, tipodocumento integer, diferenciadornumero integer, serie integer, numerosequencia bigint,
    chaveacesso text, emissaoeletronica integer, tipodocumentogerar integer, idrelatorio bigint,
    idrelatorio_upload bigint, parametro text, idarquivobinariopdf bigint, idarquivobinariotext bigint,
    idarquivobinarioxml bigint, PRIMARY KEY (id)
);

-- Arquivo gerado de um documento da pré-exportação (armazenamento fora de arquivobinario).
CREATE TABLE IF NOT EXISTS public.preexportacaoarquivo_composicao_arquivo (
    id bigserial PRIMARY KEY, idpreexportacaoarquivocomp bigint NOT NULL DEFAULT 0, nomearquivo text, extensao text,
    tamanho integer, conteudoarquivo bytea
);

-- Configuração do e-mail de uma ocorrência.
CREATE TABLE IF NOT EXISTS public.ocorrencia_emailconfiguracao (
    grupo integer NOT NULL, empresa integer NOT NULL, ocorrencia integer NOT NULL, tipodocumentoorigem integer NOT NULL,
    ativoinativo integer, dtinativo timestamp, emailquery text,
    PRIMARY KEY (grupo, empresa, ocorrencia, tipodocumentoorigem)
);

-- Fila de e-mails de ocorrência.
CREATE TABLE IF NOT EXISTS public.ocorrencia_filaemail (
    id bigint NOT NULL, grupo integer NOT NULL DEFAULT 0, empresa integer NOT NULL DEFAULT 0,
    ocorrencia integer NOT NULL DEFAULT 0, tipodocumentoorigem integer NOT NULL DEFAULT 0,
    situacaoemail integer NOT NULL DEFAULT 0, dtinc timestamp NOT NULL DEFAULT now(), idexportacaoarquivo bigint,
    logenvio text, emaildestinatario text, emailretorno text, emailcopia text, emailcopiaoculta text, emailassunto text,
    emailconteudo text, enviarcomprovante integer, compactararquivo integer, grupodocumentoorigem integer,
    empresadocumentoorigem integer, filialdocumentoorigem integer, unidadedocumentoorigem integer,
    filialdigitadodocumentoorigem integer, unidadedigitadodocumentoorigem integer,
    cnpjcpfcodigoemissordocumentoorigem text, dtemissaodocumentoorigem timestamp,
    diferenciadornumerodocumentoorigem integer, seriedocumentoorigem integer, numerosequenciadocumentoorigem bigint,
    sequenciadocumentoorigem bigint, numeronotafiscaldocumentoorigem bigint, grupomanifesto integer,
    empresamanifesto integer, filialmanifesto integer, unidademanifesto integer, diferenciadornumeromanifesto integer,
    seriemanifesto integer, numerosequenciamanifesto bigint, PRIMARY KEY (id)
);

-- Comprovante anexado ao e-mail de uma ocorrência.
CREATE TABLE IF NOT EXISTS public.ocorrencia_filaemail_arquivobinario (
    idocorrencia_filaemail bigint NOT NULL, idarquivobinario bigint NOT NULL,
    PRIMARY KEY (idocorrencia_filaemail, idarquivobinario)
);

-- Exportação de documento: o que gerar (relatório, Latromi ou Caquedi), em que horários e para que destinos.
CREATE TABLE IF NOT EXISTS public.exportacaodocumento (
    id bigint PRIMARY KEY, grupo integer NOT NULL, empresa integer NOT NULL, filial integer NOT NULL, unidade integer NOT NULL,
    descricao text, usuarioinclusao integer, cnpjcpfcodigo text, ativoinativo integer NOT NULL DEFAULT 1, tipoexportacao integer NOT NULL,
    tipoarquivo integer, geraedi integer, nomearquivo text, idrelatorio bigint, idrelatorioupload bigint, url text, urltipoarquivogerado text,
    odbcalternativonome text, odbcalternativoporta integer, odbcalternativonomedatabase text, odbcalternativousuario text,
    odbcalternativosenha text, sequenciacliente integer, sequenciainicialcliente integer
);

CREATE TABLE IF NOT EXISTS public.exportacaodocumento_horario (
    id bigint PRIMARY KEY, idexportacaodocumento bigint NOT NULL, horario time NOT NULL
);

-- Destino de uma exportação de documento (tipodestino 1 e-mail, 2 diretório, 3 FTP, 4 SFTP, 5 web service).
CREATE TABLE IF NOT EXISTS public.exportacaodocumento_destino (
    id bigint PRIMARY KEY, idexportacaodocumento bigint NOT NULL, tipodestino integer NOT NULL, emaildestinatario text, emailretorno text,
    emailassunto text, emailtexto text, emailmodoenvioanexo integer, diretoriodestino text, ftpservidor text, ftpporta integer,
    ftpusuario text, ftpsenha text, ftpcaminhopasta text, ftptipoconexao integer, wsurlenvio text, wsresourseenvio text, wsusuario text,
    wssenha text, wsidarquivobinariocertificado bigint, wssenhacertificado text, wscodigoidentificadorcertificado text, wsmetodoenvio integer,
    wstipoconteudo integer, wstipoconteudoretorno integer, wstipoclient integer, wstipoautenticacao integer
);

-- Registros pendentes da fila (nem enviados, 2, nem com erro, 3; não bloqueados), com o destino: os de primeiro nível, ou
-- os filhos do registro pai informado; filtros opcionais de grupo, empresa, tipo de envio e inclusão; quantidade 0 = todos.
CREATE OR REPLACE FUNCTION fnc_exportacaoarquivo_buscaregistro_tipoenvio(pgrupo integer, pempresa integer, pidregistropai bigint,
    ptipoenvio integer, pdtinclusao timestamp, pquantidade integer) RETURNS SETOF arquivo.exportacaoarquivo AS $$
    SELECT e.* FROM arquivo.exportacaoarquivo e
     WHERE e.situacao NOT IN (2, 3) AND e.bloqueado <> 1
       AND e.idexportacaoarquivopai IS NOT DISTINCT FROM pidregistropai
       AND (pgrupo IS NULL OR e.grupo = pgrupo) AND (pempresa IS NULL OR e.empresa = pempresa)
       AND (ptipoenvio IS NULL OR e.tipoenvio = ptipoenvio) AND (pdtinclusao IS NULL OR e.dtinc >= pdtinclusao)
     ORDER BY e.id
     LIMIT nullif(pquantidade, 0);
$$ LANGUAGE sql;

-- Retorno de um web service (gravado como arquivo de retorno do registro): marca-o processado (situação 2) e guarda o seu
-- texto no log do registro.
CREATE OR REPLACE FUNCTION fnc_exportacaoarquivo_processar_retornows(pidexportacaoarquivo bigint, pidarquivoretorno bigint)
RETURNS TABLE (erro boolean, mensagem text, exceptioncontext text) AS $$
DECLARE
    r arquivo.exportacaoarquivo_arquivobinario;
BEGIN
    SELECT * INTO r FROM arquivo.exportacaoarquivo_arquivobinario a WHERE a.id = pidarquivoretorno AND a.idexportacaoarquivo = pidexportacaoarquivo;
    IF NOT FOUND THEN
        RETURN QUERY SELECT true, format('Retorno %s do registro de exportação %s não encontrado.', pidarquivoretorno, pidexportacaoarquivo), NULL::text;
        RETURN;
    END IF;
    UPDATE arquivo.exportacaoarquivo_arquivobinario SET situacao = 2 WHERE id = pidarquivoretorno;
    INSERT INTO arquivo.exportacaoarquivo_log (idexportacaoarquivo, mensagem, dtinc)
    SELECT pidexportacaoarquivo, 'Retorno do web service: ' || convert_from(coalesce(r.conteudoarquivo, b.conteudoarquivo), 'UTF8'), now()
      FROM (SELECT 1) x LEFT JOIN arquivobinario b ON b.id = r.idarquivobinario;
    RETURN QUERY SELECT false, 'Retorno processado.'::text, NULL::text;
EXCEPTION WHEN others THEN
    RETURN QUERY SELECT true, SQLERRM, format('fnc_exportacaoarquivo_processar_retornows(%s, %s)', pidexportacaoarquivo, pidarquivoretorno);
END;
$$ LANGUAGE plpgsql;

-- Execuções devidas das exportações de documento ativas (de uma, quando informada): para cada horário já chegado hoje e
-- cada destino, a que ainda não tem situação para esse horário de hoje, ou cuja situação pede regerar (regerar 1);
-- sequenciaarquivo é o número do arquivo do destino. erro quando um relatório não tem o arquivo RPT.
CREATE OR REPLACE FUNCTION fnc_exportacaodocumento_retornar_horarioexecucao(pidexportacaodocumento bigint)
RETURNS TABLE (erro boolean, mensagem text, exceptioncontext text, idexportacaodocumento bigint, idexportacaodocumentohorario bigint,
    idexportacaodocumentodestino bigint, idexportacaodocumentodestinohorariostatus bigint, datahoraexecucao timestamp, regerar integer,
    descricao text, grupo integer, empresa integer, filial integer, unidade integer, usuarioinclusao integer, cnpjcpfcodigo text,
    sequenciacliente integer, sequenciaarquivo bigint, sequenciainicialcliente integer, tipoexportacao integer, tipoarquivo integer,
    geraedi integer, nomearquivo text, idrelatorio bigint, idrelatorioupload bigint, nomerelatorio text, url text, urltipoarquivogerado text,
    odbcalternativonome text, odbcalternativoporta integer, odbcalternativonomedatabase text, odbcalternativousuario text,
    odbcalternativosenha text, tipodestino integer, emaildestinatario text, emailretorno text, emailassunto text, emailtexto text,
    emailmodoenvioanexo integer, diretoriodestino text, ftpservidor text, ftpporta integer, ftpusuario text, ftpsenha text,
    ftpcaminhopasta text, ftptipoconexao integer, wsurlenvio text, wsresourseenvio text, wsusuario text, wssenha text,
    wsidarquivobinariocertificado bigint, wssenhacertificado text, wscodigoidentificadorcertificado text, wsmetodoenvio integer,
    wstipoconteudo integer, wstipoconteudoretorno integer, wstipoclient integer, wstipoautenticacao integer) AS $$
    SELECT d.tipoexportacao = 1 AND d.idrelatorioupload IS NULL,
           CASE WHEN d.tipoexportacao = 1 AND d.idrelatorioupload IS NULL THEN format('Exportação de documento %s sem o arquivo do relatório.', d.id) END,
           NULL::text, d.id, h.id, t.id, s.id, current_date + h.horario, coalesce(s.regerar, 2), d.descricao, d.grupo, d.empresa, d.filial,
           d.unidade, d.usuarioinclusao, d.cnpjcpfcodigo, d.sequenciacliente,
           (SELECT count(*) + 1 FROM exportacaodocumento_destino_horario_status x WHERE x.idexportacaodocumentodestino = t.id AND x.id IS DISTINCT FROM s.id),
           d.sequenciainicialcliente, d.tipoexportacao, d.tipoarquivo, d.geraedi, d.nomearquivo, d.idrelatorio, d.idrelatorioupload,
           r.nomerelatorio, d.url, d.urltipoarquivogerado, d.odbcalternativonome, d.odbcalternativoporta, d.odbcalternativonomedatabase,
           d.odbcalternativousuario, d.odbcalternativosenha, t.tipodestino, t.emaildestinatario, t.emailretorno, t.emailassunto, t.emailtexto,
           t.emailmodoenvioanexo, t.diretoriodestino, t.ftpservidor, t.ftpporta, t.ftpusuario, t.ftpsenha, t.ftpcaminhopasta, t.ftptipoconexao,
           t.wsurlenvio, t.wsresourseenvio, t.wsusuario, t.wssenha, t.wsidarquivobinariocertificado, t.wssenhacertificado,
           t.wscodigoidentificadorcertificado, t.wsmetodoenvio, t.wstipoconteudo, t.wstipoconteudoretorno, t.wstipoclient, t.wstipoautenticacao
      FROM exportacaodocumento d
      JOIN exportacaodocumento_horario h ON h.idexportacaodocumento = d.id
      JOIN exportacaodocumento_destino t ON t.idexportacaodocumento = d.id
      LEFT JOIN relatorio r ON r.id = d.idrelatorio
      LEFT JOIN exportacaodocumento_destino_horario_status s ON s.idexportacaodocumentodestino = t.id
                AND s.idexportacaodocumentohorario = h.id AND s.dthoraexecucao = current_date + h.horario
     WHERE d.ativoinativo = 1 AND (pidexportacaodocumento IS NULL OR d.id = pidexportacaodocumento)
       AND h.horario <= localtime AND (s.id IS NULL OR s.regerar = 1)
     ORDER BY d.id, h.id, t.id;
$$ LANGUAGE sql;

-- Conteúdo do e-mail de um item da fila de ocorrência: o texto do item, com {? POSICAOVEICULO} trocado pela última posição
-- (veiculo_posicao, de 31_exportacaodocumento.sql) do veículo do manifesto do item; os {? PARAM nome} e {? QUERY coluna}
-- a configuração troca depois.
CREATE OR REPLACE FUNCTION fnc_ocorrencia_processar_motafilaemail_posicaoveiculo(pidocorrenciafilaemail bigint) RETURNS text AS $$
DECLARE
    vconteudo text;
    vposicao text;
BEGIN
    SELECT coalesce(f.emailconteudo, ''),
           (SELECT format('%s em %s (%s, %s) às %s', p.placa, p.localizacao, p.latitude, p.longitude, to_char(p.dtposicao, 'DD/MM/YYYY HH24:MI'))
              FROM manifesto m JOIN veiculo_posicao p ON p.placa = m.veiculo
             WHERE m.grupo = f.grupomanifesto AND m.empresa = f.empresamanifesto AND m.filial = f.filialmanifesto
               AND m.unidade = f.unidademanifesto AND m.diferenciadornumero = f.diferenciadornumeromanifesto
               AND m.serie = f.seriemanifesto AND m.numerosequencia = f.numerosequenciamanifesto
             ORDER BY p.dtposicao DESC, p.sequencia DESC LIMIT 1)
      INTO vconteudo, vposicao
      FROM ocorrencia_filaemail f WHERE f.id = pidocorrenciafilaemail;
    RETURN replace(vconteudo, '{? POSICAOVEICULO}', coalesce(vposicao, 'posição do veículo não disponível'));
END;
$$ LANGUAGE plpgsql;
