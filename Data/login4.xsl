<?xml version="1.0" encoding="utf-8"?>
<!-- Petición login4: los campos del mensaje dentro del sobre SOAP del servicio -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:SOAP-ENV="http://schemas.xmlsoap.org/soap/envelope/" xmlns:ns1="http://tempuri.org">
  <xsl:output method="xml" encoding="utf-8"/>
  <xsl:template match="/">
    <SOAP-ENV:Envelope>
      <SOAP-ENV:Body>
        <ns1:login4>
          <xsl:copy-of select="/*/*"/>
        </ns1:login4>
      </SOAP-ENV:Body>
    </SOAP-ENV:Envelope>
  </xsl:template>
</xsl:stylesheet>
