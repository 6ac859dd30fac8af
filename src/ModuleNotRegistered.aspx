<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Olieudskiller - Modulet er ikke registreret</title>
</head>
<body>
    <p>Modulet er ikke registreret.<br />Kontakt venligst leverandøren.</p>
</body>
</html>
