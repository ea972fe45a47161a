<%@ WebService Language="C#" Class="Repositorio.Stubs.WsAutenticacao, Repositorio.Stubs" %>
