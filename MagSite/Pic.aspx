<%@ Page Language="C#" Inherits="MagSite.Pic" AutoEventWireup="true" %>
