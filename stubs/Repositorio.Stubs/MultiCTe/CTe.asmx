<%@ WebService Language="C#" Class="Repositorio.Stubs.MultiCTeCTe, Repositorio.Stubs" %>
