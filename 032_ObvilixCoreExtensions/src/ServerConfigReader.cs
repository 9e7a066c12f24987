/*
 * Reads the server's ServiceConfiguration from the XML file at Constants.ServerConfigPath in one
 * forward-only pass. ForEachXmlElement hands each element start to a callback. On
 * DefaultCertificate or ServiceConfig, the callback passes the same reader to a helper, which
 * advances it through the children to the matching end tag, so the outer loop resumes after that
 * section. Values come from the value attribute; for example, <ServicePortNumber value="8000"/>
 * sets PortNumber to 8000.
 */
using System;
using System.IO;
using System.Xml;

namespace Obvilix.Core.Extensions
{
	internal class ServerConfigReader
	{
		public ServiceConfiguration ReadConfiguration()
		{
			var result = new ServiceConfiguration();

			// Element names not listed are ignored, and absent sections leave defaults: PortNumber
			// 0, Certificate and Parameters null.
			ForEachXmlElement(reader =>
			{
				switch (reader.Name)
				{
					case "ServicePortNumber":
						result.PortNumber = reader.ReadIntValue();
						break;
					case "DefaultCertificate":
						result.Certificate = ReadCertificateConfiguration(reader);
						break;
					case "ServiceConfig":
						result.Parameters = ReadWcfParameters(reader);
						break;
				}
			});

			return result;
		}

		private void ForEachXmlElement(Action<XmlReader> func)
		{
			var settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			settings.IgnoreWhitespace = true;
			settings.IgnoreProcessingInstructions = true;
			// The file is opened read-only, and both the stream and the reader are disposed when
			// the walk ends or a parse throws.
			using (var readStream = File.OpenRead(Constants.ServerConfigPath))
			using (var reader = XmlReader.Create(readStream, settings))
			{
				while (reader.Read())
				{
					if (reader.NodeType != XmlNodeType.Element)
						continue;
					func.Invoke(reader);
				}
			}
		}

		private CertificateConfiguration ReadCertificateConfiguration(XmlReader reader)
		{
			var result = new CertificateConfiguration();

			// Steps past the section's start tag. The loop then stops on the next node named
			// DefaultCertificate, which, with whitespace and comments ignored, is its end tag.
			reader.Read();
			while (reader.Name != "DefaultCertificate")
			{
				switch (reader.Name)
				{
					case "CertificateName":
						result.Name = reader.ReadStringValue();
						break;
					case "CertificateThumbprint":
						result.Thumbprint = reader.ReadStringValue();
						break;
				}
				reader.Read();
			}
			return result;
		}

		private WcfServiceConfig ReadWcfParameters(XmlReader reader)
		{
			var result = new WcfServiceConfig();
			// Quotas start from a fresh XmlDictionaryReaderQuotas, so any quota not in the file
			// keeps that type's defaults.
			result.ReaderQuotas = new XmlDictionaryReaderQuotas();

			reader.Read();
			while (reader.Name != "ServiceConfig")
			{
				switch (reader.Name)
				{
					case "IncludeExceptionDetailsInFaults":
						result.IncludeExceptionDetailsInFaults = reader.ReadBoolValue();
						break;
					case "MaxConcurrentCalls":
						result.MaxConcurrentCalls = reader.ReadIntValue();
						break;
					case "MaxConcurrentInstances":
						result.MaxConcurrentInstances = reader.ReadIntValue();
						break;
					case "MaxConcurrentSessions":
						result.MaxConcurrentSessions = reader.ReadIntValue();
						break;
					case "MaxBufferSize":
						result.MaxBufferSize = reader.ReadIntValue();
						break;
					case "MaxBufferPoolSize":
						result.MaxBufferPoolSize = reader.ReadIntValue();
						break;
					case "MaxReceivedMessageSize":
						result.MaxReceivedMessageSize = reader.ReadIntValue();
						break;
					case "SendTimeout":
						result.SendTimeout = reader.ReadTimeSpanValue();
						break;
					case "ReceiveTimeout":
						result.ReceiveTimeout = reader.ReadTimeSpanValue();
						break;
					case "MaxItemsInObjectGraph":
						result.MaxItemsInObjectGraph = reader.ReadIntValue();
						break;
					case "MaxArrayLength":
						result.ReaderQuotas.MaxArrayLength = reader.ReadIntValue();
						break;
					case "MaxBytesPerRead":
						result.ReaderQuotas.MaxBytesPerRead = reader.ReadIntValue();
						break;
					case "MaxDepth":
						result.ReaderQuotas.MaxDepth = reader.ReadIntValue();
						break;
					case "MaxNameTableCharCount":
						result.ReaderQuotas.MaxNameTableCharCount = reader.ReadIntValue();
						break;
					case "MaxStringContentLength":
						result.ReaderQuotas.MaxStringContentLength = reader.ReadIntValue();
						break;
				}
				reader.Read();
			}

			return result;
		}
	}
}
