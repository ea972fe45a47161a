/*
 * Queues an e-mail with its attachments for export. It turns a logemailenviado into one
 * exportacaoarquivo row and saves it, then stores each attachment as an
 * exportacaoarquivo_arquivobinario row that points at that row's id. Both saves run on the same
 * context, header first, and the attachments reuse an id that was set before either save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class exportacaoarquivoRepositorio : RepositorioBase<exportacaoarquivo>
    {
        public exportacaoarquivoRepositorio() { }
        public exportacaoarquivoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public exportacaoarquivoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// Grava o e-mail e os seus anexos na fila de exportação, para o envio por e-mail (tipoenvio 1) da AvaExportação;
        /// com pDesabilitarEnvioAutomatico 1 o registro fica bloqueado para o envio automático.
        /// </summary>
        public void inserirEmail(logemailenviado pEmail, List<logemailenviado_anexo> pAnexos, int pFinalidade, int pDesabilitarEnvioAutomatico)
        {
            // The id is drawn from the sequence before the insert, so the attachments can
            // reference it without reading it back. bloqueado is 1 only when
            // pDesabilitarEnvioAutomatico is exactly 1; 0, 2 or any other value gives 2.
            var registro = new exportacaoarquivo
            {
                id = Sequence("exportacaoarquivo", "arquivo"),
                grupo = pEmail.grupo,
                empresa = pEmail.empresa,
                filial = pEmail.filial,
                unidade = pEmail.unidade,
                tipodocumento = pEmail.tipodocumento,
                diferenciadornumero = pEmail.diferenciadornumero,
                serie = pEmail.serie,
                numerosequencia = pEmail.numerosequencia,
                cnpjcpfcodigo = pEmail.cnpjcpfcodigo,
                descricao = pEmail.identificadordocumento,
                usuarioinclusao = pEmail.usuarioinclusao,
                tipoenvio = 1,
                bloqueado = pDesabilitarEnvioAutomatico == 1 ? 1 : 2,
                envioarquivook = 2,
                wstipoclient = 2,
                dtinc = pEmail.dtinc,
                emaildestinatario = pEmail.emailsdestinatarios,
                emailfinalidadeenvio = pFinalidade,
                emailretorno = pEmail.emailretorno,
                emailassunto = pEmail.titulo,
                emailconteudo = pEmail.texto,
                emailtipo = pEmail.tipoemail,
                emailenviaurlanexo = 2
            };
            Adicionar(registro);
            SaveAll();

            // Built on the same Contexto, so the header and the attachments go through one
            // context.
            var arquivos = new exportacaoarquivo_arquivobinarioRepositorio(Contexto);
            // An empty list leaves the e-mail without files. A null list throws after the header
            // has already been saved.
            foreach (var anexo in pAnexos)
            {
                // extensao drops the leading dot: nota.pdf gives pdf, and a name without an
                // extension gives an empty string. tamanho is the Length of the content, and dtinc
                // is the current time, not the e-mail's dtinc.
                arquivos.Adicionar(new exportacaoarquivo_arquivobinario
                {
                    idexportacaoarquivo = registro.id,
                    tipoarquivo = 1,
                    situacao = 1,
                    tipoarmazenamento = 2,
                    nomearquivo = anexo.nomearquivo,
                    extensao = Path.GetExtension(anexo.nomearquivo).TrimStart('.'),
                    tamanho = anexo.conteudoarquivo.Length,
                    conteudoarquivo = anexo.conteudoarquivo,
                    dtinc = DateTime.Now
                });
            }
            // One save writes all the attachments added above, and it also runs when none were
            // added.
            arquivos.SaveAll();
        }
    }
}
