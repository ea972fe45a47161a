<%@ WebService Language="C#" Class="Repositorio.Stubs.EFDReinf, Repositorio.Stubs" %>
