<html>
<head><title>Portal ALROLOR1</title></head>
<body>Banner</body>
</html>
