<%@ WebService Language="C#" Class="Repositorio.Stubs.Averbacao, Repositorio.Stubs" %>
