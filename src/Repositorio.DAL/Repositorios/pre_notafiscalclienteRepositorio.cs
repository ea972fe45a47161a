/*
 * Repository for pre_notafiscalcliente rows with two raw-SQL steps. insereNota writes a pending
 * note, and fncProcessaNotaCliente hands an existing note to a database function. The insert does
 * not set id and never fills pNota.id. So the processing call needs a note whose id has been read
 * back from the database.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class pre_notafiscalclienteRepositorio : RepositorioBase<pre_notafiscalcliente>
    {
        public pre_notafiscalclienteRepositorio() { }
        public pre_notafiscalclienteRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public pre_notafiscalclienteRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Inclui a nota do arquivo NOTFIS, pendente (o id vem da sequência da tabela).</summary>
        public void insereNota(pre_notafiscalcliente pNota)
        {
            // Seventeen values bind by position as @p0..@p16. The array order must follow the
            // column list exactly, or values that fit another column's type land there without
            // error.
            Contexto.Executar("INSERT INTO public.pre_notafiscalcliente (sequenciaprogramacao, identificador, grupo, empresa, filial, unidade, cnpjremetente, " +
                "cnpjdestinatario, razaodestinatario, cidadedestinatario, ufdestinatario, serie, numero, dtemissao, volumes, peso, valortotal) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16)",
                new object[] { pNota.sequenciaprogramacao, pNota.identificador, pNota.grupo, pNota.empresa, pNota.filial, pNota.unidade, pNota.cnpjremetente,
                    pNota.cnpjdestinatario, pNota.razaodestinatario, pNota.cidadedestinatario, pNota.ufdestinatario, pNota.serie, pNota.numero, pNota.dtemissao,
                    pNota.volumes, pNota.peso, pNota.valortotal });
        }

        /// <summary>Transforma a nota pendente em nota fiscal do cliente (fnc_processa_notafiscalcliente).</summary>
        public void fncProcessaNotaCliente(pre_notafiscalcliente pNota)
        {
            // Executar discards whatever the function returns, so only its side effects in the
            // database matter. pNota.id must already hold the stored id.
            Contexto.Executar("SELECT fnc_processa_notafiscalcliente(@p0)", new object[] { pNota.id });
        }
    }
}
