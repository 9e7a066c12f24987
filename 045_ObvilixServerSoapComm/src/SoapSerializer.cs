/*
 * Turns call requests into SOAP 1.1 envelopes and reads replies back. It does this either through
 * an XmlSerializer built from a SOAP-encoded type mapping, or through hand-written readers and
 * writers for two fixed call shapes. Each writer emits the XML declaration, an Envelope with
 * namespace declarations and a Body, then the payload. Each reader consumes the Envelope and Body
 * start tags, reads the payload or a Fault, then consumes the end tags. A Fault in the reply
 * becomes a FaultException<ExceptionDetail> whose inner exception message is the fault detail
 * text. The response readers convert typed text through CastObject, which picks a CLR type from an
 * item's first attribute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;

namespace Obvilix.Server.SoapComm
{
    /// <summary>
    /// Holds one XmlSerializer fixed at construction, which Serialize and Deserialize use for the
    /// body content. The EmbeddedSoapMethod and UnencryptedSoapMethod members write and read their
    /// XML by hand and do not touch that serializer.
    /// </summary>
    public class SoapSerializer
    {

        #region Constants
        /// <summary>
        /// Type hints are matched by their ending, so a prefixed hint such as "xsd:int" still
        /// matches "int". The match is case-sensitive, except for the binary hint: "unsignedInt"
        /// ends with "Int", not "int".
        /// </summary>
        internal const string XmlSchemaTypes_BinaryBase64 = "binary";
        internal const string XmlSchemaTypes_String = "string";
        internal const string XmlSchemaTypes_Boolean = "boolean";
        internal const string XmlSchemaTypes_Double = "double";
        internal const string XmlSchemaTypes_Float = "float";
        internal const string XmlSchemaTypes_UByte = "unsignedByte";
        internal const string XmlSchemaTypes_UInt = "unsignedInt";
        internal const string XmlSchemaTypes_ULong = "unsignedLong";
        internal const string XmlSchemaTypes_UShort = "unsignedShort";
        internal const string XmlSchemaTypes_Byte = "byte";
        internal const string XmlSchemaTypes_Int = "int";
        internal const string XmlSchemaTypes_Long = "long";
        internal const string XmlSchemaTypes_Short = "short";

        /// <summary>
        /// Envelope, Body and Fault are written and matched in this namespace. Payload elements
        /// such as FunctionName are written with no namespace and matched by name only.
        /// </summary>
        internal const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        internal const string SoapEncoding = "http://schemas.xmlsoap.org/soap/encoding/";

        internal const string SoapEnvelope = "Envelope";
        internal const string SoapBody = "Body";
        internal const string SoapEncodingStyle = "encodingStyle";
        internal const string SoapTag = "s";

        /// <summary>
        /// Evaluates to "s:Fault". Only the catch in Deserialize uses it, comparing it with the
        /// reader's text after a failed read.
        /// </summary>
        internal const string SoapFaultElement = SoapTag + ":" + SoapFault;
        internal const string SoapFault = "Fault";
        internal const string SoapFaultDetail = "detail";
        internal const string SoapFaultCode = "faultcode";
        internal const string SoapFaultMessage = "faultstring";




        #region EmbeddedSoapMethod body tags
        /// <summary>
        /// The same local names serve both request shapes and response shapes. Requests write them;
        /// the response readers match them with IsStartElement and ReadStartElement.
        /// </summary>
        internal const string SoapEmbeddedSoapMethod = "EmbeddedSoapMethod";
        internal const string SoapEmbeddedSoapMethodFunctionName = "FunctionName";
        internal const string SoapEmbeddedSoapMethodParams = "Parameters";
        internal const string SoapEmbeddedSoapMethodParamItem = "ParameterItem";
        #endregion

        #region EmbeddedSoapMethodResponse body tags
        internal const string SoapEmbeddedSoapMethodResponse = "EmbeddedSoapMethodResponse";
        internal const string SoapEmbeddedSoapMethodResult = "EmbeddedSoapMethodResult";
        internal const string SoapEmbeddedSoapMethodResultHResult = "HResult";
        internal const string SoapEmbeddedSoapMethodResultReturnValue = "ReturnValue";
        internal const string SoapEmbeddedSoapMethodResultOutParams = "OutParams";   
        internal const string SoapEmbeddedSoapMethodResultOutParamItem = "OutParamItem";   
        
        #endregion

        
        
        #region UnencryptedSoapMethod body tags
        internal const string SoapUnencryptedSoapMethod = "UnencryptedSoapMethod";
        internal const string SoapUnencryptedSoapMethodFunctionName = "FunctionName";
        internal const string SoapUnencryptedSoapMethodParams = "Parameters";
        internal const string SoapUnencryptedSoapMethodParamItem = "ParameterItem";
        #endregion

        #region UnencryptedSoapMethodResponse body tags
        internal const string SoapUnencryptedSoapMethodResponse = "UnencryptedSoapMethodResponse";
        internal const string SoapUnencryptedSoapMethodResult = "UnencryptedSoapMethodResult";
        internal const string SoapUnencryptedSoapMethodResultHResult = "HResult";
        internal const string SoapUnencryptedSoapMethodResultReturnValue = "ReturnValue";
        internal const string SoapUnencryptedSoapMethodResultOutParams = "OutParams";
        internal const string SoapUnencryptedSoapMethodResultOutParamItem = "OutParamItem";

        #endregion
        #endregion
        /// <summary>
        /// Built once by the main constructor from the imported SOAP mapping and never replaced
        /// afterwards.
        /// </summary>
        internal XmlSerializer serializer;

        /// <summary>
        /// Every other constructor chains here. extraTypes must be a non-null array; the shorter
        /// overloads pass an empty one. Each extra type is included before ImportTypeMapping so the
        /// resulting mapping can also handle those types when they appear as derived or
        /// object-typed members.
        /// </summary>
        public SoapSerializer(Type type, SoapAttributeOverrides overrides,
            Type[] extraTypes, string defaultNamespace)
        {


            SoapReflectionImporter importer =
                new SoapReflectionImporter(overrides, defaultNamespace);

            for (int i = 0; i < extraTypes.Length; i++)
            {
                importer.IncludeType(extraTypes[i]);
            }

            XmlTypeMapping mapping = importer.ImportTypeMapping(type);
            serializer = new XmlSerializer(mapping);

        }

        /// <summary>
        /// Convenience overloads that pass null overrides, a null default namespace and an empty
        /// extra-type array where the caller gives none.
        /// </summary>
        public SoapSerializer(Type type, Type[] extraTypes)
            : this(type, null, extraTypes, null)
        {
        }

        public SoapSerializer(Type type, SoapAttributeOverrides overrides)
            : this(type, overrides, new Type[0], null)
        {
        }
        public SoapSerializer(Type type)
            : this(type, null, new Type[0], null)
        {
        }

        public SoapSerializer(Type type, string defaultNamespace)
            : this(type, null, new Type[0], defaultNamespace)
        {
        }


        /// <summary>
        /// Wraps the TextWriter in an XmlTextWriter indented by two spaces. It passes null
        /// namespaces, so the default s, soapenc, xsi and xsd prefixes and the Body encodingStyle
        /// attribute are written.
        /// </summary>
        public void Serialize(TextWriter textWriter, object o)
        {
            XmlTextWriter writer = new XmlTextWriter(textWriter);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 2;
            Serialize(writer, o, null);
        }

        /// <summary>
        /// Same as the overload above, but the namespaces go through unchanged, and they decide how
        /// the envelope header is written.
        /// </summary>
        public void Serialize(TextWriter textWriter, object o,
            XmlSerializerNamespaces namespaces)
        {
            XmlTextWriter writer = new XmlTextWriter(textWriter);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 2;
            Serialize(writer, o, namespaces);
        }

        /// <summary>
        /// A null encoding makes XmlTextWriter write UTF-8 to the stream. Otherwise this matches
        /// the TextWriter overloads.
        /// </summary>
        public void Serialize(Stream stream, object o)
        {
            XmlTextWriter writer = new XmlTextWriter(stream, null);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 2;
            Serialize(writer, o, null);
        }

        public void Serialize(Stream stream, object o,
            XmlSerializerNamespaces namespaces)
        {
            XmlTextWriter writer = new XmlTextWriter(stream, null);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 2;
            Serialize(writer, o, namespaces);

        }

        public void Serialize(XmlWriter xmlWriter, object o)
        {
            Serialize(xmlWriter, o, (XmlSerializerNamespaces)null);
        }
        /// <summary>
        /// The writer must not have written anything yet, because WriteStartDocument has to come
        /// first. Null namespaces give a prefixed s:Envelope with four declarations and
        /// s:encodingStyle on Body. A non-null but empty set gives the same envelope but no
        /// encodingStyle. A non-empty set writes the Envelope with whatever prefix the writer
        /// resolves and declares each given prefix itself.
        /// </summary>
        public void Serialize(XmlWriter xmlWriter, object o,
            XmlSerializerNamespaces namespaces)
        {
            xmlWriter.WriteStartDocument();
            if (namespaces != null && namespaces.Count > 0)
            {
                xmlWriter.WriteStartElement(SoapEnvelope, SoapNamespace);

                XmlQualifiedName[] qualifiedNames = namespaces.ToArray();

                for (int i = 0; i < qualifiedNames.Length; i++)
                {
                    string name = qualifiedNames[i].Name;
                    string namespaceString = qualifiedNames[i].Namespace;

                    // An empty namespace counts as prefix "". Its xmlns attribute is therefore
                    // written only when its name is non-empty, e.g. name "x" gives xmlns:x="".
                    string prefix = (namespaceString == null || namespaceString.Length == 0) ? "" : xmlWriter.LookupPrefix(namespaceString);

                    // Skips a declaration only when the writer already maps that namespace to the
                    // same prefix. A namespace bound under a different prefix is declared again
                    // under the requested name.
                    if (prefix == null || prefix != name)
                    {
                        xmlWriter.WriteAttributeString("xmlns", name, null, namespaceString);
                    }
                }
            }
            else
            {
                xmlWriter.WriteStartElement(SoapTag, SoapEnvelope, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", SoapTag, null, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", "soapenc", null, SoapEncoding);
                xmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                xmlWriter.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            }
            xmlWriter.WriteStartElement(SoapBody, SoapNamespace);
            // encodingStyle is tied to null namespaces, not to the empty-set case, so an empty
            // XmlSerializerNamespaces drops it.
            if (namespaces == null)
            {
                xmlWriter.WriteAttributeString(SoapTag, SoapEncodingStyle,
                   null, SoapEncoding);
            }
            // The mapped object is written inside Body with the caller's namespaces. Flush after
            // the two end tags pushes all output to the underlying stream or TextWriter.
            serializer.Serialize(xmlWriter, o, namespaces);
            xmlWriter.WriteEndElement(); // </s:Body>
            xmlWriter.WriteEndElement(); // </s:Envelope>
            xmlWriter.Flush();

        }



        public object Deserialize(Stream stream)
        {
            XmlTextReader reader = new
                XmlTextReader(stream);
            // Only significant whitespace is reported. The configured reader then goes to the
            // XmlReader overload, which does the actual parsing.
            reader.WhitespaceHandling = WhitespaceHandling.Significant;
            reader.Normalization = true;		// Add default attributes
            reader.XmlResolver = null;			// Disallow access to external XML data

            return Deserialize(reader);
        }

        /// <summary>
        /// Same reader set-up as the Stream overload, over a TextReader.
        /// </summary>
        public object Deserialize(TextReader textReader)
        {
            XmlTextReader reader = new
                XmlTextReader(textReader);
            reader.WhitespaceHandling = WhitespaceHandling.Significant;
            reader.Normalization = true;		// Add default attributes
            reader.XmlResolver = null;			// Disallow access to external XML data

            return Deserialize(reader);
        }

        /// <summary>
        /// Envelope and then Body, both in the SOAP namespace, must be the next content;
        /// ReadStartElement throws XmlException otherwise. A Fault child ends the call with an
        /// exception. Otherwise the serializer reads one object, and the Body and Envelope end tags
        /// must follow it.
        /// </summary>
        public object Deserialize(XmlReader xmlReader)
        {

            object rValue = null;

            xmlReader.ReadStartElement(SoapEnvelope, SoapNamespace);

            xmlReader.ReadStartElement(SoapBody, SoapNamespace);
            // Check if it is Fault before deserializing the body content
            if (xmlReader.IsStartElement(SoapFault, SoapNamespace))
            {
                // faultcode must come before faultstring, and both are required. Each is read as
                // plain text.
                string faultCode;
                string faultMessage;
                string faultDetail = string.Empty;
                xmlReader.ReadStartElement(SoapFault, SoapNamespace); // Fault
                xmlReader.ReadStartElement(SoapFaultCode); // FaultCode
                faultCode = xmlReader.ReadContentAsString();
                xmlReader.ReadEndElement(); // End Fault Code
                xmlReader.ReadStartElement(SoapFaultMessage); // FaultMessage
                faultMessage = xmlReader.ReadContentAsString();
                xmlReader.ReadEndElement(); // End FaultMessage
                // Detail is optional, and without it the inner exception message is empty. In this
                // path, as in the Embedded and Unencrypted readers, faultcode and faultstring are
                // read with no namespace.
                if (xmlReader.IsStartElement(SoapFaultDetail, SoapNamespace))
                {
                    xmlReader.ReadStartElement(SoapFaultDetail, SoapNamespace); // Detail
                    faultDetail = xmlReader.ReadContentAsString();
                    xmlReader.ReadEndElement(); // End Detail
                }
                xmlReader.ReadEndElement(); // End Fault
                xmlReader.ReadEndElement(); // Body
                xmlReader.ReadEndElement(); // Envelope

                // The fault detail text becomes the message of an InvalidOperationException
                // wrapped in ExceptionDetail. faultstring becomes the reason and faultcode the
                // code. The whole envelope has been consumed by the time this throws.
                ExceptionDetail detail = new ExceptionDetail(new InvalidOperationException(faultDetail));
                throw new FaultException<ExceptionDetail>(detail, faultMessage, new FaultCode(faultCode));

            }

            // XmlSerializer reports unknown or malformed body content as
            // InvalidOperationException. Other exception types pass through untouched.
            try
            {
                rValue = serializer.Deserialize(xmlReader);
            }
            catch (InvalidOperationException ex)
            {
                ExceptionDetail detail = null;
                // After the failed read, the text at the reader's current position is trimmed,
                // lower-cased and compared with "s:Fault". A match throws a FaultException with a
                // null reason, that text as the code and the original exception as detail. Any
                // other text leads to a bare rethrow, which keeps the original stack trace.
                string exceptionType = xmlReader.ReadString();
                if (exceptionType.Trim().ToLowerInvariant().Equals(SoapFaultElement.ToLowerInvariant()))
                {
                    string faultMessage = null;
                    string faultCode = exceptionType;
                    detail = new ExceptionDetail(ex);
                    throw new FaultException<ExceptionDetail>(detail, faultMessage, new FaultCode(faultCode));
                }
                else
                {
                    string msg = "The Element \"" + xmlReader.ReadString() + "\" is not a FunctionType. ";
                    throw;
                }

            }
            // Reached only after a successful read. The Body and Envelope end tags must come next.
            xmlReader.ReadEndElement(); // Body
            xmlReader.ReadEndElement(); // Envelope
            return rValue;
        }




        /// <summary>
        /// Reads the fixed reply shape
        /// Envelope/Body/EmbeddedSoapMethodResponse/EmbeddedSoapMethodResult. The result holds
        /// HResult, an optional ReturnValue and a required OutParams list, in that order. Returns
        /// null when Body starts with neither the response element nor a Fault and its end tags
        /// follow. A Fault throws instead of returning.
        /// </summary>
        public EmbeddedSoapMethodResponse DeserializeEmbeddedSoapMethodResponse(XmlReader xmlReader)
        {

            EmbeddedSoapMethodResponse response = null;

            // Kept as -1 when the HResult element has no text.
            int rHResult = -1;
            object rObjReturnValue = null;
            List<object> rOutParamsList = new List<object>();
            string tempReadContent = string.Empty;

            // Read Head
            xmlReader.ReadStartElement(SoapEnvelope, SoapNamespace);

            xmlReader.ReadStartElement(SoapBody, SoapNamespace);

            if (xmlReader.IsStartElement(SoapEmbeddedSoapMethodResponse))
            {
                // Read 
                xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResponse);

                xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResult); // EmbeddedSoapMethodResult
                xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResultHResult); // HResult

                tempReadContent = xmlReader.ReadContentAsString();
                if (tempReadContent != string.Empty)
                {
                    // Non-numeric text throws FormatException, and values outside Int32 such as
                    // "2147483648" throw OverflowException. Neither is caught here.
                    rHResult = Convert.ToInt32(tempReadContent);
                }
                xmlReader.ReadEndElement(); // end HResult;

                if (xmlReader.IsStartElement(SoapEmbeddedSoapMethodResultReturnValue))
                {
                    string type = string.Empty;
                    // The type hint is the first attribute's value, whatever that attribute is
                    // called; e.g. xsi:type="xsd:int" gives "xsd:int". With no attributes the hint
                    // stays empty, and CastObject then keeps the text as a string.
                    if (xmlReader.HasAttributes)
                    {
                        type = xmlReader.GetAttribute(0);
                    }
                    xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResultReturnValue); // ReturnValue;
                    tempReadContent = xmlReader.ReadContentAsString();
                    // Empty text leaves ReturnValue null without calling CastObject.
                    if (tempReadContent != string.Empty)
                    {
                        CastObject(type, tempReadContent, out rObjReturnValue);
                    }
                    xmlReader.ReadEndElement(); // end ReturnValue;

                }

                // OutParams must be present even when ReturnValue is absent, or ReadStartElement
                // throws.
                xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResultOutParams); // OutParams
                // Items are read until the next element is not an OutParamItem.
                while (xmlReader.IsStartElement(SoapEmbeddedSoapMethodResultOutParamItem))
                {
                    string type = string.Empty;
                    if (xmlReader.HasAttributes)
                    {
                        type = xmlReader.GetAttribute(0);
                    }
                    xmlReader.ReadStartElement(SoapEmbeddedSoapMethodResultOutParamItem); // OutParamItem

                    tempReadContent = xmlReader.ReadContentAsString();
                    if (tempReadContent != string.Empty)
                    {
                        object outParamItemObj;
                        CastObject(type, tempReadContent, out outParamItemObj);
                        // An item with empty text, or with a hint that matches no known type,
                        // yields null and is dropped. OutParams can then be shorter than the list
                        // sent, with later items moving to lower indices. For example, int items
                        // "5", "" and "7" give {5, 7}.
                        if (outParamItemObj != null)
                        {
                            rOutParamsList.Add(outParamItemObj);
                        }

                    }
                    xmlReader.ReadEndElement(); // end OutParamItem

                }
                xmlReader.ReadEndElement(); // end OutParams

                // Closes EmbeddedSoapMethodResult; the end tag after it closes
                // EmbeddedSoapMethodResponse.
                xmlReader.ReadEndElement();

                // Read End
                xmlReader.ReadEndElement();


                // The response object is created only after the whole response element has been
                // read.
                response = new EmbeddedSoapMethodResponse();
                response.HResult = rHResult;
                response.ReturnValue = rObjReturnValue;
                response.OutParams = rOutParamsList.ToArray();
            }
            else if (xmlReader.IsStartElement(SoapFault, SoapNamespace))
            {
                string faultCode;
                string faultMessage;
                string faultDetail = string.Empty;
                xmlReader.ReadStartElement(SoapFault, SoapNamespace); // Fault
                // faultcode, faultstring and detail are matched by local name with an empty
                // namespace; Deserialize matches detail in the SOAP namespace.
                xmlReader.ReadStartElement(SoapFaultCode); // FaultCode
                faultCode = xmlReader.ReadContentAsString();
                xmlReader.ReadEndElement(); // End Fault Code
                xmlReader.ReadStartElement(SoapFaultMessage); // FaultMessage
                faultMessage = xmlReader.ReadContentAsString();
                xmlReader.ReadEndElement(); // End FaultMessage
                if (xmlReader.IsStartElement(SoapFaultDetail))
                {
                    xmlReader.ReadStartElement(SoapFaultDetail); // Detail
                    faultDetail = xmlReader.ReadContentAsString();
                    xmlReader.ReadEndElement(); // End Detail
                }
                xmlReader.ReadEndElement(); // End Fault
                xmlReader.ReadEndElement(); // Body
                xmlReader.ReadEndElement(); // Envelope

                // Same translation as Deserialize: detail text as the inner exception message,
                // faultstring as the reason, faultcode as the code.
                ExceptionDetail detail = new ExceptionDetail(new InvalidOperationException(faultDetail));

                throw new FaultException<ExceptionDetail>(detail, faultMessage, new FaultCode(faultCode));

            }
            // On the response path this closes Body and then Envelope. The fault path has already
            // consumed both and thrown.
            xmlReader.ReadEndElement();
            // Read Bottom
            xmlReader.ReadEndElement();
            return response;
        }
        /// <summary>
        /// Passes null namespaces, so the default prefixed envelope with encodingStyle on Body is
        /// written.
        /// </summary>
        public void SerializeEmbeddedSoapMethod(XmlWriter xmlWriter, object o)
        {
            SerializeEmbeddedSoapMethod(xmlWriter, o, null);
        }

        /// <summary>
        /// Writes Envelope/Body/EmbeddedSoapMethod, holding FunctionName and a Parameters list, by
        /// hand. o must be an EmbeddedSoapMethod, or InvalidOperationException is thrown before
        /// anything is written. The header logic matches Serialize(XmlWriter, object,
        /// XmlSerializerNamespaces).
        /// </summary>
        public void SerializeEmbeddedSoapMethod(XmlWriter xmlWriter, object o,
            XmlSerializerNamespaces namespaces)
        {
            EmbeddedSoapMethod soapMethodSoapMethod = o as EmbeddedSoapMethod;
            if (soapMethodSoapMethod == null) { throw new InvalidOperationException("Unexpected object type. Expected type 'EmbeddedSoapMethodSoapMethod'"); }

            // Write Head
            xmlWriter.WriteStartDocument();
            if (namespaces != null && namespaces.Count > 0)
            {
                xmlWriter.WriteStartElement(SoapEnvelope, SoapNamespace);

                XmlQualifiedName[] qualifiedNames = namespaces.ToArray();

                for (int i = 0; i < qualifiedNames.Length; i++)
                {
                    string name = qualifiedNames[i].Name;
                    string namespaceString = qualifiedNames[i].Namespace;

                    string prefix = (namespaceString == null || namespaceString.Length == 0) ? "" : xmlWriter.LookupPrefix(namespaceString);

                    if (prefix == null || prefix != name)
                    {
                        xmlWriter.WriteAttributeString("xmlns", name, null, namespaceString);
                    }
                }
            }
            else
            {
                xmlWriter.WriteStartElement(SoapTag, SoapEnvelope, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", SoapTag, null, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", "soapenc", null, SoapEncoding);
                xmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                xmlWriter.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            }
            xmlWriter.WriteStartElement(SoapBody, SoapNamespace);
            if (namespaces == null)
            {
                xmlWriter.WriteAttributeString(SoapTag, SoapEncodingStyle,
                   null, SoapEncoding);
            }
            // Body
            xmlWriter.WriteStartElement(SoapEmbeddedSoapMethod);
            xmlWriter.WriteStartElement(SoapEmbeddedSoapMethodFunctionName);
            xmlWriter.WriteValue(soapMethodSoapMethod.FunctionName);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement(SoapEmbeddedSoapMethodParams);
            // Null Parameters still produces an empty Parameters element rather than leaving it
            // out.
            if (null != soapMethodSoapMethod.Parameters)
            {
                foreach (object o1 in soapMethodSoapMethod.Parameters)
                {
                    xmlWriter.WriteStartElement(SoapEmbeddedSoapMethodParamItem);
                    // Each parameter is written as Convert.ToString text with no type attribute,
                    // so the receiver gets only strings. A null item becomes an empty
                    // ParameterItem. Numbers follow the current culture, e.g. 1.5 may be written
                    // as "1,5".
                    xmlWriter.WriteValue(Convert.ToString(o1));
                    xmlWriter.WriteEndElement();
                }
            }
            // WriteFullEndElement forces <Parameters></Parameters> rather than a self-closing tag
            // when no items were written.
            xmlWriter.WriteFullEndElement();
            // Closes EmbeddedSoapMethod.
            xmlWriter.WriteEndElement();
            // end Body
            xmlWriter.WriteEndElement(); // </s:Body>
            xmlWriter.WriteEndElement(); // </s:Envelope>
            // Flush pushes the finished envelope to the writer's underlying output.
            xmlWriter.Flush();

        }
        #region Private
        #region CastObject()
        /// <summary>
        /// Converts reply text using a type hint matched by ending. The output is null when content
        /// is empty or the hint matches nothing, and the method always returns true. Conversion
        /// errors such as FormatException or OverflowException pass to the caller. Double and float
        /// parsing uses the invariant culture, so "1.5" reads as a double on every machine.
        /// </summary>
        private bool CastObject(string type, string tempReadContent, out object returnValue)
        {
            // Starts as null, so early returns and hints that match no branch all leave null.
            returnValue = null;


            // A null hint or null content throws NullReferenceException. The callers here pass
            // string.Empty, an attribute value or reader text.
            if (type == null)
            {
                throw new NullReferenceException("The type cannot be null");
            }

            if (tempReadContent == null)
            {
                throw new NullReferenceException("The content cannot be null");
            }

            if (tempReadContent == string.Empty)
            {
                return true;
            }

            // When there is not type, we use it as string
            if (type == string.Empty)
            {
                type = XmlSchemaTypes_String;
            }
            // When the type ends with string just get it as a string
            if (type.EndsWith(XmlSchemaTypes_String))
            {
                // This check is not part of the else-if chain below. No later ending matches a
                // hint ending in "string", so the string value is kept.
                returnValue = tempReadContent;
            }

            // Matching is case-sensitive, so "unsignedShort", "unsignedLong" and "unsignedByte"
            // skip the Short, Long and Byte branches and reach their own branches further down.
            // Example: hint "xsd:unsignedShort" with text "65535" reaches Convert.ToUInt16 and
            // gives 65535. Hint "xsd:short" with the same text throws OverflowException.
            if (type.EndsWith(XmlSchemaTypes_Int))
            {
                returnValue = Convert.ToInt32(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_Boolean))
            {
                // Accepts "True" or "false" in any case. "1" and "0" throw FormatException.
                returnValue = Convert.ToBoolean(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_BinaryBase64, StringComparison.OrdinalIgnoreCase))
            {
                // Any hint ending in "binary", in any case such as "Binary", is decoded. The
                // result is whatever Base64Codec.DecodeToBinaryBytes returns.
                returnValue = Base64Codec.DecodeToBinaryBytes(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_Long))
            {
                returnValue = Convert.ToInt64(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_Double))
            {
                returnValue = Convert.ToDouble(tempReadContent, CultureInfo.InvariantCulture);
            }
            else if (type.EndsWith(XmlSchemaTypes_Float))
            {
                returnValue = float.Parse(tempReadContent, CultureInfo.InvariantCulture);
            }
            else if (type.EndsWith(XmlSchemaTypes_Short))
            {
                // Range -32768..32767; text outside it throws OverflowException.
                returnValue = Convert.ToInt16(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_Byte))
            {
                // "byte" is the signed schema type, -128..127, read as an SByte.
                returnValue = Convert.ToSByte(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_UByte))
            {
                returnValue = Convert.ToByte(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_UInt))
            {
                returnValue = Convert.ToUInt32(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_ULong))
            {
                returnValue = Convert.ToUInt64(tempReadContent);
            }
            else if (type.EndsWith(XmlSchemaTypes_UShort))
            {
                returnValue = Convert.ToUInt16(tempReadContent);
            }

            return true;
        }
        #endregion
        #endregion
        #region UnencryptedSoapMethod Serialize/Deserialize Related
        /// <summary>
        /// Same reading sequence and rules as DeserializeEmbeddedSoapMethodResponse, with the
        /// Unencrypted element names. HResult defaults to -1, empty or unmatched items are dropped
        /// from OutParams, and a Fault becomes a FaultException.
        /// </summary>
        public UnencryptedSoapMethodResponse DeserializeUnencryptedSoapMethodResponse(XmlReader xmlReader)
        {
            

            UnencryptedSoapMethodResponse response = null;

            int rHResult = -1;
            object rObjReturnValue = null;
            List<object> rOutParamsList = new List<object>();
            string tempReadContent = string.Empty;

            // Read Head
            xmlReader.ReadStartElement(SoapEnvelope, SoapNamespace);
            xmlReader.ReadStartElement(SoapBody, SoapNamespace);
            if (xmlReader.IsStartElement(SoapUnencryptedSoapMethodResponse))
            {
                // Read 
                xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResponse);

                xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResult); // UnencryptedSoapMethodResult
                xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResultHResult); // HResult

                tempReadContent = xmlReader.ReadContentAsString();
                if (tempReadContent != string.Empty)
                {
                    // Non-numeric or out-of-range text throws, as in the Embedded reader.
                    rHResult = Convert.ToInt32(tempReadContent);
                }
                xmlReader.ReadEndElement(); // end HResult;

                if (xmlReader.IsStartElement(SoapUnencryptedSoapMethodResultReturnValue))
                {
                    string type = string.Empty;
                    if (xmlReader.HasAttributes)
                    {
                        // The first attribute's value is the hint, whatever the attribute is
                        // called.
                        type = xmlReader.GetAttribute(0);
                    }
                    xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResultReturnValue); // ReturnValue;
                    tempReadContent = xmlReader.ReadContentAsString();
                    if (tempReadContent != string.Empty)
                    {
                        CastObject(type, tempReadContent, out rObjReturnValue);
                    }
                    xmlReader.ReadEndElement(); // end ReturnValue;

                }
          
                // Required even when ReturnValue is absent.
                xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResultOutParams); // OutParams
                while (xmlReader.IsStartElement(SoapUnencryptedSoapMethodResultOutParamItem))
                {
                    string type = string.Empty;
                    if (xmlReader.HasAttributes)
                    {
                        type = xmlReader.GetAttribute(0);
                    }
                    xmlReader.ReadStartElement(SoapUnencryptedSoapMethodResultOutParamItem); // OutParamItem

                    tempReadContent = xmlReader.ReadContentAsString();
                    if (tempReadContent != string.Empty)
                    {
                        object outParamItemObj;
                        CastObject(type, tempReadContent, out outParamItemObj);
                        // Nulls from empty text or unknown hints are dropped, which shifts the
                        // indices of later items.
                        if (outParamItemObj != null)
                        {
                            rOutParamsList.Add(outParamItemObj);
                        }

                    }
                    xmlReader.ReadEndElement(); // end OutParamItem

                }
                xmlReader.ReadEndElement(); // end OutParams

                // Closes UnencryptedSoapMethodResult; the end tag after it closes
                // UnencryptedSoapMethodResponse.
                xmlReader.ReadEndElement();

                // Read End
                xmlReader.ReadEndElement();


                response = new UnencryptedSoapMethodResponse();
                response.HResult = rHResult;
                response.ReturnValue = rObjReturnValue;
                response.OutParams = rOutParamsList.ToArray();
            }
            else if (xmlReader.IsStartElement(SoapFault, SoapNamespace))
            {
                string faultCode;
                string faultMessage;
                string faultDetail = string.Empty;
                xmlReader.ReadStartElement(SoapFault, SoapNamespace); // Fault
                // faultcode and faultstring are required in this order. detail is optional and is
                // matched here with no namespace.
                xmlReader.ReadStartElement(SoapFaultCode); // FaultCode
                faultCode = xmlReader.ReadContentAsString();
                xmlReader.ReadEndElement(); // End Fault Code
                xmlReader.ReadStartElement(SoapFaultMessage); // FaultMessage
                faultMessage = xmlReader.ReadContentAsString();
                xmlReader.ReadEndElement(); // End FaultMessage
                if (xmlReader.IsStartElement(SoapFaultDetail))
                {
                    xmlReader.ReadStartElement(SoapFaultDetail); // Detail
                    faultDetail = xmlReader.ReadContentAsString();
                    xmlReader.ReadEndElement(); // End Detail
                }
                xmlReader.ReadEndElement(); // End Fault
                xmlReader.ReadEndElement(); // Body
                xmlReader.ReadEndElement(); // Envelope

                // The detail text becomes the inner exception message; faultstring becomes the
                // reason and faultcode the code.
                ExceptionDetail detail = new ExceptionDetail(new InvalidOperationException(faultDetail));

                throw new FaultException<ExceptionDetail>(detail, faultMessage, new FaultCode(faultCode));

            }
            // Closes Body and then Envelope on the response path.
            xmlReader.ReadEndElement();
            // Read Bottom
            xmlReader.ReadEndElement();
            return response;
        }
        /// <summary>
        /// Passes null namespaces, so the default prefixed envelope with encodingStyle is written.
        /// </summary>
        public void SerializeUnencryptedSoapMethod(XmlWriter xmlWriter, object o)
        {
            SerializeUnencryptedSoapMethod(xmlWriter, o, null);
        }

        /// <summary>
        /// Writes Envelope/Body/UnencryptedSoapMethod by hand, like SerializeEmbeddedSoapMethod. o
        /// must be an UnencryptedSoapMethod, or InvalidOperationException is thrown before any
        /// output.
        /// </summary>
        public void SerializeUnencryptedSoapMethod(XmlWriter xmlWriter, object o, XmlSerializerNamespaces namespaces)
        {
            UnencryptedSoapMethod soapMethodSoapMethod = o as UnencryptedSoapMethod;
            if (soapMethodSoapMethod == null) { throw new InvalidOperationException("Unexpected object type. Expected type 'UnencryptedSoapMethod'"); }

            // Write Head
            xmlWriter.WriteStartDocument();
            if (namespaces != null && namespaces.Count > 0)
            {
                xmlWriter.WriteStartElement(SoapEnvelope, SoapNamespace);

                XmlQualifiedName[] qualifiedNames = namespaces.ToArray();

                for (int i = 0; i < qualifiedNames.Length; i++)
                {
                    string name = qualifiedNames[i].Name;
                    string namespaceString = qualifiedNames[i].Namespace;

                    string prefix = (namespaceString == null || namespaceString.Length == 0) ? "" : xmlWriter.LookupPrefix(namespaceString);

                    if (prefix == null || prefix != name)
                    {
                        xmlWriter.WriteAttributeString("xmlns", name, null, namespaceString);
                    }
                }
            }
            else
            {
                xmlWriter.WriteStartElement(SoapTag, SoapEnvelope, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", SoapTag, null, SoapNamespace);
                xmlWriter.WriteAttributeString("xmlns", "soapenc", null, SoapEncoding);
                xmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                xmlWriter.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            }
            xmlWriter.WriteStartElement(SoapBody, SoapNamespace);
            if (namespaces == null)
            {
                xmlWriter.WriteAttributeString(SoapTag, SoapEncodingStyle,
                   null, SoapEncoding);
            }
            // Body
            xmlWriter.WriteStartElement(SoapUnencryptedSoapMethod);
            xmlWriter.WriteStartElement(SoapUnencryptedSoapMethodFunctionName);
            xmlWriter.WriteValue(soapMethodSoapMethod.FunctionName);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement(SoapUnencryptedSoapMethodParams);
            // Null Parameters still writes an empty Parameters element.
            if (null != soapMethodSoapMethod.Parameters)
            {
                foreach (object o1 in soapMethodSoapMethod.Parameters)
                {
                    xmlWriter.WriteStartElement(SoapUnencryptedSoapMethodParamItem);
                    // Written as Convert.ToString text with no type attribute; a null item gives
                    // an empty ParameterItem.
                    xmlWriter.WriteValue(Convert.ToString(o1));
                    xmlWriter.WriteEndElement();
                }
            }

            // Forces a full end tag for Parameters even when it is empty, then closes
            // UnencryptedSoapMethod.
            xmlWriter.WriteFullEndElement();
            xmlWriter.WriteEndElement();
            // end Body
            xmlWriter.WriteEndElement(); // </s:Body>
            xmlWriter.WriteEndElement(); // </s:Envelope>
            // Flush pushes the finished envelope to the writer's underlying output.
            xmlWriter.Flush();

        }
        #endregion


    }
}
