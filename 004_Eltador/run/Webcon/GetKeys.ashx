<%@ WebHandler Language="C#" Class="Eltador.GetKeys" %>
