<%@ WebHandler Language="C#" Class="Repositorio.Stubs.CYVELOR, Repositorio.Stubs" %>
