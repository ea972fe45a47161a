using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Repositorio.Util
{
    /// <summary>Um PDF a juntar (id do documento e conteúdo).</summary>
    public class envPDF
    {
        public envPDF(long pId, byte[] pConteudo)
        {
            id = pId;
            conteudo = pConteudo;
        }

        public long id { get; set; }
        public byte[] conteudo { get; set; }
    }

    /// <summary>Junção de PDFs (PDFsharp).</summary>
    public class PDF
    {
        /// <summary>Grava em pArquivoDestino um PDF com as páginas de todos os PDFs, na ordem da lista.</summary>
        public void Merge(string pArquivoDestino, List<envPDF> pPdfs)
        {
            using (var destino = new PdfDocument())
            {
                foreach (var pdf in pPdfs)
                    using (var origem = PdfReader.Open(new MemoryStream(pdf.conteudo), PdfDocumentOpenMode.Import))
                        foreach (PdfPage pagina in origem.Pages)
                            destino.AddPage(pagina);
                destino.Save(pArquivoDestino);
            }
        }
    }
}
