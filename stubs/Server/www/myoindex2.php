<html>
<head><title>Portal</title></head>
<body>Banner</body>
</html>
