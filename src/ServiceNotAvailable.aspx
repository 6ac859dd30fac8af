<%@ Page Language="C#" AutoEventWireup="true" CodeFile="ServiceNotAvailable.aspx.cs" Inherits="ServiceNotAvailable" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Olieudskiller - Servicen er ikke tilgængelig</title>
</head>
<body>
    <p>Servicen er ikke tilgængelig i øjeblikket.<br />Prøv venligst igen senere.</p>
</body>
</html>
