<%@ WebService Language="C#" Class="Repositorio.Stubs.NFeDistribuicaoDFe" %>
