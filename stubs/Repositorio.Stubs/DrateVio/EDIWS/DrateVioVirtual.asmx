<%@ WebService Language="C#" Class="Repositorio.Stubs.DrateVioVirtual, Repositorio.Stubs" %>
