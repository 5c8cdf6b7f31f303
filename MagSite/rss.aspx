<%@ Page Language="C#" Inherits="MagSite.RssFeedPage" AutoEventWireup="true" %>
