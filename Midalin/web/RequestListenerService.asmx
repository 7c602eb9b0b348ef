<%@ WebService Language="C#" Class="Midalin.WRS.WRSRequestListener.RequestListenerService" %>
