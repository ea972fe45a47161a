/*
 * Maps a pending export-queue row: its id and grupo, empresa, filial and unidade owner, a
 * tipoenvio code, an optional parent record, and the settings for each delivery channel, namely
 * e-mail, export directory, FTP and web service.
 */
namespace Repositorio.Entidades.Funcoes
{
    /// <summary>Registro pendente da fila de exportação de arquivos, com o seu destino.</summary>
    public class fnc_exportacaoarquivo_buscaregistro_tipoenvio
    {
        public long id { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        /// <summary>
        /// Non-nullable int set on every row; the channel fields below it are nullable or strings,
        /// so those of unused channels may be null.
        /// </summary>
        public int tipoenvio { get; set; }
        public int? registropai { get; set; }
        public string emaildestinatario { get; set; }
        public string emailcopia { get; set; }
        public string emailcopiaoculta { get; set; }
        public string emailretorno { get; set; }
        public string emailassunto { get; set; }
        public string emailconteudo { get; set; }
        public int? emailtipo { get; set; }
        public int? emailenviaurlanexo { get; set; }
        public int? obrigatorioanexoemail { get; set; }
        public string diretorioexportacao { get; set; }
        /// <summary>
        /// FTP target: host, optional port, credentials, remote folder and a nullable
        /// connection-type code.
        /// </summary>
        public string ftpservidor { get; set; }
        public int? ftpporta { get; set; }
        public string ftpusuario { get; set; }
        public string ftpsenha { get; set; }
        public string ftpcaminhopasta { get; set; }
        public int? ftptipoconexao { get; set; }
        public string wsurlenvio { get; set; }
        public string wsresourseenvio { get; set; }
        public int? wsmetodoenvio { get; set; }
        public int? wstipoautenticacao { get; set; }
        public string wsusuario { get; set; }
        public string wssenha { get; set; }
        /// <summary>
        /// The web-service client certificate is referenced by a nullable long id, paired with
        /// wssenhacertificado, rather than carried as bytes.
        /// </summary>
        public long? wsidarquivobinariocertificado { get; set; }
        public string wssenhacertificado { get; set; }
        public int? wstipoconteudo { get; set; }
        public int? wstipoclient { get; set; }
    }
}
