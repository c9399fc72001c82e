<?xml version="1.0" encoding="utf-8"?>
<!-- Respuesta login3: el elemento que contiene RETURN_CODE, del servicio o de la respuesta local -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" encoding="utf-8"/>
  <xsl:template match="/">
    <xsl:copy-of select="(//*[RETURN_CODE])[1]"/>
  </xsl:template>
</xsl:stylesheet>
