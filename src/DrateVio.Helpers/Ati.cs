namespace DrateVio.Helpers
{
    /// <summary>Tipo de importação da programação de EDI (ediprogramacao.tipoimportacao).</summary>
    public enum Ati_ProgramacaoTipoImportacao
    {
        Combustivel = 3,
        Pedagio = 4
    }

    /// <summary>Tipo de documento da nota fiscal simples.</summary>
    public enum Ati_documento
    {
        CTF = 30,
        AbastecInterno = 31
    }

    /// <summary>Situação (status) da pré-nota fiscal simples.</summary>
    public enum Ati_processanota
    {
        Processada = 2,
        NaoProcessada = 3
    }

    /// <summary>Tipo de regra do erro da pré-nota.</summary>
    public enum Ati_tiporegra
    {
        Critica = 99
    }
}
