<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Error.aspx.cs" Inherits="Error" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Olieudskiller - Fejl</title>
</head>
<body>
    <h1>Der er opstået en fejl</h1>
    <div id="errorMessage" runat="server"></div>
</body>
</html>
