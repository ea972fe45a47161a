<%@ WebService Language="C#" Class="Repositorio.Stubs.NFSe, Repositorio.Stubs" %>
