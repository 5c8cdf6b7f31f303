<%@ Page Language="C#" Inherits="MagSite.TrackBackPage" AutoEventWireup="true" %>
