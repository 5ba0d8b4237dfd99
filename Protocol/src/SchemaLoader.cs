/*
 * Loads an XML schema from a file and validates an XML document against it, turning any failure
 * into an exception whose message adds a prefix read from PackedStringTable. ValidateDocument
 * calls LoadSchema, and both validation callbacks throw, so the first schema or document error
 * stops processing rather than being collected.
 */
namespace Protocol;

using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

public class SchemaLoader
{
    public SchemaLoader()
    {
    }

    public XmlSchema LoadSchema(string schemaPath)
    {
        XmlTextReader xmlTextReader = new XmlTextReader(schemaPath);
        // Setting XmlResolver to null keeps external references in the schema from being resolved.
        xmlTextReader.XmlResolver = null;
        XmlSchema result;
        try
        {
            XmlSchema xmlSchema = XmlSchema.Read(xmlTextReader, new ValidationEventHandler(this.OnSchemaValidation));
            xmlTextReader.Close();
            result = xmlSchema;
        }
        catch (Exception ex)
        {
            bool flag = xmlTextReader != null;
            if (flag)
            {
                xmlTextReader.Close();
            }

            // Wraps the failure: only its message is kept, after a prefix, and the inner exception
            // is dropped.
            throw new Exception(PackedStringTable.ReadString(10369) + ex.Message);
        }

        return result;
    }

    public void ValidateDocument(string documentPath, string schemaPath)
    {
        try
        {
            XmlTextReader xmlTextReader = new XmlTextReader(documentPath);
            xmlTextReader.XmlResolver = null;
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            XmlSchema item = this.LoadSchema(schemaPath);
            xmlReaderSettings.Schemas.Add(item);
            xmlReaderSettings.ValidationType = ValidationType.Schema;
            xmlReaderSettings.ValidationEventHandler += this.OnDocumentValidation;
            XmlReader xmlReader = XmlReader.Create(xmlTextReader, xmlReaderSettings);
            // Reading to the end drives validation, since each node read is checked against the
            // schema.
            do
            {
            } while (xmlReader.Read());

            xmlReader.Close();
            xmlTextReader.Close();
        }
        catch (Exception ex)
        {
            throw new Exception(PackedStringTable.ReadString(10424) + ex.Message);
        }
    }

    private void OnDocumentValidation(object sender, ValidationEventArgs e)
    {
        throw new Exception(PackedStringTable.ReadString(10471) + e.Message);
    }

    private void OnSchemaValidation(object sender, ValidationEventArgs e)
    {
        throw new Exception(PackedStringTable.ReadString(10508) + e.Message);
    }
}
