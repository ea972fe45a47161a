using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class xmldocumentoeletronicoRepositorio : RepositorioBase<xmldocumentoeletronico>
    {
        public xmldocumentoeletronicoRepositorio() { }
        public xmldocumentoeletronicoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public xmldocumentoeletronicoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Grava o XML de um documento importado de uma integração: documento emitido fora do sistema (emissaoterceiro 1).</summary>
        public void IncluirXmlDocumentoEletronico(xmldocumentoeletronico pXml)
        {
            pXml.emissaoterceiro = 1;
            Adicionar(pXml);
            SaveAll();
        }
    }
}
