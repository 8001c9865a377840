<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/reportValues">
    <html><body><h1>Storage costs</h1><p><xsl:value-of select="Costs_B1"/></p></body></html>
  </xsl:template>
</xsl:stylesheet>
