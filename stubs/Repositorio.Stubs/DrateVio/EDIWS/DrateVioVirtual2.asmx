<%@ WebService Language="C#" Class="Repositorio.Stubs.DrateVioVirtual2, Repositorio.Stubs" %>
