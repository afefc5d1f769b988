// MeldeVia.Xml example: validates a document with a schema kept in the schema cache.
// usage: MeldeViaXmlExample <schema.xsd> <target namespace> <document.xml>
using System.Xml;
using MeldeVia.Xml;

var cache = new K2XmlSchemaCache();
if (!cache.AddSchema(true, "Example", args[1], args[0]))
{
    Console.WriteLine("bad schema: " + cache.LastErrorMsg);
    return 1;
}
var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema, Schemas = cache.GetSet(true, "Example") };
int errors = 0;
settings.ValidationEventHandler += (s, e) => { errors++; Console.WriteLine(e.Message); };
using (XmlReader reader = XmlReader.Create(args[2], settings)) while (reader.Read()) { }
Console.WriteLine(errors == 0 ? "valid" : errors + " errors");
return errors == 0 ? 0 : 1;
