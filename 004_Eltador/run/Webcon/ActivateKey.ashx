<%@ WebHandler Language="C#" Class="Eltador.ActivateKey" %>
