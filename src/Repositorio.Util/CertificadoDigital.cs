using System;
using System.Security.Cryptography.X509Certificates;

namespace Repositorio.Util
{
    public static class CertificadoDigital
    {
        /// <summary>Certificado do repositório "My" do usuário pelo número de série (no Mono: certmgr -add -c My arquivo.cer); null quando não há.</summary>
        public static X509Certificate2 GetCertificado(string pNumeroSerial)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (X509Certificate2 certificado in store.Certificates)
                {
                    if (string.Equals(certificado.SerialNumber, (pNumeroSerial ?? "").Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
                        return certificado;
                }
                return null;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
