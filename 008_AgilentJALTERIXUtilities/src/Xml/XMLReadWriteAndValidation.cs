using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Xml.Schema;

namespace Agilent.JALTERIX.Utilities.Xml
{
  /// <summary>
  /// XML Validation enabled file reader and writer. It can be also sued as Deserializer and Serializer class.
  /// </summary>
  public class XMLReadWriteAndValidation
  {
    /// <summary>
    /// Static, so every instance shares this one flag. It is reset to true at the start of each
    /// validation and only the validation callbacks set it to false.
    /// </summary>
    private static bool mIsConfigFileValid = true;

    /// <summary>
    /// Default Constructor
    /// </summary>
    public XMLReadWriteAndValidation()
    {
      // The flag is static, so constructing any instance resets it for all instances.
      mIsConfigFileValid = true;
    }

    /// <summary>
    /// Read and Validate file specified using Xml schema. File name and schema names
    /// are both provided in the form of file
    /// </summary>
    /// <param name="XMLFileName">full name (with path) of xml file</param>
    /// <param name="XSDFileName">full name (with path) of schema file</param>
    /// <param name="ClassType">Type of deserialized object ( e.g. typeof(classA) )</param>
    /// <param name="generateException">True if exception is to be generated otherwise false</param>
    /// <returns>Returns Deseralized object filled with Xml data</returns>
    public object ReadAndValidateXML(string XMLFileName, string XSDFileName, 
      Type ClassType, bool generateException)
    {
      XmlDocument schemaDoc = new XmlDocument();
      // With no resolver, external DTDs and entities in the schema are not fetched. Only the text
      // of the file itself is used.
      schemaDoc.XmlResolver = null;
      schemaDoc.LoadXml(System.IO.File.ReadAllText(XSDFileName));
      MemoryStream schemaStrem = new MemoryStream();
      // The stream is left positioned at its end. The stream overload rewinds it before use.
      schemaDoc.Save(schemaStrem);
      return ReadAndValidateXML(XMLFileName, schemaStrem, ClassType, generateException);
    }

    /// <summary>
    /// Loads file, validates it using specified schema (passed in as Stream instance) and
    /// deserializes validate file into object of spcified Type. Schema is passed in the form of stream
    /// </summary>
    /// <param name="XMLFileName">Xml full file name</param>
    /// <param name="XSDFileStream">schema stream</param>
    /// <param name="ClassType">Type of object created upon deserialization</param>
    /// <param name="generateException">true of exceptions to be genearated</param>
    /// <returns>Deserialized object or null</returns>
    public object ReadAndValidateXML(string XMLFileName, Stream XSDFileStream, Type ClassType, bool generateException)
    {
      XmlDocument XMLDoc = new XmlDocument();
      // With no resolver, external DTDs and entities in the XML file are not fetched.
      XMLDoc.XmlResolver = null;
      XMLDoc.LoadXml(System.IO.File.ReadAllText(XMLFileName));
      MemoryStream XMLStream = new MemoryStream();
      // The stream is left positioned at its end. The stream overload rewinds it before use.
      XMLDoc.Save(XMLStream);
      return ReadAndValidateXML(XMLStream, XSDFileStream, ClassType, generateException);
    }

    /// <summary>
    /// Loads file, validates it using specified schema (passed in as Stream instance) and
    /// deserializes validate file into object of spcified Type.  XML file and Schema are passed in the form of 
    /// streams
    /// </summary>
    /// <param name="XMLStream">xml file ready as stream</param>
    /// <param name="XMLSchema">schema ready as stream</param>
    /// <param name="ClassType">Type of object created upon deserialization</param>
    /// <param name="generateException">true of exceptions to be genearated</param>
    /// <returns>Deserialized object or null</returns>
    public object ReadAndValidateXML(System.IO.Stream XMLStream, Stream XMLSchema, Type ClassType, bool generateException)
    {
      // Callers may pass streams just written by XmlDocument.Save, which leave Position at the
      // end. Both are rewound before reading.
      XMLStream.Position = 0;
      XMLSchema.Position = 0;
      object deserializedObj = null;
      using (XmlReader xmlReader = XmlReader.Create(XMLStream))
      {
        try
        {
          // The serializer is built before validation, so an unsupported type fails here and is
          // reported by the catch below.
          XmlSerializer serializer = new XmlSerializer(ClassType);
          XmlReader xmlReaderSchema = XmlReader.Create(XMLSchema);
          if (ValidateXMLInternal(xmlReader, xmlReaderSchema, generateException))
          {
            // The validation pass read the stream to its end. It must be rewound, or the
            // serializer would see no content.
            XMLStream.Position = 0;
            deserializedObj = serializer.Deserialize(XMLStream);
            xmlReader.Close();
            xmlReaderSchema.Close();
          }
        }
        catch (Exception ex)
        {
          // XmlSerializer wraps the real cause in an InvalidOperationException, so the inner
          // message is shown when there is one. The method then returns null.
          MessageBox.Show(ex.InnerException != null ? ex.InnerException.Message : ex.Message,
            "Error during xml validation");
        }
      }
      return deserializedObj;
    }
    /// <summary>
    /// Loads file, validates it using specified schema (passed in as Stream instance) and
    /// deserializes validate file into object of spcified Type.  XML file and Schema are passed in the form of 
    /// streams. Flags can be added to enable inline schema processing etc.
    /// </summary>
    /// <param name="XMLStream">xml file ready as stream</param>
    /// <param name="XMLSchema">schema ready as stream</param>
    /// <param name="ClassType">Type of object created upon deserialization</param>
    /// <param name="generateException">true of exceptions to be genearated</param>
    /// <param name="flags">can include inline schema processing, identity contraints etc</param>
    /// <returns>Deserialized object or null</returns>
    public object ReadAndValidateXML(System.IO.Stream XMLStream, Stream XMLSchema, Type ClassType, bool generateException,
        XmlSchemaValidationFlags flags)
    {
      // Both streams are rewound because callers may pass streams left at their end by a previous
      // write.
      XMLStream.Position = 0;
      XMLSchema.Position = 0;
      object deserializedObj = null;
      using (XmlReader xmlReader = XmlReader.Create(XMLStream))
      {
        try
        {
          XmlSerializer serializer = new XmlSerializer(ClassType);
          XmlReader xmlReaderSchema = XmlReader.Create(XMLSchema);
          if (ValidateXMLInternal(xmlReader, xmlReaderSchema, generateException, flags))
          {
            // The validation pass read the stream to its end, so it must be rewound before
            // deserializing.
            XMLStream.Position = 0;
            deserializedObj = serializer.Deserialize(XMLStream);
            xmlReader.Close();
            xmlReaderSchema.Close();
          }
        }
        catch (Exception ex)
        {
          // The inner message is preferred because serializer failures carry the real cause there.
          // The method returns null after showing it.
          MessageBox.Show(ex.InnerException != null ? 
              ex.InnerException.Message : ex.Message, "Error during xml validation");
        }
      }
      return deserializedObj;
    }

    /// <summary>
    /// Loads and deserializes pre-validated (externally) file or part of it
    /// passed in as xml node reader.
    /// </summary>
    /// <param name="reader">read object (can read node as well as the whole xml file)</param>
    /// <param name="ClassType">Type of object created upon deserialization</param>
    /// <param name="generateException">true of exceptions to be genearated</param>
    /// <returns>Deserialized object or null</returns>
    public object ReadXML(System.Xml.XmlNodeReader reader, Type ClassType, bool generateException)
    {
      object deserializedObj = null;
      try
      {
        XmlSerializer serializer = new XmlSerializer(ClassType);
        // Any failure is silently swallowed, and the caller receives null.
        deserializedObj = serializer.Deserialize(reader);
        reader.Close();
      }
      catch
      {
      }
      return deserializedObj;
    }

    /// <summary>
    /// Loads and deserializes pre-validated (externally) file or part of it
    /// passed in as stream.
    /// </summary>
    /// <param name="reader">read object as a stream</param>
    /// <param name="ClassType">Type of object created upon deserialization</param>
    /// <param name="generateException">true of exceptions to be genearated</param>
    /// <returns>Deserialized object or null</returns>
    public object ReadXML(System.IO.Stream reader, Type ClassType, bool generateException)
    {
      object deserializedObj = null;
      try
      {
        XmlSerializer serializer = new XmlSerializer(ClassType);
        // Any failure is silently swallowed, and the caller receives null. The stream is closed
        // only on success.
        deserializedObj = serializer.Deserialize(reader);
        reader.Close();
      }
      catch
      {
      }
      return deserializedObj;
    }

    /// <summary>
    /// Seriealizes object into the form of xml file
    /// </summary>
    /// <param name="fileName">Full xml output file name</param>
    /// <param name="ClassType">Type of serialized object ( e.g. typeof(classA) )</param>
    /// <param name="saveContent">Serialized object instance</param>
    public void WriteXML(string fileName, Type ClassType, object saveContent)
    {
      try
      {
        XmlSerializer serializer = new XmlSerializer(ClassType);
        // StreamWriter overwrites an existing file and writes UTF-8.
        StreamWriter writer = new StreamWriter(fileName);
        serializer.Serialize(writer, saveContent);
        writer.Close();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.InnerException != null ? 
          ex.InnerException.Message : ex.Message, "Error saving \"" + fileName + "\"");
      }
    }
    /// <summary>
    /// Seriealizes object into the form of xml file and saves specified schema name at the beginning 
    /// of the xml document
    /// </summary>
    /// <param name="fileName">Full xml output file name</param>
    /// <param name="ClassType">Type of serialized object ( e.g. typeof(classA) )</param>
    /// <param name="saveContent">Serialized object instance</param>
    /// <param name="schemaFileName">Schema file name</param>
    public void WriteXML(string fileName, Type ClassType, object saveContent, string schemaFileName)
    {
      using (MemoryStream memStream = new MemoryStream())
      {
        try
        {
          XmlSerializer serializer = new XmlSerializer(ClassType);
          serializer.Serialize(memStream, saveContent);
          memStream.Position = 0;
          XmlDocument doc = new XmlDocument();
          doc.Load(memStream);
          // The attribute goes in the XML Schema instance namespace with the "xsi" prefix. This
          // lets validating readers find the schema for elements that have no namespace.
          XmlAttribute newAttr = doc.CreateAttribute("xsi", "noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
          newAttr.Value = schemaFileName;
          doc.DocumentElement.SetAttributeNode(newAttr);
          // This overwrites the target file. On any failure a message box is shown and nothing is
          // returned to the caller.
          doc.Save(fileName);
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.InnerException != null ? 
            ex.InnerException.Message : ex.Message, "Error saving \"" + fileName + "\"");
        }
      }
    }
    /// <summary>
    /// Validates XML file according to the schema
    /// </summary>
    /// <param name="XMLStream">XML file as stream</param>
    /// <param name="XMLSchema">Schema file as stream</param>
    /// <param name="generateException">true if exceptions are generated upon validation error</param>
    /// <returns></returns>
    public bool ValidateXML(Stream XMLStream, Stream XMLSchema, bool generateException)
    {
      // Both streams are rewound so validation starts at the first byte.
      XMLStream.Position = 0;
      XMLSchema.Position = 0;
      using (XmlReader xmlReader = XmlReader.Create(XMLStream))
      {
        try
        {
          XmlReader xmlReaderSchema = XmlReader.Create(XMLSchema);
          return ValidateXMLInternal(xmlReader, xmlReaderSchema, generateException);
        }
        catch (Exception ex)
        {
          // Any exception is reported in a message box, and the method then returns false.
          MessageBox.Show(ex.InnerException != null ?
            ex.InnerException.Message : ex.Message, "Error during xml validation");
        }
      }
      return false;
    }
    /// <summary>
    /// Validates XML according to Schema with default flags
    /// </summary>
    /// <param name="xmlReader">XML vile represented as XMLReader</param>
    /// <param name="xmlReaderSchema">Schema file represented as XMLReader</param>
    /// <param name="generateException">true if exceptions are generated upon validation error</param>
    /// <returns>true if validation is successfull</returns>
    private bool ValidateXMLInternal(XmlReader xmlReader, XmlReader xmlReaderSchema, bool generateException)
    {
      XmlSchemaValidationFlags flags = new XmlSchemaValidationFlags();
      // Inline schemas, identity constraints (unique/key/keyref) and xml: attributes are
      // processed. Warnings are also reported, and they mark the file invalid.
      flags = flags | XmlSchemaValidationFlags.ProcessInlineSchema 
        | XmlSchemaValidationFlags.ProcessIdentityConstraints | XmlSchemaValidationFlags.AllowXmlAttributes
        | XmlSchemaValidationFlags.ReportValidationWarnings;
      return ValidateXMLInternal(xmlReader, xmlReaderSchema, generateException, flags);
    }

    /// <summary>
    /// Validates XML according to Schema with flags
    /// </summary>
    /// <param name="xmlReader">XML vile represented as XMLReader</param>
    /// <param name="xmlReaderSchema">Schema file represented as XMLReader</param>
    /// <param name="generateException">true if exceptions are generated upon validation error</param>
    /// <param name="flags">different options regarding validation process</param>
    /// <returns>true if validation is successfull</returns>
    private bool ValidateXMLInternal(XmlReader xmlReader, XmlReader xmlReaderSchema, bool generateException,
      XmlSchemaValidationFlags flags)
    {
      // Reset before reading so a failure from an earlier validation does not carry over into this
      // result.
      mIsConfigFileValid = true;
      XmlReaderSettings settings = new XmlReaderSettings();
      settings.ValidationType = ValidationType.Schema;
      // A null target namespace takes the namespace declared in the schema itself.
      settings.Schemas.Add(null, xmlReaderSchema);
      settings.ValidationFlags = flags;
      if (generateException)
        settings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBackException);
      else
        settings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBackNoException);

      XmlReader checkXmlReader = XmlReader.Create(xmlReader, settings);
      // Validation only happens as the reader advances. Reading to the end fires every error or
      // warning through the handler before the flag is read.
      while (checkXmlReader.Read()) { }
      checkXmlReader.Close();

      // Removing a freshly created delegate works because delegates compare equal by target and
      // method. This unsubscribes the handler added above.
      if (generateException)
        settings.ValidationEventHandler -= new ValidationEventHandler(ValidationCallBackException);
      else
        settings.ValidationEventHandler -= new ValidationEventHandler(ValidationCallBackNoException);

      // This is true only if no callback fired during the read. With ReportValidationWarnings set,
      // a warning also makes it false.
      return mIsConfigFileValid;
    }

    /// <summary>
    /// exception version of callback
    /// </summary>
    /// <param name="sender">object instance generating this event</param>
    /// <param name="args">event's arguments (error message etc)</param>
    private void ValidationCallBackException(object sender, System.Xml.Schema.ValidationEventArgs args)
    {
      MessageBox.Show(String.Format(System.Globalization.CultureInfo.InvariantCulture, 
        "{0} Line number {1}", args.Message, args.Exception.LineNumber), "Validation error");
      // Any error or warning marks the file invalid after it is shown with its line number.
      mIsConfigFileValid = false;
    }

    /// <summary>
    /// no exception version of callback
    /// </summary>
    /// <param name="sender">object instance generating this event</param>
    /// <param name="args">event's arguments (error message etc)</param>
    private void ValidationCallBackNoException(object sender, System.Xml.Schema.ValidationEventArgs args)
    {
      // The file is marked invalid without notifying the user.
      mIsConfigFileValid = false;
    }

    /// <summary>
    /// Merges main schema and include schema into one unified schema
    /// </summary>
    /// <param name="mainSchema">main schema to include includeSchema into</param>
    /// <param name="includeSchema">included schema</param>
    /// <returns>merged schema</returns>
    public static MemoryStream AddIncludeSchema(MemoryStream mainSchema, MemoryStream includeSchema)
    {
      XmlDocument mainDoc = new XmlDocument();
      XmlDocument includeDoc = new XmlDocument();
      // Neither document resolves external references. An xs:include is handled by merging below,
      // not by loading the referenced file.
      mainDoc.XmlResolver = null;
      includeDoc.XmlResolver = null;

      mainDoc.Load(mainSchema);
      includeDoc.Load(includeSchema);

      XmlDocument newDoc = AddIncludeSchema(mainDoc, includeDoc);

      // The merged text is re-encoded as UTF-8 into a new stream, positioned at 0 and ready to
      // read.
      return new MemoryStream(Encoding.UTF8.GetBytes(newDoc.OuterXml));
    }

    /// <summary>
    /// Merges main schema and include schema into one unified schema
    /// </summary>
    /// <param name="mainSchema">main schema to include includeSchema into</param>
    /// <param name="includeSchema">included schema</param>
    /// <returns>merged schema</returns>
    public static XmlDocument AddIncludeSchema(XmlDocument mainSchema, XmlDocument includeSchema)
    {
      // Every child of the include schema, including comments, is deep-imported and appended after
      // the main schema's existing children. Definitions are not checked for duplicates.
      foreach (XmlNode children in includeSchema.DocumentElement.ChildNodes)
        mainSchema.DocumentElement.AppendChild(mainSchema.ImportNode(children, true));

      XmlNode nodeToRemove = null;
      foreach (XmlNode children in mainSchema.DocumentElement.ChildNodes)
      {
        // The match is on the literal qualified name, so an include written with another prefix is
        // not found. Only the first match is removed.
        if (children.Name == "xs:include")
        {
          nodeToRemove = children;
          break;
        }
      }

      // If no xs:include exists, the merged schema is returned with all its original children
      // kept.
      if (nodeToRemove != null)
        mainSchema.DocumentElement.RemoveChild(nodeToRemove);

      return mainSchema;
    }
  }
}
