<?xml version="1.0" encoding="utf-8"?>
<!-- Stand-in for the Silverlight SDK's XAML code generation: writes a page's partial class. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
  <xsl:output method="text" />
  <xsl:param name="file" />
  <xsl:template match="/*">
namespace <xsl:value-of select="substring-before(@x:Class, '.')" />
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    partial class <xsl:value-of select="substring-after(@x:Class, '.')" />
    {
<xsl:for-each select="//*[@x:Name]">        internal <xsl:value-of select="concat(local-name(), ' ', @x:Name)" />;
</xsl:for-each>
        public void InitializeComponent()
        {
            System.Windows.Application.LoadComponent(this, new System.Uri("<xsl:value-of select="$file" />", System.UriKind.Relative));
<xsl:for-each select="//*[@x:Name]">            this.<xsl:value-of select="@x:Name" /> = (<xsl:value-of select="local-name()" />)this.FindName("<xsl:value-of select="@x:Name" />");
</xsl:for-each>        }
    }
}
</xsl:template>
</xsl:stylesheet>
