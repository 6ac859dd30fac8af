<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Default.aspx.cs" Inherits="_Default" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Olieudskiller - Log ind</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:HiddenField ID="HiddenField_SelectedLanguage" runat="server" />
        <asp:HiddenField ID="HiddenField_GoogleMapsEnabled" runat="server" />
        <p>
            <a id="link_DA" runat="server" href="#" onclick="document.getElementById('HiddenField_SelectedLanguage').value = 'da-DK';">Dansk</a>
            <a id="link_EN" runat="server" href="#" onclick="document.getElementById('HiddenField_SelectedLanguage').value = 'en-US';">English</a>
        </p>
        <p>Bruger-navn: <asp:TextBox ID="TextBox_UserName" runat="server" /></p>
        <p>Adgangskode: <asp:TextBox ID="TextBox_Password" runat="server" TextMode="Password" /></p>
        <asp:Button ID="Button_Login" runat="server" Text="Log ind" OnClick="Button_Login_Click" />
        <div id="div_connectedTo" runat="server"></div>
        <div id="div_progVers" runat="server"></div>
    </form>
</body>
</html>
