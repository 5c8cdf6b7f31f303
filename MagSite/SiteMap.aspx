<%@ Page Language="C#" Inherits="MagSite.SiteMap" AutoEventWireup="true" %>
