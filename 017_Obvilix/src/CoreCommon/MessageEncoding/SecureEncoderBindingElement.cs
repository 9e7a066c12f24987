using System;
using System.ServiceModel.Channels;
using System.Xml;

using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon.MessageEncoding
{
	/// <summary>
	/// Wraps the binding's own message encoder so every message is encrypted with the session's
	/// symmetric key (SecureEncoderFactory); the key delegate is read on each message.
	/// </summary>
	internal class SecureEncoderBindingElement : MessageEncodingBindingElement
	{
		public SecureEncoderBindingElement(Func<ObvilixSymmetricKey> getSymmetricKey, MessageEncodingBindingElement innerBindingElement)
		{
			if (getSymmetricKey == null)
			{
				throw new ArgumentNullException("getSymmetricKey");
			}
			if (innerBindingElement == null)
			{
				throw new ArgumentNullException("innerBindingElement");
			}
			GetSymmetricKey = getSymmetricKey;
			InnerBindingElement = innerBindingElement;
		}

		private Func<ObvilixSymmetricKey> GetSymmetricKey
		{
			get; set;
		}

		private MessageEncodingBindingElement InnerBindingElement
		{
			get; set;
		}

		#region MessageEncodingBindingElement Members

		public override MessageVersion MessageVersion
		{
			get { return InnerBindingElement.MessageVersion; }
			set { InnerBindingElement.MessageVersion = value; }
		}

		public override MessageEncoderFactory CreateMessageEncoderFactory()
		{
			return new SecureEncoderFactory(GetSymmetricKey, InnerBindingElement.CreateMessageEncoderFactory());
		}

		public override BindingElement Clone()
		{
			return new SecureEncoderBindingElement(GetSymmetricKey, (MessageEncodingBindingElement)InnerBindingElement.Clone());
		}

		public override T GetProperty<T>(BindingContext context)
		{
			if (typeof(T) == typeof(XmlDictionaryReaderQuotas))
			{
				return InnerBindingElement.GetProperty<T>(context);
			}
			return base.GetProperty<T>(context);
		}

		public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			context.BindingParameters.Add(this);
			return context.BuildInnerChannelFactory<TChannel>();
		}

		public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			context.BindingParameters.Add(this);
			return context.BuildInnerChannelListener<TChannel>();
		}

		public override bool CanBuildChannelListener<TChannel>(BindingContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			context.BindingParameters.Add(this);
			return context.CanBuildInnerChannelListener<TChannel>();
		}

		#endregion MessageEncodingBindingElement Members
	}
}
