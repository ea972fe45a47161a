<%@ WebService Language="C#" Class="Repositorio.Stubs.MultiCTeMDFe, Repositorio.Stubs" %>
