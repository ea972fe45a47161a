namespace Repositorio.Entidades.Funcoes
{
    /// <summary>Redespachos contratados com e-mail pendente: os de um registro da geração automática (sequencia) ou, com sequencia 0, os demais em JSON.</summary>
    public class fnc_redespachocontratado_email_pendente
    {
        public long sequencia { get; set; }
        public int dratevioi { get; set; }
        public string jsondocumentos { get; set; }
    }
}
