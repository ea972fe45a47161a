using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;

namespace Repositorio.DAL.Funcoes
{
    /// <summary>
    /// Base das classes que chamam as funções (fnc_*) do banco.
    /// </summary>
    public abstract class FuncaoBase : IDisposable
    {
        private readonly BancoContexto contexto;
        private readonly bool contextoProprio;

        protected FuncaoBase() : this(new BancoContexto(), true)
        {
        }

        protected FuncaoBase(BancoContexto pContexto) : this(pContexto, false)
        {
        }

        protected FuncaoBase(Action<string> pLog) : this(new BancoContexto { Log = pLog }, true)
        {
        }

        private FuncaoBase(BancoContexto pContexto, bool pContextoProprio)
        {
            contexto = pContexto;
            contextoProprio = pContextoProprio;
        }

        protected BancoContexto Contexto => contexto;

        private static string Chamada(string funcao, int quantidade)
        {
            return "SELECT * FROM " + funcao + "(" + string.Join(",", Enumerable.Range(0, quantidade).Select(i => "@p" + i)) + ")";
        }

        /// <summary>Executa a função com argumentos em texto, que o banco converte para o tipo de cada parâmetro.</summary>
        public void ExecuteProc(string funcao, params string[] args)
        {
            contexto.Executar(Chamada(funcao, args.Length), args, true);
        }

        protected void ExecutarFuncao(string funcao, params object[] args)
        {
            contexto.Executar(Chamada(funcao, args.Length), args);
        }

        /// <summary>select * from funcao(@p0, ...), cada coluna na propriedade de mesmo nome de TR.</summary>
        protected List<TR> Consultar<TR>(string funcao, params object[] args) where TR : new()
        {
            return contexto.Consultar<TR>(Chamada(funcao, args.Length), args);
        }

        /// <summary>Como Consultar, com argumentos em texto; o texto "NULL" vai como nulo.</summary>
        protected List<TR> ConsultarTexto<TR>(string funcao, params string[] args) where TR : new()
        {
            return contexto.Consultar<TR>(Chamada(funcao, args.Length), args.Select(a => a == "NULL" ? null : a).ToArray(), true);
        }

        public void Dispose()
        {
            if (contextoProprio)
                contexto.Dispose();
        }
    }
}
