<%@ WebHandler Language="C#" Class="Repositorio.Stubs.ZENRIVIK, Repositorio.Stubs" %>
