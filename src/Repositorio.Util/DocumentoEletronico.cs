namespace Repositorio.Util
{
    /// <summary>Tipos de documento eletrônico (campo tipodocumento).</summary>
    public enum DocumentoEletronicoTipo { CTe = 6, NFSe = 10, NFe = 12, CRT = 13, CCe = 59, CTeOS = 67, MDFe = 142 }

    /// <summary>Finalidade do e-mail de um documento eletrônico (logemailenviado.finalidadeemail).</summary>
    public enum DocumentoEletronicoEmailTipoMensagem { EmissaoXmlPdf = 1, Cancelamento = 2, RetornoAutomatico = 4, CopiaPDF = 5, EnvioXmlCliente = 6, EnvioXmlPdfCliente = 7 }

    public enum DocumentoEletronicoTipoEmissao { Eletronica = 1, Fisica = 2 }

    /// <summary>Evento de um documento eletrônico cujo XML é exportado (Null = o próprio documento).</summary>
    public enum enuDocumentoEletronicoTipoEvento { Null = 0, CartaCorrecao = 110110, Cancelamento = 110111 }

    /// <summary>Tipo do arquivo armazenado em arquivobinario.</summary>
    public enum TipoArquivo { XML = 1, PDFNFSE = 2 }

    public enum LogEmailPrioridadeTipo { Alta = 1, Normal = 2, Baixa = 3 }

    public enum LogEmailSituacaoTipo { Pendente = 1, Enviado = 2, Erro = 3 }

    public enum LogEmailTipo { TextoPlano = 1, Html = 2 }

    /// <summary>Tipo de documento do reenvio de e-mail (o canhoto reenvia um logemailenviado existente).</summary>
    public enum ParRepEnviarEmail_TipoDocumento { EmailCanhoto = 999 }

    /// <summary>Preferência de envio do cliente não definida: vale a da unidade.</summary>
    public enum ValidacaoUnidadeParametro { NaoDefinido = 0 }

    /// <summary>Envio de XML/PDF após a autorização, por ambiente (unidade_parametro.enviarxml/pdfaposautorizacao).</summary>
    public enum DocEletronicoEmails_ModoEnvioAposAutorizado { NaoEnviar = 0, EnviarXMLHomologacao = 1, EnviarXMLProducao = 2, EnviarXMLHomologacaoProducao = 3 }

    /// <summary>Ambiente de emissão do documento eletrônico da unidade (unidade_parametro.emitirdocumentoeletronico).</summary>
    public enum DocEletronicoEmissao_EmitirDocumento { EmitirDocumento_NaoDefinido = 0, EmitirDocumento_Homologacao = 1, EmitirDocumento_Producao = 2 }
}
