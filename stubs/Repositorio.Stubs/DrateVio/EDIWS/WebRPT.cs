// Substituto do servidor de relatórios WebRPT (dratevio/ediws/WebRPT.asmx, SOAP, namespace
// "http://www.ediws.example/ediws"), que gera PDF/texto de relatórios Crystal Reports (RPT) sobre o banco informado.
// Não é um renderizador: GerarPDF devolve, para cada ImpItem de cada Rpt, um PDF de uma página (ou texto, quando
// nomePDF termina em .txt) com o nome do relatório e cada parâmetro recebido (nome=valor). Um "RPT" que é o texto de um
// SELECT é executado no banco da conexaoBD recebida (parâmetros como @nome): cada linha vai no arquivo (valores separados
// por ;) e quantidadeRegistro é o número de linhas (0 = relatório vazio).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Services;
using Npgsql;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.ediws.example/ediws")]
    public class WebRPT : WebService
    {
        public class SolicImp { public string versao; public Rpt[] RPT; }
        public class Rpt { public string nome; public byte[] arquivoRPT; public string caminhoRPT; public ConexaoBD conexaoBD; public ImpItem[] impList; }
        public class ConexaoBD { public string servidor, porta, banco, usuario, senha; }
        public class ImpItem { public string nomePDF; public Param[] paramList; }
        public class Param { public string nome, value; }
        public enum Situacaoprocessamento { Sucesso, Erro }
        public class RetSolicImp { public Situacaoprocessamento situacaoProcessamento; public string mensagemRespota; public RetImpItem[] retImpList; }
        public class RetImpItem { public byte[] arquivoGerado; public int quantidadeRegistro; }

        [WebMethod]
        public RetSolicImp GerarPDF(SolicImp solicImp)
        {
            var itens = new List<RetImpItem>();
            foreach (var rpt in solicImp.RPT ?? new Rpt[0])
            {
                if ((rpt.arquivoRPT == null || rpt.arquivoRPT.Length == 0) && string.IsNullOrEmpty(rpt.caminhoRPT))
                    return Erro("Relatório " + rpt.nome + " não informado (arquivoRPT ou caminhoRPT).");
                foreach (var imp in rpt.impList ?? new ImpItem[0])
                {
                    var linhas = new[] { rpt.nome }.Concat((imp.paramList ?? new Param[0]).Select(p => p.nome + "=" + p.value)).ToList();
                    bool texto = (imp.nomePDF ?? "").EndsWith(".txt", StringComparison.OrdinalIgnoreCase);
                    string sql = rpt.arquivoRPT == null ? "" : Encoding.UTF8.GetString(rpt.arquivoRPT).Trim();
                    // An RPT that is not SELECT text, or one given only by caminhoRPT, is never
                    // read or rendered here, so its item always reports 1 record. The WebRPT
                    // server instead generates the report from the Crystal Reports file.
                    int registros = 1;
                    if (sql.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
                    {
                        try { registros = Consultar(rpt.conexaoBD, sql, imp.paramList, linhas); }
                        catch (Exception ex) { return Erro("Relatório " + rpt.nome + ": " + ex.Message); }
                    }
                    itens.Add(new RetImpItem { arquivoGerado = texto ? Encoding.UTF8.GetBytes(string.Join("\r\n", linhas)) : Pdf(linhas), quantidadeRegistro = registros });
                }
            }
            if (itens.Count == 0) return Erro("Nenhum relatório a gerar na solicitação.");
            return new RetSolicImp { situacaoProcessamento = Situacaoprocessamento.Sucesso, retImpList = itens.ToArray() };
        }

        private static RetSolicImp Erro(string mensagem)
        {
            return new RetSolicImp { situacaoProcessamento = Situacaoprocessamento.Erro, mensagemRespota = mensagem };
        }

        /// <summary>Executa o SELECT no banco informado, junta as linhas à lista e devolve quantas são.</summary>
        private static int Consultar(ConexaoBD conexao, string sql, Param[] parametros, List<string> linhas)
        {
            var dados = new NpgsqlConnectionStringBuilder { Host = conexao.servidor, Port = int.Parse(conexao.porta), Database = conexao.banco, Username = conexao.usuario, Password = conexao.senha };
            using (var con = new NpgsqlConnection(dados.ConnectionString))
            using (var cmd = new NpgsqlCommand(sql, con))
            {
                foreach (var p in (parametros ?? new Param[0]).Where(p => sql.Contains("@" + p.nome)))
                    cmd.Parameters.AddWithValue(p.nome, p.value ?? "");
                con.Open();
                int antes = linhas.Count;
                using (var leitor = cmd.ExecuteReader())
                    while (leitor.Read())
                        linhas.Add(string.Join(";", Enumerable.Range(0, leitor.FieldCount).Select(i => Convert.ToString(leitor.GetValue(i)))));
                return linhas.Count - antes;
            }
        }

        /// <summary>PDF de uma página A4, uma linha de texto (Helvetica) por item.</summary>
        internal static byte[] Pdf(IEnumerable<string> linhas)
        {
            var conteudo = "BT /F1 11 Tf 50 800 Td 14 TL" + string.Concat(linhas.Select(l => " (" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '")) + " ET";
            var objetos = new[]
            {
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>",
                "<</Length " + conteudo.Length + ">>\nstream\n" + conteudo + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new List<int>();
            for (int i = 0; i < objetos.Length; i++)
            {
                posicoes.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objetos.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var p in posicoes) pdf.Append(p.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<</Size ").Append(objetos.Length + 1).Append("/Root 1 0 R>>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.GetEncoding("iso-8859-1").GetBytes(pdf.ToString()); // um byte por caractere: as posições valem
        }
    }
}
