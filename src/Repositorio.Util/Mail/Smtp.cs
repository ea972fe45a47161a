/*
 * Builds and sends e-mail through System.Net.Mail: EmailSend carries the data of one message, Smtp
 * turns it into a MailMessage and sends it, and EmailResponse reports the outcome and the
 * generated Message-ID. Call connect first, then login, then envia as often as needed, and Dispose
 * at the end; connect creates the SmtpClient that the other methods use. connect may change the
 * process-wide ServicePointManager.SecurityProtocol, and envia briefly replaces the process-wide
 * certificate validation callback. SMTP, address format and invalid operation errors come back in
 * EmailResponse, while other exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Authentication;
using System.Text;

namespace Repositorio.Util.Mail
{
    /// <summary>E-mail a enviar.</summary>
    public class EmailSend
    {
        /// <summary>
        /// Accepts several addresses separated by ';' or ','; the same splitting applies to copia,
        /// copiaOculta and retornarPara.
        /// </summary>
        public string destinatario { get; set; }
        public string remetente { get; set; }
        public string titulo { get; set; }
        public string corpoEmail { get; set; }
        public bool IsCorpoEmailHtml { get; set; }
        /// <summary>
        /// When null, UTF-8 is used for both the subject and the body.
        /// </summary>
        public Encoding corpoEmailEncoding { get; set; }
        /// <summary>
        /// Written unchanged into the X-Priority header, with no range check.
        /// </summary>
        public int prioridade { get; set; }
        public string copia { get; set; }
        public string copiaOculta { get; set; }
        /// <summary>
        /// Every address here goes to Reply-To. When permitirEmailRetornoComoRemetente is set and
        /// this is one valid address, it also becomes From, and remetente becomes Sender.
        /// </summary>
        public string retornarPara { get; set; }
        /// <summary>
        /// The key is the attachment name and the value is its bytes; null means no attachments.
        /// </summary>
        public Dictionary<string, byte[]> anexos { get; set; }
        /// <summary>Logotipo da empresa, anexado em linha com Content-ID "logoEmpresa" (o corpo o mostra com cid:logoEmpresa).</summary>
        public Stream logoEmpresa { get; set; }
        public bool verificarEmailRemetente { get; set; }
        public bool permitirEmailRetornoComoRemetente { get; set; }
    }

    public class EmailResponse
    {
        public bool erro { get; set; }
        public string mensagem { get; set; }
        /// <summary>
        /// Has the form "&lt;guid@host&gt;", using the host of From; it is null after a failed
        /// send.
        /// </summary>
        public string idMensagem { get; set; }
    }

    /// <summary>Envio de e-mail por SMTP (System.Net.Mail): connect, login e envia.</summary>
    public class Smtp : IDisposable
    {
        /// <summary>
        /// Set only by connect; login and envia dereference it, so they throw
        /// NullReferenceException if connect has not run or after Dispose.
        /// </summary>
        private SmtpClient cliente;
        private bool aceitarQualquerCertificado;

        public SslProtocols SslProtocols { get; set; }

        public bool emailValido(string pEmail)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(pEmail) && new MailAddress(pEmail.Trim()).Address == pEmail.Trim();
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public void connect(string pServidor, int? pPorta, bool pSsl, bool pAceitarQualquerCertificado)
        {
            // A null port falls back to 25.
            cliente = new SmtpClient(pServidor, pPorta ?? 25) { EnableSsl = pSsl, DeliveryMethod = SmtpDeliveryMethod.Network };
            // The cast works because SslProtocols and SecurityProtocolType share numeric values
            // (Tls12 is 3072 in both). This setting is global and stays in effect after Dispose.
            if (SslProtocols != SslProtocols.None)
                ServicePointManager.SecurityProtocol = (SecurityProtocolType)(int)SslProtocols;
            aceitarQualquerCertificado = pAceitarQualquerCertificado;
        }

        /// <summary>Conta de envio; com autenticar false o servidor não recebe credenciais.</summary>
        public void login(string pUsuario, string pSenha, bool pAutenticar, bool pUsarCredencialPadrao)
        {
            cliente.UseDefaultCredentials = pUsarCredencialPadrao;
            // With default credentials on, any Credentials set earlier are left in place.
            if (!pUsarCredencialPadrao)
                cliente.Credentials = pAutenticar ? new NetworkCredential(pUsuario, pSenha) : null;
        }

        private static IEnumerable<string> Enderecos(string pLista)
        {
            return (pLista ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0);
        }

        public EmailResponse envia(EmailSend pEmail)
        {
            var resposta = new EmailResponse();
            if (pEmail.verificarEmailRemetente && !emailValido(pEmail.remetente))
            {
                resposta.erro = true;
                resposta.mensagem = string.Format("E-mail do remetente inválido: {0}", pEmail.remetente);
                return resposta;
            }
            try
            {
                using (var mensagem = new MailMessage())
                {
                    if (pEmail.permitirEmailRetornoComoRemetente && emailValido(pEmail.retornarPara))
                    {
                        mensagem.From = new MailAddress(pEmail.retornarPara.Trim());
                        mensagem.Sender = new MailAddress(pEmail.remetente);
                    }
                    else
                        mensagem.From = new MailAddress(pEmail.remetente);
                    foreach (var endereco in Enderecos(pEmail.destinatario)) mensagem.To.Add(endereco);
                    foreach (var endereco in Enderecos(pEmail.copia)) mensagem.CC.Add(endereco);
                    foreach (var endereco in Enderecos(pEmail.copiaOculta)) mensagem.Bcc.Add(endereco);
                    foreach (var endereco in Enderecos(pEmail.retornarPara)) mensagem.ReplyToList.Add(endereco);
                    mensagem.Subject = pEmail.titulo;
                    mensagem.SubjectEncoding = pEmail.corpoEmailEncoding ?? Encoding.UTF8;
                    mensagem.Body = pEmail.corpoEmail;
                    mensagem.BodyEncoding = pEmail.corpoEmailEncoding ?? Encoding.UTF8;
                    mensagem.IsBodyHtml = pEmail.IsCorpoEmailHtml;
                    mensagem.Headers.Add("X-Priority", pEmail.prioridade.ToString());
                    // If retornarPara was promoted to From, its host is used here.
                    resposta.idMensagem = string.Format("<{0}@{1}>", Guid.NewGuid().ToString("N"), mensagem.From.Host);
                    mensagem.Headers.Add("Message-ID", resposta.idMensagem);
                    foreach (var anexo in pEmail.anexos ?? new Dictionary<string, byte[]>())
                        mensagem.Attachments.Add(new Attachment(new MemoryStream(anexo.Value), anexo.Key));
                    if (pEmail.logoEmpresa != null)
                    {
                        var copiaLogo = new MemoryStream(); // cada mensagem lê (e descarta) a sua cópia, do início
                        // Rewinding lets one logo stream be reused across messages. A non-seekable
                        // stream is copied from its current position, so a second message would
                        // get an empty logo.
                        if (pEmail.logoEmpresa.CanSeek) pEmail.logoEmpresa.Position = 0;
                        pEmail.logoEmpresa.CopyTo(copiaLogo);
                        copiaLogo.Position = 0;
                        var logo = new Attachment(copiaLogo, "logo.png", "image/png") { ContentId = "logoEmpresa" };
                        logo.ContentDisposition.Inline = true;
                        mensagem.Attachments.Add(logo);
                    }
                    // The callback is process-wide, so while Send runs, TLS connections on other
                    // threads also accept any certificate. The finally block restores the previous
                    // callback even when Send throws.
                    var validacaoAnterior = ServicePointManager.ServerCertificateValidationCallback;
                    if (aceitarQualquerCertificado)
                        ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
                    try
                    {
                        cliente.Send(mensagem);
                    }
                    finally
                    {
                        if (aceitarQualquerCertificado)
                            ServicePointManager.ServerCertificateValidationCallback = validacaoAnterior;
                    }
                }
                resposta.erro = false;
                resposta.mensagem = "E-mail enviado.";
            }
            catch (Exception ex) when (ex is SmtpException || ex is FormatException || ex is InvalidOperationException)
            {
                resposta.erro = true;
                resposta.idMensagem = null;
                // The inner exception's message is appended because SmtpException often puts the
                // real cause there.
                resposta.mensagem = ex.Message + (ex.InnerException == null ? "" : " " + ex.InnerException.Message);
            }
            return resposta;
        }

        public void Dispose()
        {
            cliente?.Dispose();
            // Clearing the field means a new connect is needed before this instance can send
            // again.
            cliente = null;
        }
    }
}
