<?xml version="1.0" encoding="utf-8"?>
<!-- The notes of report webLicenceNotes as the rows Notes.aspx builds its tree from, by sub-licence and order. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:maxs="http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webLicenceNotes.xsd">
  <xsl:template match="/">
    <Notes>
      <xsl:for-each select="//maxs:Row">
        <xsl:sort select="maxs:SubCode" />
        <xsl:sort select="maxs:OrderCode" />
        <Note Code="{maxs:Code}" SubCode="{maxs:SubCode}" OrderCode="{maxs:OrderCode}" Description="{maxs:Description}" FileName="{maxs:FileName}" />
      </xsl:for-each>
    </Notes>
  </xsl:template>
</xsl:stylesheet>
