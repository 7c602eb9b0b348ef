<%@ Application Inherits="Midalin.WRS.WRSRequestListener.Global" Language="C#" %>
